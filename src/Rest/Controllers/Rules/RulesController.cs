/*
 * Runs a rule, identified by the route id, against an entity, passing the caller's credential
 * loaded from the current HTTP context. The single variant reads form-encoded `entityId` and
 * `surrogateKey` and builds an admin scope through the global service locator. The multiple
 * variant reads JSON and wraps the surrogate key array into a one-element mapping array, which is
 * sent as a serialized string parameter with no scope. Both return whatever the action manager's
 * `ExecuteRule` returns. Parse errors are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using Prirenor.Injection;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.PAL;
using PrireNor.Web.Interfaces.Entities;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.Rules
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Rules")]
    public class RulesController : ApiController
    {
        private readonly IActionManager _actionManager;
        private readonly IAuthenticationService _authenticationService;

        public RulesController(IActionManager actionManager, IAuthenticationService authenticationService)
        {
            _actionManager = actionManager;
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// Executes the rule.
        /// </summary>
        /// <param name="ruleId">The rule identifier.</param>
        /// <param name="formData">The form data.</param>
        /// <returns>Run status</returns>
        [HttpPost]
        [Route("{ruleId:Guid}/Execute")]
        public object ExecuteRule(Guid ruleId, [FromBody] FormDataCollection formData)
        {
            // A missing or malformed `entityId` throws from `Guid.Parse`.
            var entityId = Guid.Parse(formData.Get("entityId"));
            // A missing `surrogateKey` converts to 0 rather than failing, and non-numeric text
            // throws.
            var surrogateKey = Convert.ToInt32(formData.Get("surrogateKey"));
            // The key is boxed to object for the scope manager; the manager is looked up at call
            // time rather than injected.
            IScopeable scope = ServiceLocator.GlobalLazyComponentForLegacyCode<IScopeManager>.Service.createAdminScope(entityId, (object)surrogateKey);
            // No extra parameters are sent; the credential is passed exactly as `LoadCredential`
            // returns it.
            var success = _actionManager.ExecuteRule(ruleId, entityId, new Dictionary<string, string>(), _authenticationService.LoadCredential(HttpContext.Current), scope);
            return success;
        }

        /// <summary>
        /// Executes the rule.
        /// </summary>
        /// <param name="ruleId">The rule identifier.</param>
        /// <param name="formData">The form data.</param>
        /// <returns>Run status.</returns>
        [HttpPost]
        [Route("{ruleId:Guid}/ExecuteMultiple")]
        public object ExecuteRuleMultiple(Guid ruleId, [FromBody] JObject formData)
        {
            // If the `entityId` property is absent, the indexer yields null and `ToString` throws.
            var entityId = Guid.Parse(formData["entityId"].ToString());
            // Re-parsing the token's text requires `surrogateKey` to be a JSON array such as
            // `[1,2]`; a scalar value fails to parse.
            JArray surrogateKey = JArray.Parse(formData["surrogateKey"].ToString());
            // The xpath stays empty, so the mapping carries only the keys; for keys `[1,2]` it is
            // `{"surrogateKey":[1,2],"xpath":""}`.
            var mapping = new JObject
            {
                {"surrogateKey", surrogateKey},
                {  "xpath", "" }
            };
            var parameters = new Dictionary<string, string>()
            {
                {"mapping", new JArray(mapping).ToString()},
                {"entityGuid", entityId.ToString()}
            };

            // A null scope is passed, so the rule works only from the mapping and entityGuid
            // parameters.
            var success = _actionManager.ExecuteRule(ruleId, entityId, parameters, _authenticationService.LoadCredential(HttpContext.Current), null);
            return success;
        }
    }
}
