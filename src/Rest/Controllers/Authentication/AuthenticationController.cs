using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Text;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using PrireNor.Authentication.Service;
using PrireNor.Defs.Authentication;
using PrireNor.Defs;
using PrireNor.Authentication.Util;
using PrireNor.Commons.QRCode;
using Prirenor.Metadata.Settings;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Cache;
using PrireNor.Web.Interfaces.Authentication.OAuth2;
using PrireNor.Authentication.Authenticator.MFA;
using PrireNor.Authentication.Authenticator.MFA.Model;
using PrireNor.Authentication.Model;
using PrireNor.Web.Interfaces.BL;
using PrireNor.Web.Interfaces;
using PrireNor.Log;
using PrireNor.Commons;
using PrireNor.Defs.Authentication.Multiple;
using Prirenor.Interfaces.AuthLog;
using PrireNor.Configuration.Web.Uri;
using PrireNor.Util.MaintenanceWindow;

namespace PrivaTo.Rest.Controllers.Authentication
{
    /// <summary>
    /// Each endpoint that is open before sign-in overrides the class-level user and OAuth2
    /// requirements with AllowAnonymous.
    /// </summary>
    [RoutePrefix("api/Authentication")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class AuthenticationController: ApiController
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IOAuth2AuthorizationServer _oauth2Serverice;
        private readonly IIdentityProviderService _identityProviderService;
        private readonly IQRCodeGenerator _qrCodeGenerator;
        private readonly ISettingsFactory _prirenorSettings;
        private readonly IAuthenticationUtilities _util;
        private readonly IMFAService _mfaService;
        private readonly IGlobalization _globalization;
        private readonly AuthLogService _authLogService;
        private readonly IUriService _uriService;
        private readonly IMaintenanceWindowManager _maintenanceWindowManager;

        public AuthenticationController(
            IAuthenticationService authenticationService,
            IIdentityProviderService identityProviderService,
            IQRCodeGenerator qrCodeGenerator,
            ISettingsFactory prirenorSettings,
            IAuthenticationUtilities util,
            IOAuth2AuthorizationServer oauth2Serverice,
            IMFAService mfaService,
            IGlobalization globalization,
            AuthLogService authlogService,
            IUriService uriService,
            IMaintenanceWindowManager maintenanceWindowManager)
        {
            _authenticationService = authenticationService;
            _identityProviderService = identityProviderService;
            _qrCodeGenerator = qrCodeGenerator;
            _prirenorSettings = prirenorSettings;
            _util = util;
            _oauth2Serverice = oauth2Serverice;
            _mfaService = mfaService;
            _globalization = globalization;
            _authLogService = authlogService;
            _uriService = uriService;
            _maintenanceWindowManager = maintenanceWindowManager;
        }


        /// <summary>
        /// Gets the necessary parameters to create a correct client configuration for Business Core
        /// </summary>
        /// <param name="domain">Current domain</param>
        /// <returns>200 if success</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("PrirenorConfig")]
        public HttpResponseMessage PrirenorConfig(string domain = null)
        {
            // Check caches synchronization status
            CCacheManager.CheckCacheSynchronization();

            // Verify Maintenance window poll before authentication
            _maintenanceWindowManager.VerifyMaintenceWindowPoll();

            // The service result is turned into a read-only dictionary before it is checked and
            // copied into the response.
            var config = _authenticationService.GetPrirenorConfig(HttpContext.Current, domain).ToReadOnlyDictionary();
            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);

            // When the service reports an error, it is expected to also supply
            // "_internal_error_description", "_internal_error_httpStatusCode" and
            // "_internal_error_state". The indexers below throw if any of these keys is absent.
            if (config.ContainsKey("_internal_error"))
            {
                var error = new AuthErrorResponse();
                error.Name = config["_internal_error"].ToString();
                error.ErrorDescription = config["_internal_error_description"].ToString();
                // The stored value is an object, so this unboxing cast only succeeds if it was
                // stored as an HttpStatusCode or its underlying int.
                error.HttpStatusCode = (HttpStatusCode)config["_internal_error_httpStatusCode"];

                var locationErrorUrl = AuthenticationTools.GenerateAuthenticationUriError(config["_internal_error_state"].ToString(), error, HttpContext.Current, AuthenticationTools.GetFullApplicationUrl(HttpContext.Current));
                // The error URL is concatenated by hand into a JSON string literal. A backslash or
                // double quote in it would start an escape sequence or end the string, so
                // backslashes become forward slashes and quotes become hyphens before it is
                // embedded.
                locationErrorUrl = locationErrorUrl.Replace("\\", "/").Replace("\"", "-");

                // The body is a single "redirectErrorPage" property, and it is still sent with
                // 200. The client has to look for that property to tell an error from a
                // configuration.
                result.Content = new StringContent("{\"redirectErrorPage\": \"" + locationErrorUrl + "\"}", Encoding.UTF8, "application/json");
            }
            else
            {
                //Create Json response.
                var responseAsDictionary = new Dictionary<string, object>();
                // The entries are copied into a plain dictionary so that the JSON serializer
                // writes them as one flat object.
                responseAsDictionary.AddRange(config);
                result.Content = new StringContent(JsonConvert.SerializeObject(responseAsDictionary), Encoding.UTF8, "application/json");
            }

            return result;

        }

