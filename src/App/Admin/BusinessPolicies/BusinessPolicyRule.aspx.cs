/*
 * Rule editor page with no logic of its own. It declares the form, the if-then container and
 * elements controls, the editor control and the reload and save buttons, which the markup binds to
 * these fields by ID.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;


namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Customized page BusinessPolicyRule .aspx
	/// </summary>
	public class BusinessPolicyRule : PrireNor.UI.BusinessPolicies.CBusinessPolicyRule
	{		
		protected System.Web.UI.HtmlControls.HtmlForm frmPolicyItem;
		protected IfThenContainer ifThenContainer;
		protected IfThenElements ifThenElements;
		protected MorphEditor morphEditorControls;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton btnReloadRule;
        protected PrireNor.UI.WFBase.CWPHtmlInputButton btnSaveRule;
	}
}
