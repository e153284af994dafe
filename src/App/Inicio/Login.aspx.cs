/*
 * Binds the login page's form and one label to fields. Sign-in behavior is inherited from CLogin.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.Login;

namespace PrivaTo.App.Inicio
{
	public class Login : PrireNor.UI.WFBiz.CLogin
	{
		protected System.Web.UI.HtmlControls.HtmlForm frm;
		protected System.Web.UI.WebControls.Label Label1;

	}
}
