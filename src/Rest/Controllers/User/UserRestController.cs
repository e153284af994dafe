/*
 * Exposes user-related HTTP endpoints under "rest/Users" through one ASP.NET Web API controller.
 * Most actions follow the same path: read query or form values, resolve the caller's credential,
 * validate page or object authorization, delegate to the injected user handler facade, and wrap
 * the result in a JSON, Excel or binary content object built by the serializer. The two private
 * SearchUsersCommon overloads hold the shared search logic, so many routes differ only in the
 * authorization page they check and their default filter flags. The controller keeps no state
 * between requests beyond its injected collaborators; the current request is always reached
 * through HttpContext.Current.
 */
namespace PrivaTo.Rest.Controllers.User
{
    #region using

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Web;
    using System.Web.Http;

    using PrireNor.Authentication;
    using PrireNor.Authentication.CustomAttributes;
    using PrireNor.Authentication.Model;
    using PrireNor.Authentication.Service;
    using PrireNor.Cache;
    using PrireNor.Cache.Cache;
    using PrireNor.Defs;
    using PrireNor.Defs.AppDomains.Interfaces;
    using PrireNor.OAuth2.CustomAttributes;
    using PrireNor.Web.Interfaces.Services;
    using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
    using PrireNor.Web.Services.Rest.UserHandler.Facade;
    using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
    using PrireNor.Web.Services.Rest.UserHandler.Serializer;
    using PrivaTo.Rest.Controllers.ControllerUtil.Content;

    using Prirenor.DA;
    using Prirenor.Injection;
    using Prirenor.Interfaces.AuthLog;
    using Prirenor.Metadata;
    using Prirenor.Metadata.Authorization;

    using PrireNor.Web.Interfaces.User.Model;
    using Prirenor.Web.RestServices.Framework.ValueObjects;
    using PrireNor.Defs.DTO;
    using PrireNor.Defs.BAEnvironment;
    using System.Web.Http.Results;
    using PrireNor.Defs.Authentication;
    using PrireNor.Defs.Authorization;
    using PrireNor.Organization.Users;

    using LanguageExt;

    using Newtonsoft.Json;

    using PrireNor.Authorization.Services;
    using ControllerUtil;



    #endregion

    /// <summary>
    /// controller for Smart Studio Users
    /// 
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Users")]
    public class UserRestController : ApiController
    {
        #region Attributes
        /// <summary>
        /// Facade behind most endpoints: current-user lookup, login, search, assignment, pictures,
        /// authentication info and mass deletion all delegate to it. The controller mainly parses
        /// input, checks access and serializes what this returns.
        /// </summary>
        private readonly IUserHandlerFacade _businessFacade;
        /// <summary>
        /// Supplies the caller's credential for authorization checks (GetCurrentCredential or
        /// LoadCredential). It also resolves a userIdentity string to domain and user name, and
        /// issues the XSRF token added to the current-user response.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Turns value objects and lists into JSON objects that JsonContent wraps. Endpoints that
        /// return a single flag use the static Serializer.SerializeValue instead.
        /// </summary>
        private readonly IJsonUserHandlerSerializer _serializer;
        private CConfiguration _db;
        /// <summary>
        /// Used only by the properties template download, which returns its workbook content
        /// unchanged.
        /// </summary>
        private readonly IUserPropertiesService _userPropertiesManager;
        /// <summary>
        /// Backs the personal information report download and deletion routes, which both take the
        /// credential from LoadCredential.
        /// </summary>
        private readonly PrireNor.Web.Interfaces.PersonalInformation.IPersonalInformationFacade _personalInformationFacade;
        /// <summary>
        /// Performs the page, object and user-enumeration authorization checks that most actions
        /// run before doing any work.
        /// </summary>
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        /// <summary>
        /// Consulted only by MassUserDeletion to refuse the operation in a production environment.
        /// </summary>
        private readonly IBusinessEnvironmentService _businessEnvironmentService;
        /// <summary>
        /// Written to only when a GUID in a picture request cannot be parsed; the error text
        /// includes the raw input and the stack trace.
        /// </summary>
        private readonly Prirenor.UtilCommon.Logger.EventLogCore.IEventLogService _eventLogService;
        #endregion

        #region Constructor

        /// <summary>
        /// Every collaborator arrives through constructor injection and is stored as given, so the
        /// dependency container must be able to supply all nine, including the concrete
        /// CConfiguration.
        /// </summary>
        public UserRestController(IUserHandlerFacade businessFacade, IAuthenticationService authenticationService, IJsonUserHandlerSerializer serializer, CConfiguration db, IUserPropertiesService userPropertiesManager, PrireNor.Web.Interfaces.PersonalInformation.IPersonalInformationFacade personalInformationFacade, IAuthorizationHandlerFacade authorizationFacade, IBusinessEnvironmentService businessEnvironmentService, Prirenor.UtilCommon.Logger.EventLogCore.IEventLogService eventLogService)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _serializer = serializer;
            _db = db;
            _userPropertiesManager = userPropertiesManager;
            _personalInformationFacade = personalInformationFacade;
            _authorizationFacade = authorizationFacade;
            _businessEnvironmentService = businessEnvironmentService;
            _eventLogService = eventLogService;
        }


        #endregion

        /// <summary>
        /// Get information about the current user 
        /// </summary>
        [HttpGet]
        [Obsolete("GetCurrentUser by ids is deprecated, please use GetCurrentUserGuid instead.")]
        [Route("CurrentUser")]
        public JsonContent GetCurrentUser()
        {
            // Resolves the user purely from the current HTTP context, with no cookie cross-check.
            // The false flag passed to Serialize differs from the true that GetCurrentUserGuid
            // uses.
            UserVO result = _businessFacade.GetCurrentUser(HttpContext.Current);
            return new JsonContent(_serializer.Serialize(result, false));
        }

