/*
 * Lists the actions available on one entity instance, identified by entity GUID and surrogate key,
 * for the caller's credential loaded from the current HTTP context. When idCase is supplied, the
 * case-specific GetActions overload is used. Both branches project every action into the same
 * anonymous shape and unescape \" sequences in the display name and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Defs;
using PrireNor.EntityManager;
using PrireNor.Web.Interfaces.Entities;

namespace PrivaTo.Rest.Controllers.Entity
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Entities")]
    public class ActionNewController : ApiController
    {
        private readonly IActionManager _actionManager;
        private readonly PrireNor.Authentication.Service.IAuthenticationService _authenticationService;

        public ActionNewController(IActionManager actionManager, PrireNor.Authentication.Service.IAuthenticationService authenticationService)
        {
            _actionManager = actionManager;
            _authenticationService = authenticationService;
        }

 /// <summary>
 /// There is no verb attribute here, so Web API's naming convention maps this method, whose name
 /// starts with "Get", to HTTP GET.
 /// </summary>
 [Route("{entityId:guid}/{surrogateKey:int}/actions")]
public IEnumerable<object> GetEntityActions(Guid entityId, int surrogateKey, [FromUri] int? idCase = null)
{
    ICredential credential = this._authenticationService.LoadCredential(HttpContext.Current);
    // The case id selects the overload that also takes a case and a trailing null argument;
    // without it the plain overload is called.
    if (idCase.HasValue)
    {
        // The query is deferred and runs when the result is serialized. Replace turns a
        // backslash-quote pair into a plain quote, so Say \"hi\" becomes Say "hi". A null
        // DisplayName or Description therefore throws during serialization.
        return from p in this._actionManager.GetActions(entityId, (long) surrogateKey, credential, idCase.Value, null) select new { 
            id = p.Id,
            @catalog = p.CatalogName,
            display = p.DisplayName.Replace("\\\"", "\""),
            type = p.Action.Type.ToString(),
            reference = p.Action.Reference,
            multiplicity = p.Multiplicity,
            description = p.Description.Replace("\\\"", "\""),
            formReadOnly = p.FormReadOnly,
            showConfirmation = p.ShowConfirmation
        };
    }
    // The surrogate key is widened from int to long to match the manager's signature.
    return from p in this._actionManager.GetActions(entityId, (long) surrogateKey, credential) select new { 
        id = p.Id,
        @catalog = p.CatalogName,
        display = p.DisplayName.Replace("\\\"", "\""),
        type = p.Action.Type.ToString(),
        reference = p.Action.Reference,
        multiplicity = p.Multiplicity,
        description = p.Description.Replace("\\\"", "\""),
        formReadOnly = p.FormReadOnly,
        showConfirmation = p.ShowConfirmation
    };
}
    }
}