        /// <summary>
        /// Gets the necessary parameters to redirect the incorrectly authenticated user.
        /// </summary>
        /// <param name="state">Cookie to identify the already incorrectly authenticate user.</param>
        /// <param name="domain">Current domain.</param>
        /// <returns>Http response with the necessary parameters to redirect the incorrectly authenticated user.</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("FederateLoginUrl")]
        public HttpResponseMessage GetFederateLoginUrl(string state = "", string domain = null)
        {
            // An empty or missing state is replaced with a new GUID, so the service always
            // receives a non-empty state.
            if (string.IsNullOrEmpty(state))
            {
                state = Guid.NewGuid().ToString();
            }

            string location = _authenticationService.GetFederateLoginUrl(domain, state, HttpContext.Current);

            //Create Json response.
            var federateLoginUrlAsDictionary = new Dictionary<string, string>();
            federateLoginUrlAsDictionary.Add("federateLoginUrl", location);

            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);
            result.Content = new StringContent(JsonConvert.SerializeObject(federateLoginUrlAsDictionary), Encoding.UTF8, "application/json");

            return result;
        }

        /// <summary>
        /// Gets the necessary parameters to redirect the incorrectly authenticated user to logoff page.
        /// </summary>
        /// <param name="state">Cookie to identify the already incorrectly authenticate user.</param>
        /// <param name="assertionId">Id of the user to be logout</param>
        /// <param name="userIdentity">User identity if Use_Incoming_Translation is true</param>
        /// <param name="domain">Current domain</param>
        /// <param name="invalidateAccessToken">Current access token of the user.</param>
        /// <returns>Http response with the necessary parameters to redirect the incorrectly authenticated user.</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("FederateLogoffUrl")]
        public HttpResponseMessage GetFederateLogoffUrl(string state = "", string assertionId = "", string domainAndUsername = "", string userIdentity = "", string domain = null, string invalidateAccessToken = "")
        {
            // Same rule as the login URL: an empty state gets a fresh GUID.
            if (string.IsNullOrEmpty(state))
            {
                state = Guid.NewGuid().ToString();
            }

            string location = _authenticationService.GetFederateLogoffUrl(domain, state, assertionId, domainAndUsername, userIdentity, invalidateAccessToken, HttpContext.Current);

            //Create Json response.
            var federateLogoffUrlAsDictionary = new Dictionary<string, string>();
            federateLogoffUrlAsDictionary.Add("federateLogoffUrl", location);

            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);
            result.Content = new StringContent(JsonConvert.SerializeObject(federateLogoffUrlAsDictionary), Encoding.UTF8, "application/json");

            return result;
        }


        /// <summary>
        /// Gets the username and password in order to autenticate a user.
        /// </summary>
        /// <param name="source">Cookie source</param>
        /// <param name="internalState">Internal state used for oauth2</param>
        /// <returns>Http response with the necessary parameters to redirect the incorrectly authenticated user.</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("ReadUserCookies")]
        public HttpResponseMessage ReadUserCookies(string source = "loginprincipal", string internalState = "")
        {
            var result = Request.CreateResponse(HttpStatusCode.OK);
            var cookieDictionary = _authenticationService.ReadUserCookies(source, internalState, HttpContext.Current);
            string errorUrl;
            if (cookieDictionary != null && cookieDictionary.TryGetValue("errorUrl", out errorUrl))
            {
                // An "errorUrl" entry turns the response into a 302 redirect instead of JSON. new
                // Uri throws if the value is not an absolute URI.
                result = Request.CreateResponse(HttpStatusCode.Found);
                result.Headers.Location = new Uri(errorUrl);
                return result;
            }

            // Every cookie value is HTML-encoded before serialization, so the client receives
            // encoded text and must decode it if it needs the raw value.
            var encodedCookieDictionary = cookieDictionary.ToDictionary(row => row.Key, row => HttpUtility.HtmlEncode(row.Value));

            result.Content = new StringContent(JsonConvert.SerializeObject(encodedCookieDictionary), Encoding.UTF8, "application/json");
            return result;


        }

        /// <summary>
        /// Gets the username and password in order to autenticate a user.
        /// </summary>
        /// <param name="formData">Form with: username and password</param>
        /// <returns>200 if the user autenticated successfully</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("User")]
        public IHttpActionResult UserAuthenticate(FormDataCollection formData)
        {
            var credentials = new CredentialsFromUser();
            // With no form at all, the credentials are passed on with every field left at its
            // default, and the character check is skipped.
            if (formData != null)
            {
                credentials.Domain = formData.Get("domain") ?? "";
                // Unlike the other fields, a missing user name stays null rather than becoming an
                // empty string.
                credentials.UserName = formData.Get("user");
                credentials.Password = formData.Get("password") ?? "";
                credentials.LoginOption = formData.Get("loginOption") ?? "";

                // A suspicious character in any one of domain, user name or login option rejects
                // the whole request with 400 before the service is called.
                if (ContainsXSSCredentialUsers(credentials))
                {
                    return BadRequest("Some fields have illegal characters");
                }
            }

            var response = _authenticationService.UserAuthenticate(credentials, HttpContext.Current);

            return Ok(response.ToJson());
        }

        /// <summary>
        /// Returns a url to make a redirect to identityprovider to authenticate an incoming user with oauth2 and authorization code.
        /// </summary>
        /// <param name="domain">Current domain</param>
        /// <returns>json with the location and some cookies</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("OAuth2/OAuth2RedirectAuthorizacionData")]
        public IHttpActionResult GetOAuth2RedirectAuthorizacionData([FromUri] string domain = null)
        {
            OAuth2RedirectAuthorizationData data = _authenticationService.GetOAuth2RedirectAuthorizationData(domain, HttpContext.Current);
            return Ok(data.ToJson());
        }

        /// <summary>
        /// Returns a url to make a redirect to identityprovider to authenticate an incoming user with oauth2 and authorization code.
        /// </summary>
        /// <param name="state">Internal state of client.</param>
        /// <param name="domain">Current domain</param>
        /// <returns>json with the location and some cookies</returns>
        /// <remarks>This methos is now as a server request (called from redirect) Not as client.</remarks>
        [AllowAnonymous]
        [HttpGet]
        [Route("OAuth2/OAuth2RedirectAuthorizacionDataAsServer")]
        public IHttpActionResult GetOAuth2RedirectAuthorizationDataAsServer([FromUri] string state, [FromUri] string domain = null)
        {
            OAuth2RedirectAuthorizationData data = _authenticationService.GetOAuth2RedirectAuthorizationDataAsServer(domain, state, HttpContext.Current);
            return Ok(data.ToJson());
        }

        /// <summary>
        /// Gets the username and password in order to autenticate a user.
        /// </summary>
        /// <param name="formData">Form with: username and password</param>
        /// <returns>200 if the user autenticated successfully</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("OAuth2/IdentityProvider/Server/LoginPage")]
        public IHttpActionResult OAuth2IdentityProviderLoginPage(FormDataCollection formData)
        {
            var credentials = new CredentialsFromClientOAuth2();
            credentials.Domain = formData.Get("domain") ?? "";
            credentials.UserName = formData.Get("user");
            credentials.Password = formData.Get("password") ?? "";
            credentials.AccessToken = formData.Get("accessToken") ?? "";
            credentials.OAuth2InternalState = formData.Get("oAuth2InternalState") ?? "";
            // A missing login option falls back to LoginOptions.AlwaysAsk here, whereas the plain
            // user login falls back to an empty string.
            credentials.LoginOption = formData.Get("loginOption") ?? LoginOptions.AlwaysAsk;
            var keepAuth = formData.Get("keepAuthentication") ?? "true";
            // Only the text "false", in any letter case, turns KeepAuthentication off. A missing
            // field or any other value, such as "0" or "no", leaves it on.
            credentials.KeepAuthentication = !keepAuth.Equals("false", StringComparison.InvariantCultureIgnoreCase);

            var response = _identityProviderService.OAuth2Authenticate(credentials, HttpContext.Current);

            return Ok(response.ToJson());
        }

        /// <summary>
        /// This validate ssoback cookie. Then get access token.
        /// </summary>
        /// <param name="formData">Form with: oAuth2InternalState</param>
        /// <returns>OAuth2ProviderResponse result.</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("OAuth2/IdentityProvider/Server/ValidateSession")]
        public IHttpActionResult OAuth2IdentityProviderValidateSession(FormDataCollection formData)
        {
            var state = formData.Get("oAuth2InternalState") ?? "";
            // The value is lowercased so that "True" or "TRUE" also count. Anything other than
            // "true", including a missing field, is treated as false.
            var isSsoBack = (formData.Get("oauth2sso") ?? "false").ToLower();
            var response = _identityProviderService.OAuth2AuthenticateWithSSOCookie(state, isSsoBack.Equals("true"), HttpContext.Current);
            return Ok(response.ToJson());
        }

        /// <summary>
        /// Gets the HttpResponseMessage for the authentication request with sync token
        /// </summary>
        /// <param name="formData">FormDataCollection with the sync token</param>
        /// <returns>HttpStatusCode and cookies</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("OAuth2/AuthenticateWithSyncToken")]
        public IHttpActionResult OAuth2SyncToken(FormDataCollection formData)
        {
            // A null form is replaced with an empty collection so that Get returns null and the
            // token becomes an empty string instead of throwing.
            string syncToken = (formData ?? new FormDataCollection(new List<KeyValuePair<string, string>>())).Get("syncToken") ?? "";

            var response = _authenticationService.UserAuthenticateWithSyncToken(syncToken, HttpContext.Current);

            return Ok(response.ToJson());
        }

        /// <summary>
        /// Gets the authentication config for OAuth2 client
        /// </summary>
        /// <param name="domain">domain can be null</param>
        /// <returns>Configuration response for OAuth2 client</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("OAuth2/OAuth2AuthenticationConfig")]
        public IHttpActionResult GetOAuth2AuthenticationConfig([FromUri] string domain = null)
        {
            var config = _authenticationService.GetOAuth2ClientConfig(domain, HttpContext.Current);
            return Ok(config.ToJson());
        }

        /// <summary>
        /// Gets the authentication status using the principalInjection authenticator
        /// </summary>
        /// <param name="calls">Recursive iteration (internal)</param>
        /// <returns>Authentication response with principalInjection authenticator</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("IsAuthenticatedWithPrincipalInjection")]
        public HttpResponseMessage IsAuthenticatedWithPrincipalInjection([FromUri] int calls = 0)
        {
            var authenticationResponse = _authenticationService.IsAuthenticatedWithPrincipalInjection(calls);
            // The HTTP status is taken from the authentication response itself, so this endpoint
            // can return codes other than 200.
            return Request.CreateResponse(authenticationResponse.HttpStatusCode, authenticationResponse.ToJson());
        }

        /// <summary>
        /// Gets the Oauth2 user profile
        /// </summary>
        /// <param name="formData">FormDataCollection with the acccess token</param>
        /// <returns>HttpStatusCode</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("OAuth2/Profile")]
        public IHttpActionResult OAuth2UserProfile(FormDataCollection formData)
        {
            // When no token is sent, the text form of the all-zero GUID is validated instead, so
            // validation never receives null.
            var accessToken = formData.Get("accessToken") ?? Guid.Empty.ToString();

            var validation = _oauth2Serverice.IsAccessTokenValid(accessToken);
            if (!validation.IsValid)
            {
                // An invalid token still answers 200, only without a body. Callers have to treat
                // an empty response as "no profile".
                return Ok();
            }

            var userProfile = _authenticationService.GetOAuth2UserProfile(accessToken);

            return Ok(userProfile.ToJson());
        }

        /// <summary>
        /// Gets the qr code for the url that gives access without contexts
        /// </summary>
        /// <returns>the qr code image in base64 format</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("AccessQRCode")]
        public string GetAccessQRCode()
        {
            var cred = _authenticationService.LoadCredential(HttpContext.Current);
            var url = GetProjectUrl();
            if (cred != null)
            {
                url = url + "?userName=" + cred.UserName + "&domain=" + cred.Domain;
            }

            var image = _qrCodeGenerator.GenerateQRCodeAsBase64String(url);

            return image;
        }

        /// <summary>
        /// Gets the notification hub connection
        /// </summary>
        /// <returns>notification hub connection</returns>
        [AllowOAuth2]
        [AllowUserAuthenticated]
        [HttpGet]
        [Route("NotificationHubConnection")]
        public HttpResponseMessage GetNotificationHubConnection()
        {
            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);

            string notificationHubConnection = _authenticationService.GetAzureNotificationHubConnection();
            // The service's string is sent as the body unchanged and labelled as JSON, so it must
            // already be valid JSON.
            result.Content = new StringContent(notificationHubConnection, Encoding.UTF8, "application/json");

            return result;
        }


        /// <summary>
        /// Gets the user identity
        /// </summary>
        /// <returns>user identity</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("UserIdentity")]
        public HttpResponseMessage GetUserIdentity()
        {
            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);

            string userIdentity = _authenticationService.GetUserIdentity(HttpContext.Current);
            // The identity is HTML-encoded and then serialized as a JSON string.
            result.Content = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, string> { { "userIdentity", HttpUtility.HtmlEncode(userIdentity) ?? "" } }), Encoding.UTF8, "application/json");

            return result;
        }

        /// <summary>
        /// Gets the url of the project
        /// </summary>
        /// <returns>the project url</returns>
        private string GetProjectUrl()
        {
            var protocol = _uriService.GetProtocol();
            var project = UtilServer.GetAppName();
            var server = UtilServer.GetServerName();
            string url = string.Format("{0}://{1}/{2}", protocol, server, project);

            return url;
        }

        /// <summary>
        /// Validate code to do login
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>Response</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("User/ValidateCode")]
        public IHttpActionResult ValidateCode(FormDataCollection formData)
        {
            var verificationCode = string.Empty;
            if (formData != null)
            {
                // Get returns null for an absent field, so the code can reach the service as null
                // even though it starts out empty.
                verificationCode = formData.Get("verificationCode");
            }

            var response = _authenticationService.UserAuthenticateWithMFA(verificationCode, HttpContext.Current);

            return Ok(response.ToJson());
        }

        /// <summary>
        /// Validate code to do login to identity provider.
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>Response</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("OAuth2/IdentityProvider/Server/ValidateCode")]
        public IHttpActionResult ValidateCodeForIdentityProvider(FormDataCollection formData)
        {
            var verificationCode = string.Empty;
            var credentials = new CredentialsFromClientOAuth2();
            if (formData != null)
            {
                // As in ValidateCode, a missing verification code is passed on as null. The
                // credential fields are only filled when a form is present.
                verificationCode = formData.Get("verificationCode");
                credentials.Domain = formData.Get("domain") ?? "";
                credentials.UserName = formData.Get("user");
                credentials.Password = formData.Get("password") ?? "";
                credentials.AccessToken = formData.Get("accessToken") ?? "";
                credentials.OAuth2InternalState = formData.Get("oAuth2InternalState") ?? "";
                credentials.LoginOption = formData.Get("loginOption") ?? LoginOptions.AlwaysAsk;
                var keepAuth = formData.Get("keepAuthentication") ?? "true";
                // Same rule as the login page: only "false", ignoring case, disables
                // KeepAuthentication.
                credentials.KeepAuthentication = !keepAuth.Equals("false", StringComparison.InvariantCultureIgnoreCase);
            }

            var response = _identityProviderService.OAuth2AuthenticateWithMFA(verificationCode, credentials, HttpContext.Current);

            return Ok(response.ToJson());
        }

        /// <summary>
        /// Send Code use to send authentication
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>Sent status</returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("User/SendCode")]
        public IHttpActionResult SendCode(FormDataCollection formData)
        {
            var providerType = string.Empty;

            if (formData != null)
            {
                // An absent field leaves providerType null even though it starts out empty.
                providerType = formData.Get("providerType");
            }

            SendMessageResponse result = _mfaService.SendVerify(providerType, HttpContext.Current);

            return Ok(result);
        }

        /// <summary>
        /// Gets the authentication config for multiple authenticator by domain
        /// </summary>
        /// <param name="domain">domain can be null</param>
        /// <returns>Configuration response for multiple authentication</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("User/MultipleAuthenticator/Config")]
        public HttpResponseMessage GetAuthenticationConfigForMultipleAuthenticatorByDomain([FromUri] string domain = "domain")
        {
            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);
            // Unlike PrirenorConfig, the map is kept in its immutable form here so that entries can
            // be added below before it is serialized.
            var config = _authenticationService.GetPrirenorConfig(HttpContext.Current, domain);
            if (config.ContainsKey("_internal_error"))
            {
                var error = new AuthErrorResponse();
                error.Name = config["_internal_error"].ToString();
                error.ErrorDescription = config["_internal_error_description"].ToString();
                error.HttpStatusCode = (HttpStatusCode)config["_internal_error_httpStatusCode"];

                var locationErrorUrl = AuthenticationTools.GenerateAuthenticationUriError(config["_internal_error_state"].ToString(), error, HttpContext.Current, AuthenticationTools.GetFullApplicationUrl(HttpContext.Current));
                // Same escaping as in PrirenorConfig: the URL goes into a hand-built JSON string, so
                // backslashes and quotes must not survive.
                locationErrorUrl = locationErrorUrl.Replace("\\", "/").Replace("\"", "-");

                result.Content = new StringContent("{\"redirectErrorPage\": \"" + locationErrorUrl + "\"}", Encoding.UTF8, "application/json");
            }
            else
            {
                MultipleAuthenticatorConfiguration multipleAuthenticatorResult = _authenticationService.GetAuthenticationConfigForMultipleAuthenticatorByDomain(domain, HttpContext.Current);
                if (!multipleAuthenticatorResult.HasError)
                {
                    // AddOrUpdate returns a new map rather than changing the existing one, so
                    // every call must be assigned back to config or the entry is lost.
                    config = config.AddOrUpdate("homeRealmDiscoveryURL", multipleAuthenticatorResult.HomeRealmDiscoveryURL);
                    config = config.AddOrUpdate("federationLoginBindingProtocol", multipleAuthenticatorResult.FederationLoginBindingProtocol);
                    config = config.AddOrUpdate("isQuickLogin", multipleAuthenticatorResult.IsQuickLogin);
                    config = config.AddOrUpdate("multipleAuthenticationType", multipleAuthenticatorResult.AuthenticationType);
                    config = config.AddOrUpdate("multipleAuthenticationSubType", multipleAuthenticatorResult.AuthenticationSubType);
                    config = config.AddOrUpdate("isFormsAuthenticationEnabled", multipleAuthenticatorResult.IsFormsAuthenticationEnabled);
                    // The redirect login page key is only written when it has a value, so clients
                    // must treat it as optional.
                    if (!string.IsNullOrEmpty(multipleAuthenticatorResult.FormsAuthenticationRedirectLoginPage))
                    {
                        config = config.AddOrUpdate("formsAuthenticationRedirectLoginPage", multipleAuthenticatorResult.FormsAuthenticationRedirectLoginPage);
                    }

                    // Create JSON response
                    var responseAsDictionary = new Dictionary<string, object>();
                    responseAsDictionary.AddRange(config.ToReadOnlyDictionary());
                    result.Content = new StringContent(JsonConvert.SerializeObject(responseAsDictionary), Encoding.UTF8, "application/json");
                }
                else
                {
                    var locationErrorUrl = AuthenticationTools.GenerateAuthenticationUriError(multipleAuthenticatorResult.Error.State, multipleAuthenticatorResult.Error, HttpContext.Current, AuthenticationTools.GetFullApplicationUrl(HttpContext.Current));
                    // Same escaping applies to the error URL built from the multiple-authenticator
                    // result.
                    locationErrorUrl = locationErrorUrl.Replace("\\", "/").Replace("\"", "-");

                    result.Content = new StringContent("{\"redirectErrorPage\": \"" + locationErrorUrl + "\"}", Encoding.UTF8, "application/json");
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the user's last login date
        /// </summary>
        /// <returns>The date</returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("User/PreviousLoginDate")]
        public DateTime GetPreviousLoginDate()
        {
            var credential = _authenticationService.LoadCredential(HttpContext.Current);
            if (credential == null)
            {
                // With no loaded credential the request fails with 401 before the login log is
                // read.
                throw new HttpException((int)HttpStatusCode.Unauthorized, "Authentication error");
            }

            AuthLogInfo lastLogin = _authLogService.GetLastLoginDate(credential.UserId);
            // The stored login date is converted from server time to the client's time zone and
            // culture taken from the credential.
            var date = _globalization.ServerDateToClientDateWithCulture(lastLogin.Date, credential?.TimeZone);

            return date;
        }

        /// <summary>
        /// Determines whether XSS characters are containing a CredentialsFromUser.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns><c>true</c> if [contains XSS credentialUsers] [the specified credentials]; otherwise, <c>false</c>.</returns>
        private bool ContainsXSSCredentialUsers(CredentialsFromUser credentials)
        {
            var containsXSSIndomain = UtilServer.ContainsXSSCharacters(credentials.Domain);
            var containsXSSInUsername = UtilServer.ContainsXSSCharacters(credentials.UserName);
            var containsXSSInLoginOptions = UtilServer.ContainsXSSCharacters(credentials.LoginOption);

            // Every field is checked so that a single flagged value is enough to return true.
            return containsXSSIndomain || containsXSSInUsername || containsXSSInLoginOptions;
        }
    }
}
