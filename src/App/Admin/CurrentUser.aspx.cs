/*
 * Shows the current user's data on top of CAdminCurrentUser. Page_Load binds the data on a first
 * request, or on a postback whose form field isPostBack is true, and then runs the base Page_Load.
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
	/// Summary description for CurrentUser.
	/// </summary>
	public partial class CurrentUser : PrireNor.UI.WFBiz.CAdminCurrentUser
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected PrireNor.UI.WFBase.CLabel Clabel1;
		protected PrireNor.UI.WFBase.CLabel Clabel12;
		protected PrireNor.UI.WFBase.CLabel Clabel2;
		protected PrireNor.UI.WFBase.CLabel Clabel3;

		#region Web Form Designer generated code
		protected override void Page_Load(object sender, System.EventArgs e) 
		{		
			// The form field lets a client post force a rebind as if the page were loading fresh.
			// For example, isPostBack=true rebinds, while a missing value or false does not.
			if((!IsPostBack)|| (GetIsPostBackFormAttrib())){
				this.BindUserData();
			}	
			base.Page_Load(sender, e);
		}
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}

		private bool GetIsPostBackFormAttrib()
		{
			bool isPostBack = false;
			if (!string.IsNullOrEmpty(Request.Form["isPostBack"]))
			{
				// Convert.ToBoolean accepts only true or false in any case, so a value such as "1"
				// throws FormatException.
				isPostBack = Convert.ToBoolean(Request.Form["isPostBack"]);
			}
			return isPostBack;
		}

		#endregion
	}	
}
