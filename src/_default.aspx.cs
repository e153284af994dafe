/*
 * Serves as the portal's default page. It records the requested frame URL and stops on an
 * unsupported database version or a stored application start-up error. It also supplies access
 * checks to the main menu control. InitializeComponent, called from OnInit, hooks Page_Load and
 * subscribes HasAccess to the menu's PermissionRequested event, so menu access follows the same
 * authorization as MainMenuWidth.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PrireNor.Authentication;
using PrireNor.UI.WFBiz;
using PrireNor.BL.User;
using PrireNor.UI.WorkPortal.Grid;


using PrireNor.Defs;

namespace PrivaTo
{
    public class _default : CDefaultPage
    {
        protected PrivaTo.WorkPortal.WPMainMenu WPMenuItems;
        protected PrivaTo.WorkPortal.WPMenuButton BAM;

        #region Properties
        /// <summary>
        /// Any exception while reading the user's credential yields null, which is then passed on
        /// to the authorization checks.
        /// </summary>
        public CCredential UserCredential
        {
            get
            {
                CCredential oCredential = null;
                try
                {
                    oCredential = oUser.Credential;
                }
                catch
                {
                    oCredential = null;
                }

                return oCredential;
            }
        }

        /// <summary>
        /// Starts at 100, adds 100 for each of MyCasesLately, MyCases and Admin the user can open,
        /// then adds 34. Access to all three gives 434, and access to none gives 134.
        /// </summary>
        public int MainMenuWidth
        {
            get
            {
                int totalWidth = 100;

                //My Cases Lately
                if (oBLAuthorization.HasAccessToPage(UserCredential, Prirenor.Metadata.AuthorizationPages.MyCasesLately))
                    totalWidth += 100;

                //My Cases
                if (oBLAuthorization.HasAccessToPage(UserCredential, Prirenor.Metadata.AuthorizationPages.MyCases))
                    totalWidth += 100;
              
                //Administration
                if (oBLAuthorization.HasAccessToPage(UserCredential, Prirenor.Metadata.AuthorizationPages.Admin))
                    totalWidth += 100;

                totalWidth += 34;

                return totalWidth;
            }
        }

        public string sFrameURL;

        #endregion

        #region Constructors

        public _default()
        {
            //Set application name
            m_sAppName = "PrireNor";
        }

        #endregion


        #region Events

        private void Page_Load(object sender, System.EventArgs e)
        {
            // A missing FrameURL query value becomes an empty string, so sFrameURL is never null
            // after load.
            sFrameURL = Request.QueryString["FrameURL"] == null ? "" : Request.QueryString["FrameURL"];

            string strVersion;
            if (!CDatabaseVersions.IsDbVersionSupported(out strVersion))
            {
                // Response.Redirect with one argument ends the response, so the start-up error
                // check below is not reached for an unsupported version.
                Response.Redirect("ErrorMessage.aspx?idError=1002");
            }

            // Check if there is any exception when starting the application
            if (Application["Application_StartErrorException"] != null)
            {
                // The error saved at application start is rethrown wrapped, with its message and
                // the original as inner exception, so every request to this page fails until that
                // entry is cleared.
                System.Exception ex = Application["Application_StartErrorException"] as System.Exception;
                throw new System.Exception(ex.Message, ex);
            }
        }

        #endregion




        /// <summary>
        /// Adapter that lets the menu control's PermissionRequested event use this page's
        /// authorization and user credential.
        /// </summary>
        public bool HasAccess(Prirenor.Metadata.AuthorizationPages oPage)
        {
            return oBLAuthorization.HasAccessToPage(UserCredential, oPage);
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
        /// WPMenuItems must already exist when OnInit runs, because its event is subscribed here
        /// before any menu rendering asks for permissions.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            WPMenuItems.PermissionRequested += new PrivaTo.WorkPortal.WPMainMenu.onPermissionRequested(HasAccess);          
        }
    }
}
