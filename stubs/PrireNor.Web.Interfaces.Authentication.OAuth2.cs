// Stand-in for the missing product library PrireNor.Web.Interfaces.Authentication.OAuth2: the OAuth2
// authorization server's contract (tokens, codes and client applications kept in memory).
using System.Collections.Generic;
using PrireNor.Defs.Authentication.OAuth2.Model;

namespace PrireNor.Web.Interfaces.Authentication.OAuth2
{
    public partial interface IOAuth2AuthorizationServer
    {
        bool HasAccessTokenSufficientScope(string accessToken, List<OAuth2Scope> requiredScopes);

        PrireNor.Defs.Authentication.OAuth2.Responses.AccessTokenResponse GetAccessToken(AccessTokenParameters parameters);

        string RequestAuthorizationCode(AuthorizeParameters parameters, System.Web.HttpContext context);

        PrireNor.Defs.Authentication.OAuth2.Responses.IsValidAccessTokenResponse IsAccessTokenValid(string accessToken);

        PrireNor.Defs.Authentication.OAuth2.Responses.AuthorizationCodeResponse GetAuthorizationCodeByInternalState(string oAuth2InternalState);

        List<string> GetAllowOAuth2Scopes();

        List<Prirenor.Metadata.Authentication.OAuth2.OAuth2ServerApp> GetApplications();

        Prirenor.Metadata.Authentication.OAuth2.OAuth2ServerApp GetApplicationById(System.Guid idApplication);

        Prirenor.Metadata.Authentication.OAuth2.OAuth2ServerApp GetApplicationByName(string name);

        string GetScopeApplicationRawById(System.Guid idApplication);

        Prirenor.Metadata.Authentication.OAuth2.OAuth2ServerApp RemoveApplicationAndTokensByIdApplication(System.Guid idApplication);

        PrireNor.Defs.Authentication.OAuth2.Responses.OAuth2ApplicationResponse CreateApplication(ApplicationParameters parameters, System.Web.HttpContext context);

        PrireNor.Defs.Authentication.OAuth2.Responses.OAuth2ApplicationResponse UpdateApplication(Prirenor.Metadata.Authentication.OAuth2.OAuth2ServerApp application);

        Prirenor.Metadata.Authentication.OAuth2.OAuth2ServerApp RefreshClientSecretKeysAndRemoveTokens(System.Guid idApplication, string clientId, string clientSecret, string newClientId, string newClientSecret);

        Prirenor.Metadata.Authentication.OAuth2.OAuth2ServerApp ClearAllTokens(System.Guid idApplication, string clientId, string clientSecret);

        string GetUrlOAuth2PageError(System.Web.HttpContext context, System.Collections.Specialized.NameValueCollection queryString);
    }
}

