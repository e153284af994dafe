using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace PrivaTo.App.Admin
{
	/// <summary>
	/// Summary description for UsersActivity.
	/// </summary>
	public class UsersActivity : PrireNor.UI.WFBiz.CUsersActivity
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		/// <summary>
		/// Uses the base class InitializeComponent, because this class declares none.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			base.InitializeComponent();
			base.OnInit(e);
		}
	}
}
