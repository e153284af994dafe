/*
 * Serves the signed-in user's authorization data over REST. Each endpoint except the
 * user-preference one first resolves the current credential from the HTTP context through the
 * authentication service, then hands it to the authorization facade. The menu endpoint also sets
 * the credential's canViewReportsAdhoc flag from the live-processes manager before it asks the
 * facade for menu permissions. Serialize flattens the menu result into a permissions array. The
 * case-creation and user-preference endpoints return the facade's objects directly.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using PrivaTo.Rest.Controllers.AdhocProcesses;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Authentication.Service;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Model.Response;
using Prirenor.UtilCommon.JSON;

namespace PrivaTo.Rest.Controllers.Authorization
{
    [RoutePrefix("rest/Authorization")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class AuthorizationRestController : ApiController
    {
        private readonly IAuthorizationHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly LiveProcessesRestManager _adhocProcessRestManager;
        public AuthorizationRestController(
            IAuthorizationHandlerFacade businessFacade,
            IAuthenticationService authenticationService,
            LiveProcessesRestManager adhocProcessRestManager
            )
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _adhocProcessRestManager = adhocProcessRestManager;
        }

        [HttpGet, Route("MenuAuthorization")]
        public JsonContent GetMenuAuthorization()
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // The flag is written onto the credential object itself, so it is already set when
            // that same object is passed to GetAllMenuAuthorization on the next call.
            currentCredential.canViewReportsAdhoc = _adhocProcessRestManager.CanUserAllowedToGenerateReports(currentCredential);

            var menuAuth = _businessFacade.GetAllMenuAuthorization(currentCredential);

            return new JsonContent(Serialize(menuAuth));
        }

        /// <summary>
        /// Builds {"permissions": [...]}, where each entry is a one-key object that maps a page
        /// name to an array of its subpage names. For example, a Page "Admin" with SubPages "Users"
        /// and "Roles" becomes {"Admin":["Users","Roles"]}. An option with a null Page is skipped,
        /// and a null SubPages list gives an empty array.
        /// </summary>
        private JSONObject Serialize(List<MenuList> menuAuth)
        {
            var json = new JSONObject();
            var permissions = new JSONArray();
            foreach (var option in menuAuth)
            {
                if (option.Page != null)
                {
                    var item = new JSONObject();
                    var pages = new JSONArray();
                    if (option.SubPages != null)
                    {
                        foreach (var p in option.SubPages)
                        {
                            pages.put(p.Page);
                        }
                    }

                    item.put(option.Page, pages);
                    permissions.put(item);
                }
            }
            json.put("permissions", permissions);
            return json;
        }

        [HttpGet, Route("Processes/{idWfClass}/IsCaseCreationAuthorized")]
        public PermissionResponseInfo IsCaseCreationAuthorized(int idWfClass)
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            var result = _businessFacade.IsCaseCreationAuthorized(currentCredential, idWfClass);
            return result;
        }

        [HttpGet, Route("UserPreferenceForm")]
        public Dictionary<string, object> UserPreferenceForm()
        {
            return _businessFacade.UserPreferencesByForm();
        }
    }
}
