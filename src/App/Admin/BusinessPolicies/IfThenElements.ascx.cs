using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PrireNor.UI.WFBase;
using PrireNor.Metadata.BPS;

namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	///		Summary description for IfThenElements.
	/// </summary>
	public class IfThenElements : System.Web.UI.UserControl
	{
		/// <summary>
		/// These labels are bound by name to the control's markup.
		/// </summary>
		protected PrireNor.UI.WFBase.CLabel lblAddCondition;
		protected PrireNor.UI.WFBase.CLabel lblAddExecutionStatement;

		/// <summary>
		/// Nothing runs on load. The control only carries markup labels.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}


		protected override void OnInit(EventArgs e)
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
		}
	}
}
