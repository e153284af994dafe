/*
 * Startup page for smartphones, derived directly from Page. It checks the request URL, then the
 * database version, then recorded start errors, in that order.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;

namespace PrivaTo
{
    public class defaultSmartphone : System.Web.UI.Page
    {

        private void Page_Load(object sender, System.EventArgs e)
        {
            // For example, a URI ending in #menu redirects to the bare page, which ends this
            // response before the later checks run.
            if (Request.Url.AbsoluteUri.Contains("#"))
            {
                Response.Redirect("defaultsmartphone.aspx");
            }
            string error;
            if (!PrireNor.Defs.CDatabaseVersions.IsDbVersionSupported(out error))
            {
                Response.Redirect("ErrorMessage.aspx?idError=1002");
            }

            //Validates start application errors
            if (Application["Application_StartErrorException"] != null)
            {
                Exception error1 = Application["Application_StartErrorException"] as Exception;
                throw new Exception("Application start failed. " + error1.Message, error1);
            }
        }
    }

}
