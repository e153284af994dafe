/*
 * Backs the vertical menu page, a CSite page with no logic of its own. OnInit hooks the empty
 * Page_Load, and UserCredential exposes the current user's credential for the markup or returns
 * null when it cannot be read.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PrireNor.UI.WebFunctions;
using PrireNor.UI.WFBiz;
using PrireNor.UI.WorkPortal.Grid;
using PrireNor.UI.WFBase.WFHtmlElements;

using PrireNor.Defs;
using PrireNor.Authentication;

namespace PrivaTo
{
    public class VerticalMenu : CSite
    {
        #region Properties

        public CCredential UserCredential
        {
            get
            {
                CCredential oCredential = null;
                try
                {
                    // Any exception while reading the credential, for example with no user loaded,
                    // is swallowed and null is returned.
                    oCredential = oUser.Credential;
                }
                catch
                {
                    oCredential = null;
                }

                return oCredential;
            }
        }

        #endregion
        
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Only the Load handler is wired; the page declares no controls of its own.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

        }

        #region Constructor
        public VerticalMenu()
        {
        }
        #endregion
    }
}
