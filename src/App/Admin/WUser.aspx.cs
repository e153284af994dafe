/*
 * Page built on CAdminUserControls that declares its form, a label and a next button. Page_Load
 * binds the user data only on a first request, then defers to the base Page_Load.
 */
using System;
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
	/// Summary description for WUser.
	/// </summary>
	public class WUser : PrireNor.UI.WFBiz.CAdminUserControls
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected PrireNor.UI.WFBase.CLabel Clabel1;
		protected PrireNor.UI.WFBase.CButton btnNext;

		#region Web Form Designer generated code
		protected override void Page_Load(object sender, System.EventArgs e) 
		{		
			// Postbacks skip the bind, unlike CurrentUser, which also rebinds when the form sends
			// isPostBack=true.
			if(!IsPostBack){
				this.BindUserData();				
			}	
			base.Page_Load(sender, e);
		}		
		#endregion
	}	
}
