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

namespace PrivaTo.App.WorkPortal
{
	/// <summary>
	/// WorkPortal Configuration Page.
	///	Description: This class corresponds to Folder Process filtering.
	/// </summary>
	public class FolderProcessFilter : CWPQueryProcessFilter
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.DropDownList Attributes;
		protected System.Web.UI.WebControls.PlaceHolder PlaceHolderValues;
		protected System.Web.UI.WebControls.LinkButton btnAddNewValue;

		/// <summary>
		/// Adds the filter attributes in a fixed order. Page_Load removes items by position, so the
		/// first two must stay Process then Category.
		/// </summary>
		private void CreateLocControls()
		{
			Attributes.Items.Add(new ListItem(CResourceManager.RM.GetString("WPSmartFoldersFilterConfigProcess"), "IDWFCLASS"));
			Attributes.Items.Add(new ListItem(CResourceManager.RM.GetString("WPSmartFoldersFilterConfigCategory"), "IDCATEGORY"));
			Attributes.Items.Add(new ListItem(CResourceManager.RM.GetString("WPSmartFoldersFilterConfigCreatorLoginName"), "CREATORLOGINNAME"));
			Attributes.Items.Add(new ListItem(CResourceManager.RM.GetString("WPSmartFoldersFilterConfigTaskState"), "TASKSTATE"));
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				// Items are added only on the first request; view state restores them on postback.
				this.CreateLocControls();
			}

			this.LoadData();

			if (!IsPostBack)
			{
				// When idApplication is -1, the first two entries are removed. After the first
				// RemoveAt, Category moves to index 0, so the pair drops Process and Category.
				if (this.idApplication == -1)
				{
					Attributes.Items.RemoveAt(0);
					Attributes.Items.RemoveAt(0);
				}
			}

			// ProcessButton runs after LoadData and after the item list is final.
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
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			this.Attributes.SelectedIndexChanged += new System.EventHandler(this.ListInternal_SelectedIndexChanged);
			this.btnAddNewValue.Click += new System.EventHandler(this.btnAddNewValue_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Changing the attribute discards values entered for the previous attribute and resets the
		/// count of value controls to zero.
		/// </summary>
		protected void ListInternal_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.oValues.Clear();
			this.NumberOfControls = 0;
		}			
	}
}
