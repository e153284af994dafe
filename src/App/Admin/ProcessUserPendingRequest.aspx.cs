/*
 * Page whose logic comes from CProcessUserPendingRequest. It declares the form and eight labels
 * for header, username, domain, email, password, and locked, enabled and expired states.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Summary description for ProcessUserPendingRequest.
    /// </summary>
    public class ProcessUserPendingRequest : CProcessUserPendingRequest
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected CLabel lblHeader;
        protected CLabel lblUsername;
        protected CLabel lblDomain;
        protected CLabel lblEmail;
        protected CLabel lblPassword;
        protected CLabel lblLocked;
        protected CLabel lblEnabled;
        protected CLabel lblExpired;

        /// <summary>
        /// Private and empty, so it wires no handlers.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
