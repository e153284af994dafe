/*
 * Page whose behavior comes entirely from CAdminUser; it only declares its form control.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Admin 
{
	/// <summary>
	///		Summary description for UserSendPwd.
	/// </summary>
    public class UserSendPwd : PrireNor.UI.WFBiz.CAdminUser
	{
        protected System.Web.UI.HtmlControls.HtmlForm form1;
	}
}
