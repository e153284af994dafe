/*
 * Backs two error pages. ECMError declares only its form and image controls and takes all
 * behaviour from CECMError. ECMSimpleError treats the ErrorMessage query value as a resource key
 * and shows the resource text. If there is no such resource, it shows the HTML-encoded raw value,
 * and with no query value it shows the generic AppErrorTitle text.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using PrireNor.UI.WFBiz;

namespace PrivaTo
{
    public class ECMError : CECMError
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Image img1;
    }

    public class ECMSimpleError : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Image img1;

        protected PrireNor.UI.WFBase.CLabel lblMessage;

        protected void Page_Load(object sender, EventArgs e)
        {
            string errorMessage = Request.QueryString["ErrorMessage"];
            string resErrorMessage = null;

            if (errorMessage != null)
            {
                resErrorMessage = PrireNor.UI.WFBase.CResourceManager.RM.GetString(errorMessage);
                // A missing or empty resource means the query value is not a known key, so the raw
                // user-supplied text is HTML-encoded before it reaches the label.
                if (resErrorMessage != null && resErrorMessage.Length > 0)
                    errorMessage = resErrorMessage;
                else
                    errorMessage = HttpUtility.HtmlEncode(errorMessage);
            }
            else
                errorMessage = PrireNor.UI.WFBase.CResourceManager.RM.GetString("AppErrorTitle");

            lblMessage.Text = errorMessage;
        }
    }
}
