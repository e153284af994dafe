/*
 * Code-behind whose behavior comes from CProfilesAdminSearch; it declares only a help label bound
 * from the markup by ID.
 */
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.UI.Admin;
using PrireNor.VisualDev;
using PrireNor.Interop.WindowsDialogs;
using PrireNor.Widgets.System.Xml;
using PrireNor.Common.System.Xml;

namespace PrivaTo.App.Admin
{
	/// <summary>
	/// Summary description for ProfilesAdminSearch.
	/// </summary>
	public class ProfilesAdminSearch : PrireNor.UI.WFBiz.CProfilesAdminSearch
	{
		protected PrireNor.UI.WFBase.CLabel lblHelp;

		#region Web Form Designer generated code
		/// <summary>
		/// Private and empty, so no handlers are wired here; the base class does the setup.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}
