using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PrireNor.UI.WFBiz;

namespace PrivaTo.App.ListaDetalle.Forms
{
	/// <summary>
	/// Browser Processing Page.
	///	Description: This class corresponds to the data caching to the browser.
	/// </summary>
	public class CCaching : CPageFavoritesSearch
	{
		#region Web Form Designer generated code
		/// <summary>
		/// The designer call attaches Page_Load from the base class before base initialisation, so
		/// the inherited load logic runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new EventHandler(Page_Load);
		}
		#endregion
	}
}
