using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;

namespace PrivaTo.App.ListaDetalle.Forms 
{
    /// <summary>
    /// Summary description for FavoritesSearch.
    /// </summary>
    public class FavoritesSearch : PrireNor.UI.WFBiz.CPageFavoritesSearch
    {
        /// <summary>
        /// Page_Load is inherited from the base class and is attached to Load here, before the base
        /// OnInit runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
