/*
 * Tree-search page whose behavior all comes from CAdminUser; it declares only the form control
 * named Search.
 */
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin
{
	/// <summary>
	///		Descripción breve de SearchInTree.
	/// </summary>
	public class SearchInTree : PrireNor.UI.WFBiz.CAdminUser
	{
		protected System.Web.UI.HtmlControls.HtmlForm Search;

		#region Web Form Designer generated code
		#endregion
	}
}
