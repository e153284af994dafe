/*
 * Runs the same database-version and start-error checks as the default pages, but derives directly
 * from Page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace PrivaTo
{
    public class mobility : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            string error;
            // An unsupported version redirects to the error page with idError 1002, and Redirect
            // ends this response.
            if (!PrireNor.Defs.CDatabaseVersions.IsDbVersionSupported(out error))
                Response.Redirect("ErrorMessage.aspx?idError=1002");

            //Validates start application errors
            if (Application["Application_StartErrorException"] != null)
            {
                Exception error1 = Application["Application_StartErrorException"] as Exception;
                throw new Exception("Application start failed. " + error1.Message, error1);
            }
        }
    }
}
