/*
 * Checks the user session, then writes the loader's element tree for the HTML-encoded nodeType and
 * nodeId query values to the response and flushes it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using PrireNor.UI.BusinessPolicies;
using PrireNor.Authentication.Service;
using Prirenor.Injection;

namespace PrivaTo
{
	public class BusinessPoliciesLoader : Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
	        ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service.WriteRedirectIfUserSessionIsInvalid(Context);

			var oManager = new CBusinessPoliciesLoader();
			// A missing nodeType or nodeId query value makes ToString throw NullReferenceException
			// before anything is written.
			Response.Output.Write(oManager.GetElementTree(HttpUtility.HtmlEncode(Request.QueryString["nodeType"].ToString()),HttpUtility.HtmlEncode(Request.QueryString["nodeId"].ToString())));
			Response.Flush();
		}
	}
}
