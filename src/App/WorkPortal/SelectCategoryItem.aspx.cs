using System;
using System.ComponentModel;
using System.Web;

using PrireNor.UI.WFBiz.WorkPortal;

namespace PrivaTo.App.WorkPortal
{
    /// <summary>
    /// Only-Backend methods used by SelectCategoryItem.
    /// </summary>
    public partial class SelectCategoryItem : CSelectCategoryItem
    {
        /// <summary>
        /// No page-specific logic; behavior comes from CSelectCategoryItem.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {

        }
        #region Web Form Designer generated code

        override protected void OnInit(EventArgs e)
        {
            // Designer wiring runs before base initialization so handlers are registered before
            // the base raises events.
            InitializeComponent();
            base.OnInit(e);

        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }

        #endregion
    }
}
