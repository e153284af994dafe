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
    public class defaultipad : CDefaultPage
    {

        /// <summary>
        /// Entry checks run in order: database version first, then the start-up exception held in
        /// application state.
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
                // Every request fails until the stored start-up exception is removed from
                // application state; the original is kept as the inner exception.
                throw new Exception("Application start failed. " + error1.Message, error1);
            }
        }
    }
}
