using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.Upload
{
	public class FormaUpload : CUpload
	{
		protected System.Web.UI.HtmlControls.HtmlForm frmUpload;
		protected System.Web.UI.WebControls.TextBox txtUpload;

		// Page load event
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The localized label is assigned as inner HTML, so markup in the resource string is
			// rendered.
			this.spnFileUploadLabel.InnerHtml = CResourceManager.RM.GetString("AppFormaUpload_UploadFile");
			
			// Hide txtUpload control
			txtUpload.Style.Add("visibility", "hidden");
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Raises OnInit event.
		/// </summary>
		/// <param name="e">Event handling param.</param>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
			// The Load handler is attached before base initialisation.
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
