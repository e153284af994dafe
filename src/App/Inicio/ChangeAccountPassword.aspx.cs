using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.Login;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Inicio
{
	/// <summary>
	/// <para>
	/// Change Password Page.</para>
	///	<para>Description: This class corresponds to the Change account password page.</para>
	/// </summary>
	public class ChangeAccountPassword : CChangeAccountPassword
	{
		/// <summary>
		/// The field names match the control IDs in the page markup for the designer to bind them.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm frmChangeAccountPassword;
		protected PrireNor.UI.WFBase.CLabel CLabel1;
		protected System.Web.UI.WebControls.Label Label1;		
	}
}
