// Stand-in for the missing product library PrireNor.Defs.Authentication: authentication error
// codes and the error body of an authentication refusal.
using System.Net;
using Newtonsoft.Json.Linq;

namespace PrireNor.Defs.Authentication
{
    public static partial class AuthenticationErrors
    {
        public const string AuthenticationGenericCode = "AUTH_001";
        public const string AuthenticationGenericType = "AuthenticationError";
        public const string AuthenticationGenericMessage = "The user is not authenticated.";
        public const string AuthenticationUserNotFoundCode = "AUTH_002";
        public const string AuthenticationUserNotFoundType = "UserNotFound";
        public const string AuthenticationUserNotFoundMessage = "was not found.";
    }

    public partial class AuthErrorResponse
    {
        public AuthErrorResponse(HttpStatusCode httpStatusCode, string error, string description)
        {
            HttpStatusCode = httpStatusCode;
            Error = error;
            Description = description;
        }

        public AuthErrorResponse()
        {
            HttpStatusCode = HttpStatusCode.Unauthorized;
        }

        public HttpStatusCode HttpStatusCode { get; set; }

        public string Error { get; set; }

        public string Description { get; set; }

        /// <summary>The error code (same as Error).</summary>
        public string Name { get { return Error; } set { Error = value; } }

        /// <summary>The error text (same as Description).</summary>
        public string ErrorDescription { get { return Description; } set { Description = value; } }

        /// <summary>The client state the error answers to.</summary>
        public string State { get; set; }

        public JObject ToJson()
        {
            return new JObject { ["error"] = Error, ["error_description"] = Description };
        }
    }
}

namespace PrireNor.Defs.Authentication
{
    using System;
    using System.Security.Principal;
    using System.Web;

    /// <summary>Where a logout comes from.</summary>
    public static partial class SourceLogout
    {
        public const string User = "user";
        public const string IdP = "idp";
        public const string Timeout = "timeout";
        public const string Admin = "admin";
    }

    /// <summary>What the login page does with a remembered identity.</summary>
    public static partial class LoginOptions
    {
        public const string AlwaysAsk = "alwaysAsk";
        public const string RememberMe = "rememberMe";
    }

    /// <summary>Helpers that build the application's own addresses (no network use).</summary>
    public static partial class AuthenticationTools
    {
        /// <summary>scheme://host[:port]/appPath/ of the current request.</summary>
        public static string GetFullApplicationUrl(HttpContext context)
        {
            var request = context?.Request;
            if (request == null || request.Url == null)
            {
                return "http://localhost/";
            }
            var appPath = request.ApplicationPath ?? "/";
            if (!appPath.EndsWith("/"))
            {
                appPath += "/";
            }
            return request.Url.GetLeftPart(UriPartial.Authority) + appPath;
        }

        /// <summary>scheme://host[:port]/ of an address.</summary>
        public static string GetFullApplicationUrl(Uri uri)
        {
            return uri.GetLeftPart(UriPartial.Authority) + "/";
        }

        /// <summary>The address of the application's authentication error page, with the error in its query.</summary>
        public static string GenerateAuthenticationUriError(string state, AuthErrorResponse error, HttpContext context, string applicationUrl, string idAssertion = "")
        {
            return GenerateAuthenticationUriError(state, idAssertion, "", error?.Error ?? "error", (int)(error?.HttpStatusCode ?? System.Net.HttpStatusCode.Unauthorized), error?.Description ?? "", context, applicationUrl);
        }

        /// <summary>The address of the application's authentication error page, with the error in its query.</summary>
        public static string GenerateAuthenticationUriError(string state, string idAssertion, string domainAndUsername, string error, int httpStatusCode, string description, HttpContext context, string applicationUrl)
        {
            var baseUrl = string.IsNullOrEmpty(applicationUrl) ? GetFullApplicationUrl(context) : applicationUrl;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            var url = baseUrl + "ErrorMessage.aspx?type=authentication"
                + "&error=" + Uri.EscapeDataString(error ?? "")
                + "&error_description=" + Uri.EscapeDataString(description ?? "")
                + "&httpStatusCode=" + httpStatusCode
                + "&state=" + Uri.EscapeDataString(state ?? "");
            if (!string.IsNullOrEmpty(idAssertion))
            {
                url += "&assertionId=" + Uri.EscapeDataString(idAssertion);
            }
            if (!string.IsNullOrEmpty(domainAndUsername))
            {
                url += "&domainAndUsername=" + Uri.EscapeDataString(domainAndUsername);
            }
            return url;
        }

