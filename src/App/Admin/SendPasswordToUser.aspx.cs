using System.Web;
using System.Web.UI.HtmlControls;

using PrireNor.UI.Interfaces;
using PrireNor.UI.WFBase;
using PrireNor.UI;
using PrireNor.UI.WFBiz;

using PrireNor.OAuth2;

namespace PrivaTo.App.Admin
{
    /// <summary>
    /// Sends an email with the user password.
    /// </summary>
    public class SendPasswordToUser : PrireNor.UI.WFBiz.CSendPasswordToUser
    {
        /// <summary>
        /// Each field binds to the markup control with the same ID, so renaming either side breaks
        /// the binding.
        /// </summary>
        protected HtmlForm frm;
        protected CLabel lblTo;
        protected CLabel lblSubject;
        protected CLabel lblBody;

        /// <summary>
        /// Page class constructor
        /// </summary>
        public SendPasswordToUser()
        {
        }        
    }
}
