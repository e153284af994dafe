using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;

namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Summary description for PolicyItemComponents .aspx.
	/// </summary>
    public class PolicyItemComponents : PrireNor.UI.BusinessPolicies.Control.CPolicyItemComponents
	{
		
	}
}
