using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Util;

namespace PrivaTo.App.WorkPortal
{
	/// <summary>
	/// WorkPortal Configuration Page.
	///	Description: This class corresponds to Folder Business filtering.
	/// </summary>
	public class FolderBusinessFilter : CWPQueryBusinessFilter
	{
		protected System.Web.UI.WebControls.TextBox txtButton;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.DropDownList Attributes;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderValues;
		protected System.Web.UI.WebControls.LinkButton btnAddNewValue;

		/// <summary>
		/// The button text is HTML-encoded because the localized resource string is written into
		/// markup.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			btnAddNewValue.Text = HttpUtility.HtmlEncode(CResourceManager.RM.GetString("WPSmartFoldersFilterConfigAddAnotherValue"));
			if (!IsPostBack)
			{
				// Dictionary data is loaded only on the first request; postbacks keep the choices
				// already made.
				this.LoadDictionaryData();
			}
		
			// LoadData runs on every request, including postbacks, and must come before
			// ProcessButton.
			this.LoadData();
			this.ProcessButton();			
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
			// Designer handlers are attached before the base initialisation runs.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			this.btnAddNewValue.Click += new System.EventHandler(this.btnAddNewValue_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
