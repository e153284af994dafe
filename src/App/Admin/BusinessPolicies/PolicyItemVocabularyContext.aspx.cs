using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz.WorkPortal;
using PrireNor.Metadata;

namespace PrivaTo.App.Admin.BusinessPolicies
{
	/// <summary>
	/// Summary description for PolicyItemVocabularyContext .aspx.
	/// </summary>
    public class PolicyItemVocabularyContext : PrireNor.UI.BusinessPolicies.Control.CPolicyItemVocabularyContext
	{
		
	}
}