        /// <summary>"domain\user" of a principal; a name without a domain gets the user directory's domain.</summary>
        public static string GetDomainAndUsernameFromPrincipal(IPrincipal principal)
        {
            var name = principal?.Identity?.Name;
            if (string.IsNullOrEmpty(name) || name.Contains("\\"))
            {
                return name ?? string.Empty;
            }
            var user = PrireNor.Organization.Users.UserDirectory.Find(null, name);
            return user != null ? user.DomainAndLogin : name;
        }
    }

    /// <summary>The answer of a logout.</summary>
    public partial class LogOutResponse
    {
        public bool Logout { get; set; }
        public string UserName { get; set; }
        public string RedirectUrl { get; set; }
        /// <summary>REDIRECT or POST when the identity provider must be told (SAML2 single logout).</summary>
        public string Binding { get; set; }
        public string PostResponseData { get; set; }
        public string ErrorUrl { get; set; }
        public string Message { get; set; }
    }

    public partial class SecretQuestionResponse
    {
        public bool Success { get; set; }
        public string SecretQuestion { get; set; }
        public string Message { get; set; }
    }

    public partial class ChangePasswordResponse
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
    }

    public partial class UnlockAccountResponse
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
    }

    public partial class ForgottenPasswordResponse
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
        /// <summary>The masked address the new password was sent to.</summary>
        public string SentTo { get; set; }
    }

    /// <summary>SAML 2.0 federation options (from appSettings SamlFederateOptions.*).</summary>
    public partial class SamlFederateOptions
    {
        public string ServiceProviderURL { get; set; }
        public string ServiceProviderEntityId { get; set; }
        public string IdentityProviderEntityId { get; set; }
        public string IdentityProviderSSOURL { get; set; }
        public string IdentityProviderSLOURL { get; set; }
        public string LogoutRedirectURL { get; set; }
        public string LogoutBinding { get; set; }
        public string Domain { get; set; }
    }

    /// <summary>WS-Federation options (from appSettings WSFederateOptions.*).</summary>
    public partial class WSFederateOptions
    {
        public string PrirenorWebAppURL { get; set; }
        public string IdentityProviderURL { get; set; }
        public string Realm { get; set; }
        public string Domain { get; set; }
    }

    /// <summary>Where to send the browser to sign in at an OAuth2 identity provider.</summary>
    public partial class OAuth2RedirectAuthorizationData
    {
        public string Location { get; set; }
        public string State { get; set; }
        public System.Collections.Generic.Dictionary<string, string> Cookies { get; set; } = new System.Collections.Generic.Dictionary<string, string>();

        public JObject ToJson()
        {
            return new JObject { ["location"] = Location, ["state"] = State, ["cookies"] = JObject.FromObject(Cookies) };
        }
    }

    /// <summary>The OAuth2 client configuration of a domain.</summary>
    public partial class OAuth2ClientConfig
    {
        public bool Enabled { get; set; }
        public string Domain { get; set; }
        public string AuthorizationEndpoint { get; set; }
        public string TokenEndpoint { get; set; }
        public string ClientId { get; set; }
        public string Scope { get; set; }
        public string RedirectUri { get; set; }

        public JObject ToJson()
        {
            return new JObject
            {
                ["enabled"] = Enabled,
                ["domain"] = Domain,
                ["authorizationEndpoint"] = AuthorizationEndpoint,
                ["tokenEndpoint"] = TokenEndpoint,
                ["clientId"] = ClientId,
                ["scope"] = Scope,
                ["redirectUri"] = RedirectUri
            };
        }
    }

    /// <summary>The profile of the user an OAuth2 access token was issued to.</summary>
    public partial class OAuth2UserProfile
    {
        public int IdUser { get; set; }
        public Guid GuidUser { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Scope { get; set; }

        public JObject ToJson()
        {
            return new JObject
            {
                ["idUser"] = IdUser,
                ["guidUser"] = GuidUser.ToString(),
                ["userName"] = UserName,
                ["domain"] = Domain,
                ["fullName"] = FullName,
                ["email"] = Email,
                ["scope"] = Scope
            };
        }
    }
}
