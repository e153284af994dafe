using System;
using PrireNor.UI.AJAX;
using PrireNor.UI.WFBiz;
using PrireNor.UI;
using PrireNor.UI.WFBase;
using PrivaTo.App.WorkPortal;
using PrireNor.Authorization;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// This class Generates a log of users and their activities
    /// </summary>
    public class UsersActivityFile : PrireNor.UI.WFBiz.CUsersActivityFile
    {
		

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so any handlers added there are in place
        /// before the page's initialization events.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The base call is required so that the inherited activity-file page still
            // initializes.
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
