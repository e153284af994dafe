// Stand-in for the missing product library PrireNor.Authentication.Service: the authentication
// service (sign-in against the seed data's users, sessions kept in memory).
using System.Globalization;
using System.Web;
using PrireNor.Defs;

namespace PrireNor.Authentication.Service
{
    public partial interface IAuthenticationService
    {
        ICredential GetCurrentCredential(HttpContext context);

        /// <summary>True when the request belongs to a valid signed-in session.</summary>
        bool ValidateSession(HttpContext context);

        CultureInfo GetCurrencyCulture(ICredential credential, HttpContext context);

        /// <summary>The login page's configuration (on error, the keys _internal_error, _internal_error_description, _internal_error_httpStatusCode and _internal_error_state).</summary>
        LanguageExt.HashMap<string, object> GetPrirenorConfig(HttpContext context, string domain);

        string GetFederateLoginUrl(string domain, string state, HttpContext context);

        string GetFederateLogoffUrl(string domain, string state, string assertionId, string domainAndUsername, string userIdentity, string invalidateAccessToken, HttpContext context);

        System.Collections.Generic.Dictionary<string, string> ReadUserCookies(string source, string internalState, HttpContext context);

        PrireNor.Authentication.Model.AuthenticationResponse UserAuthenticate(PrireNor.Authentication.Model.CredentialsFromUser credentials, HttpContext context);

        PrireNor.Defs.Authentication.OAuth2RedirectAuthorizationData GetOAuth2RedirectAuthorizationData(string domain, HttpContext context);

        PrireNor.Defs.Authentication.OAuth2RedirectAuthorizationData GetOAuth2RedirectAuthorizationDataAsServer(string domain, string state, HttpContext context);

        PrireNor.Authentication.Model.AuthenticationResponse UserAuthenticateWithSyncToken(string syncToken, HttpContext context);

        PrireNor.Defs.Authentication.OAuth2ClientConfig GetOAuth2ClientConfig(string domain, HttpContext context);

        PrireNor.Authentication.Model.AuthenticationResponse IsAuthenticatedWithPrincipalInjection(int calls);

        PrireNor.Defs.Authentication.OAuth2UserProfile GetOAuth2UserProfile(string accessToken);

        /// <summary>The signed-in user's credential; null when the request has no session.</summary>
        ICredential LoadCredential(HttpContext context);

        string GetAzureNotificationHubConnection();

        string GetUserIdentity(HttpContext context);

        PrireNor.Authentication.Model.AuthenticationResponse UserAuthenticateWithMFA(string verificationCode, HttpContext context);

        PrireNor.Defs.Authentication.Multiple.MultipleAuthenticatorConfiguration GetAuthenticationConfigForMultipleAuthenticatorByDomain(string domain, HttpContext context);

        PrireNor.Defs.Authentication.LogOutResponse LogOut(HttpContext context, string sourceLogout, string userIdentity = null);

        System.Collections.Generic.List<string> GetAvailableDomains();

        System.Collections.Generic.List<string> GetAllAvailableDomains();

        PrireNor.Defs.Authentication.SecretQuestionResponse SecretQuestion(string domain, string user);

        PrireNor.Defs.Authentication.ChangePasswordResponse ChangePassword(HttpContext context, string domain, string user, string password, string newPassword, string secretQuestion, string secretAnswer);

        PrireNor.Defs.Authentication.UnlockAccountResponse UnlockAccount(string domain, string user, string password, string observation);

        bool IsQuickLoginAllowed();

        Prirenor.MD.Services.Forms.EAuthenticationType GetCurrentAuthenticationType();

        Prirenor.MD.Services.Forms.EAuthenticationSubType GetCurrentAuthenticationSubType();

        System.Collections.Generic.List<EnabledUser> GetEnabledUsers(string domain);

        PrireNor.Defs.Authentication.ForgottenPasswordResponse ForgottenPassword(string user, string domain, string secretAnswer, HttpContext context);

        T GetAuthenticationOptions<T>() where T : class, new();

        string GetApplicationUrl(HttpContext context);

        string GetAccessTokenFromAuthorizationServer(string code, string state, HttpContext context);

        string GetAccessTokenForWorkportal(string code, string state, HttpContext context);
    }
}

