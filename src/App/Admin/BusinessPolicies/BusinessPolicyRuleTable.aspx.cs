/*
 * Rule-table editor page whose behaviour comes from its base class. It declares both the
 * rule-table controls and the if-then controls, plus the shared editor control and four buttons.
 * The markup binds all of them by ID, so each field name must match a control ID there.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;


namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Customized page BusinessPolicyRule .aspx
	/// </summary>
	public class BusinessPolicyRuleTable : PrireNor.UI.BusinessPolicies.CBusinessPolicyRuleTable
	{		
		protected System.Web.UI.HtmlControls.HtmlForm frmPolicyItem;
		protected RuleTableContainer ruleTableContainer;
        protected RuleTableElements ruleTableElements;
        protected IfThenContainer ifThenContainer;
        protected IfThenElements ifThenElements;
		protected MorphEditor morphEditorControls;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton btnReload;
        protected PrireNor.UI.WFBase.CWPHtmlInputButton btnSave;
        protected PrireNor.UI.WFBase.CWPHtmlInputButton btnDiscard;
        protected PrireNor.UI.WFBase.CWPHtmlInputButton btnApply;
    }
}
