/*
 * Decision-table editor page whose behaviour all comes from its base class. It declares the form,
 * the container, elements and editor user controls and the reload and save buttons, which the
 * markup binds by ID.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;


namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Customized page BusinessPolicyRule .aspx
	/// </summary>
	public class BusinessDecisionTable : PrireNor.UI.BusinessPolicies.CBusinessDecisionTable
	{
		protected System.Web.UI.HtmlControls.HtmlForm frmPolicyItem;
		protected DecisionTableContainer decisionTableContainer;
        protected DecisionTableElements  decisionTableElements;
        protected MorphEditor morphEditorControls;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton btnReloadRule;
        protected PrireNor.UI.WFBase.CWPHtmlInputButton btnSaveRule;
    }
}
