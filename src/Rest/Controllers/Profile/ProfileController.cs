/*
 * Exposes HTTP endpoints under rest/Profile for listing profile types, searching profiles, adding
 * and removing users in a profile, and listing organizations. Each action reads the caller's
 * credential from the current HttpContext, and most hand it, together with the running action
 * method, to the authorization facade before doing any work. The profile facade does the actual
 * lookups and changes, and the controller only wraps its results in JSON content. The three
 * organization endpoints for general, admin and reassignment use share the same facade call and
 * differ only in their authorization attributes and checks.
 */
#region Using Directives
using System;

using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;

using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.ProfileHandler.Facade;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;

using PrivaTo.Rest.Controllers.ControllerUtil.Content;

using Serializer = PrivaTo.Rest.Controllers.ControllerUtil.Serializer;
using PrireNor.EntityManager.Util;
using Prirenor.Metadata;

#endregion

namespace PrivaTo.Rest.Controllers.Profile
{
    using Prirenor.Settings;
    
    /// <summary>
    /// Both attributes sit on the class, so every action here accepts either a signed-in user or an
    /// OAuth2 caller before any per-action page check runs.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Profile")]
    public class ProfileController : ApiController
    {
        /// <summary>
        /// All three dependencies come in through the constructor and are never reassigned
        /// afterwards.
        /// </summary>
        private IProfileHandlerFacade _businessFacade;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// Constructor para inyección de dependencias
        /// </summary>
        /// <param name="businessFacade">The business facade.</param>
        /// <param name="authenticationService">The authentication service.</param>
        /// <param name="authorizationFacade">The authorization facade.</param>
        public ProfileController(IProfileHandlerFacade businessFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// Adds the user to profile.
        /// </summary>
        /// <param name="type">The profile type.</param>
        /// <param name="guidUser">The guid user.</param>
        /// <param name="guid">The guid profile.</param>
        /// <returns></returns>
        [AuthorizedPages(AuthorizationPages.Rest_Form_BackEndAndWorkportal)]
        [Route("{type}/{guid:guid}/User/{guidUser:guid}")]
        [HttpPut]
        public JsonContent AddUserToProfile(string type, Guid guidUser, Guid guid)
        {
            // The credential must be read before the authorization call, because the same object
            // is passed on to the facade.
            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            // GetCurrentMethod returns this action's MethodInfo, which ties the page check to this
            // action; a failed check is expected to stop the request before the facade is called.
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The profile is identified by a Guid from the route, and the user Guid is turned into
            // the internal user id before the facade is called.
            var result = this._businessFacade.AddUserToProfile(type, credential?.UserId ?? 1, PrirenorIdUtil.GetUser(guidUser).Value, guid);

            // The facade's return value is serialized under the "added" key.
            return new JsonContent(Serializer.SerializeValue("added", result));
        }

        /// <summary>
        /// Searches for profiles.
        /// </summary>
        /// <param name="name">The profile name.</param>
        /// <param name="type">The profile type.</param>
        /// <param name="orgId">Organization to filter</param>
        /// <returns></returns>
        [AuthorizedPages(AuthorizationPages.Rest_Form_BackEndAndWorkportal)]
        [Route]
        [HttpGet]
        public JsonContent SearchProfileTypes([FromUri]string type, [FromUri]string name = "", [FromUri]string orgId = "")
        {
            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            // Page authorization runs for every profile type except the literal string "11"; for
            // that type, only the class-level authentication applies.
            if (type != "11")
            {
                _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            }
          
            // A null name becomes an empty string, so the facade never gets null for the name,
            // while orgId is passed through as received.
            var result = this._businessFacade.GetProfiles(type, name ?? string.Empty, orgId);
            return new JsonContent(Serializer.Serialize("response", result, true));
        }

        /// <summary>
        /// Gets the profile types.
        /// </summary>
        /// <returns>Available types</returns>
        [AuthorizedPages(AuthorizationPages.Rest_Form_BackEndAndWorkportal)]
        [Route("Types")]
        [HttpGet]
        public JsonContent GetProfileTypes()
        {
            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The types are sorted by DisplayName in ascending order and copied to a list before
            // serialization, so the response order is the same on every call.
            var result = this._businessFacade.GetProfileTypes().OrderBy(t => t.DisplayName).ToList();
            return new JsonContent(Serializer.Serialize("response", result, true));
        }

        /// <summary>
        /// Removes the user from profile.
        /// </summary>
        /// <param name="type">The profile type.</param>
        /// <param name="guidUser">The guid user.</param>
        /// <param name="id">The id profile.</param>
        /// <returns></returns>
        [AuthorizedPages(AuthorizationPages.Rest_Form_BackEndAndWorkportal)]
        [Route("{type}/{id:length(0,50)}/User/{guidUser:guid}")]
        [HttpDelete]
        public JsonContent RemoveUserFromProfile(string type, Guid guidUser, string id)
        {
            // Unlike AddUserToProfile, this route takes the profile id as a string of at most 50
            // characters rather than a Guid, so non-Guid profile ids are accepted here.
            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The user Guid is turned into the internal user id in the same way as when adding a
            // user.
            var result = this._businessFacade.RemoveUserFromProfile(type, credential?.UserId ?? 1, PrirenorIdUtil.GetUser(guidUser).Value, id);

            // The facade's result is serialized under the "removed" key, which mirrors the "added"
            // key in AddUserToProfile.
            return new JsonContent(Serializer.SerializeValue("removed", result));
        }

        /// <summary>
        /// Gets the organizations.
        /// </summary>
        /// <returns>Profile organizations</returns>
        [Route("Organizations")]
        [HttpGet]
        public JsonContent GetOrganizations()
        {
            // This action has no AuthorizedPages attribute and makes no page check, so it relies
            // only on class-level authentication, yet it returns the same GetOrganizations data as
            // the two guarded variants below.
            var allOrgs = this._businessFacade.GetOrganizations();
            return new JsonContent(Serializer.Serialize("response", allOrgs, true));
        }

        /// <summary>
        /// Gets the organizations for admin users (feeds user profile creation).
        /// </summary>
        /// <returns>Profile organizations</returns>
        [AuthorizedPages(AuthorizationPages.Rest_Form_BackEnd, AuthorizationPages.Rest_Form_BackEndAndWorkportal)]
        [Route("OrganizationsForAdminUsers")]
        [HttpGet]
        public JsonContent GetOrganizationsForAdminUsers()
        {
            // This route allows either of two pages, and the explicit check repeats the
            // authorization with the current method, as the other guarded actions do.
            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            var allOrgs = this._businessFacade.GetOrganizations();
            return new JsonContent(Serializer.Serialize("response", allOrgs, true));
        }

        /// <summary>
        /// Gets the organizations for reassigning cases.
        /// </summary>
        /// <returns>Profile organizations</returns>
        [AuthorizedPages(AuthorizationPages.Rest_Form_EditReassignCases)]
        [Route("OrganizationsForReassignCases")]
        [HttpGet]
        public JsonContent GetOrganizationsForReassingCases()
        {
            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            // The data is the same as in GetOrganizationsForAdminUsers; only the required page
            // differs.
            var allOrgs = this._businessFacade.GetOrganizations();
            return new JsonContent(Serializer.Serialize("response", allOrgs, true));
        }

        /// <summary>
        /// Gets the organizations of the current user.
        /// </summary>
        /// <returns>Profile organizations</returns>
        [Route("OrganizationsByUser")]
        [HttpGet]
        public JsonContent GetOrganizationsByUser()
        {
            // The HttpContext is passed straight to the facade, which filters the organizations to
            // the caller without a credential being read here.
            var allOrgs = this._businessFacade.GetOrganizationsByUser(HttpContext.Current);
            return new JsonContent(Serializer.Serialize("response", allOrgs, true));
        }
    }
}
