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
	public class DefaultDebug : CDefaultPage
	{		

		/// <summary>
		/// Unsupported database version redirects to error 1002; otherwise a start-up exception
		/// stored in application state is rethrown for this request.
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
				// The wrapped exception keeps the original as its inner exception, so the start-up
				// cause stays visible.
				throw new Exception("Application start failed. " + error1.Message, error1);
			}
		}
	}
}
