using System;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;
using Prirenor.Metadata;


namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Summary description for BusinessPolicyRule .aspx.
	/// </summary>
	public class BusinessPolicyPrecondition : PrireNor.UI.BusinessPolicies.CBusinessPolicyPrecondition
	{		
		/// <summary>
		/// These fields are bound by name to controls declared in the precondition page markup.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlForm frmPolicyItem;
		protected IfThenContainer ifThenContainer;
		protected IfThenElements ifThenElements;
		protected MorphEditor morphEditorControls;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton btnReloadPrecondition;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton btnSavePrecondition;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Only users authorized for the business rules designer may use this page.
			this.CheckUserAuthorization(AuthorizationPages.BusinessRulesDesigner);
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The designer setup runs before the base class initializes.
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
