using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.Interop;


namespace PrivaTo.App.Admin 
{
	/// <summary>
	/// Summary description for Encrypt.
	/// </summary>
	public class Encrypt : PrireNor.UI.WFBiz.CEncrypt
	{
		
	}
}
