/*
 * Web API controller under api/Users that serves the signed-in user's profile settings and
 * picture, the stakeholders linked to a user, working-time data, bulk user synchronization, two
 * user-authorization Excel reports and per-setting portal window preferences. Actions resolve the
 * caller through the authentication service, and page-gated actions pass their own method to the
 * authorization facade before delegating to the injected facades and managers. Writes that change
 * cached data run between CCacheManager.RegisterOperationCache and UnregisterOperationCache, then
 * evict the matching GlobalCache entry so later reads reload it. Most write actions turn any
 * exception into a 400 response whose JSON body is {"message": ...}, with "Success" on the happy
 * path.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Cache;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.Organization;
using PrireNor.Organization.SCIM.Util;
using PrireNor.Organization.UserSync;
using PrireNor.Organization.WorkingTime;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Services;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.PreferenceHandler.Facade;
using PrireNor.Web.Services.Rest.UserAuthorizationReportHandler.Facade;
using PrireNor.Web.Services.Rest.UserHandler.Facade;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrivaTo.Rest.Controllers.User.Model;
using PrireNor.OAuth2;
using PrireNor.Authentication.Attributes;
using PrireNor.Defs.Authentication.OAuth2.Model;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using PrireNor.Defs;
using Prirenor.Metadata;
using Prirenor.UtilCommon;
using System.Reflection;
using System.Globalization;
using Prirenor.Settings;
using Prirenor.Rest.Framework;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrivaTo.Rest.Controllers.User
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Users")]
    public class UsersController : ApiController
    {
        /// <summary>
        /// Collaborators supplied by constructor injection; the controller keeps no other state, so
        /// each request works only through these services and the static cache manager.
        /// </summary>
        private readonly IUserHandlerFacade _businessFacade;
        private readonly IStakeHoldeManager _stakeHoldeManager;
        private readonly IOrganizationManager _organizationManager;
        private readonly ISCIMUtil _scimUtil;
        private readonly IUserAuthorizationReportHandlerFacade _userAuthorizationFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly IPreferenceHandlerFacade _preferenceHandlerFacade;

        /// <summary>
        /// Only stores the injected services; every dependency is used by at least one action, so
        /// all must be registered with the resolver.
        /// </summary>
        public UsersController(IUserHandlerFacade businessFacade, IStakeHoldeManager stakeHoldeManager, IOrganizationManager organizationManager,
            ISCIMUtil scimUtil, IUserAuthorizationReportHandlerFacade userAuthorizationFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade, IPreferenceHandlerFacade preferenceHandlerFacade)
        {
            _businessFacade = businessFacade;
            _stakeHoldeManager = stakeHoldeManager;
            _organizationManager = organizationManager;
            _scimUtil = scimUtil;
            _userAuthorizationFacade = userAuthorizationFacade;
            _authenticationService = authenticationService;
            _preferenceHandlerFacade = preferenceHandlerFacade;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// Lists the stakeholders associated with a user, guarded by the BODYCONFIGURATION page
        /// permission.
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.BODYCONFIGURATION)]
        [Route("{idUser}/Stakeholders")]
        public IEnumerable<object> StakeholdesAssociates(int idUser)
        {
            ICredential credential;

            credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // GetCurrentMethod hands over this action method, which carries the AuthorizedPages
            // attribute; this works only while the action stays synchronous, because inside an
            // async method it would return the compiler-generated state-machine method instead.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // Projects each stakeholder to an anonymous object with only GuidEntity, IdStakeHolder
            // and Disabled, so no other entity field reaches the client; the Select is deferred
            // and runs when the serializer enumerates it.
            return _stakeHoldeManager.GetStakeHolderAssociatedUser(idUser).Select(p => new { GuidEntity = p.GuidEntity, IdStakeHolder = p.IdStakeHolder, Disabled = p.Disabled });
        }

        /// <summary>
        /// Saves a picture for the calling user, not for an id from the route, so a caller can only
        /// change their own picture.
        /// </summary>
        [HttpPost]
        [Route("userPicture")]
        public HttpResponseMessage SaveUserPicture([FromBody] FormDataCollection formData)
        {
            HttpResponseMessage response;
            var messageResult = new JObject();
            string messageResultJSON;

            try
            {
                UserVO user = _businessFacade.GetCurrentUser(HttpContext.Current);
                string content = WebApiUtil.GetFormValue<string>(formData, "content", true, string.Empty);
                
                // The picture id is the user's id and its name follows it, e.g. user 42 gives Id
                // 42 and FullName "userpicture_42".
                var picture = BuildUserPictureVO(user.IdUser, content);

                // The save runs inside an operation cache scope that the finally block always
                // closes, whether the save succeeds or throws.
                CCacheManager.RegisterOperationCache();
                _businessFacade.SaveUserPicture(picture);
                
                // Evicts the cached photo under region "USERPHOTO" with the id formatted
                // invariantly, so 42 always becomes the key "42" whatever the server culture.
                CCacheManager.GlobalCache.Remove("USERPHOTO", picture.Id.ToString(CultureInfo.InvariantCulture));

                response = Request.CreateResponse(HttpStatusCode.OK);
                messageResult.Add("message", "Success");
            }
            catch (Exception ex)
            {
                // Any failure, including a missing form value or a save error, becomes 400 with
                // the exception message in the JSON body.
                response = Request.CreateResponse(HttpStatusCode.BadRequest);
                messageResult.Add("message", ex.Message);
            }
            finally
            {
                CCacheManager.UnregisterOperationCache();
            }

            // The body is built after try/finally so both outcomes share the same JSON shape and
            // UTF-8 content type.
            messageResultJSON = JsonConvert.SerializeObject(messageResult);
            response.Content = new StringContent(messageResultJSON, System.Text.Encoding.UTF8, "application/json");

            return response;
        }

        [HttpPut]
        [Route("UpdateSettings")]
        public HttpResponseMessage UpdateSettings([FromBody] FormDataCollection formData)
        {
            HttpResponseMessage response;
            var messageResult = new JObject();
            string messageResultJSON;

            try
            {
                // Get current user from the current context
                UserVO user = _businessFacade.GetCurrentUser(HttpContext.Current);

                // Merges only the form fields that were sent into the user loaded above; see
                // BuildUserVO for what counts as not sent.
                user = this.BuildUserVO(user, formData);

                CCacheManager.RegisterOperationCache();
                _businessFacade.UpdateSettings(user);

                // Evicts the configuration cached under DOMAIN\USERNAME in upper case, e.g. domain
                // "corp" and user "user1" give the key "CORP\USER1".
                CCacheManager.GlobalCache.Remove("UAUTHPrirenorConfig", $"{user.Domain}\\{user.UserName}".ToUpper());
               
                response = Request.CreateResponse(HttpStatusCode.OK);
                messageResult.Add("message", "Success");
            }
            catch (Exception ex)
            {
                response = Request.CreateResponse(HttpStatusCode.BadRequest);
                messageResult.Add("message", ex.Message);
            }
            finally
            {
                CCacheManager.UnregisterOperationCache();
            }

            messageResultJSON = JsonConvert.SerializeObject(messageResult);
            response.Content = new StringContent(messageResultJSON, System.Text.Encoding.UTF8, "application/json");

            return response;
        }

        #region Working Time

        /// <summary>
        /// Returns a user's working-time schema together with their working-time data collection in
        /// one JSON object.
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("{idUser}/WorkingTimeSchemaData")]
        public IHttpActionResult
            WorkingTimeSchemaData(int idUser)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Users reading their own data skip the page check: credential 12 requesting idUser 12
            // passes straight through, while requesting 15 must hold ResourcesUsers.
            if (credential.UserId != idUser)
                _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            CWorkingTimeSchema workingTimeSchema = _organizationManager.getWorkingTimeSchemaByUserId(idUser);
            CWorkingTimeUserDataCollection workingTimeUserDataCollection = _organizationManager.getWorkingTimeUserDataCollection(idUser);
            return this.Ok(new
                {
                    WorkingTimeSchema = workingTimeSchema,
                    WorkingTimeUserDataCollection = workingTimeUserDataCollection
                }
            );
        }

        /// <summary>
        /// Saves a user's working-time data for the schema identified by the route guid; the body
        /// is a JSON string that is deserialized here.
        /// </summary>
        [HttpPut]
        [AuthorizedPages(AuthorizationPages.ResourcesUsers)]
        [Route("{idUser:int}/WorkingTimeSchemaData/{id:guid}")]
        public HttpResponseMessage WorkingTimeSchema(int idUser, Guid id, [FromBody] string wtsData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            if (credential.UserId != idUser)
                _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            HttpResponseMessage response;
            var messageResult = new JObject();
            string messageResultJSON;

            try
            {
                WorkingTimeSchemaData workingTimeSchemaData =
                    string.IsNullOrEmpty(wtsData) ? null : JsonConvert.DeserializeObject<WorkingTimeSchemaData>(wtsData);
                // The manager's boolean result selects the status: true evicts the cache and
                // returns 200, false returns 400 "Operation failed" without touching the cache.
                if (_organizationManager.SaveUserWorkingTimeData(idUser, id, workingTimeSchemaData))
                {
                    // Removes from region "WTSUD" with the key "*" rather than one user's id.
                    CCacheManager.GlobalCache.Remove("WTSUD", "*");
                    response = Request.CreateResponse(HttpStatusCode.OK);
                    messageResult.Add("message", "Success");
                }
                else
                {
                    response = Request.CreateResponse(HttpStatusCode.BadRequest);
                    messageResult.Add("message", "Operation failed");
                }
            }
            catch (Exception ex)
            {
                // Deserialization errors land here too, so malformed wtsData yields 400 with the
                // parser's message.
                response = Request.CreateResponse(HttpStatusCode.BadRequest);
                messageResult.Add("message", ex.Message);
            }

            messageResultJSON = JsonConvert.SerializeObject(messageResult);
            response.Content = new StringContent(messageResultJSON, System.Text.Encoding.UTF8, "application/json");

            return response;
        }

        #endregion

        #region SCIM
        /// <summary>
        /// Bulk user synchronization for OAuth2 clients holding the Content scope; it has no page
        /// check.
        /// </summary>
        [AllowOAuth2]
        [HttpPost]
        [OAuth2Scope(OAuth2Scope.Content)]
        [Route("sync")]
        [ResponseType(typeof(UserSyncResponse))]
        public async Task<IHttpActionResult> UsersSynchronization(UserSynchronization users )
        {
            UserSyncResponse results = new UserSyncResponse();
            try
            {

                 // The facade receives the SCIM helper and produces the full result with its
                 // counters and errors.
                 results = await _businessFacade.UserSynchronizationAsync(users, _scimUtil);

            }
            catch (Exception ex)
            {
                // On any exception the counters are reset and every submitted user is counted as
                // failed: sending 50 users gives 0 created, 0 updated, 0 processed and 50 with
                // error, plus one generic error entry.
                results.NumberOfUsersCreated = 0;
                results.NumberOfUsersUpdated = 0;
                results.NumberOfUsersWithError = users.DataCount;
                results.TotalUsersProcessed = 0;
                results.Errors.Add(UserSyncErrors.GenericError(ex.Message));
            }

            // The response is 200 even when synchronization failed; clients must read the counters
            // and Errors to detect failure.
            return Ok(results);
        }
        #endregion SCIM

        /// <summary>
        /// Downloads the report for active users as an .xlsx file built by the report facade for
        /// the caller's credential.
        /// </summary>
        [AuthorizedPages((AuthorizationPages)69)]
        [HttpGet]
        [Route("Excel/Active")]
        public ExcelContent GetUserAuthorizationReportExcel()
        {
            ICredential credential;

            credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            AbstractBinaryStream excelFile = _userAuthorizationFacade.DownloadXLSXUserAuthorizationReport(credential);

            // Wraps the report bytes with a fixed file name and the Open XML spreadsheet MIME
            // type.
            return new ExcelContent(excelFile.Content, "ActiveUserAuthorizationReport.xlsx",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }

        /// <summary>
        /// Same flow as the active report, but for disabled users and under a different file name.
        /// </summary>
        [AuthorizedPages((AuthorizationPages)69)]
        [HttpGet]
        [Route("Excel/Inactive")]
        public ExcelContent GetUserAuthorizationDisabledUserReportExcel()
        {
            ICredential credential;

            credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            AbstractBinaryStream excelFile = _userAuthorizationFacade.DownloadXLSXDisabledUserAuthorizationReport(credential);

            return new ExcelContent(excelFile.Content, "InactiveUserReport.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }

        /// <summary>
        /// Stores the caller's window preferences for one setting, serialized to JSON, under the
        /// setting name given in the route.
        /// </summary>
        [HttpPut]
        [Route("data/{SettingName}")]
        public IHttpActionResult CreateOrUpdateWindowPreference([FromBody] WindowPreferencesVO windowPreferencesVO, string settingName)
        {
            DataCatalog.EDataCatalogSetting eSettingName;

            // TryParse is case-sensitive here and also accepts numeric strings, so the route value
            // must match an enum member's exact name or a number; anything else gives 400 without
            // touching storage.
            if (System.Enum.TryParse(settingName, out eSettingName))
            {
                // Unlike the other actions, the credential comes from LoadCredential instead of
                // the current HttpContext.
                ICredential credential = _authenticationService.LoadCredential();
                _preferenceHandlerFacade.CreateOrUpdatePortalPreference(credential, eSettingName, JsonConvert.SerializeObject(windowPreferencesVO));
                return Ok();
            }
            else
            {
                return BadRequest();
            }
        }

        /// <summary>
        /// Reads the caller's stored window preferences for a setting, after applying the site-wide
        /// sidebar override.
        /// </summary>
        [HttpGet]
        [Route("data/{SettingName}")]
        public JsonContent GetWindowPreference(string settingName)
        {
            DataCatalog.EDataCatalogSetting eSettingName;

            if (System.Enum.TryParse(settingName, out eSettingName))
            {
                ICredential credential = _authenticationService.LoadCredential();
                var setting = GetCustomPreferencesConfig(
                    _preferenceHandlerFacade.GetWorkPortalPreference(credential, eSettingName));

                // An empty result is returned as 204 with an empty body instead of being parsed.
                if (String.IsNullOrEmpty(setting))
                {
                    return new JsonContent("")
                    {
                        StatusCode = HttpStatusCode.NoContent
                    };
                }

                // The stored text must be a JSON object; JObject.Parse throws on arrays or
                // malformed text.
                return new JsonContent(JObject.Parse(setting));
            }
            else
            {
                return new JsonContent("")
                {
                    StatusCode = HttpStatusCode.BadRequest
                };
            }
        }

        #region Private methods

        /// <summary>
        /// Builds the picture value object keyed by the user id, carrying the raw content string
        /// from the form unchanged.
        /// </summary>
        private PictureVO BuildUserPictureVO(int idUser, string content)
        {
            var userPicture = new PictureVO
            {
                Id = idUser,
                FullName = $"userpicture_{idUser}",
                Picture = content
            };

            return userPicture;
        }

        /// <summary>
        /// Applies a partial update to the loaded user: each form field that comes back null, or 0
        /// for delegateUser, leaves the existing value alone.
        /// </summary>
        private UserVO BuildUserVO(UserVO user, FormDataCollection formData)
        {
            string fullName = WebApiUtil.GetFormValue<string>(formData, "fullName", false);
            string email = WebApiUtil.GetFormValue<string>(formData, "email", false);
            int delegateUser = WebApiUtil.GetFormValue(formData, "delegateUser", false, 0);
            string language = WebApiUtil.GetFormValue<string>(formData, "language", false);
            string startPage = WebApiUtil.GetFormValue<string>(formData, "startPage", false);
            bool? notifyByEmail = WebApiUtil.GetFormValue<bool?>(formData, "notifyByEmail", false);
            bool? delegateEnabled = WebApiUtil.GetFormValue<bool?>(formData, "delegateEnabled", false);

            if (fullName != null)
            {
                user.UserFullName = fullName;
            }

            if (email != null)
            {
                user.Email = email;
            }

            // Because 0 means not sent, this form cannot set the delegate user id to 0.
            if (delegateUser != 0)
            {
                user.IdDelegateUser = delegateUser;
            }

            if (language != null)
            {
                user.Language = language;
            }

            if (startPage != null)
            {
                user.UserStartPage = startPage;
            }

            // The nullable booleans let an explicit false be applied, while an absent field keeps
            // the stored value.
            if (notifyByEmail.HasValue)
            {
                user.NotifyByEmail = notifyByEmail;
            }

            if (delegateEnabled.HasValue)
            {
                user.DelegateEnabled = delegateEnabled;
            }

            return user;
        }
        #endregion

        #region Collapse Portal Sidebars Override        
        /// <summary>
        /// Ensures there is always a JSON document to patch: an empty or null stored preference
        /// becomes a default with an empty workportal object.
        /// </summary>
        private string GetCustomPreferencesConfig(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "{workportal:{}}";
            }
            return SetSidebarAttribute(value);
        }

        /// <summary>
        /// Applies the site setting CollapseWorkportalSidebarsOverride, when set, to
        /// workportal.activityCollapseSidebars; without the setting the JSON passes through
        /// untouched.
        /// </summary>
        private static string SetSidebarAttribute(string value)
        {
            dynamic valueObject;

            var overrideCollapsePortalSidebars = CSettingsFactory.Settings["CollapseWorkportalSidebarsOverride"];
            if (overrideCollapsePortalSidebars != null && !String.IsNullOrEmpty(overrideCollapsePortalSidebars))
            {
                // Deserializing to ExpandoObject lets the nested workportal member be set
                // dynamically; the input must contain a workportal object or the dynamic access
                // throws.
                valueObject = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(value);
                valueObject.workportal.activityCollapseSidebars = overrideCollapsePortalSidebars.NullToNullableBool();
                // Re-serializing rewrites the whole document, so formatting may differ from the
                // stored text even though only one property changed.
                value = JsonConvert.SerializeObject(valueObject);
            }
            return value;
        }
        #endregion Collapse Portal Sidebars Override
    }
}
