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
	public class defaultNew : CDefaultPage
	{		

		/// <summary>
		/// Same entry checks as the other default pages: the database version first, then any
		/// exception stored at application start.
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
				// The stored start-up exception is kept as the inner exception, so each request
				// fails with the original cause attached.
				throw new Exception("Application start failed. " + error1.Message, error1);
			}
		}

        public string PrireNorEnvironment
        {
            get
            {
                // Always "release"; the markup reads this property, and no other value is produced
                // here.
                return "release";
            }
        }
	}
}
