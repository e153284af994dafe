/*
 * Startup page that refuses to load when the database version is unsupported or when application
 * start recorded an exception.
 */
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
	public class defaultPrirenor : CDefaultPage
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			string error;
			// Response.Redirect ends the response, so the start-error check below runs only when
			// the database version is supported.
			if (!PrireNor.Defs.CDatabaseVersions.IsDbVersionSupported(out error))
				Response.Redirect("ErrorMessage.aspx?idError=1002");

			//Validates start application errors
            if (Application["Application_StartErrorException"] != null)
            {
                Exception error1 = Application["Application_StartErrorException"] as Exception;
                // Wraps the stored exception so the original stays reachable as InnerException.
                throw new Exception("Application start failed. " + error1.Message, error1);
            }
        }

        public string PrireNorEnvironment
        {
            get 
            {
                // Always returns the constant release.
                return "release";
            }
        }
	}
}
