using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using PrireNor.UI.WFBase;

namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	///		Summary description for MorphEditor.
	/// </summary>
	public class MorphEditor : System.Web.UI.UserControl
	{
		/// <summary>
		/// These labels are bound by name to the true and false constant labels in the markup.
		/// </summary>
		protected PrireNor.UI.WFBase.CLabel lblConstantTrue;
		protected PrireNor.UI.WFBase.CLabel lblConstantFalse;		

		/// <summary>
		/// Nothing runs on load. The editor's behaviour lives in its markup.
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
