/*
 * Exposes a POST endpoint at rest/Action/Rule that takes form-encoded fields, runs a rule through
 * the action handler facade for the current credential, and returns the facade's result as JSON
 * content. Access is left to the global authorization filter, whose rules read the
 * user-authenticated and OAuth2 attributes on this class.
 */
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.ActionHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using System;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.Action
{
    [PrireNor.Authentication.CustomAttributes.AllowUserAuthenticatedAttribute]
    [AllowOAuth2Attribute]
    [RoutePrefix("rest/Action")]
    public class ActionRestController : ApiController
    {
        private readonly IActionHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authenticationService;

        public ActionRestController(IActionHandlerFacade businessFacade, IAuthenticationService authenticationService)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
        }

        [HttpPost]
        [Route("Rule")]
        public JsonContent ExecuteRule([FromBody]FormDataCollection formData)
        {
            // All three fields go through WebApiUtil.GetFormValue with the same true flag.
            // surrogateKey is read as an int, and the two guids stay strings rather than being
            // parsed into Guid values.
            int surrogateKey = WebApiUtil.GetFormValue(formData, "surrogateKey", true, 0);
            string guidEntity = WebApiUtil.GetFormValue<string>(formData, "guidEntity", true, null);
            string guidAction = WebApiUtil.GetFormValue<string>(formData, "guidAction", true, null);
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // The credential comes from the current HttpContext, so this must run inside a
            // System.Web-hosted request.
            var result = _businessFacade.ExecuteRule(credential, surrogateKey, guidEntity, guidAction);

            // The result is serialized under the name executed and wrapped in JsonContent, which
            // is returned as the response.
            return new JsonContent(Serializer.SerializeValue("executed", result));
        }
    }
}
