/*
 * Page class with no logic of its own: its behaviour comes from the selector base class. The
 * protected fields let ASP.NET bind the markup's labels and buttons to this page by matching their
 * IDs.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;


namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Summary description for BusinessPoliciesSelector .aspx.
	/// </summary>
	public class BusinessPoliciesSelector : PrireNor.UI.BusinessPolicies.CBusinessPoliciesSelector
	{
        protected PrireNor.UI.WFBase.CLabel lblDocumentation;
        protected PrireNor.UI.WFBase.CLabel lblRTFLink;
        protected PrireNor.UI.WFBase.CLabel lblAttachmentLink;
        protected PrireNor.UI.WFBase.CWPHtmlInputButton btnBack;
        protected PrireNor.UI.WFBase.CLabel lblEditDefinition;
        protected PrireNor.UI.WFBase.CLabel lblEditDefinitionDescription;
        /// <summary>
        /// A field is only filled if the markup holds a server control with the same ID and a
        /// compatible type, so renaming either side breaks the binding.
        /// </summary>
        protected PrireNor.UI.WFBase.CWPHtmlInputButton btnCancel;
		protected PrireNor.UI.WFBase.CWPHtmlInputButton btnUpdate;
        protected PrireNor.UI.WFBase.CLabel lblAddPrecondition;
		protected PrireNor.UI.WFBase.CLabel lblAddPolicyRule;
        protected PrireNor.UI.WFBase.CLabel lblAddDecisionTable;
        protected PrireNor.UI.WFBase.CLabel lblAddRuleGroup;
    }
}
