using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;

namespace PrivaTo
{
    /// <summary>
    /// <para>
    /// Default application page.</para>
    ///	<para>Description: This class corresponds to the default application page.</para>
    /// </summary>
    public class defaultRelease : CDefaultPage
    {
        /// <summary>
        /// Database version is checked before the start-up exception, so a version mismatch
        /// redirects to error 1002 instead of throwing.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            string error;
            if (!PrireNor.Defs.CDatabaseVersions.IsDbVersionSupported(out error))
                Response.Redirect("ErrorMessage.aspx?idError=1002");

            //Validates start application errors
            if (Application["Application_StartErrorException"] != null)
            {
                Exception error1 = Application["Application_StartErrorException"] as Exception;
                // The message is prefixed and the stored exception becomes the inner exception, so
                // the original cause stays available.
                throw new Exception("Application start failed. " + error1.Message, error1);
            }
        }
    }
}
