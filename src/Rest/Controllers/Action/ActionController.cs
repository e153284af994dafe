/*
 * Exposes a POST endpoint at api/Action/Execute. It reads an action id, an entity id and a mapping
 * from a JSON body, runs the action through the action manager with the caller's loaded
 * credential, and returns the manager's result as 200 OK.
 */
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Entities.Model;
using PrivaTo.Rest.Controllers.Action.Model;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.Action
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Action")]
    public class ActionController : ApiController
    {
        private readonly IActionManager _actionManager;
        private readonly IAuthenticationService _authenticationService;

        public ActionController(IActionManager actionManager, IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
            _actionManager = actionManager;
        }

        [HttpPost]
        [Route("Execute")]
        public IHttpActionResult Post([FromBody] JObject parameters)
        {
            // ToObject maps the JSON properties onto ActionParameters. Absent Guid fields become
            // Guid.Empty, and an absent Mapping becomes null.
            var restParameters = parameters.ToObject<ActionParameters>();            
            var response = _actionManager.Execute(restParameters.ActionGuid, restParameters.GuidEntity,
                                                    restParameters.Mapping, _authenticationService.LoadCredential(HttpContext.Current));
            return Ok(response);
        }
    }
}
