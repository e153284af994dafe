/*
 * Binds the locked-account page's form and labels to fields. All logic comes from the inherited
 * CLockedAccount.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.Login;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Inicio
{
	public class LockedAccount : CLockedAccount
	{
		protected System.Web.UI.HtmlControls.HtmlForm frmUnlockAccountPassword;
		protected PrireNor.UI.WFBase.CLabel CLabel1;
		protected System.Web.UI.WebControls.Label Label1;		
	}
}
