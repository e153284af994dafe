using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.Login;

namespace PrivaTo.App.Inicio
{
	/// <summary>
	/// <para>
	/// Mobile Page.</para>
	///	<para>Description: This class corresponds to the Mobile Login page.</para>
	/// </summary>
	public class QuickLogin : CQuickLogin
	{
		/// <summary>
		/// Fields must match the control IDs in the page markup.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm frm;
		protected System.Web.UI.WebControls.Label Label1;
	}
}
