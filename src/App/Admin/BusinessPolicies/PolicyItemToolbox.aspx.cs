using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;

namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Summary description for PolicyItemToolbox .aspx.
	/// </summary>
    public class PolicyItemToolbox : PrireNor.UI.BusinessPolicies.Control.CPolicyItemToolbox
	{
		
	}
}
