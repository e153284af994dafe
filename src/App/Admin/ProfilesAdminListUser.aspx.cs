/*
 * Code-behind whose behavior comes from CProfilesAdminListUser; it declares only the form, a title
 * label and a help label, which ASP.NET binds by matching markup IDs.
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
	/// Summary description for ProfilesAdminListUser.
	/// </summary>
	public class ProfilesAdminListUser : PrireNor.UI.WFBiz.CProfilesAdminListUser
	{
		protected System.Web.UI.HtmlControls.HtmlForm frm;
		protected PrireNor.UI.WFBase.CLabel CTitle;
		protected CLabel lblHelp;

		#region Web Form Designer generated code
		/// <summary>
		/// Private and empty, so no events are wired here; setup stays with the base class.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}
