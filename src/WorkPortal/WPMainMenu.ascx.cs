/*
 * Renders the work portal's main menu as HTML strings and exposes page-level facts for its markup.
 * Access checks are delegated through the PermissionRequested event, which the hosting page
 * handles; with no handler every check is false and every menu fragment is empty. Several
 * properties cast Page to CSite, so the control must sit on a CSite page. The environment check
 * uses a business-environment service resolved from the service locator when the control is
 * created.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using PrireNor.UI.WFBase;
using PrireNor.BL.User;
using PrireNor.Defs;

using Prirenor.Injection;
using PrireNor.Defs.BAEnvironment;
using PrireNor.Web.Interfaces.MessagesViewer.Model;
using PrireNor.Web.Interfaces.MessagesViewer;
using PrireNor.Web.Interfaces.UserPreferencesForm.Model;
using PrireNor.Web.Interfaces.UserPreferencesForm;
using PrireNor.Services.REST.UserPreferences.Forms.Handler.Util.DataSource;
using Prirenor.Settings;

namespace PrivaTo.WorkPortal
{
    public class WPMainMenu : System.Web.UI.UserControl
    {
        #region Delegate

        /// <summary>
        /// Handler signature for access checks: given a page, it returns whether the current user
        /// may open it.
        /// </summary>
        public delegate bool onPermissionRequested(Prirenor.Metadata.AuthorizationPages oPage);

        #endregion

        #region Events

        public event onPermissionRequested PermissionRequested;

        #endregion

        #region Properties

        /// <summary>
        /// Requires the hosting page to be a CSite; any other page type makes the cast throw.
        /// </summary>
        public bool IsPrirenorAuthentication
        {
            get
            {
                return ((CSite)Page).AuthenticationService.IsPrirenorAuthentication();
            }
        }

        public bool IsProductionEnvironment
        {
            get
            {
                bool result = false;

                // Sandbox environments are treated as production here, so the result is true for
                // both Production and SandBox.
                if (_businessEnvironmentService.GetCurrentEnvironment().EnvType == EnvironmentType.Production ||
                _businessEnvironmentService.GetCurrentEnvironment().EnvType == EnvironmentType.SandBox)
                {
                    result = true;
                }

                return result;
            }
        }

        public bool HasAdvancedDeployment
        {
            get
            {
                // The AdvancedDeployment setting counts as enabled only when it exists and
                // converts to exactly 1.
                var result = ((CSite)Page).oBLConfiguration.GetPrirenorInfoValue(Prirenor.BusinessEntities.Processes.PrireNorInfoKey.AdvancedDeployment);

                if (result != null && Convert.ToInt32(result) == 1)
                {
                    return true;
                }

                return false;
            }
        }

        public CUser User
        {
            get
            {
                return (CUser)((CSite)Page).GetUserObject();
            }
        }

        /// <summary>
        /// The form id comes from the UserPreferencesForm setting. A missing or empty value gives
        /// 0, and a non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        public int UserPreferencesForm
        {
            get
            {
                var prefForm = CSettingsFactory.Settings["UserPreferencesForm"];
                if (prefForm != null && prefForm.Length > 0)
                {
                    return Convert.ToInt32(prefForm);
                }
                
                return 0;
            }
        }

        #endregion


        #region Event

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion


        #region Menu

        public bool HasAccessToPage(Prirenor.Metadata.AuthorizationPages oPage)
        {
            // Without a subscriber access is denied, so header, option and footer all render
            // nothing.
            if (PermissionRequested != null)
            {
                return PermissionRequested(oPage);
            }
            return false;
        }

        /// <summary>
        /// The header, options and footer of one menu are meant to receive the same page, so that
        /// the opening div and table are emitted exactly when the closing tags are.
        /// </summary>
        public string AddMenuHeader(Prirenor.Metadata.AuthorizationPages page, string menuId)
        {
            var sb = new System.Text.StringBuilder();
            if (HasAccessToPage(page))
            {
                // menuId is inserted into the HTML as given.
                sb.Append("<div class='WPContextMenu BizBgColor1' id=\"" + menuId + "\" style=\"z-index:99\" onmouseover=\"CancelHideBAMenuTime();\">");
                sb.Append("    <table border=\"0\" cellpadding=\"0\" cellspacing=\"0\">");
            }
            return sb.ToString();
        }

        public string AddMenuFooter(Prirenor.Metadata.AuthorizationPages page)
        {
            var sb = new System.Text.StringBuilder();

            if (HasAccessToPage(page))
            {
                sb.Append("    </table>");
                sb.Append("</div>");
            }
            return sb.ToString();
        }

        public string AddMenuOption(Prirenor.Metadata.AuthorizationPages page, string path, string imagePath, string resourceName)
        {
            return AddMenuOption(page, path, imagePath, resourceName, false);
        }

        public string AddMenuOption(Prirenor.Metadata.AuthorizationPages page, string path, string imagePath, string resourceName, bool displayDevOnly)
        {
            var sb = new System.Text.StringBuilder();
            // The label is read from resources before the access check, so the lookup happens even
            // when the option is not rendered.
            string label = CResourceManager.RM.GetString(resourceName);

            if (HasAccessToPage(page))
            {
                sb.Append("<tr>");
                sb.Append("    <td>");
                // The link is rooted at the application path without doubling the slash. With
                // ApplicationPath "/" and path "a.aspx" it gives "/a.aspx", and with "/app" it
                // gives "/app/a.aspx". The link opens in the BAMainFrame frame.
                sb.Append("    <a class=\"menuItem\" href=\"" + Request.ApplicationPath + (Request.ApplicationPath == "/" ? "" : "/") + path + "\" target=\"BAMainFrame\">");

                // Add Image
                sb.Append("<span class=\"menuIcon\"><img src=\"" + imagePath + "\"></span>");

                // Add Label
                if (displayDevOnly)
                {
                    // Development-only options get the localized development-only suffix in
                    // parentheses after their label.
                    label += " (" + CResourceManager.RM.GetString("CAdminOption_DevelopmentOnly") + ")";
                }
                sb.Append("<span class=\"MenuDisplayName\">" + label + "</span>");
                sb.Append("    </a>");
                sb.Append("    </td>");
                sb.Append("</tr>");
            }

            return sb.ToString();
        }
        #endregion

        #region Services

        /// <summary>
        /// Resolved once per control instance when the field is initialized, before any property
        /// reads it.
        /// </summary>
        private readonly IBusinessEnvironmentService _businessEnvironmentService = ServiceLocator.GlobalLazyComponentForLegacyCode<IBusinessEnvironmentService>.Service;
        #endregion

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before the base OnInit, matching the designer-generated
            // pattern.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

        }
    }
}