        /// <summary>
        /// Rejects a looked-up user that does not match the user recorded in the "loginOptions"
        /// cookie, throwing 401 through HttpResponseException. When the cookie is absent the method
        /// returns without checking anything.
        /// </summary>
        private void ValidateRequestUser(UserVO result)
        {
            // The cookie collection and the "loginOptions" cookie are both null-checked before
            // their values are read.
            HttpCookieCollection loginOptionsCookies = HttpContext.Current.Request.Cookies;
            if (loginOptionsCookies != null && loginOptionsCookies["loginOptions"] != null)
            {
                // The cookie holds two sub-values, "userName" and "domain"; both are compared
                // against the resolved user below.
                string cookieUserName = loginOptionsCookies["loginOptions"].Values["userName"];
                string cookieDomain = loginOptionsCookies["loginOptions"].Values["domain"];
                // Strips a mail-style suffix from the cookie name only when the stored user name
                // has none. For example, cookie "user1@dom" against stored "user1" becomes
                // "user1", while against stored "user1@dom" it is left unchanged.
                if (cookieUserName.Contains("@") && !result.UserName.Contains("@"))
                    cookieUserName = cookieUserName.Substring(0, cookieUserName.IndexOf("@"));

                // Both comparisons lower-case each side, so "User1"/"DOM" matches "user1"/"dom"; a
                // mismatch in either the name or the domain rejects the request.
                if (result.UserName.ToLower() != cookieUserName.ToLower() ||
                    result.Domain.ToLower() != cookieDomain.ToLower())
                {
                    // Throwing HttpResponseException lets Web API turn this into a 401 response
                    // instead of returning the JSON body.
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                }
            }
        }

        /// <summary>
        /// Get information about the current user using userIdentity parameter to search the current user
        /// </summary>
        [HttpGet]
        [Route("CurrentUserGuid")]
        public JsonContent GetCurrentUserGuid(string userIdentity = null)
        {
            // Stays null when no user can be resolved, which later yields an empty anonymous
            // UserVO rather than an error.
            UserVO result = null;
            string XSRFToken;

            // With no identity supplied, the user comes from the HTTP context and the cookie check
            // below is skipped entirely.
            if (string.IsNullOrEmpty(userIdentity))
            {
                result = _businessFacade.GetCurrentUser(HttpContext.Current);
            }
            else
            {
                // Turns the opaque identity string into a credential carrying domain and user
                // name; a null result leaves the response anonymous.
                ICredential credentialsFromUserIdentity = _authenticationService.GetDomainAndUsernameByUserIdentity(userIdentity);

                if (credentialsFromUserIdentity != null)
                {
                    // The "as" cast yields null if the returned credential is not a CCredential,
                    // and that null is what the facade receives.
                    result = _businessFacade.GetCurrentUser(credentialsFromUserIdentity as CCredential, HttpContext.Current);
                }

                // The cookie cross-check runs only on the identity path and only when a user was
                // found, so a mismatch throws 401 instead of leaking another user's data.
                if (result != null)
                {
                    ValidateRequestUser(result);
                }
            }

            // Create anynymous user
            if (result == null)
            {
                // An empty UserVO serializes as the anonymous user, so callers always get an
                // object and an XSRF token even when nobody is resolved.
                result = new UserVO();
            }

            // Serializing with the true flag matches the GUID-based variant of this endpoint; the
            // JSON object stays mutable so the token can be added next.
            Prirenor.UtilCommon.JSON.JSONObject json = _serializer.Serialize(result, true);

            // The token is fetched after the user JSON is built and stored under the key
            // "XSRFToken" on the same object, so the client receives both in one response.
            XSRFToken = _authenticationService.GetXSRFToken(HttpContext.Current);
            json.put("XSRFToken", XSRFToken);

            return new JsonContent(json);
        }

        /// <summary>
        /// Authenticates the user with the given credentials
        /// </summary>
        [AllowAnonymous] // This action is anonymous since user is about to login
        [HttpPost]
        [Route("UserAuthentication")]
        public JsonContent AuthenticateUser([FromBody] FormDataCollection formData)
        {
            // The null-conditional calls mean a missing form body gives null for all three values
            // instead of throwing; the facade then receives the nulls.
            string userName = formData?.Get("userName");
            string password = formData?.Get("password");
            string domain = formData?.Get("domain");
            // Login always uses LoginOptions.AlwaysAsk, whatever the client sends; domain comes
            // before userName in this call.
            UserVO result = _businessFacade.AuthenticateUser(
                domain,
                userName,
                password,
                LoginOptions.AlwaysAsk,
                HttpContext.Current);

            // The user object serializes itself here through ToJson rather than through the
            // injected serializer used elsewhere.
            return new JsonContent(result.ToJson());
        }

        /// <summary>
        /// Searches for organizational information about roles, positions, locations,skills
        /// </summary>
        /// <remarks>
        /// Used in Userselector.js for PermissionEditor.js for Studio Tool
        /// It get the organizational information without enumeration (To be used with Permissions editor)
        /// </remarks>
        ///  objectType: kind of organizational information to be search role, position, location, skill
        [HttpGet]
        [Route("OrganizationInfo")]
        public JsonContent OrganizationInfo(string objectType)
        {
            // objectType picks which organizational list is returned (role, position, location,
            // skill); the list is wrapped under the key "response".
            List<KeyValueVO> organizationData = _businessFacade.GetOrganizationData(objectType);

            return new JsonContent(_serializer.Serialize("response", organizationData));
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route]
        public JsonContent SearchUsers(
            string userName = "",
            string fullName = "",
            string domain = "",
            string roles = "",
            string skills = "",
            string locations = "")
        {

            // Every protected action repeats this pair of calls. GetCurrentMethod must run inside
            // the action itself, because moving it into a helper would pass the helper's method
            // instead.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Binds to the six-string overload, which reads roles, skills and locations as JSON
            // arrays of integers.
            return SearchUsersCommon(userName, fullName, domain, roles, skills, locations);
        }

