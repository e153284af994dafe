using System;
using System.Web.UI;
using PrireNor.UI.Analysis.DataAnalyzer;
using PrireNor.UI.WFBiz;
using PrireNor.Util;
using Prirenor.Metadata;

namespace PrivaTo.App.GraphicAnalysis
{
	/// <summary>
	/// Page in charge of generating the analysis chart in wizard mode.
	/// </summary>
	public partial class GraphicalAnalysisWizard : CDataAnalyzerControl
	{
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			// InitializeComponent is not called here, so Load wiring depends on the base class
			// invoking the overridden method.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Method Load

		protected override void Page_Load(object sender, System.EventArgs e)
		{
			//Check whether the current user is authorized to view this page
			CheckUserAuthorization(new[] { AuthorizationPages.Analysis_Design });

			string cubeDiagram = "";
			// An empty diagram string is passed; extraction relies on the base control's own
			// state.
			ExtractAllData(cubeDiagram);
		}
		#endregion
	}
}
