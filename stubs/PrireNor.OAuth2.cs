// Stand-in for the missing product library PrireNor.OAuth2: the OAuth2 tools (reading client keys and
// bearer tokens from headers, parsing scopes, making tokens, the approval page). No network use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using PrireNor.Defs.Authentication.OAuth2.Model;
using PrireNor.Defs.Authentication.OAuth2.Responses;
using Prirenor.Injection.Attributes;

namespace PrireNor.OAuth2
{
    public partial interface IOAuth2Tools
    {
        /// <summary>False when HTTPS is required (appSetting OAuth2RequireHttps = true) and the request is plain HTTP.</summary>
        bool HttpsValidationSuccess(HttpRequest request);

        /// <summary>"client_id:client_secret" of an Authorization: Basic header, or empty.</summary>
        string GetClientKeysFromAuthorizationHeader(HttpRequest request);

        string GetClientIdFromClientKeys(string clientKeys);

        string GetClientSecretFromClientKeys(string clientKeys);

        /// <summary>The mobile client id header (X-Client-Id-Mobile), or empty.</summary>
        string GetCliendIdMobileFromHeader(HttpRequest request);

        /// <summary>The token of an Authorization: Bearer header, or empty.</summary>
        string GetAccessTokenFromAuthorizationHeader(HttpRequest request);

        string GetHtmlApprovalResponse(AuthorizationCodeResponse code);

        List<OAuth2Scope> ParseScopes(string scopes);

        string GenerateToken();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class OAuth2Tools : IOAuth2Tools
    {
        public bool HttpsValidationSuccess(HttpRequest request)
        {
            var required = Prirenor.Settings.CSettingsFactory.Settings["OAuth2RequireHttps"];
            if (!string.Equals(required, "true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return request != null && (request.IsSecureConnection
                || string.Equals(request.Headers["X-Forwarded-Proto"], "https", StringComparison.OrdinalIgnoreCase));
        }

        public string GetClientKeysFromAuthorizationHeader(HttpRequest request)
        {
            var header = request?.Headers["Authorization"];
            AuthenticationHeaderValue value;
            if (string.IsNullOrEmpty(header) || !AuthenticationHeaderValue.TryParse(header, out value)
                || !"Basic".Equals(value.Scheme, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(value.Parameter))
            {
                return string.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value.Parameter));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        public string GetClientIdFromClientKeys(string clientKeys)
        {
            var i = (clientKeys ?? "").IndexOf(':');
            return i < 0 ? (clientKeys ?? "") : Uri.UnescapeDataString(clientKeys.Substring(0, i));
        }

        public string GetClientSecretFromClientKeys(string clientKeys)
        {
            var i = (clientKeys ?? "").IndexOf(':');
            return i < 0 ? "" : Uri.UnescapeDataString(clientKeys.Substring(i + 1));
        }

        public string GetCliendIdMobileFromHeader(HttpRequest request)
        {
            return request?.Headers["X-Client-Id-Mobile"] ?? string.Empty;
        }

        public string GetAccessTokenFromAuthorizationHeader(HttpRequest request)
        {
            var header = request?.Headers["Authorization"];
            AuthenticationHeaderValue value;
            if (!string.IsNullOrEmpty(header) && AuthenticationHeaderValue.TryParse(header, out value)
                && "Bearer".Equals(value.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return value.Parameter ?? string.Empty;
            }
            return string.Empty;
        }

        public string GetHtmlApprovalResponse(AuthorizationCodeResponse code)
        {
            var enc = (Func<string, string>)HttpUtility.HtmlEncode;
            if (code == null || code.HasError)
            {
                var error = code?.Error;
                return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Authorization</title></head><body>"
                    + "<h1>Authorization failed</h1><p id=\"error\">" + enc(error?.Error ?? "invalid_request") + "</p><p>"
                    + enc(error?.Description ?? "The authorization request was not found or has expired.") + "</p></body></html>";
            }
            var callback = code.CallbackUrl;
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Authorization</title>"
                + (callback != null ? "<meta http-equiv=\"refresh\" content=\"0;url=" + enc(callback) + "\">" : "")
                + "</head><body><h1>" + enc(code.ApplicationName ?? code.ClientId) + "</h1>"
                + "<p>Access granted to <strong>" + enc(code.UserName ?? "") + "</strong> for the scope <code>" + enc(code.Scope ?? "") + "</code>.</p>"
                + (callback != null ? "<p><a id=\"continue\" href=\"" + enc(callback) + "\">Continue</a></p>" : "")
                + "</body></html>";
        }

        public List<OAuth2Scope> ParseScopes(string scopes)
        {
            var result = new List<OAuth2Scope>();
            foreach (var part in (scopes ?? "").Split(new[] { ' ', ',', ';', '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                OAuth2Scope scope;
                if (Enum.TryParse(part.Trim(), true, out scope) && !result.Contains(scope))
                {
                    result.Add(scope);
                }
            }
            return result;
        }

        public string GenerateToken()
        {
            var bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