namespace PrireNor.Web.Interfaces.Authentication.OAuth2
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Web;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs.Authentication;
    using PrireNor.Defs.Authentication.OAuth2.Responses;
    using PrireNor.OAuth2;
    using PrireNor.OAuth2.Errors;
    using PrireNor.Organization.Users;
    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata.Authentication.OAuth2;

    /// <summary>An access token issued by the authorization server.</summary>
    public partial class OAuth2TokenRecord
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public Guid ApplicationId { get; set; }
        public string ClientId { get; set; }
        public int UserId { get; set; }
        public List<OAuth2Scope> Scopes { get; set; } = new List<OAuth2Scope>();
        public DateTime Issued { get; set; } = DateTime.UtcNow;
        public DateTime LastUsed { get; set; } = DateTime.UtcNow;
        /// <summary>Null when the token never expires.</summary>
        public DateTime? ExpiresAt { get; set; }
        public TokenLifetimeType LifetimeType { get; set; }
        public int LifetimeMinutes { get; set; }

        public string ScopeText => string.Join(" ", Scopes);

        public bool IsExpired(DateTime now) => ExpiresAt.HasValue && ExpiresAt.Value <= now;
    }

    /// <summary>A pending authorization request (authorize endpoint), keyed by its internal state.</summary>
    public partial class OAuth2PendingAuthorization
    {
        public string InternalState { get; set; }
        public AuthorizeParameters Parameters { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public int UserId { get; set; }
        public List<OAuth2Scope> Scopes { get; set; } = new List<OAuth2Scope>();
        public DateTime Created { get; set; } = DateTime.UtcNow;
        public bool CodeUsed { get; set; }
    }

    /// <summary>
    /// The OAuth2 authorization server: client applications (seed.json "oauth2Applications", then
    /// what the administration pages change), authorization codes and tokens, all in memory.
    /// Grants: password, client_credentials (as the application's default user),
    /// authorization_code and refresh_token.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class OAuth2AuthorizationServer : IOAuth2AuthorizationServer
    {
        private const int DefaultLifetimeMinutes = 60;
        private const int CodeLifetimeMinutes = 10;

        private static readonly object _lock = new object();
        private static ConcurrentDictionary<Guid, OAuth2ServerApp> _applications;
        private static readonly ConcurrentDictionary<string, OAuth2TokenRecord> _tokens = new ConcurrentDictionary<string, OAuth2TokenRecord>();
        private static readonly ConcurrentDictionary<string, OAuth2PendingAuthorization> _pending = new ConcurrentDictionary<string, OAuth2PendingAuthorization>();

        private readonly IOAuth2ErrorResponse _errors = new OAuth2ErrorResponse();
        private readonly IOAuth2Tools _tools = new OAuth2Tools();

        private static ConcurrentDictionary<Guid, OAuth2ServerApp> Applications
        {
            get
            {
                lock (_lock)
                {
                    if (_applications == null)
                    {
                        _applications = new ConcurrentDictionary<Guid, OAuth2ServerApp>();
                        foreach (var app in PrireNor.OAuth2.Loader.OAuth2ApplicationsLoader.Load())
                        {
                            _applications[app.Id.Value] = app;
                        }
                    }
                    return _applications;
                }
            }
        }

        // ---- tokens --------------------------------------------------------------------------

        /// <summary>The live token record of an access token (expired ones are dropped), or null.</summary>
        public OAuth2TokenRecord FindValidToken(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken) || !_tokens.TryGetValue(accessToken, out var token))
            {
                return null;
            }
            var now = DateTime.UtcNow;
            if (token.IsExpired(now) || !Applications.ContainsKey(token.ApplicationId))
            {
                _tokens.TryRemove(accessToken, out _);
                return null;
            }
            token.LastUsed = now;
            if (token.LifetimeType == TokenLifetimeType.Sliding && token.ExpiresAt.HasValue)
            {
                token.ExpiresAt = now.AddMinutes(token.LifetimeMinutes);
            }
            return token;
        }

        /// <summary>Revokes one access token; true when it existed.</summary>
        public bool RevokeToken(string accessToken)
        {
            return !string.IsNullOrEmpty(accessToken) && _tokens.TryRemove(accessToken, out _);
        }

        /// <summary>Revokes every token of a user; returns how many.</summary>
        public int RevokeTokensOfUser(int userId)
        {
            var keys = _tokens.Values.Where(t => t.UserId == userId).Select(t => t.AccessToken).ToList();
            foreach (var key in keys)
            {
                _tokens.TryRemove(key, out _);
            }
            return keys.Count;
        }

        private int RemoveTokensOfApplication(Guid idApplication)
        {
            var keys = _tokens.Values.Where(t => t.ApplicationId == idApplication).Select(t => t.AccessToken).ToList();
            foreach (var key in keys)
            {
                _tokens.TryRemove(key, out _);
            }
            return keys.Count;
        }

        private OAuth2TokenRecord Issue(OAuth2ServerApp app, int userId, List<OAuth2Scope> scopes)
        {
            var minutes = app.AccessTokenLifetimeInMinutes > 0 ? app.AccessTokenLifetimeInMinutes : DefaultLifetimeMinutes;
            var token = new OAuth2TokenRecord
            {
                AccessToken = _tools.GenerateToken(),
                RefreshToken = _tools.GenerateToken(),
                ApplicationId = app.Id.Value,
                ClientId = app.ClientId,
                UserId = userId,
                Scopes = scopes,
                LifetimeType = app.TokenLifetimeType,
                LifetimeMinutes = minutes,
                ExpiresAt = app.TokenLifetimeType == TokenLifetimeType.Unlimited ? (DateTime?)null : DateTime.UtcNow.AddMinutes(minutes)
            };
            _tokens[token.AccessToken] = token;
            return token;
        }

        private static AccessTokenResponse ToResponse(OAuth2TokenRecord token)
        {
            return new AccessTokenResponse
            {
                Access_Token = token.AccessToken,
                Refresh_Token = token.RefreshToken,
                Token_Type = "Bearer",
                Expires_In = token.ExpiresAt.HasValue ? (int)Math.Max(0, (token.ExpiresAt.Value - DateTime.UtcNow).TotalSeconds) : 0,
                Scope = token.ScopeText
            };
        }

        /// <summary>The user a sign-in names, when its password is right and the user may sign in.</summary>
        private static UserRecord CheckUser(string domain, string userName, string password)
        {
            var user = UserDirectory.Find(string.IsNullOrEmpty(domain) ? null : domain, userName);
            if (user == null || !user.Enabled || user.Locked || user.Password != (password ?? ""))
            {
                return null;
            }
            return user;
        }

        /// <summary>Whether a client application has these keys.</summary>
        public bool HasClient(string clientId, string clientSecret)
        {
            var app = FindByClientId(clientId);
            return app != null && app.ClientSecret == clientSecret;
        }

        private OAuth2ServerApp FindByClientId(string clientId)
        {
            return string.IsNullOrEmpty(clientId) ? null : Applications.Values.FirstOrDefault(a => a.ClientId == clientId);
        }

        public AccessTokenResponse GetAccessToken(AccessTokenParameters parameters)
        {
            var response = new AccessTokenResponse();
            if (parameters == null || string.IsNullOrEmpty(parameters.Grant_Type))
            {
                response.Error = _errors.InvalidRequest;
                return response;
            }
            var app = FindByClientId(parameters.Client_Id);
            if (app == null || (!app.IsNative && app.ClientSecret != (parameters.Client_Secret ?? "")))
            {
                response.Error = _errors.InvalidClient;
                return response;
            }
            var grant = parameters.Grant_Type.Trim().ToLowerInvariant();
            if (!app.AllowsGrant(grant))
            {
                response.Error = _errors.UnauthorizedClient;
                return response;
            }

            var requested = _tools.ParseScopes(parameters.Scope);
            List<OAuth2Scope> scopes;
            if (requested.Count == 0)
            {
                scopes = app.AllowedScope.ToList();
            }
            else if (requested.All(s => app.AllowedScope.Contains(s)))
            {
                scopes = requested;
            }
            else
            {
                response.Error = _errors.InvalidScope;
                return response;
            }

            switch (grant)
            {
                case "password":
                {
                    var user = CheckUser(parameters.Domain, parameters.Username, parameters.Password);
                    if (user == null)
                    {
                        response.Error = _errors.InvalidGrant;
                        return response;
                    }
                    return ToResponse(Issue(app, user.Id, scopes));
                }
                case "client_credentials":
                {
                    var user = UserDirectory.Find(string.IsNullOrEmpty(app.DefaultUserDomain) ? null : app.DefaultUserDomain, app.DefaultUserName);
                    if (user == null || !user.Enabled)
                    {
                        response.Error = _errors.UnauthorizedClient;
                        return response;
                    }
                    return ToResponse(Issue(app, user.Id, scopes));
                }
                case "authorization_code":
                {
                    var pending = _pending.Values.FirstOrDefault(p => p.Code != null && p.Code == parameters.Code);
                    if (pending == null || pending.CodeUsed || pending.ApplicationId != app.Id.Value
                        || pending.Created.AddMinutes(CodeLifetimeMinutes) < DateTime.UtcNow
                        || (!string.IsNullOrEmpty(parameters.Redirect_Uri) && !string.IsNullOrEmpty(pending.Parameters?.Redirect_Uri)
                            && parameters.Redirect_Uri != pending.Parameters.Redirect_Uri))
                    {
                        response.Error = _errors.InvalidGrant;
                        return response;
                    }
                    pending.CodeUsed = true;
                    _pending.TryRemove(pending.InternalState, out _);
                    return ToResponse(Issue(app, pending.UserId, requested.Count == 0 ? pending.Scopes : scopes));
                }
                case "refresh_token":
                {
                    var old = _tokens.Values.FirstOrDefault(t => t.RefreshToken != null && t.RefreshToken == parameters.Refresh_Token);
                    if (old == null || old.ApplicationId != app.Id.Value)
                    {
                        response.Error = _errors.InvalidGrant;
                        return response;
                    }
                    _tokens.TryRemove(old.AccessToken, out _);
                    return ToResponse(Issue(app, old.UserId, requested.Count == 0 ? old.Scopes : scopes));
                }
                default:
                    response.Error = _errors.UnsupportedGrantType;
                    return response;
            }
        }

        public bool HasAccessTokenSufficientScope(string accessToken, List<OAuth2Scope> requiredScopes)
        {
            var token = FindValidToken(accessToken);
            if (token == null)
            {
                return false;
            }
            // No declared scope: any valid token passes; otherwise one of the declared scopes is enough.
            return requiredScopes == null || requiredScopes.Count == 0 || requiredScopes.Any(s => token.Scopes.Contains(s));
        }

        public IsValidAccessTokenResponse IsAccessTokenValid(string accessToken)
        {
            var token = FindValidToken(accessToken);
            if (token == null)
            {
                return new IsValidAccessTokenResponse { IsValid = false, Error = _errors.InvalidToken };
            }
            var user = UserDirectory.Find(token.UserId);
            return new IsValidAccessTokenResponse
            {
                IsValid = true,
                UserName = user?.Login,
                Domain = user?.Domain,
                ClientId = token.ClientId,
                Scope = token.ScopeText,
                ExpiresAt = token.ExpiresAt
            };
        }

        // ---- authorization codes --------------------------------------------------------------

        private static string AppendQuery(string url, string query)
        {
            return url + (url.Contains("?") ? "&" : "?") + query;
        }

        public string RequestAuthorizationCode(AuthorizeParameters parameters, HttpContext context)
        {
            var appUrl = AuthenticationTools.GetFullApplicationUrl(context);
            var app = FindByClientId(parameters?.Client_Id);
            if (parameters == null || app == null)
            {
                return AuthenticationTools.GenerateAuthenticationUriError(parameters?.State, _errors.InvalidClient, context, appUrl);
            }
            var redirect = string.IsNullOrEmpty(parameters.Redirect_Uri) ? app.RedirectUri : parameters.Redirect_Uri;
            Uri redirectUri;
            if (string.IsNullOrEmpty(redirect) || !Uri.TryCreate(redirect, UriKind.Absolute, out redirectUri)
                || !CallbackUriStrategy.Matches(app.RedirectUriStrategy, app.RedirectUri, redirect))
            {
                return AuthenticationTools.GenerateAuthenticationUriError(parameters.State, _errors.UnauthorizedClient, context, appUrl);
            }
            parameters.Redirect_Uri = redirect;
            string ErrorToClient(AuthErrorResponse e) => AppendQuery(redirect, "error=" + Uri.EscapeDataString(e.Error)
                + "&error_description=" + Uri.EscapeDataString(e.Description ?? "")
                + (string.IsNullOrEmpty(parameters.State) ? "" : "&state=" + Uri.EscapeDataString(parameters.State)));

            if (!string.Equals(parameters.Response_Type, "code", StringComparison.OrdinalIgnoreCase))
            {
                return ErrorToClient(_errors.UnsupportedGrantType);
            }
            if (!app.AllowsGrant("authorization_code"))
            {
                return ErrorToClient(_errors.UnauthorizedClient);
            }
            var requested = _tools.ParseScopes(parameters.Scope);
            if (requested.Any(s => !app.AllowedScope.Contains(s)))
            {
                return ErrorToClient(_errors.InvalidScope);
            }
            var pending = new OAuth2PendingAuthorization
            {
                InternalState = Guid.NewGuid().ToString("N"),
                Parameters = parameters,
                ApplicationId = app.Id.Value,
                Scopes = requested.Count == 0 ? app.AllowedScope.ToList() : requested
            };
            _pending[pending.InternalState] = pending;

            // A user already signed in here (session cookie) with sso=true is not asked again.
            if (parameters.SSO && context != null)
            {
                var session = Stubs.Sessions.Get(context.Request.Cookies[Stubs.Sessions.CookieName]?.Value);
                if (session != null && !session.PendingMfa)
                {
                    IssueCode(pending.InternalState, session.UserId);
                    return GetAuthorizationCodeByInternalState(pending.InternalState).CallbackUrl;
                }
            }
            return AppendQuery(appUrl, "oAuth2InternalState=" + pending.InternalState + "&client_id=" + Uri.EscapeDataString(app.ClientId)
                + (string.IsNullOrEmpty(parameters.B_Username) ? "" : "&user=" + Uri.EscapeDataString(parameters.B_Username)));
        }

        /// <summary>Gives the pending authorization of an internal state a code for the user who signed in; null when there is no such request.</summary>
        public AuthorizationCodeResponse IssueCode(string internalState, int userId)
        {
            if (string.IsNullOrEmpty(internalState) || !_pending.TryGetValue(internalState, out var pending))
            {
                return null;
            }
            pending.UserId = userId;
            pending.Code = _tools.GenerateToken();
            pending.Created = DateTime.UtcNow;
            return GetAuthorizationCodeByInternalState(internalState);
        }

        /// <summary>Whether an internal state names a pending authorization request.</summary>
        public bool HasPendingAuthorization(string internalState)
        {
            return !string.IsNullOrEmpty(internalState) && _pending.ContainsKey(internalState);
        }

        public AuthorizationCodeResponse GetAuthorizationCodeByInternalState(string oAuth2InternalState)
        {
            if (string.IsNullOrEmpty(oAuth2InternalState) || !_pending.TryGetValue(oAuth2InternalState, out var pending))
            {
                return new AuthorizationCodeResponse { InternalState = oAuth2InternalState, Error = _errors.InvalidRequest };
            }
            Applications.TryGetValue(pending.ApplicationId, out var app);
            var user = pending.UserId > 0 ? UserDirectory.Find(pending.UserId) : null;
            return new AuthorizationCodeResponse
            {
                InternalState = pending.InternalState,
                Code = pending.CodeUsed ? null : pending.Code,
                State = pending.Parameters?.State,
                ClientId = app?.ClientId,
                ApplicationName = app?.Name,
                RedirectUri = pending.Parameters?.Redirect_Uri,
                Scope = string.Join(" ", pending.Scopes),
                UserName = user?.DomainAndLogin,
                Error = pending.Code == null ? _errors.AccessDenied : null
            };
        }

        public List<string> GetAllowOAuth2Scopes()
        {
            return Enum.GetNames(typeof(OAuth2Scope)).ToList();
        }

        // ---- client applications -------------------------------------------------------------

        private static OAuth2ServerApp Copy(OAuth2ServerApp app)
        {
            return app == null ? new OAuth2ServerApp() : (OAuth2ServerApp)app.ToJson().ToObject(typeof(OAuth2ServerApp));
        }

        public List<OAuth2ServerApp> GetApplications()
        {
            return Applications.Values.OrderBy(a => a.Name).Select(a =>
            {
                var copy = Copy(a);
                copy.ClientSecret = null;
                return copy;
            }).ToList();
        }

        public OAuth2ServerApp GetApplicationById(Guid idApplication)
        {
            Applications.TryGetValue(idApplication, out var app);
            return Copy(app);
        }

        public OAuth2ServerApp GetApplicationByName(string name)
        {
            return Copy(Applications.Values.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        public string GetScopeApplicationRawById(Guid idApplication)
        {
            return Applications.TryGetValue(idApplication, out var app) ? string.Join(" ", app.AllowedScope) : null;
        }

        public OAuth2ServerApp RemoveApplicationAndTokensByIdApplication(Guid idApplication)
        {
            if (Applications.TryRemove(idApplication, out var app))
            {
                RemoveTokensOfApplication(idApplication);
                return Copy(app);
            }
            return new OAuth2ServerApp();
        }

        public OAuth2ApplicationResponse CreateApplication(ApplicationParameters parameters, HttpContext context)
        {
            if (parameters == null || string.IsNullOrWhiteSpace(parameters.Name))
            {
                return new OAuth2ApplicationResponse { Success = false, Error = _errors.InvalidRequest };
            }
            if (Applications.Values.Any(a => string.Equals(a.Name, parameters.Name.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                return new OAuth2ApplicationResponse
                {
                    Success = false,
                    Error = new AuthErrorResponse(System.Net.HttpStatusCode.Conflict, "duplicated_name", "An application with that name exists already.")
                };
            }
            var app = new OAuth2ServerApp
            {
                Id = Guid.NewGuid(),
                Name = parameters.Name.Trim(),
                Description = parameters.Description,
                Website = parameters.Website,
                ClientId = string.IsNullOrEmpty(parameters.ClientId) ? _tools.GenerateToken() : parameters.ClientId,
                ClientSecret = string.IsNullOrEmpty(parameters.ClientSecret) ? _tools.GenerateToken() : parameters.ClientSecret,
                AuthorizationGrantType = parameters.Authorization_Grant_Type,
                RedirectUri = parameters.Redirect_Uri,
                RedirectUriStrategy = string.IsNullOrEmpty(parameters.Redirect_Uri_Strategy) ? CallbackUriStrategy.Exact : parameters.Redirect_Uri_Strategy,
                UsernameCreator = parameters.Username_Creator,
                DefaultUserDomain = parameters.Default_UserDomain,
                DefaultUserName = parameters.Default_UserName,
                AllowedScope = _tools.ParseScopes(parameters.Allowed_Scope),
                AccessTokenLifetimeInMinutes = parameters.AccessTokenLifetimeInMinutes > 0 ? parameters.AccessTokenLifetimeInMinutes : DefaultLifetimeMinutes,
                TokenLifetimeType = TokenLifetimeTypeParser.ToType(parameters.TokenLifetimeType),
                IsNative = parameters.IsNative
            };
            if (string.IsNullOrEmpty(app.UsernameCreator) && context?.User?.Identity != null)
            {
                app.UsernameCreator = context.User.Identity.Name;
            }
            Applications[app.Id.Value] = app;
            return new OAuth2ApplicationResponse { Success = true, Id = app.Id, Name = app.Name, ClientId = app.ClientId, ClientSecret = app.ClientSecret };
        }

        public OAuth2ApplicationResponse UpdateApplication(OAuth2ServerApp application)
        {
            if (application?.Id == null || !Applications.TryGetValue(application.Id.Value, out var app))
            {
                return new OAuth2ApplicationResponse { Success = false, Error = _errors.InvalidClient };
            }
            if (string.IsNullOrWhiteSpace(application.Name))
            {
                return new OAuth2ApplicationResponse { Success = false, Error = _errors.InvalidRequest };
            }
            lock (_lock)
            {
                app.Name = application.Name.Trim();
                app.Description = application.Description;
                app.Website = application.Website;
                app.AuthorizationGrantType = application.AuthorizationGrantType;
                app.RedirectUri = application.RedirectUri;
                app.RedirectUriStrategy = string.IsNullOrEmpty(application.RedirectUriStrategy) ? app.RedirectUriStrategy : application.RedirectUriStrategy;
                app.UsernameCreator = application.UsernameCreator ?? app.UsernameCreator;
                app.DefaultUserDomain = application.DefaultUserDomain;
                app.DefaultUserName = application.DefaultUserName;
                app.AllowedScope = application.AllowedScope ?? new List<OAuth2Scope>();
                app.AccessTokenLifetimeInMinutes = application.AccessTokenLifetimeInMinutes > 0 ? application.AccessTokenLifetimeInMinutes : app.AccessTokenLifetimeInMinutes;
                app.TokenLifetimeType = application.TokenLifetimeType;
            }
            return new OAuth2ApplicationResponse { Success = true, Id = app.Id, Name = app.Name, ClientId = app.ClientId };
        }

        private static bool KeysMatch(OAuth2ServerApp app, string clientId, string clientSecret)
        {
            return (string.IsNullOrEmpty(clientId) || clientId == app.ClientId)
                && (string.IsNullOrEmpty(clientSecret) || clientSecret == app.ClientSecret);
        }

        public OAuth2ServerApp RefreshClientSecretKeysAndRemoveTokens(Guid idApplication, string clientId, string clientSecret, string newClientId, string newClientSecret)
        {
            if (!Applications.TryGetValue(idApplication, out var app) || !KeysMatch(app, clientId, clientSecret))
            {
                return new OAuth2ServerApp();
            }
            lock (_lock)
            {
                app.ClientId = newClientId;
                app.ClientSecret = newClientSecret;
            }
            RemoveTokensOfApplication(idApplication);
            return Copy(app);
        }

        public OAuth2ServerApp ClearAllTokens(Guid idApplication, string clientId, string clientSecret)
        {
            if (!Applications.TryGetValue(idApplication, out var app) || string.IsNullOrEmpty(clientId)
                || clientId != app.ClientId || clientSecret != app.ClientSecret)
            {
                return new OAuth2ServerApp();
            }
            RemoveTokensOfApplication(idApplication);
            return Copy(app);
        }

        public string GetUrlOAuth2PageError(HttpContext context, NameValueCollection queryString)
        {
            var error = queryString?["error"] ?? "server_error";
            var description = queryString?["error_description"] ?? "The identity provider answered with an error.";
            return AuthenticationTools.GenerateAuthenticationUriError(queryString?["state"], "", "", error, 401, description, context,
                AuthenticationTools.GetFullApplicationUrl(context));
        }
    }
}
