/*
 * Page holding a policy item's property form, with all behaviour inherited from its base class.
 */
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;

namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Summary description for PolicyItemProperties .aspx.
	/// </summary>
    public class PolicyItemProperties : PrireNor.UI.BusinessPolicies.Control.CPolicyItemProperties
    {
        /// <summary>
        /// These labels are bound by ID from the markup, one for each property caption shown: name,
        /// display name, description, priority, enabled and enabled range.
        /// </summary>
        protected PrireNor.UI.WFBase.CLabel lblName;
        protected PrireNor.UI.WFBase.CLabel lblDisplayName;
        protected PrireNor.UI.WFBase.CLabel lblDescription;
        protected PrireNor.UI.WFBase.CLabel lblPriority;
        protected PrireNor.UI.WFBase.CLabel lblEnabled;
        protected PrireNor.UI.WFBase.CLabel lblEnabledFrom;
        protected PrireNor.UI.WFBase.CLabel lblEnabledTo;		
	}
}
