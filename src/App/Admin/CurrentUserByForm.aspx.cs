using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.UI.WFBase.Form;
using PrireNor.UI.WFBase.SmartForm;
using PrireNor.UI.Admin;
using PrireNor.VisualDev;
using PrireNor.Interop.WindowsDialogs;
using PrireNor.Widgets.System.Xml;
using PrireNor.Common.System.Xml;

namespace PrivaTo.App.Admin
{
	/// <summary>
	/// Summary description for CurrentUserByForm.
	/// </summary>
	public class CurrentUserByForm : PrireNor.UI.WFBiz.CAdminCurrentUserByForm
	{
		protected System.Web.UI.HtmlControls.HtmlGenericControl SpanHeader;

		#region Web Form Designer generated code
		/// <summary>
		/// The header is set before the form renders, so the rendered form sits under the header.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			SpanHeader.InnerHtml = this.GetHeader();
			this.RenderUserForm();
		}

		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
