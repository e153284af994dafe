/*
 * Code-behind whose logic comes from CUserPendingRequests; it declares only the form and a header
 * label that ASP.NET binds by markup ID.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;
using PrireNor.UI.WFBase;
using PrireNor.UI.Admin;
using PrireNor.VisualDev;
using PrireNor.Widgets.System.Xml;
using PrireNor.Common.System.Xml;

namespace PrivaTo.App.Admin
{
	/// <summary>
	/// Summary description for UserPendingRequests.
	/// </summary>
	public class UserPendingRequests : PrireNor.UI.WFBiz.CUserPendingRequests
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected CLabel lblHeader;		
	}
}