        /// <summary>
        /// Search all users to be shared and remove previous shared query to them
        /// </summary>
        [HttpGet]
        [Route("searchUsersForOauth")]
        public IHttpActionResult SearchUsersForOAuth(string userName = "")
        {
            // Unlike the attribute-based actions, this route checks Execute permission on the
            // OAuthProvider object type and answers 401 through Unauthorized() when it is not
            // accepted.
            if (!IsPermissionGranted(AuthorizationPages.ResourcesUsers, AuthorizationObjectType.OAuthProvider))
            {
                return Unauthorized();
            }
            // The facade result is wrapped in an anonymous object so the JSON body carries it
            // under "id"; Ok() lets Web API content negotiation serialize it.
            var resultAc = new { id = _businessFacade.GetUsersForOAuth(userName) };

            return Ok(resultAc);
        }
        /// <summary>
        /// Search all users to be shared and remove previous shared query to them
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.CasesQueries)]
        [Route("searchsharequery")]
        public JsonContent SearchUsersShareQuery(
            string userName = "",
            string fullName = "",
            string domain = "",
            string roles = "",
            string skills = "",
            string locations = ""
            )
        {

            // Same search as SearchUsers, but gated by the CasesQueries page instead of
            // ResourcesUsers.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            return SearchUsersCommon(userName, fullName, domain, roles, skills, locations);
        }

        /// <summary>
        /// Filter-based search. roles, skills and locations are JSON array strings of integer ids,
        /// while userName, fullName and domain pass through to UserParameters unchanged.
        /// </summary>
        private JsonContent SearchUsersCommon(
            string userName = "",
            string fullName = "",
            string domain = "",
            string roles = "",
            string skills = "",
            string locations = "")
        {

            // Areas and Positions start empty and are never filled here, so only the three array
            // filters below can narrow the search.
            UserFiltersInfo userFilters = new UserFiltersInfo()
            {
                Locations = new ArrayList(),
                Areas = new ArrayList(),
                Roles = new ArrayList(),
                Skills = new ArrayList(),
                Positions = new ArrayList()
            };


            // An empty string skips the filter. For example, roles "[3,7]" is parsed into a JSON
            // array and adds 3 and 7 to Roles; Convert.ToInt32 throws on a non-numeric element.
            if (roles.Length > 0)
            {
                Prirenor.UtilCommon.JSON.JSONArray rolesFilter = new Prirenor.UtilCommon.JSON.JSONArray(roles);
                for (int i = 0; i < rolesFilter.length(); i++)
                {
                    userFilters.Roles.Add(Convert.ToInt32(rolesFilter.get(i)));
                }
            }
            // Same parsing rule as roles; each element becomes an int in Skills.
            if (skills.Length > 0)
            {
                Prirenor.UtilCommon.JSON.JSONArray skillsFilter = new Prirenor.UtilCommon.JSON.JSONArray(skills);
                for (int i = 0; i < skillsFilter.length(); i++)
                {
                    userFilters.Skills.Add(Convert.ToInt32(skillsFilter.get(i)));
                }
            }
            // Same parsing rule again, filling Locations.
            if (locations.Length > 0)
            {
                Prirenor.UtilCommon.JSON.JSONArray locationsFilter = new Prirenor.UtilCommon.JSON.JSONArray(locations);
                for (int i = 0; i < locationsFilter.length(); i++)
                {
                    userFilters.Locations.Add(Convert.ToInt32(locationsFilter.get(i)));
                }
            }

            // The filter object travels to the facade inside UserParameters together with the
            // three text criteria.
            UserParameters loginParams = new UserParameters(
                userName,
                fullName,
                domain,
                userFilters);

            // The facade's result list is serialized as-is with no paging; all matches are
            // returned.
            List<UserVO> result = _businessFacade.GetUsers(loginParams);

            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        /// The ids form field is required and must be a JSON array of integers, for example
        /// "[1,2,3]"; malformed JSON makes JsonConvert throw before the facade is called.
        /// </summary>
        [HttpPost]
        [Route("ByIds")]
        public JsonContent GetUsersByIds([FromBody] FormDataCollection formData)
        {
            List<int> ids = JsonConvert.DeserializeObject<List<int>>(WebApiUtil.GetFormValue<string>(formData, "ids", required: true));
            List<UserVO> result = _businessFacade.GetUsersByIds(ids);

            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("SearchUsers")]
        public JsonContent SearchUsers_(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            // The page check uses the ResourcesUsers attribute on this action; the ten-argument
            // call below binds to the paginated SearchUsersCommon overload.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Parameters are passed in the same order the paginated overload declares: domain,
            // userName, fullName, then organization and the paging values.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.QueryPermissions)]
        [Route("SearchUsersForPermissionsManager")]
        public JsonContent SearchUsersForPermissionsManager_(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            // Identical to SearchUsers_ except that the authorization page is QueryPermissions.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.CasesPlanning)]
        [Obsolete("SearchUsersForPlans_ by ids is deprecated, please use SearchUsersForPlans_Guid instead.")]
        [Route("SearchUsersForPlans")]
        public JsonContent SearchUsersForPlans_(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = true)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            // This deprecated route adds a user-enumeration check that the Guid variant below does
            // not make; the check runs after page authorization.
            _authorizationFacade.ValidateUserEnumeration();
            // applyEnabledUsersFilter defaults to true on both plan routes, unlike most other
            // search routes, which default to false.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.CasesPlanning)]
        [Route("SearchUsersForPlansGuid")]
        public JsonContent SearchUsersForPlans_Guid(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = true)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            // Passing withGuid as true changes how the serializer renders the result; this is the
            // only caller of the paginated overload that does so.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter, true);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.WorkPortalAdvancedSetting)]
        [Route("SearchUsersFromPreferences")]
        public JsonContent SearchUsersFromPreferences_(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Gated by the WorkPortalAdvancedSetting page; apart from that it runs the same
            // paginated search.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.BusinessProcessParticipant)]
        [Route("SearchUsersForStakeholders")]
        public JsonContent SearchUsersForStakeholders_(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Gated by the BusinessProcessParticipant page; the search and serialization are
            // unchanged.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.BusinessProcessDefaultUser)]
        [Route("SearchUsersForDefaultAssignation")]
        public JsonContent SearchUsersForDefaultAssignation(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // pag and pagSize arrive as strings and Convert.ToInt32 throws FormatException on
            // non-numeric input. The defaults "1" and "10" give the first page of ten rows.
            var pagination = new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo(Convert.ToInt32(pag), Convert.ToInt32(pagSize));

            // The facade already returns the serialized form here, so JsonContent wraps it
            // directly without the injected serializer. This route takes no editingUser or
            // enabled-user filter.
            return new JsonContent(_businessFacade.UsersForAssignation(domain, userName, fullName, organization, pagination, orderType, orderField));
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.BusinessProcessDefaultUser, AuthorizationPages.CaseManagerCasesActions)]
        [Route("UsersForAssignation")]
        public JsonContent UsersForAssignation(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var pagination = new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo(Convert.ToInt32(pag), Convert.ToInt32(pagSize));

            // Same facade call as SearchUsersForDefaultAssignation, but the action accepts either
            // of two authorization pages.
            return new JsonContent(_businessFacade.UsersForAssignation(domain, userName, fullName, organization, pagination, orderType, orderField));
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.CaseManagerCasesActions)]
        [Route("UsersForReassignCases")]
        public JsonContent UsersForReassignCases(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var pagination = new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo(Convert.ToInt32(pag), Convert.ToInt32(pagSize));

            // Again the same assignation search, gated only by CaseManagerCasesActions.
            return new JsonContent(_businessFacade.UsersForAssignation(domain, userName, fullName, organization, pagination, orderType, orderField));
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.CasesQueries)]
        [AuthorizationObject(AuthorizationObjectType.Query, AuthorizationPermissionType.Read)]
        [Route("SearchUsersForQueryFormsById/{queryFormId:Guid}")]
        public JsonContent SearchUsersForQueryFormsById(Guid queryFormId, string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Authorization here is object-level: the query form id from the route is checked for
            // Read permission on the Query object type, not just page access.
            _authorizationFacade.ValidateObjectAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod(), queryFormId);

            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.QueryPermissions)]
        [Route("SearchUsersForQueriesPermissionManager")]
        public JsonContent SearchUsersForQueriesPermissionManager(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            // Gated by QueryPermissions; it runs the same search as
            // SearchUsersForPermissionsManager_.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Search all users that match the given criteria
        /// 
        /// Response of this service include the organization related information
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("SearchUsersForAdmin")]
        public JsonContent SearchUsersForAdmin(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            // Clears the "ONLY_ONE_USER" entries with the "*" pattern before searching, after
            // authorization has passed.
            CCacheManager.GlobalCache.Remove("ONLY_ONE_USER", "*");
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// This service search users for the proxies search
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers, AuthorizationPages.WorkPortalAdvancedSetting)]
        [Route("SearchUsersForDelegates")]
        public JsonContent SearchUsersForDelegates(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            // Accepts either ResourcesUsers or WorkPortalAdvancedSetting as the authorizing page.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// This service search users for the bosses search
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("SearchUsersForBosses")]
        public JsonContent SearchUsersForBosses(string domain = "", string userName = "", string fullName = "", string organization = "", string pag = "1", string pagSize = "10", string orderType = "", string orderField = "", string editingUser = "-1", bool applyEnabledUsersFilter = false)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            // Gated by ResourcesUsers; otherwise the same search as SearchUsersForAdmin, without
            // clearing the cache.
            return SearchUsersCommon(domain, userName, fullName, organization, pag, pagSize, orderType, orderField, editingUser, applyEnabledUsersFilter);
        }

        /// <summary>
        /// Destroys  the web session
        /// 
        /// <remarks>
        /// Used for the logout functionality
        /// </remarks>
        /// <returns>
        ///     A redirect path to a valid URL
        ///     Null (for general logout)
        /// </returns>
        /// </summary>
        [HttpGet]
        [Route("LogOff")]
        public LogOutResponse LogOffUser([FromBody] FormDataCollection formData)
        {
            // Both values are optional and read from the form collection; the facade decides from
            // sourceLogout whether to return a redirect path or null.
            string logooutSource = WebApiUtil.GetFormValue<string>(formData, "sourceLogout", required: false);
            string userIdentity = WebApiUtil.GetFormValue<string>(formData, "userIdentity", required: false);

            // The facade receives the whole HTTP context so it can end the web session;
            // LogOutResponse goes back to Web API for serialization.
            return _businessFacade.LogOut(HttpContext.Current, logooutSource, userIdentity);
        }

        /// <summary>
        /// Returns all available domains for login
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AllowAnonymous]
        [Route("Domains")]
        public ArrayList GetDomains()
        {
            // Marked AllowAnonymous so the login page can list domains before anyone is
            // authenticated; the ArrayList is serialized by Web API itself.
            return _businessFacade.GetDomains();
        }

        /// <summary>
        /// Retrieves all available Event Types for Authentication Log
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("EventTypes")]
        [AuthorizedPages(AuthorizationPages.AuthenticationLog)]
        public JsonContent GetEventTypes()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Builds key/value pairs from the AuthenticationLogEventType enum, using
            // "AuthEventType_" as the prefix passed to the facade; the list is wrapped under
            // "response".
            List<KeyValueVO> types = _businessFacade.GetEnumTypes(typeof(AuthenticationLogEventType), "AuthEventType_");
            return new JsonContent(_serializer.Serialize("response", types));
        }

        /// <summary>
        /// Retrieves all available Event Subtypes for Authentication Log
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("EventSubTypes")]
        [AuthorizedPages(AuthorizationPages.AuthenticationLog)]
        public JsonContent GetEventSubTypes()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Same as GetEventTypes, but for the subtype enum with the "AuthEventSubtype_" prefix.
            List<KeyValueVO> types = _businessFacade.GetEnumTypes(typeof(AuthenticationLogEventSubType), "AuthEventSubtype_");
            return new JsonContent(_serializer.Serialize("response", types));
        }

        /// <summary>
        /// Searches the Authentication Log with the given filters
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.AuthenticationLog)]
        [Route("AuthLog")]
        public JsonContent getAuthLog(string domain = "", string userName = "", string dtFrom = "", string dtTo = "",
                                      string eventSubType = "0", string eventType = "0", string pag = "1",
                                      string pagSize = "10")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            AuthLogParameters parameters = new AuthLogParameters();

            // The null-coalescing fallbacks cover an explicit null query value. For example, pag
            // null and pagSize "25" give page 1 of 25 rows.
            var pagination = new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo(Convert.ToInt32(pag ?? "1"), Convert.ToInt32(pagSize ?? "10"));

            dtFrom = dtFrom ?? string.Empty;
            dtTo = dtTo ?? string.Empty;

            parameters.Domain = domain ?? string.Empty;
            parameters.UserName = userName ?? string.Empty;
            // Empty dates leave DtFrom and DtTo at whatever AuthLogParameters initializes;
            // non-empty ones go through Convert.ToDateTime, which follows the server's current
            // culture and throws on unparseable text.
            if (!string.IsNullOrEmpty(dtFrom))
                parameters.DtFrom = Convert.ToDateTime(dtFrom);
            if (!string.IsNullOrEmpty(dtTo))
                parameters.DtTo = Convert.ToDateTime(dtTo);
            // Enum.Parse with ignoreCase true accepts either a member name in any case or a
            // numeric string. "0" maps to the value 0, and an unknown name throws
            // ArgumentException.
            parameters.EventSubType = (AuthenticationLogEventSubType)Enum.Parse(
                typeof(AuthenticationLogEventSubType),
                eventSubType ?? "0",
                true);
            parameters.EventType = (AuthenticationLogEventType)Enum.Parse(
                typeof(AuthenticationLogEventType),
                eventType ?? "0",
                true);

            // Filters and pagination go to the facade together, and the paged result is serialized
            // unchanged.
            var result = _businessFacade.SearchInAuthLog(parameters, pagination);

            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        /// Retrieves the autentication info for this user
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsersAuthentication)]
        [Route("UserAuthenticationInfo")]
        public JsonContent UserAuthenticationInfo(int idUser)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential,
                System.Reflection.MethodBase.GetCurrentMethod());

            // Only the numeric idUser from the query string is passed; the facade returns the
            // authentication record that is serialized back.
            var resultTuple = _businessFacade.GetUserAuthenticationInfo_(idUser);

            return new JsonContent(_serializer.Serialize(resultTuple));
        }

        /// <summary>
        /// Updates the authentication info for this user
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.ResourcesUsersAuthentication)]
        [Route("updateUserAuthenticationInfo")]
        public JsonContent updateUserAuthenticationInfo([FromBody] FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential,
                System.Reflection.MethodBase.GetCurrentMethod());

            // idUser is the only required field; the others fall back to password "", enabled
            // true, expired true and locked false when missing.
            int idUser = WebApiUtil.GetFormValue<int>(formData, "idUser", required: true);
            string password = WebApiUtil.GetFormValue<string>(formData, "password", required: false, defaultValue: string.Empty);
            bool enabled = WebApiUtil.GetFormValue<bool>(formData, "enabled", required: false, defaultValue: true);
            bool expired = WebApiUtil.GetFormValue<bool>(formData, "expired", required: false, defaultValue: true);
            bool locked = WebApiUtil.GetFormValue<bool>(formData, "locked", required: false, defaultValue: false);

            // The four values are bundled in constructor order (password, enabled, expired,
            // locked) before the update call.
            AuthenticationInfoParameters authInfoParameters = new AuthenticationInfoParameters(password, enabled, expired, locked);

            bool updated = _businessFacade.UpAuthenticationInfo(idUser, authInfoParameters);

            // The boolean outcome is returned as a single "updated" property.
            return new JsonContent(Serializer.SerializeValue("updated", updated));
        }



        /// <summary>
        /// Sends an email to the user with authentication information
        /// Password may be resetted for doing that.
        /// 
        /// (Depending on the option selected: sendNewPassword_ will send a new password to the user email
        /// isAuthInfo_ will send the current password to the user email)
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.ResourcesUsersAuthentication)]
        [Route("GenerateDataToSendByEmail")]
        public JsonContent GenerateDataToSendByEmail([FromBody] FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential,
                System.Reflection.MethodBase.GetCurrentMethod());

            // Only the user id is read here; the facade builds the email content and may reset the
            // password while doing so.
            int idUser = WebApiUtil.GetFormValue<int>(formData, "idUser", required: true);

            // The generated subject, body and recipient come back as EmailAuthenticationData, the
            // same type SendUserEmail later rebuilds from form fields.
            EmailAuthenticationData result = _businessFacade.GenerateDataToSendPassword(idUser);

            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        /// Return the default user assignation to all processes
        /// 
        /// <remarks>
        /// Used in the user admin process properties window 
        /// </remarks>
        /// <returns>
        ///     users and processes id list
        /// </returns>
        /// </summary>
        [HttpGet]
        [Route("Process/DefaultAssignationUser")]
        public JsonContent GetDefaultAssignationUserToAllProcess()
        {
            // Runs with no authorization page attribute or explicit check and returns the
            // default-user assignment for all processes.
            List<DefaultWFClassUser> result = _businessFacade.GetDefaultAssignationUserToAllProcess();
            return new JsonContent(_serializer.Serialize(result));
        }

        #region [ Position ]

        /// <summary>
        /// Return the positions list
        /// 
        /// <remarks>
        /// used to calculate job operation for group case pro
        /// </remarks>
        /// <returns>
        ///     position list
        /// </returns>
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesPositions)]
        [Route("GetPositions")]
        public JsonContent GetPositions()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The facade returns an untyped ArrayList, which is reshaped into a dictionary keyed
            // by position id for the client.
            ArrayList positionList = _businessFacade.GetPositions();
            var positions = new Dictionary<int, PrireNor.Organization.CPosition>();
            // The foreach cast throws InvalidCastException if an element is not a CPosition, and
            // Dictionary.Add throws ArgumentException on a repeated Id.
            foreach (PrireNor.Organization.CPosition item in positionList)
            {
                positions.Add(item.Id, item);
            }

            // Serializing the dictionary lets the client look positions up directly by id.
            return new JsonContent(_serializer.Serialize(positions));
        }

        #endregion

        #region [ DefaultAssignation ]

        /// <summary>
        /// Return the default user assignation to process
        /// 
        /// <remarks>
        /// Used in the properties of the business process definition
        /// </remarks>
        /// <returns>
        ///     user and process id dictionary
        /// </returns>
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.BusinessProcessDefaultUser)]
        [Route("Process/{process:int}/AssignationUser")]
        public JsonContent GetDefaultAssignationUserToProcess(int process)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The process id comes from the route constraint; the assigned user is serialized with
            // the false flag like GetCurrentUser.
            UserVO result = _businessFacade.AssignationUser(process);
            return new JsonContent(_serializer.Serialize(result, false));
        }

        /// <remarks>
        /// Don't use, obsolete. Use POST by Guid instead.
        /// </remarks>
        [Obsolete]
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.BusinessProcessDefaultUser)]
        [Route("Process/{process:int}/AssignationUser")]
        public JsonContent SetDefaultAssignationUserToProcess(int? process, [FromBody] FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // A missing idUser becomes -1, and that value is passed on to the facade as-is.
            int idUser = WebApiUtil.GetFormValue<int>(formData, "idUser", required: false, defaultValue: -1);

            // The route constraint requires an int, so GetValueOrDefault only falls back to 0 if
            // the value were somehow null.
            bool assigned = _businessFacade.AssignationUser(process.GetValueOrDefault(), idUser);

            return new JsonContent(Serializer.SerializeValue("assigned", assigned));
        }

        /// <summary>
        /// Sets the default user assignation to process
        /// </summary>
        /// <remarks>
        /// Used in the properties of the business process definition
        /// </remarks>
        /// <returns>
        ///     user and process id dictionary
        /// </returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.BusinessProcessDefaultUser)]
        [Route("Process/{process:int}/AssignationUserByGuid")]
        public JsonContent SetDefaultAssignationUserToProcessByGuid(int? process, [FromBody] FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // A missing guidUser becomes Guid.Empty before it reaches the facade.
            Guid guidUser = WebApiUtil.GetFormValue<Guid>(formData, "guidUser", required: false, defaultValue: default(Guid));

            // Calls the Guid overload of AssignationUser; the result is reported as "assigned".
            bool assigned = _businessFacade.AssignationUser(process.GetValueOrDefault(), guidUser);

            return new JsonContent(Serializer.SerializeValue("assigned", assigned));
        }

        #endregion

        #region [ UserProfileReport ]
        /// <summary>
        /// Return a list of users of a defined profile
        /// 
        /// <remarks>
        /// used by profile modal
        /// </remarks>
        /// <returns>
        ///     User list
        /// </returns>
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesProfiles)]
        [Route("Profile/{profileType}/{guidProfile:Guid}")]
        public JsonContent GetUsersByProfile(string profileType, Guid guidProfile)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // profileType stays a string here and is passed through with the profile GUID from the
            // route.
            List<UserVO> users = _businessFacade.GetUsersByProfile(profileType, guidProfile);
            return new JsonContent(_serializer.Serialize(users));
        }

        /// <summary>
        /// Return a list of users of a defined profile
        /// 
        /// <remarks>
        /// This endpoint is just for deprecate, please uses GetUsersAndGroupsToReport instead.
        /// Used by profile modal
        /// </remarks>
        /// <returns>
        ///     User list
        /// </returns>
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesProfiles)]
        [Route("Profile/{profileType}/{guidProfile:Guid}/Report")]
        public ExcelContent GetReportUsersByProfile(string profileType, Guid guidProfile, [FromUri] string orgId = "")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            List<UserVO> usersProfile = _businessFacade.GetUsersByProfile(profileType, guidProfile);
            // Enum.Parse without ignoreCase requires profileType to match an
            // AuthorizationObjectType name exactly, and throws otherwise.
            AuthorizationObjectType objectType = (AuthorizationObjectType)Enum.Parse(typeof(AuthorizationObjectType), profileType);
            // Profiles are matched by comparing their string Id with the GUID's default lowercase,
            // hyphenated text form, so an Id stored in any other format does not match.
            KeyValueGuid profile = _businessFacade.GetProfiles(objectType, string.Empty, orgId).Find(s => s.Id.Equals(guidProfile.ToString()));
            // The download is named after the profile's display name, for example a profile shown
            // as "Reviewers" yields "Reviewers.xlsx".
            string fileName = profile.DisplayName + ".xlsx";
            // Each UserVO is reduced to the four report columns; FullName is taken from the User
            // property.
            List<UserProfileReportVO> userReport = usersProfile
                .Select(user => new UserProfileReportVO()
                {
                    UserName = user.UserName,
                    FullName = user.User,
                    Domain = user.Domain,
                    Email = user.Email
                })
                .OrderBy(u => u.Domain)
                .OrderBy(u => u.UserName)
                .ToList();
            // The facade renders the rows into a workbook stream, and its raw content is returned
            // as an Excel file.
            AbstractBinaryStream binaryStream = _businessFacade.DownloadXlsUsers(userReport);
            return new ExcelContent(binaryStream.Content, fileName);
        }

        #endregion

        #region [ User administration ]

        /// <summary>
        /// Returns the pending requests of the users
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsersAuthentication)]
        [Route("UserPendingRequests")]
        public JsonContent GetUserPendingRequests(int? pag = 1, int? pagSize = 10)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Nullable paging defaults to page 1 and 10 rows when the query values are sent empty.
            var pagination = new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo(pag ?? 1, pagSize ?? 10);

            RequestInformation result = _businessFacade.GetUserPendingRequests(pagination);

            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        /// Returns the administration log of the given user
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("UserAdminLog")]
        public JsonContent UserAdminLog(int idUser, int? pag = 1, int? pagSize = 10, string orderType = "", string orderField = "")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var pagination = new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo(pag ?? 1, pagSize ?? 10);

            // Null ordering values become empty strings before reaching the facade, so it never
            // receives null for them.
            PaginationUsersLog result = _businessFacade.GetUserAdminLog(idUser, orderType ?? string.Empty, orderField ?? string.Empty, pagination);

            return new JsonContent(_serializer.Serialize(result));
        }

        /// <summary>
        /// Tells whether the current user may create users
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("CreateUserAdminForm")]
        public JsonContent CreateUserAdminForm()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The same access check MassUserDeletion uses; here the answer is only reported as
            // "createUser".
            bool createUser = _businessFacade.UserManagementOperationsAccess(credential);

            return new JsonContent(Serializer.SerializeValue("createUser", createUser));
        }

        #endregion

        #region [ Mass user deletion ]

        /// <summary>
        /// Mass deletes users
        /// </summary>
        /// <param name="formData">Parameters:
        /// - prefix: Optional
        /// - domain: Optional
        /// </param>
        /// <returns></returns>
        [HttpDelete]
        [Route("MassUserDeletion")]
        public HttpResponseMessage MassUserDeletion([FromBody] FormDataCollection formData)
        {
            // Mass deletion has no page attribute; access rests on the role and environment checks
            // below, which run in that order before anything is deleted.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            string prefix = WebApiUtil.GetFormValue<string>(formData, "prefix", required: false, defaultValue: string.Empty);
            string domain = WebApiUtil.GetFormValue<string>(formData, "domain", required: false, defaultValue: string.Empty);
            // An empty or missing value becomes None, so the facade can tell "no prefix filter"
            // apart from a real prefix. "" becomes None, while "tmp" becomes Some("tmp").
            Option<string> prefixOption =
                string.IsNullOrEmpty(prefix) ? Option<string>.None : prefix;
            Option<string> domainOption =
                string.IsNullOrEmpty(domain) ? Option<string>.None : domain;

            // Callers without user-management access get 403, and the reason phrase names them and
            // the required role; a null credential shows as "Unknown".
            if (!_businessFacade.UserManagementOperationsAccess(credential))
            {
                return new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = $"User '{credential?.FullName ?? "Unknown"}' lacks the necessary role '{_businessFacade.GetUserAdminRoleName()}' for this operation"
                };
            }

            // Not available in the production environment
            if (_businessEnvironmentService.GetCurrentEnvironment().EnvType == EnvironmentType.Production)
            {
                // The environment check runs after the role check, so a production request from an
                // authorized user still gets 403 with this reason.
                return new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = "Mass user deletion is only available in Development and Test environments"
                };
            }

            // The facade returns a result whose Exception is an Option; None signals success, and
            // Message then carries the deleted-user count.
            var result = _businessFacade.MassDeleteUsers(prefixOption, domainOption);

            if (result.Exception.IsNone)
            {
                // The success body is a plain message string built from the facade's Message, not
                // a structured JSON object.
                return new JsonContent("Operation successful. Total users deleted: " + result.Message);
            }
            // In this branch Exception is Some, so the message comes from the real exception; the
            // new Exception passed to IfNone is only a fallback the type requires.
            return new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                ReasonPhrase = "Execution unsuccessful: " + result.Exception.IfNone(new Exception()).Message
            };
        }

        #endregion

        #region [ Send Email User ]

        /// <summary>
        /// Sends user password or user data to an email
        /// </summary>
        /// <param name="formData">Parameters:
        /// - emailTo: Mandatory
        /// - subject: Mandatory
        /// - body: Mandatory
        /// - userSecret: Mandatory
        /// </param>
        /// <returns></returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("SendUserEmail")]
        public JsonContent SendUserEmail([FromBody] FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // All four fields are required; GetFormValue with required set is relied on to reject
            // a missing one before the email is built.
            string emailTo = WebApiUtil.GetFormValue<string>(formData, "emailTo", required: true);
            string subject = WebApiUtil.GetFormValue<string>(formData, "subject", required: true);
            string body = WebApiUtil.GetFormValue<string>(formData, "body", required: true);
            string userSecret = WebApiUtil.GetFormValue<string>(formData, "userSecret", required: true);

            // The subject, body and recipient are bundled the same way GenerateDataToSendByEmail
            // returns them, and userSecret is handed over separately.
            var result = _businessFacade.SendUserEmail(new EmailAuthenticationData(subject, body, emailTo), userSecret);

            // The facade's result is returned under the key "logOff", which is what the client
            // reads.
            return new JsonContent(Serializer.SerializeValue("logOff", result));
        }

        #endregion

        #region [ User Pictures ]

        /// <summary>
        /// GUID overload: Gets user pictures by id
        /// </summary>
        /// <param name="formData"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UserPicturesGuid")]
        public JsonContent GetUserPictures([FromBody] FormDataCollection formData)
        {
            // The raw form values are screened before any typed parsing, and a hit returns an
            // "error" JSON message instead of pictures.
            if (ContainsXSSCharacters(formData))
            {
                return new JsonContent(Serializer.SerializeValue("error", "Some fields have illegal characters"));
            }
            // userIds: Comma separated list of ids
            string usersGuids = WebApiUtil.GetFormValue<string>(formData, "userIds", required: true);
            // Width and height default to 50 and square to false when missing.
            int width = WebApiUtil.GetFormValue<int>(formData, "width", required: false, defaultValue: 50);
            int height = WebApiUtil.GetFormValue<int>(formData, "height", required: false, defaultValue: 50);
            bool square = WebApiUtil.GetFormValue<bool>(formData, "square", required: false, defaultValue: false);

            // The split keeps empty entries, so the empty-GUID test below sees exactly what the
            // client sent.
            string[] usersGuidsOnlyArray = usersGuids.Split(',');

            // Check if the empty guid was requested
            bool containsEmptyGuid = Array.IndexOf(usersGuidsOnlyArray, Guid.Empty.ToString()) >= 0;

            // The all-zero GUID is removed from the list and remembered as a flag for the facade.
            // For example, "g1,00000000-0000-0000-0000-000000000000,g2" becomes "g1,g2".
            if (containsEmptyGuid)
            {
                string joinString = ",";
                string[] stringsToRemove = usersGuids.Split(',');
                string[] emptyGuidsArray = { $"{Guid.Empty}" };
                // Except works as a set operation, so it also drops repeated GUIDs while removing
                // the empty one.
                IEnumerable<string> sublist = stringsToRemove.Except(emptyGuidsArray);
                usersGuids = string.Join(joinString, sublist.ToArray());
            }

            // Transform users into appropriate IDs
            usersGuids = TranformationGuidToId(usersGuids);

            // By now usersGuids holds numeric ids, not GUIDs. containsEmptyGuid tells the facade
            // that a picture for the empty GUID was asked for even though that entry was removed.
            List<PictureVO> pictureList = _businessFacade.GetUserPictures(usersGuids, width, height, square, containsEmptyGuid);

            return new JsonContent(_serializer.Serialize(pictureList, true));
        }

        /// <summary>
        /// Each of the four picture fields is read as a raw string and checked separately; one
        /// flagged field is enough to reject the request.
        /// </summary>
        private bool ContainsXSSCharacters(FormDataCollection formData)
        {
            bool userIds = UtilServer.ContainsXSSCharacters(WebApiUtil.GetFormValue<string>(formData, "userIds", required: false));
            bool width = UtilServer.ContainsXSSCharacters(WebApiUtil.GetFormValue<string>(formData, "width", required: false));
            bool height = UtilServer.ContainsXSSCharacters(WebApiUtil.GetFormValue<string>(formData, "height", required: false));
            bool square = UtilServer.ContainsXSSCharacters(WebApiUtil.GetFormValue<string>(formData, "square", required: false));
            return (userIds || width || height || square);
        }

        
        /// <summary>
        /// Maps each GUID in a comma-separated list to the numeric user id from
        /// PrirenorIdUtil.GetUser and returns the ids joined by ", ". For example, if two GUIDs map
        /// to 12 and 34, the result is "12, 34".
        /// </summary>
        private string TranformationGuidToId(string usersGuids)
        {
            string ids = string.Empty;
            // RemoveEmptyEntries drops blanks, so an empty input, such as a request that held only
            // the empty GUID, yields an empty string rather than a parse error.
            string[] userGuids = usersGuids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {   
                // Guid.Parse throws FormatException on any malformed entry, and that aborts the
                // whole conversion.
                ids = string.Join(", ", userGuids.Select(i=> string.Format("{0}", PrireNor.EntityManager.Util.PrirenorIdUtil.GetUser(Guid.Parse(i)))));
            }
            catch (Exception ex)
            {
                // The failure is logged with the offending input and rethrown, so the picture
                // request fails instead of continuing with a partial id list.
                _eventLogService.WriteErrorInEventLog($"Expected list of valid UUIDs, got {usersGuids}. {ex.Message}\n{ex.StackTrace}");
                throw;
            }
            return ids;
        }

        /// <summary>
        /// Gets user pictures by workitem id
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("UserPicturesByWorkitem")]
        public JsonContent UserPicturesByWorkitem(long idWorkitem, int? width = 50, int? height = 50, bool? square = false)
        {
            // Null query values fall back to a 50 by 50 picture, not squared, matching the
            // defaults of the GUID-based picture route.
            List<PictureVO> pictureList = _businessFacade.GetUserPicturesByWorkItem(idWorkitem, width ?? 50, height ?? 50, square ?? false);

            return new JsonContent(_serializer.Serialize(pictureList, true));
        }

        #endregion

        #region Templates

        [HttpGet, Route("PropertiesTemplate")]
        public ExcelContent DownloadUserPorpertiesTemplate()
        {
            // Fetches the user properties workbook template, which is returned under the fixed
            // name "userproperties-template.xlsx".
            var templateWeb = _userPropertiesManager.GetTemplate();

            return new ExcelContent(templateWeb.Content, "userproperties-template.xlsx");
        }

        #endregion

        [HttpGet]
        [Route("{idUser:length(0,50)}/report")]
        public BinaryContent getPersonalInformationReport(string idUser)
        {
            // The credential comes from LoadCredential rather than from the HTTP context, and the
            // route limits idUser to at most 50 characters.
            ICredential credential = _authenticationService.LoadCredential();
            var report = _personalInformationFacade.GenerateRepor(idUser, credential);
            // The report bytes are sent with the "application/json" content type and the file name
            // the facade chose.
            return new BinaryContent(report.PersonalInformationFile, "application/json", report.FileName);
        }

        [HttpDelete]
        [Route("{idUser:length(0,50)}/report")]
        public JsonContent deletePersonalInformation(string idUser)
        {
            ICredential credential = _authenticationService.LoadCredential();
            // Deletion proceeds only when the caller's user id is 1 or the credential holds role
            // 9998.
            if (credential.UserId != 1 && !credential.IsInRole(9998))
            {
                // A refusal is reported inside the JSON body built by NotAuthorizedResponse rather
                // than by throwing.
                return new JsonContent(JsonConvert.SerializeObject(NotAuthorizedResponse()));
            }
            // The facade's deletion result is serialized with Newtonsoft.Json and returned as the
            // body.
            return new JsonContent(JsonConvert.SerializeObject(_personalInformationFacade.DeletePersonalInformation(idUser, credential)));
        }

        /// <summary>
        /// Checks Execute permission for an object type on the page that the AuthorizationPages
        /// value maps to; only an ACCEPTED status counts as granted.
        /// </summary>
        private bool IsPermissionGranted(AuthorizationPages authPages, AuthorizationObjectType authType)
        {
            var credential = _authenticationService.LoadCredential();
            // Page enums are translated to their GUID through a service-locator lookup, because
            // the permission manager works with page GUIDs.
            Guid uuid = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthorizationPagesService>.Service.GetGuidPageBy(authPages);
            // Any status other than ACCEPTED is treated as denied, and the caller then answers
            // 401.
            return ServiceLocator.GlobalLazyComponentForLegacyCode<IWebAppAuthorizationManager>.Service.IsPermissionGranted(authType, uuid, AuthorizationPermissionType.Execute, credential) == AuthorizationJsonPermissionStatus.ACCEPTED;
        }

        /// <summary>
        /// Builds the refusal payload: code "unauthorized_client", status text "Unauthorized", and
        /// a localized message.
        /// </summary>
        private object NotAuthorizedResponse()
        {
            IResourceCatalog resourceCatalog = ServiceLocator.GlobalLazyComponentForLegacyCode<IResourceCatalog>.Service;
            // The message comes from the resource catalog key "UserAuthorization_Invalid_Action"
            // and falls back to the English default when that key is not found.
            return new Dictionary<string, string>
            {
                ["code"] = "unauthorized_client",
                ["status"] = HttpStatusCode.Unauthorized.ToString(),
                ["message"] = resourceCatalog.GetResourceOrDefault("UserAuthorization_Invalid_Action", "User is not authorized to perform this action")
            };
        }

        #region Common

        /// <summary>
        /// Paginated search shared by most search routes. String paging and editingUser values are
        /// converted to integers here, and withGuid is passed straight to the serializer.
        /// </summary>
        private JsonContent SearchUsersCommon(string domain, string userName, string fullName, string organization, string pag, string pagSize, string orderType, string orderField, string editingUser, bool applyEnabledUsersFilter, bool withGuid = false)
        {
            // Convert.ToInt32 throws FormatException for non-numeric pag or pagSize, so bad paging
            // input fails the request before the facade runs.
            var pagination = new PrireNor.Web.Services.Rest.Base.ValueObject.PaginationInfo(Convert.ToInt32(pag), Convert.ToInt32(pagSize));

            // editingUser is converted with the same rule, so its default "-1" reaches the facade
            // as -1.
            PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject.PaginationUsersVO result = _businessFacade.SearchUsers(
                domain,
                userName,
                fullName,
                organization,
                pagination,
                orderType,
                orderField,
                Convert.ToInt32(editingUser),
                applyEnabledUsersFilter);

            // The paged result object is serialized with the withGuid flag; only
            // SearchUsersForPlans_Guid passes true.
            return new JsonContent(_serializer.Serialize(result, withGuid));
        }
        #endregion
    }
}
