/*
 * User-list page whose behavior all comes from CAdminUser, the same base used by User, GetUser,
 * SearchInTree and UserSendPwd; it declares only a form and one label.
 */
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
	/// Summary description for ListUsers.
	/// </summary>
	public class ListUsers : PrireNor.UI.WFBiz.CAdminUser
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected PrireNor.UI.WFBase.CLabel CLabel3;		
	}	
}
