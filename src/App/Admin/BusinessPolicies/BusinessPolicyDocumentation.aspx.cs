/*
 * Documentation page whose behaviour comes from its base class; it declares only the form that the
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
	public class BusinessPolicyDocumentation : PrireNor.UI.BusinessPolicies.CBusinessPolicyDocumentation
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
	}
}
