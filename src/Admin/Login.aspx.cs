using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.Login;

namespace PrivaTo.Admin
{
	/// <summary>
	/// <para>
	/// Login Administration Page.</para>
	///	<para>Description: This class corresponds to the Login page for the Administrator.</para>
	/// </summary>
	public class Login : CAdminLogin
	{
		/// <summary>
		/// Controls declared here must match the IDs in the page markup.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm frm;
		protected System.Web.UI.WebControls.Label Label1;
	}
}