namespace PrireNor.Authentication.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;
    using LanguageExt;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PrireNor.Authentication.Model;
    using PrireNor.Authentication.SessionValidationMethod;
    using PrireNor.Defs.Authentication;
    using PrireNor.Defs.Authentication.Multiple;
    using PrireNor.Defs.Authentication.OAuth2.Model;
    using PrireNor.Organization.Users;
    using PrireNor.Web.Interfaces.Authentication.OAuth2;
    using PrireNor.Web.Interfaces.Authentication.Options;
    using Prirenor.Injection.Attributes;
    using Prirenor.Interfaces.AuthLog;
    using Prirenor.MD.Services.Forms;
    using Prirenor.Settings;

    /// <summary>A user that may sign in (quick-login list).</summary>
    public partial class EnabledUser
    {
        public int IdUser { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
    }

    /// <summary>
    /// The authentication service. Users and passwords are PrireNor.Organization.Users.UserDirectory
    /// (seed.json "users"); a password sign-in creates a session (Stubs.Sessions) that later requests
    /// carry in the PrireNorSession cookie (mirrored into the ASP.NET session when there is one).
    /// ValidateRequest puts the signed-in user on HttpContext.User for the REST filter: from an OAuth2
    /// bearer token, HTTP Basic credentials or the session cookie. Nothing opens a network connection.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AuthenticationService : IAuthenticationService
    {
        public const string CredentialItem = "PrireNor.Credential";
        public const string SessionKey = "PrireNor.SessionId";
        public const string XsrfCookieName = "XSRF-TOKEN";
        public const string XsrfHeaderName = "X-XSRF-TOKEN";

        private static readonly Dictionary<int, int> _failedLogins = new Dictionary<int, int>();
        private static readonly Dictionary<int, Tuple<string, string>> _secretQuestions = new Dictionary<int, Tuple<string, string>>();

        /// <summary>The messages the stand-in would have mailed (forgotten passwords), newest last.</summary>
        public static readonly List<string> SentMessages = new List<string>();

        private readonly IOAuth2AuthorizationServer _oauth2Server;
        private readonly IOptionsManager _optionsManager;

        public AuthenticationService(IOAuth2AuthorizationServer oauth2Server, IOptionsManager optionsManager)
        {
            _oauth2Server = oauth2Server;
            _optionsManager = optionsManager;
        }

        private static OAuth2AuthorizationServer Server(IOAuth2AuthorizationServer server)
        {
            return server as OAuth2AuthorizationServer ?? new OAuth2AuthorizationServer();
        }

        // ---- request validation -------------------------------------------------------------

        /// <summary>
        /// Validates the request's session once: a valid OAuth2 bearer token, HTTP Basic credentials
        /// of an enabled user, or a live session cookie (or ASP.NET session) make that user
        /// HttpContext.User, record how in Items[ValidationMethod.Name], and the credential in
        /// Items[CredentialItem]. Call it before the REST filter runs (AuthenticateRequest /
        /// PostAcquireRequestState); GetCurrentCredential calls it too.
        /// </summary>
        public static CCredential ValidateRequest(HttpContext context)
        {
            if (context == null)
            {
                return null;
            }
            var existing = context.Items[CredentialItem] as CCredential;
            if (existing != null)
            {
                return existing;
            }

            var authorization = context.Request.Headers["Authorization"];
            System.Net.Http.Headers.AuthenticationHeaderValue header = null;
            if (!string.IsNullOrEmpty(authorization))
            {
                System.Net.Http.Headers.AuthenticationHeaderValue.TryParse(authorization, out header);
            }

            if (header != null && "Bearer".Equals(header.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                var token = new OAuth2AuthorizationServer().FindValidToken(header.Parameter);
                var user = token == null ? null : UserDirectory.Find(token.UserId);
                if (user != null && user.Enabled)
                {
                    return SetPrincipal(context, user, ValidationMethod.ApiOAuth2Token, token.AccessToken);
                }
                return null;
            }

            if (header != null && "Basic".Equals(header.Scheme, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(header.Parameter))
            {
                string keys;
                try
                {
                    keys = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
                }
                catch (FormatException)
                {
                    keys = "";
                }
                var colon = keys.IndexOf(':');
                if (colon > 0)
                {
                    var user = UserDirectory.Find(null, keys.Substring(0, colon));
                    if (user != null && user.Enabled && !user.Locked && user.Password == keys.Substring(colon + 1))
                    {
                        return SetPrincipal(context, user, ValidationMethod.HttpBasic, null);
                    }
                }
            }

            var session = CurrentSession(context);
            if (session != null && !session.PendingMfa)
            {
                var user = UserDirectory.Find(session.UserId);
                if (user != null && user.Enabled)
                {
                    var xsrf = context.Request.Headers[XsrfHeaderName];
                    context.Items["hasXSRF"] = string.IsNullOrEmpty(xsrf) || xsrf == session.XsrfToken;
                    return SetPrincipal(context, user, ValidationMethod.Session, session.Id, session.Federated);
                }
            }
            return null;
        }

        /// <summary>The live session of the request (cookie, else ASP.NET session), or null.</summary>
        public static Stubs.SessionRecord CurrentSession(HttpContext context)
        {
            if (context == null)
            {
                return null;
            }
            Stubs.SessionRecord session = null;
            var cookie = context.Request.Cookies[Stubs.Sessions.CookieName];
            if (cookie != null)
            {
                session = Stubs.Sessions.Get(cookie.Value);
            }
            if (session == null && context.Session != null)
            {
                session = Stubs.Sessions.Get(context.Session[SessionKey] as string);
            }
            return session;
        }

        /// <summary>Makes the user the request's principal: a claims identity (name, e-mail, roles) for a federated session, else a plain one.</summary>
        private static CCredential SetPrincipal(HttpContext context, UserRecord user, string validationMethod, string sessionId, bool federated = false)
        {
            var credential = new CCredential(user) { ValidationMethod = validationMethod, SessionId = sessionId };
            IIdentity identity = new GenericIdentity(user.Login, "PrireNor");
            if (federated)
            {
                var claims = new List<Microsoft.IdentityModel.Claims.Claim>
                {
                    new Microsoft.IdentityModel.Claims.Claim(System.Security.Claims.ClaimTypes.Name, user.DomainAndLogin),
                    new Microsoft.IdentityModel.Claims.Claim(System.Security.Claims.ClaimTypes.Email, user.Email ?? "")
                };
                claims.AddRange(user.Roles.Select(r => new Microsoft.IdentityModel.Claims.Claim(System.Security.Claims.ClaimTypes.Role, r)));
                identity = new Microsoft.IdentityModel.Claims.ClaimsIdentity(claims, "Federation");
            }
            var principal = new GenericPrincipal(identity, user.Roles.ToArray());
            context.User = principal;
            Thread.CurrentPrincipal = principal;
            context.Items[ValidationMethod.Name] = validationMethod;
            context.Items[CredentialItem] = credential;
            return credential;
        }

        private static void ClearPrincipal(HttpContext context)
        {
            context.Items.Remove(CredentialItem);
            context.Items.Remove(ValidationMethod.Name);
            var anonymous = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            context.User = anonymous;
            Thread.CurrentPrincipal = anonymous;
        }

        /// <summary>Starts a session for a user: cookie, ASP.NET session, principal, authentication log.</summary>
        public static Stubs.SessionRecord StartSession(HttpContext context, UserRecord user, bool pendingMfa = false, bool federated = false)
        {
            var session = Stubs.Sessions.Create(user.Id, ValidationMethod.Session);
            session.PendingMfa = pendingMfa;
            session.Federated = federated;
            if (context != null)
            {
                context.Response.Cookies.Add(new HttpCookie(Stubs.Sessions.CookieName, session.Id) { HttpOnly = true, Path = "/" });
                context.Response.Cookies.Add(new HttpCookie(XsrfCookieName, session.XsrfToken) { Path = "/" });
                if (context.Session != null)
                {
                    context.Session[SessionKey] = session.Id;
                }
                ClearPrincipal(context);
                if (!pendingMfa)
                {
                    SetPrincipal(context, user, ValidationMethod.Session, session.Id, federated);
                }
            }
            if (!pendingMfa)
            {
                lock (_failedLogins)
                {
                    _failedLogins.Remove(user.Id);
                }
                AuthLogService.Write(user.Id, user.Domain, user.Login, AuthenticationLogEventType.Login, AuthenticationLogEventSubType.Success);
            }
            return session;
        }

        /// <summary>Ends the request's session; returns the user it belonged to, or null.</summary>
        public static UserRecord EndSession(HttpContext context)
        {
            var session = CurrentSession(context);
            if (context != null)
            {
                if (context.Request.Cookies[Stubs.Sessions.CookieName] != null)
                {
                    context.Response.Cookies.Add(new HttpCookie(Stubs.Sessions.CookieName, "") { Expires = DateTime.UtcNow.AddDays(-1), Path = "/", HttpOnly = true });
                    context.Response.Cookies.Add(new HttpCookie(XsrfCookieName, "") { Expires = DateTime.UtcNow.AddDays(-1), Path = "/" });
                }
                if (context.Session != null)
                {
                    context.Session.Remove(SessionKey);
                }
                ClearPrincipal(context);
            }
            if (session == null)
            {
                return null;
            }
            Stubs.Sessions.End(session.Id);
            var user = UserDirectory.Find(session.UserId);
            if (user != null && !session.PendingMfa)
            {
                AuthLogService.Write(user.Id, user.Domain, user.Login, AuthenticationLogEventType.Logout, AuthenticationLogEventSubType.Success);
            }
            return user;
        }

        /// <summary>
        /// Checks a user name (optionally "domain\user") and password against the directory. A wrong
        /// password counts a failure; MaxFailedLogins failures (setting, default 5) lock the user.
        /// </summary>
        public static AuthenticationResponse CheckCredentials(string domain, string userName, string password, out UserRecord user)
        {
            user = UserDirectory.Find(string.IsNullOrEmpty(domain) ? null : domain, userName);
            var refused = new AuthenticationResponse
            {
                IsAuthenticate = false,
                HttpStatusCode = HttpStatusCode.Unauthorized,
                DomainAndUsername = string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName
            };
            if (string.IsNullOrEmpty(userName))
            {
                refused.Error = "invalid_request";
                refused.Message = "The user name is required.";
                refused.HttpStatusCode = HttpStatusCode.BadRequest;
                return refused;
            }
            if (user == null)
            {
                refused.Error = "invalid_credentials";
                refused.Message = "The user name or password is not valid.";
                AuthLogService.Write(0, domain, userName, AuthenticationLogEventType.LoginFailed, AuthenticationLogEventSubType.UnknownUser);
                return refused;
            }
            refused.DomainAndUsername = user.DomainAndLogin;
            if (!user.Enabled)
            {
                refused.Error = "user_disabled";
                refused.Message = "The user is disabled.";
                refused.HttpStatusCode = HttpStatusCode.Forbidden;
                AuthLogService.Write(user.Id, user.Domain, user.Login, AuthenticationLogEventType.LoginFailed, AuthenticationLogEventSubType.DisabledUser);
                return refused;
            }
            if (user.Locked)
            {
                refused.Error = "user_locked";
                refused.Message = "The user is locked.";
                refused.HttpStatusCode = HttpStatusCode.Forbidden;
                AuthLogService.Write(user.Id, user.Domain, user.Login, AuthenticationLogEventType.LoginFailed, AuthenticationLogEventSubType.LockedUser);
                return refused;
            }
            if (user.Password != (password ?? ""))
            {
                int failures;
                lock (_failedLogins)
                {
                    _failedLogins.TryGetValue(user.Id, out failures);
                    _failedLogins[user.Id] = ++failures;
                }
                int max;
                if (!int.TryParse(CSettingsFactory.Settings["MaxFailedLogins"], out max) || max <= 0)
                {
                    max = 5;
                }
                refused.Error = "invalid_credentials";
                refused.Message = "The user name or password is not valid.";
                AuthLogService.Write(user.Id, user.Domain, user.Login, AuthenticationLogEventType.LoginFailed, AuthenticationLogEventSubType.WrongPassword);
                if (failures >= max)
                {
                    var id = user.Id;
                    UserDirectory.Update(id, u => u.Locked = true);
                    AuthLogService.Write(user.Id, user.Domain, user.Login, AuthenticationLogEventType.AccountLocked, AuthenticationLogEventSubType.WrongPassword);
                }
                return refused;
            }
            return new AuthenticationResponse
            {
                IsAuthenticate = true,
                HttpStatusCode = HttpStatusCode.OK,
                DomainAndUsername = user.DomainAndLogin,
                IdUser = user.Id,
                FullName = user.FullName
            };
        }

        /// <summary>Whether sign-ins need a second factor (appSetting MFAEnabled = true).</summary>
        public static bool IsMfaEnabled => string.Equals(CSettingsFactory.Settings["MFAEnabled"], "true", StringComparison.OrdinalIgnoreCase);

        // ---- IAuthenticationService -----------------------------------------------------------

        public ICredential GetCurrentCredential(HttpContext context)
        {
            return ValidateRequest(context);
        }

        public bool ValidateSession(HttpContext context)
        {
            return ValidateRequest(context) != null;
        }

        public ICredential LoadCredential(HttpContext context)
        {
            return ValidateRequest(context);
        }

        public System.Globalization.CultureInfo GetCurrencyCulture(ICredential credential, HttpContext context)
        {
            var names = new List<string>();
            if (!string.IsNullOrEmpty(credential?.Culture))
            {
                names.Add(credential.Culture);
            }
            var languages = context?.Request?.UserLanguages;
            if (languages != null)
            {
                names.AddRange(languages.Select(l => l.Split(';')[0].Trim()));
            }
            names.Add(CSettingsFactory.Settings["DefaultCulture"]);
            foreach (var name in names.Where(n => !string.IsNullOrEmpty(n)))
            {
                try
                {
                    return System.Globalization.CultureInfo.GetCultureInfo(name);
                }
                catch (System.Globalization.CultureNotFoundException)
                {
                }
            }
            return System.Globalization.CultureInfo.GetCultureInfo("en-US");
        }

        public EAuthenticationType GetCurrentAuthenticationType()
        {
            EAuthenticationType type;
            return Enum.TryParse(CSettingsFactory.Settings["AuthenticationType"] ?? "", true, out type) ? type : EAuthenticationType.Prirenor;
        }

        public EAuthenticationSubType GetCurrentAuthenticationSubType()
        {
            EAuthenticationSubType subType;
            return Enum.TryParse(CSettingsFactory.Settings["AuthenticationSubType"] ?? "", true, out subType) ? subType : EAuthenticationSubType.None;
        }

        public T GetAuthenticationOptions<T>() where T : class, new()
        {
            return _optionsManager.GetOptions<T>();
        }

        public string GetApplicationUrl(HttpContext context)
        {
            return AuthenticationTools.GetFullApplicationUrl(context);
        }

        public HashMap<string, object> GetPrirenorConfig(HttpContext context, string domain)
        {
            var config = HashMap<string, object>.Empty;
            var domains = GetAllAvailableDomains();
            if (!string.IsNullOrEmpty(domain) && !domains.Contains(domain, StringComparer.OrdinalIgnoreCase))
            {
                return config
                    .AddOrUpdate("_internal_error", "invalid_domain")
                    .AddOrUpdate("_internal_error_description", "The domain '" + domain + "' is not known.")
                    .AddOrUpdate("_internal_error_httpStatusCode", HttpStatusCode.BadRequest)
                    .AddOrUpdate("_internal_error_state", Guid.NewGuid().ToString());
            }
            var credential = ValidateRequest(context);
            return config
                .AddOrUpdate("authenticationType", GetCurrentAuthenticationType().ToString())
                .AddOrUpdate("authenticationSubType", GetCurrentAuthenticationSubType().ToString())
                .AddOrUpdate("domain", domain ?? (domains.Count == 1 ? domains[0] : ""))
                .AddOrUpdate("domains", domains)
                .AddOrUpdate("isQuickLogin", IsQuickLoginAllowed())
                .AddOrUpdate("isMFAEnabled", IsMfaEnabled)
                .AddOrUpdate("isAuthenticated", credential != null)
                .AddOrUpdate("userName", credential?.DomainAndUsername ?? "")
                .AddOrUpdate("environment", CSettingsFactory.Settings["Environment"] ?? "Development")
                .AddOrUpdate("projectName", PrireNor.Defs.UtilServer.GetAppName())
                .AddOrUpdate("applicationUrl", GetApplicationUrl(context));
        }

        public string GetFederateLoginUrl(string domain, string state, HttpContext context)
        {
            var appUrl = GetApplicationUrl(context);
            var type = GetCurrentAuthenticationType();
            var subType = GetCurrentAuthenticationSubType();
            object options = null;
            if (type == EAuthenticationType.Multiple)
            {
                var authenticator = GetAuthenticationOptions<MultipleOptions>().GetAuthenticatorByDomain(domain);
                if (authenticator != null)
                {
                    type = authenticator.Type;
                    subType = authenticator.Subtype;
                    options = authenticator.Options;
                }
            }
            if (type == EAuthenticationType.Federate && subType == EAuthenticationSubType.Saml2)
            {
                var saml = options as SamlFederateOptions ?? GetAuthenticationOptions<SamlFederateOptions>();
                if (!string.IsNullOrEmpty(saml.IdentityProviderSSOURL))
                {
                    return saml.IdentityProviderSSOURL + (saml.IdentityProviderSSOURL.Contains("?") ? "&" : "?") + "RelayState=" + Uri.EscapeDataString(state);
                }
            }
            if (type == EAuthenticationType.Federate && subType == EAuthenticationSubType.WSFederation)
            {
                var wsfed = options as WSFederateOptions ?? GetAuthenticationOptions<WSFederateOptions>();
                if (!string.IsNullOrEmpty(wsfed.IdentityProviderURL))
                {
                    return wsfed.IdentityProviderURL + (wsfed.IdentityProviderURL.Contains("?") ? "&" : "?") + "wa=wsignin1.0&wtrealm="
                        + Uri.EscapeDataString(wsfed.Realm ?? appUrl) + "&wctx=" + Uri.EscapeDataString(state);
                }
            }
            // Not federated: the application's own login page.
            return appUrl + "?state=" + Uri.EscapeDataString(state) + (string.IsNullOrEmpty(domain) ? "" : "&domain=" + Uri.EscapeDataString(domain));
        }

        public string GetFederateLogoffUrl(string domain, string state, string assertionId, string domainAndUsername, string userIdentity, string invalidateAccessToken, HttpContext context)
        {
            if (!string.IsNullOrEmpty(invalidateAccessToken))
            {
                Server(_oauth2Server).RevokeToken(invalidateAccessToken);
            }
            var appUrl = GetApplicationUrl(context);
            if (GetCurrentAuthenticationType() == EAuthenticationType.Federate)
            {
                if (GetCurrentAuthenticationSubType() == EAuthenticationSubType.Saml2)
                {
                    var saml = GetAuthenticationOptions<SamlFederateOptions>();
                    if (!string.IsNullOrEmpty(saml.IdentityProviderSLOURL))
                    {
                        return saml.IdentityProviderSLOURL + (saml.IdentityProviderSLOURL.Contains("?") ? "&" : "?") + "RelayState=" + Uri.EscapeDataString(state)
                            + (string.IsNullOrEmpty(assertionId) ? "" : "&SessionIndex=" + Uri.EscapeDataString(assertionId));
                    }
                }
                if (GetCurrentAuthenticationSubType() == EAuthenticationSubType.WSFederation)
                {
                    var wsfed = GetAuthenticationOptions<WSFederateOptions>();
                    if (!string.IsNullOrEmpty(wsfed.IdentityProviderURL))
                    {
                        return wsfed.IdentityProviderURL + (wsfed.IdentityProviderURL.Contains("?") ? "&" : "?") + "wa=wsignout1.0&wreply=" + Uri.EscapeDataString(appUrl);
                    }
                }
            }
            return appUrl + "?logout=true&state=" + Uri.EscapeDataString(state)
                + (string.IsNullOrEmpty(domainAndUsername) ? "" : "&domainAndUsername=" + Uri.EscapeDataString(domainAndUsername));
        }

        public Dictionary<string, string> ReadUserCookies(string source, string internalState, HttpContext context)
        {
            if (!string.IsNullOrEmpty(internalState) && !Server(_oauth2Server).HasPendingAuthorization(internalState))
            {
                return new Dictionary<string, string>
                {
                    ["errorUrl"] = AuthenticationTools.GenerateAuthenticationUriError(internalState, new OAuth2.Errors.OAuth2ErrorResponse().InvalidRequest, context, GetApplicationUrl(context))
                };
            }
            var result = new Dictionary<string, string>();
            var cookies = context.Request.Cookies;
            foreach (string name in cookies.AllKeys.Distinct())
            {
                if (name != null && name.StartsWith(source ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    result[name] = cookies[name].Value;
                }
            }
            var credential = ValidateRequest(context);
            if (credential != null)
            {
                result["domain"] = credential.Domain;
                result["user"] = credential.UserName;
            }
            return result;
        }

        /// <summary>The user named by a federated assertion (SAMLResponse or WS-Fed wresult) of the request, when federation is configured (under Multiple, a user of a domain whose authenticator is Federate).</summary>
        private AuthenticationResponse AuthenticateFederated(HttpContext context, out UserRecord user)
        {
            user = null;
            var refused = new AuthenticationResponse { IsAuthenticate = false, HttpStatusCode = HttpStatusCode.Unauthorized };
            var type = GetCurrentAuthenticationType();
            if (type != EAuthenticationType.Federate && type != EAuthenticationType.Multiple)
            {
                refused.Error = "federation_not_configured";
                refused.Message = "Federated sign-in is not configured (AuthenticationType).";
                return refused;
            }
            string assertionId;
            var name = FederatedAssertion.ReadUserName(context?.Request, out assertionId);
            refused.AssertionId = assertionId;
            if (string.IsNullOrEmpty(name))
            {
                refused.Error = "invalid_assertion";
                refused.Message = "The request has no readable assertion.";
                return refused;
            }
            user = UserDirectory.Find(null, name);
            if (user == null || !user.Enabled || user.Locked
                || (type == EAuthenticationType.Multiple && GetAuthenticationOptions<MultipleOptions>().GetAuthenticatorByDomain(user.Domain)?.Type != EAuthenticationType.Federate))
            {
                refused.Error = "invalid_user";
                refused.Message = "The asserted user '" + name + "' may not sign in.";
                refused.DomainAndUsername = name;
                context.Items[AuthenticationErrors.AuthenticationUserNotFoundCode] = name;
                return refused;
            }
            return new AuthenticationResponse { IsAuthenticate = true, DomainAndUsername = user.DomainAndLogin, IdUser = user.Id, FullName = user.FullName, AssertionId = assertionId };
        }

        public AuthenticationResponse UserAuthenticate(CredentialsFromUser credentials, HttpContext context)
        {
            UserRecord user;
            AuthenticationResponse response;
            if (credentials == null || string.IsNullOrEmpty(credentials.UserName))
            {
                response = AuthenticateFederated(context, out user);
            }
            else
            {
                response = CheckCredentials(credentials.Domain, credentials.UserName, credentials.Password, out user);
            }
            if (!response.IsAuthenticate)
            {
                return response;
            }
            var federated = credentials == null || string.IsNullOrEmpty(credentials.UserName);
            if (IsMfaEnabled && !federated)
            {
                StartSession(context, user, pendingMfa: true);
                response.IsAuthenticate = false;
                response.RequiresMFA = true;
                response.Message = "A verification code is required (User/SendCode, then User/ValidateCode).";
                return response;
            }
            var session = StartSession(context, user, federated: federated);
            response.XsrfToken = session.XsrfToken;
            response.RedirectUrl = GetApplicationUrl(context);
            return response;
        }

        public AuthenticationResponse UserAuthenticateWithMFA(string verificationCode, HttpContext context)
        {
            var session = CurrentSession(context);
            if (session == null || !session.PendingMfa)
            {
                return new AuthenticationResponse { IsAuthenticate = false, Error = "invalid_session", Message = "No sign-in is waiting for a verification code.", HttpStatusCode = HttpStatusCode.Unauthorized };
            }
            var user = UserDirectory.Find(session.UserId);
            if (user == null || string.IsNullOrEmpty(session.MfaCode) || session.MfaCode != (verificationCode ?? "").Trim())
            {
                return new AuthenticationResponse { IsAuthenticate = false, Error = "invalid_code", Message = "The verification code is not valid.", HttpStatusCode = HttpStatusCode.Unauthorized, RequiresMFA = true };
            }
            Stubs.Sessions.End(session.Id);
            var started = StartSession(context, user);
            return new AuthenticationResponse
            {
                IsAuthenticate = true,
                DomainAndUsername = user.DomainAndLogin,
                IdUser = user.Id,
                FullName = user.FullName,
                XsrfToken = started.XsrfToken,
                RedirectUrl = GetApplicationUrl(context)
            };
        }

        public AuthenticationResponse UserAuthenticateWithSyncToken(string syncToken, HttpContext context)
        {
            var token = Server(_oauth2Server).FindValidToken(syncToken);
            var user = token == null ? null : UserDirectory.Find(token.UserId);
            if (user == null || !user.Enabled)
            {
                return new AuthenticationResponse { IsAuthenticate = false, Error = "invalid_token", Message = "The sync token is not valid.", HttpStatusCode = HttpStatusCode.Unauthorized };
            }
            var session = StartSession(context, user);
            return new AuthenticationResponse { IsAuthenticate = true, DomainAndUsername = user.DomainAndLogin, IdUser = user.Id, FullName = user.FullName, XsrfToken = session.XsrfToken };
        }

        public AuthenticationResponse IsAuthenticatedWithPrincipalInjection(int calls)
        {
            var context = HttpContext.Current;
            var credential = ValidateRequest(context);
            if (credential != null)
            {
                return new AuthenticationResponse { IsAuthenticate = true, DomainAndUsername = credential.DomainAndUsername, IdUser = credential.UserId, FullName = credential.FullName };
            }
            // A principal set by the host (e.g. Windows authentication) signs its user in.
            var name = context?.User?.Identity?.Name;
            var user = string.IsNullOrEmpty(name) ? null : UserDirectory.Find(null, name);
            if (user == null || !user.Enabled || user.Locked)
            {
                return new AuthenticationResponse { IsAuthenticate = false, Error = "no_principal", Message = "The request carries no known principal.", HttpStatusCode = HttpStatusCode.Unauthorized, DomainAndUsername = name };
            }
            var session = StartSession(context, user);
            return new AuthenticationResponse { IsAuthenticate = true, DomainAndUsername = user.DomainAndLogin, IdUser = user.Id, FullName = user.FullName, XsrfToken = session.XsrfToken };
        }

        public LogOutResponse LogOut(HttpContext context, string sourceLogout, string userIdentity = null)
        {
            var user = EndSession(context);
            var appUrl = GetApplicationUrl(context);
            if (user == null)
            {
                return new LogOutResponse
                {
                    Logout = false,
                    Message = "There is no session to end.",
                    ErrorUrl = AuthenticationTools.GenerateAuthenticationUriError("", "", "", "no_session", 401, "There is no session to end.", context, appUrl)
                };
            }
            var response = new LogOutResponse { Logout = true, UserName = user.DomainAndLogin, Message = "The session of " + user.DomainAndLogin + " ended." };
            if (sourceLogout != SourceLogout.IdP && GetCurrentAuthenticationType() == EAuthenticationType.Federate
                && GetCurrentAuthenticationSubType() == EAuthenticationSubType.Saml2)
            {
                var saml = GetAuthenticationOptions<SamlFederateOptions>();
                if (!string.IsNullOrEmpty(saml.IdentityProviderSLOURL))
                {
                    response.RedirectUrl = saml.IdentityProviderSLOURL;
                    response.Binding = string.IsNullOrEmpty(saml.LogoutBinding) ? "REDIRECT" : saml.LogoutBinding.ToUpperInvariant();
                }
            }
            return response;
        }

        public OAuth2RedirectAuthorizationData GetOAuth2RedirectAuthorizationData(string domain, HttpContext context)
        {
            return GetOAuth2RedirectAuthorizationDataAsServer(domain, Guid.NewGuid().ToString("N"), context);
        }

        public OAuth2RedirectAuthorizationData GetOAuth2RedirectAuthorizationDataAsServer(string domain, string state, HttpContext context)
        {
            var config = GetOAuth2ClientConfig(domain, context);
            var data = new OAuth2RedirectAuthorizationData { State = state };
            if (!config.Enabled)
            {
                data.Location = AuthenticationTools.GenerateAuthenticationUriError(state, "", "", "oauth2_client_not_configured", 400,
                    "No OAuth2 identity provider is configured (OAuth2ClientConfig.ClientId).", context, GetApplicationUrl(context));
                return data;
            }
            data.Location = config.AuthorizationEndpoint + (config.AuthorizationEndpoint.Contains("?") ? "&" : "?")
                + "response_type=code&client_id=" + Uri.EscapeDataString(config.ClientId)
                + "&redirect_uri=" + Uri.EscapeDataString(config.RedirectUri)
                + "&scope=" + Uri.EscapeDataString(config.Scope ?? "")
                + "&state=" + Uri.EscapeDataString(state ?? "");
            data.Cookies["oauth2state"] = state;
            context?.Response.Cookies.Add(new HttpCookie("oauth2state", state) { HttpOnly = true, Path = "/" });
            return data;
        }

        /// <summary>
        /// The OAuth2 identity provider this application signs in with: appSettings OAuth2ClientConfig.*
        /// (ClientId, ClientSecret, AuthorizationEndpoint, TokenEndpoint, Scope). Endpoints default to
        /// this application's own authorization server, which is the only one the stand-in can reach.
        /// </summary>
        public OAuth2ClientConfig GetOAuth2ClientConfig(string domain, HttpContext context)
        {
            var appUrl = GetApplicationUrl(context);
            var settings = CSettingsFactory.Settings;
            var clientId = settings["OAuth2ClientConfig.ClientId"];
            return new OAuth2ClientConfig
            {
                Enabled = !string.IsNullOrEmpty(clientId),
                Domain = domain,
                ClientId = clientId,
                AuthorizationEndpoint = settings["OAuth2ClientConfig.AuthorizationEndpoint"] ?? appUrl + "oauth2/server/authorize",
                TokenEndpoint = settings["OAuth2ClientConfig.TokenEndpoint"] ?? appUrl + "oauth2/server/token",
                Scope = settings["OAuth2ClientConfig.Scope"] ?? "Api",
                RedirectUri = appUrl + "oauth2/client/callback"
            };
        }

        private string ExchangeCode(string code, string state, HttpContext context, string landing)
        {
            var appUrl = GetApplicationUrl(context);
            var config = GetOAuth2ClientConfig(null, context);
            var server = Server(_oauth2Server);
            var token = server.GetAccessToken(new AccessTokenParameters
            {
                Grant_Type = "authorization_code",
                Code = code,
                Client_Id = config.ClientId,
                Client_Secret = CSettingsFactory.Settings["OAuth2ClientConfig.ClientSecret"],
                Redirect_Uri = null
            });
            var record = token.Error == null ? server.FindValidToken(token.Access_Token) : null;
            var user = record == null ? null : UserDirectory.Find(record.UserId);
            if (user == null || !user.Enabled)
            {
                var error = token.Error ?? new OAuth2.Errors.OAuth2ErrorResponse().InvalidGrant;
                return AuthenticationTools.GenerateAuthenticationUriError(state, error, context, appUrl);
            }
            StartSession(context, user);
            return appUrl + landing;
        }

        public string GetAccessTokenFromAuthorizationServer(string code, string state, HttpContext context)
        {
            return ExchangeCode(code, state, context, "");
        }

        public string GetAccessTokenForWorkportal(string code, string state, HttpContext context)
        {
            return ExchangeCode(code, state, context, "?workportal=true");
        }

        public OAuth2UserProfile GetOAuth2UserProfile(string accessToken)
        {
            var token = Server(_oauth2Server).FindValidToken(accessToken);
            var user = token == null ? null : UserDirectory.Find(token.UserId);
            if (user == null)
            {
                return new OAuth2UserProfile();
            }
            return new OAuth2UserProfile
            {
                IdUser = user.Id,
                GuidUser = user.Guid,
                UserName = user.Login,
                Domain = user.Domain,
                FullName = user.FullName,
                Email = user.Email,
                Scope = token.ScopeText
            };
        }

        public string GetAzureNotificationHubConnection()
        {
            var connection = CSettingsFactory.Settings["AzureNotificationHubConnection"];
            var hub = CSettingsFactory.Settings["AzureNotificationHubName"];
            var json = new JObject { ["enabled"] = !string.IsNullOrEmpty(connection) };
            if (!string.IsNullOrEmpty(connection))
            {
                json["connectionString"] = connection;
                json["hubName"] = hub;
            }
            return json.ToString(Formatting.None);
        }

        /// <summary>
        /// The signed-in user's identity: the user's GUID (GetDomainAndUsernameByUserIdentity reads it
        /// back); empty without a session.
        /// </summary>
        public string GetUserIdentity(HttpContext context)
        {
            var credential = ValidateRequest(context);
            return credential == null ? string.Empty : credential.GuidUser.ToString();
        }

        public MultipleAuthenticatorConfiguration GetAuthenticationConfigForMultipleAuthenticatorByDomain(string domain, HttpContext context)
        {
            var type = GetCurrentAuthenticationType();
            if (type != EAuthenticationType.Multiple)
            {
                return new MultipleAuthenticatorConfiguration
                {
                    AuthenticationType = type.ToString(),
                    AuthenticationSubType = GetCurrentAuthenticationSubType().ToString(),
                    IsQuickLogin = IsQuickLoginAllowed(),
                    IsFormsAuthenticationEnabled = type == EAuthenticationType.Prirenor || type == EAuthenticationType.LDAP
                };
            }
            var authenticator = GetAuthenticationOptions<MultipleOptions>().GetAuthenticatorByDomain(domain);
            if (authenticator == null)
            {
                return new MultipleAuthenticatorConfiguration
                {
                    Error = new AuthErrorResponse(HttpStatusCode.BadRequest, "invalid_domain", "No authenticator is configured for the domain '" + domain + "'.") { State = Guid.NewGuid().ToString() }
                };
            }
            return new MultipleAuthenticatorConfiguration
            {
                AuthenticationType = authenticator.Type.ToString(),
                AuthenticationSubType = authenticator.Subtype.ToString(),
                HomeRealmDiscoveryURL = authenticator.HomeRealmDiscoveryURL,
                FederationLoginBindingProtocol = authenticator.FederationLoginBindingProtocol,
                IsQuickLogin = authenticator.IsQuickLogin && IsQuickLoginAllowed(),
                IsFormsAuthenticationEnabled = authenticator.IsFormsAuthenticationEnabled,
                FormsAuthenticationRedirectLoginPage = authenticator.FormsAuthenticationRedirectLoginPage
            };
        }

        public List<string> GetAvailableDomains()
        {
            return UserDirectory.Users.Where(u => u.Enabled).Select(u => u.Domain).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(d => d).ToList();
        }

        public List<string> GetAllAvailableDomains()
        {
            var domains = UserDirectory.Domains;
            if (GetCurrentAuthenticationType() == EAuthenticationType.Multiple)
            {
                domains.AddRange(GetAuthenticationOptions<MultipleOptions>().Authenticators.Select(a => a.Domain).Where(d => !string.IsNullOrEmpty(d)));
            }
            return domains.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(d => d).ToList();
        }

        public SecretQuestionResponse SecretQuestion(string domain, string user)
        {
            var record = UserDirectory.Find(string.IsNullOrEmpty(domain) ? null : domain, user);
            if (record == null)
            {
                return new SecretQuestionResponse { Success = false, Message = "The user does not exist." };
            }
            Tuple<string, string> question;
            lock (_secretQuestions)
            {
                _secretQuestions.TryGetValue(record.Id, out question);
            }
            return question == null
                ? new SecretQuestionResponse { Success = false, Message = "The user has no secret question." }
                : new SecretQuestionResponse { Success = true, SecretQuestion = question.Item1 };
        }

        public ChangePasswordResponse ChangePassword(HttpContext context, string domain, string user, string password, string newPassword, string secretQuestion, string secretAnswer)
        {
            UserRecord record;
            var check = CheckCredentials(domain, user, password, out record);
            if (!check.IsAuthenticate)
            {
                return new ChangePasswordResponse { Success = false, Error = check.Error, Message = check.Message };
            }
            int minLength;
            if (!int.TryParse(CSettingsFactory.Settings["MinPasswordLength"], out minLength) || minLength <= 0)
            {
                minLength = 6;
            }
            if (string.IsNullOrEmpty(newPassword) || newPassword.Length < minLength)
            {
                return new ChangePasswordResponse { Success = false, Error = "invalid_password", Message = "The new password must have at least " + minLength + " characters." };
            }
            if (newPassword == password)
            {
                return new ChangePasswordResponse { Success = false, Error = "invalid_password", Message = "The new password must differ from the current one." };
            }
            UserDirectory.Update(record.Id, u => u.Password = newPassword);
            if (!string.IsNullOrEmpty(secretQuestion) && !string.IsNullOrEmpty(secretAnswer))
            {
                lock (_secretQuestions)
                {
                    _secretQuestions[record.Id] = Tuple.Create(secretQuestion, secretAnswer);
                }
            }
            AuthLogService.Write(record.Id, record.Domain, record.Login, AuthenticationLogEventType.PasswordChange, AuthenticationLogEventSubType.Success);
            return new ChangePasswordResponse { Success = true, Message = "The password of " + record.DomainAndLogin + " was changed." };
        }

        public UnlockAccountResponse UnlockAccount(string domain, string user, string password, string observation)
        {
            var record = UserDirectory.Find(string.IsNullOrEmpty(domain) ? null : domain, user);
            if (record == null || record.Password != (password ?? ""))
            {
                return new UnlockAccountResponse { Success = false, Error = "invalid_credentials", Message = "The user name or password is not valid." };
            }
            if (!record.Locked)
            {
                return new UnlockAccountResponse { Success = false, Error = "not_locked", Message = "The user is not locked." };
            }
            UserDirectory.Update(record.Id, u => u.Locked = false);
            lock (_failedLogins)
            {
                _failedLogins.Remove(record.Id);
            }
            UserDirectory.Log(record.Id, record.Id, "Unlock", observation);
            return new UnlockAccountResponse { Success = true, Message = "The user " + record.DomainAndLogin + " was unlocked." };
        }

        public bool IsQuickLoginAllowed()
        {
            var environment = CSettingsFactory.Settings["Environment"] ?? "Development";
            return !string.Equals(environment, "Production", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(CSettingsFactory.Settings["QuickLogin"], "false", StringComparison.OrdinalIgnoreCase)
                && (GetCurrentAuthenticationType() == EAuthenticationType.Prirenor
                    || (GetCurrentAuthenticationType() == EAuthenticationType.Multiple
                        && GetAuthenticationOptions<MultipleOptions>().Authenticators.Any(a => a.Type == EAuthenticationType.Prirenor && a.IsQuickLogin)));
        }

        public List<EnabledUser> GetEnabledUsers(string domain)
        {
            return UserDirectory.Users
                .Where(u => u.Enabled && !u.Locked && (string.IsNullOrEmpty(domain) || string.Equals(u.Domain, domain, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(u => u.Login)
                .Select(u => new EnabledUser { IdUser = u.Id, Domain = u.Domain, UserName = u.Login, FullName = u.FullName })
                .ToList();
        }

        public ForgottenPasswordResponse ForgottenPassword(string user, string domain, string secretAnswer, HttpContext context)
        {
            var record = UserDirectory.Find(string.IsNullOrEmpty(domain) ? null : domain, user);
            if (record == null || !record.Enabled)
            {
                return new ForgottenPasswordResponse { Success = false, Error = "invalid_user", Message = "The user does not exist or is disabled." };
            }
            Tuple<string, string> question;
            lock (_secretQuestions)
            {
                _secretQuestions.TryGetValue(record.Id, out question);
            }
            if (question != null && !string.Equals(question.Item2, secretAnswer ?? "", StringComparison.OrdinalIgnoreCase))
            {
                return new ForgottenPasswordResponse { Success = false, Error = "invalid_answer", Message = "The answer to the secret question is not valid." };
            }
            if (string.IsNullOrEmpty(record.Email))
            {
                return new ForgottenPasswordResponse { Success = false, Error = "no_email", Message = "The user has no e-mail address." };
            }
            var newPassword = new OAuth2.OAuth2Tools().GenerateToken().Substring(0, 12);
            UserDirectory.Update(record.Id, u => u.Password = newPassword);
            lock (SentMessages)
            {
                SentMessages.Add("To: " + record.Email + "\nSubject: New password\n\nThe new password of " + record.DomainAndLogin + " is " + newPassword);
            }
            var at = record.Email.IndexOf('@');
            var masked = at > 1 ? record.Email.Substring(0, 1) + new string('*', at - 1) + record.Email.Substring(at) : record.Email;
            return new ForgottenPasswordResponse { Success = true, SentTo = masked, Message = "A new password was sent to " + masked + "." };
        }
    }

    /// <summary>Reads the user a federated sign-in asserts: SAML2 SAMLResponse (base64 XML) or WS-Federation wresult (XML). The stand-in checks no signature.</summary>
    public static partial class FederatedAssertion
    {
        public static string ReadUserName(HttpRequest request, out string assertionId)
        {
            assertionId = null;
            if (request == null)
            {
                return null;
            }
            string xml = null;
            var samlResponse = request.Form["SAMLResponse"] ?? request.QueryString["SAMLResponse"];
            if (!string.IsNullOrEmpty(samlResponse))
            {
                try
                {
                    xml = Encoding.UTF8.GetString(Convert.FromBase64String(samlResponse));
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            else
            {
                xml = request.Form["wresult"];
            }
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            XDocument document;
            try
            {
                document = XDocument.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
            var assertion = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "Assertion");
            assertionId = (string)assertion?.Attribute("ID") ?? (string)assertion?.Attribute("AssertionID");
            var nameId = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "NameID" || e.Name.LocalName == "NameIdentifier");
            if (nameId != null && !string.IsNullOrWhiteSpace(nameId.Value))
            {
                return nameId.Value.Trim();
            }
            var attribute = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "Attribute"
                && (((string)e.Attribute("Name") ?? (string)e.Attribute("AttributeName") ?? "").EndsWith("name", StringComparison.OrdinalIgnoreCase)
                    || ((string)e.Attribute("Name") ?? "").EndsWith("upn", StringComparison.OrdinalIgnoreCase)));
            var value = attribute?.Descendants().FirstOrDefault(e => e.Name.LocalName == "AttributeValue")?.Value;
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}

namespace PrireNor.Authentication.Service
{
    using System;
    using System.Net;
    using System.Net.Http;
    using PrireNor.Authentication.Model;
    using PrireNor.Defs.Authentication;
    using PrireNor.Defs.Authentication.OAuth2.Responses;
    using PrireNor.Organization.Users;
    using PrireNor.Web.Interfaces.Authentication.OAuth2;
    using Prirenor.Injection.Attributes;

    /// <summary>This application acting as an OAuth2 identity provider: its login page, SSO and logout.</summary>
    public partial interface IIdentityProviderService
    {
        OAuth2ProviderResponse OAuth2Authenticate(CredentialsFromClientOAuth2 credentials, HttpContext context);

        OAuth2ProviderResponse OAuth2AuthenticateWithSSOCookie(string oAuth2InternalState, bool isSsoBack, HttpContext context);

        OAuth2ProviderResponse OAuth2AuthenticateWithMFA(string verificationCode, CredentialsFromClientOAuth2 credentials, HttpContext context);

        OAuth2LogOutResponse OAuth2Logout(string sourceLogout, string invalidateAccessToken, string userIdentity, HttpContext context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class IdentityProviderService : IIdentityProviderService
    {
        private readonly OAuth2AuthorizationServer _server;

        public IdentityProviderService(IOAuth2AuthorizationServer server)
        {
            _server = server as OAuth2AuthorizationServer ?? new OAuth2AuthorizationServer();
        }

        /// <summary>Gives the pending authorization its code and answers with the approval page's address.</summary>
        private OAuth2ProviderResponse Approve(string internalState, UserRecord user, HttpContext context)
        {
            var code = _server.IssueCode(internalState, user.Id);
            if (code == null)
            {
                return Refuse("invalid_request", "The authorization request was not found or has expired.", 400);
            }
            return new OAuth2ProviderResponse
            {
                IsAuthenticate = true,
                RedirectUrl = AuthenticationTools.GetFullApplicationUrl(context) + "oauth2/server/approval?oAuth2InternalState=" + Uri.EscapeDataString(internalState),
                Message = "Signed in as " + user.DomainAndLogin + "."
            };
        }

        private static OAuth2ProviderResponse Refuse(string error, string message, int status)
        {
            return new OAuth2ProviderResponse { IsAuthenticate = false, Error = error, Message = message, HttpStatusCode = status };
        }

        public OAuth2ProviderResponse OAuth2Authenticate(CredentialsFromClientOAuth2 credentials, HttpContext context)
        {
            if (credentials == null || !_server.HasPendingAuthorization(credentials.OAuth2InternalState))
            {
                return Refuse("invalid_request", "The authorization request was not found or has expired.", 400);
            }
            UserRecord user;
            var check = AuthenticationService.CheckCredentials(credentials.Domain, credentials.UserName, credentials.Password, out user);
            if (!check.IsAuthenticate)
            {
                return Refuse(check.Error, check.Message, (int)check.HttpStatusCode);
            }
            if (AuthenticationService.IsMfaEnabled)
            {
                AuthenticationService.StartSession(context, user, pendingMfa: true);
                return new OAuth2ProviderResponse { IsAuthenticate = false, RequiresMFA = true, Message = "A verification code is required." };
            }
            if (credentials.KeepAuthentication)
            {
                AuthenticationService.StartSession(context, user);
            }
            return Approve(credentials.OAuth2InternalState, user, context);
        }

        public OAuth2ProviderResponse OAuth2AuthenticateWithSSOCookie(string oAuth2InternalState, bool isSsoBack, HttpContext context)
        {
            if (!_server.HasPendingAuthorization(oAuth2InternalState))
            {
                return Refuse("invalid_request", "The authorization request was not found or has expired.", 400);
            }
            var credential = AuthenticationService.ValidateRequest(context);
            var user = credential == null ? null : UserDirectory.Find(credential.UserId);
            if (user == null)
            {
                return Refuse("login_required", "There is no session to sign in with.", 401);
            }
            return Approve(oAuth2InternalState, user, context);
        }

        public OAuth2ProviderResponse OAuth2AuthenticateWithMFA(string verificationCode, CredentialsFromClientOAuth2 credentials, HttpContext context)
        {
            if (credentials == null || !_server.HasPendingAuthorization(credentials.OAuth2InternalState))
            {
                return Refuse("invalid_request", "The authorization request was not found or has expired.", 400);
            }
            var session = AuthenticationService.CurrentSession(context);
            var user = session == null ? null : UserDirectory.Find(session.UserId);
            if (session == null || !session.PendingMfa || user == null || string.IsNullOrEmpty(session.MfaCode) || session.MfaCode != (verificationCode ?? "").Trim())
            {
                return new OAuth2ProviderResponse { IsAuthenticate = false, RequiresMFA = true, Error = "invalid_code", Message = "The verification code is not valid.", HttpStatusCode = 401 };
            }
            Stubs.Sessions.End(session.Id);
            if (credentials.KeepAuthentication)
            {
                AuthenticationService.StartSession(context, user);
            }
            return Approve(credentials.OAuth2InternalState, user, context);
        }

        public OAuth2LogOutResponse OAuth2Logout(string sourceLogout, string invalidateAccessToken, string userIdentity, HttpContext context)
        {
            var revoked = _server.RevokeToken(invalidateAccessToken) ? 1 : 0;
            var user = AuthenticationService.EndSession(context);
            return new OAuth2LogOutResponse
            {
                Logout = user != null || revoked > 0,
                RevokedTokens = revoked,
                RedirectUrl = AuthenticationTools.GetFullApplicationUrl(context),
                Message = user != null ? "The session of " + user.DomainAndLogin + " ended." : revoked > 0 ? "The access token was revoked." : "There was no session or token to end."
            };
        }
    }

    /// <summary>Shared steps of the federated (SAML2, WS-Federation) assertion consumers.</summary>
    public partial interface IIdentityProviderServiceUtil
    {
        /// <summary>Whether the relay state (RelayState / wctx) names a pending OAuth2 authorization of this server.</summary>
        bool IsAnOAuth2AuthenticationCall(string relayState);

        HttpResponseMessage OAuth2AuthenticationFlow(HttpResponseMessage httpResponse, string relayState, HttpRequestMessage request);

        HttpResponseMessage GetErrorResponse(HttpResponseMessage httpResponse, AuthErrorResponse error, string domainAndUsername, string postLogoutRedirectUri, string idAssertion, HttpRequestMessage request);

        HttpResponseMessage SendErrorResponse(HttpResponseMessage httpResponse, AuthenticationResponse authResponse, string domainAndUsername, string postLogoutRedirectUri, string idAssertion, HttpRequestMessage request);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class IdentityProviderServiceUtil : IIdentityProviderServiceUtil
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly OAuth2AuthorizationServer _server;

        public IdentityProviderServiceUtil(IAuthenticationService authenticationService, IOAuth2AuthorizationServer server)
        {
            _authenticationService = authenticationService;
            _server = server as OAuth2AuthorizationServer ?? new OAuth2AuthorizationServer();
        }

        public bool IsAnOAuth2AuthenticationCall(string relayState)
        {
            return _server.HasPendingAuthorization(relayState);
        }

        public HttpResponseMessage OAuth2AuthenticationFlow(HttpResponseMessage httpResponse, string relayState, HttpRequestMessage request)
        {
            var context = HttpContext.Current;
            var authResponse = _authenticationService.UserAuthenticate(new CredentialsFromUser(), context);
            if (!authResponse.IsAuthenticate)
            {
                return SendErrorResponse(httpResponse, authResponse, authResponse.DomainAndUsername, "", authResponse.AssertionId, request);
            }
            _server.IssueCode(relayState, authResponse.IdUser);
            httpResponse.StatusCode = HttpStatusCode.Found;
            httpResponse.Headers.Location = new Uri(AuthenticationTools.GetFullApplicationUrl(context) + "oauth2/server/approval?oAuth2InternalState=" + Uri.EscapeDataString(relayState));
            return httpResponse;
        }

        public HttpResponseMessage GetErrorResponse(HttpResponseMessage httpResponse, AuthErrorResponse error, string domainAndUsername, string postLogoutRedirectUri, string idAssertion, HttpRequestMessage request)
        {
            var context = HttpContext.Current;
            var uri = AuthenticationTools.GenerateAuthenticationUriError(error?.State, error, context, AuthenticationTools.GetFullApplicationUrl(context), idAssertion);
            if (!string.IsNullOrEmpty(domainAndUsername))
            {
                uri += "&domainAndUsername=" + Uri.EscapeDataString(domainAndUsername);
            }
            if (!string.IsNullOrEmpty(postLogoutRedirectUri))
            {
                uri += "&post_logout_redirect_uri=" + Uri.EscapeDataString(postLogoutRedirectUri);
            }
            httpResponse.StatusCode = HttpStatusCode.Found;
            httpResponse.Headers.Location = new Uri(uri);
            return httpResponse;
        }

        public HttpResponseMessage SendErrorResponse(HttpResponseMessage httpResponse, AuthenticationResponse authResponse, string domainAndUsername, string postLogoutRedirectUri, string idAssertion, HttpRequestMessage request)
        {
            var error = new AuthErrorResponse(authResponse.HttpStatusCode, authResponse.Error, authResponse.Message) { State = authResponse.ErrorState };
            return GetErrorResponse(httpResponse, error, domainAndUsername, postLogoutRedirectUri, idAssertion, request);
        }
    }
}

namespace PrireNor.Authentication.Service
{
    using System;
    using System.Web;
    using PrireNor.Defs;
    using PrireNor.Organization.Users;

    public partial interface IAuthenticationService
    {
        /// <summary>The credential of the current request (HttpContext.Current); null without a session.</summary>
        ICredential LoadCredential();

        /// <summary>The XSRF token of the request's session; null without a session.</summary>
        string GetXSRFToken(HttpContext context);

        /// <summary>The credential of the user a user identity names (domain\login, login@domain, login or the user's GUID); null for nobody.</summary>
        ICredential GetDomainAndUsernameByUserIdentity(string userIdentity);
    }

    public partial class AuthenticationService
    {
        public ICredential LoadCredential()
        {
            return ValidateRequest(HttpContext.Current);
        }

        public string GetXSRFToken(HttpContext context)
        {
            var credential = ValidateRequest(context);
            return credential == null ? null : Stubs.Sessions.Get(credential.SessionId)?.XsrfToken;
        }

        public ICredential GetDomainAndUsernameByUserIdentity(string userIdentity)
        {
            var identity = (userIdentity ?? string.Empty).Trim();
            if (identity.Length == 0)
            {
                return null;
            }
            Guid guid;
            UserRecord user;
            if (Guid.TryParse(identity, out guid))
            {
                user = UserDirectory.Find(guid);
            }
            else if (identity.Contains("\\"))
            {
                user = UserDirectory.Find(null, identity);
            }
            else if (identity.Contains("@"))
            {
                var at = identity.IndexOf('@');
                user = UserDirectory.Find(identity.Substring(at + 1), identity.Substring(0, at))
                    ?? UserDirectory.Find(null, identity.Substring(0, at));
            }
            else
            {
                user = UserDirectory.Find(null, identity);
            }
            return user == null ? null : new CCredential(user);
        }
    }
}

namespace PrireNor.Authentication.Service
{
    using System.Collections.Generic;
    using PrireNor.Defs;

    public partial interface IAuthenticationService
    {
        /// <summary>A credential of the user of that id, even when the user is disabled.</summary>
        ICredential LoadCredentialNoValidateUserIsDisable(int idUser);
    }

    public partial class AuthenticationService
    {
        public ICredential LoadCredentialNoValidateUserIsDisable(int idUser)
        {
            var user = PrireNor.Organization.Users.UserDirectory.Find(idUser) ?? throw new KeyNotFoundException("The user " + idUser + " does not exist.");
            return new PrireNor.Authentication.CCredential(user);
        }
    }
}

namespace PrireNor.Authentication.Service
{
    using System.Web;
    using Prirenor.MD.Services.Forms;

    public partial interface IAuthenticationService
    {
        /// <summary>True when users sign in with the product's own user names and passwords (not federated, Windows or LDAP); under Multiple, the signed-in user's domain does.</summary>
        bool IsPrirenorAuthentication();

        /// <summary>For a request without a valid session: redirects it to the login page (ending it) and answers true.</summary>
        bool WriteRedirectIfUserSessionIsInvalid(HttpContext context);
    }

    public partial class AuthenticationService
    {
        public bool IsPrirenorAuthentication()
        {
            var type = GetCurrentAuthenticationType();
            var credential = type == EAuthenticationType.Multiple ? ValidateRequest(HttpContext.Current) : null;
            if (credential != null)
            {
                type = GetAuthenticationOptions<PrireNor.Defs.Authentication.Multiple.MultipleOptions>().GetAuthenticatorByDomain(credential.Domain)?.Type ?? type;
            }
            return type == EAuthenticationType.Prirenor;
        }

        public bool WriteRedirectIfUserSessionIsInvalid(HttpContext context)
        {
            if (ValidateRequest(context) != null)
            {
                return false;
            }
            context.Response.Redirect(VirtualPathUtility.ToAbsolute("~/App/Inicio/Login.aspx") + "?ReturnUrl=" + HttpUtility.UrlEncode(context.Request.RawUrl), true);
            return true;
        }
    }
}

namespace PrireNor.Authentication.Service
{
    using PrireNor.Defs;

    public partial interface IAuthenticationService
    {
        /// <summary>The credential of a user given by domain and login; null when there is no such enabled user.</summary>
        ICredential LoadCredential(string domain, string userName);
    }

    public partial class AuthenticationService
    {
        public ICredential LoadCredential(string domain, string userName)
        {
            var user = Stubs.Users.FindByLogin(domain, userName);
            return user == null || !user.Enabled ? null : new PrireNor.Authentication.CCredential(user);
        }
    }
}

namespace PrireNor.Authentication.Service
{
    using PrireNor.Defs;

    public partial interface IAuthenticationService
    {
        /// <summary>The credential of a user given as "domain\login" (or a bare login); null when there is no such enabled user.</summary>
        ICredential LoadCredential(string domainAndUserName);
    }

    public partial class AuthenticationService
    {
        public ICredential LoadCredential(string domainAndUserName)
        {
            var name = domainAndUserName ?? string.Empty;
            var slash = name.IndexOf('\\');
            return slash < 0 ? LoadCredential(null, name) : LoadCredential(name.Substring(0, slash), name.Substring(slash + 1));
        }
    }
}
