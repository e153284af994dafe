// Stand-in for the missing product library PrireNor.Defs.Authentication.OAuth2.Responses: the answers
// of the OAuth2 authorization server (tokens, token checks, codes, client applications, logout).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace PrireNor.Defs.Authentication.OAuth2.Responses
{
    /// <summary>The answer of the token endpoint (RFC 6749 section 5).</summary>
    public partial class AccessTokenResponse
    {
        public string Access_Token { get; set; }
        public string Token_Type { get; set; } = "Bearer";
        public int Expires_In { get; set; }
        public string Refresh_Token { get; set; }
        public string Scope { get; set; }
        public AuthErrorResponse Error { get; set; }

        /// <summary>200, or the error's status (401 for a bad client).</summary>
        public int HttpStatusCode => Error == null ? 200 : (int)Error.HttpStatusCode;

        public JObject ToJson()
        {
            if (Error != null)
            {
                return Error.ToJson();
            }
            var json = new JObject
            {
                ["access_token"] = Access_Token,
                ["token_type"] = Token_Type,
                ["expires_in"] = Expires_In,
                ["scope"] = Scope
            };
            if (!string.IsNullOrEmpty(Refresh_Token))
            {
                json["refresh_token"] = Refresh_Token;
            }
            return json;
        }
    }

    /// <summary>Whether an access token is valid, and for whom.</summary>
    public partial class IsValidAccessTokenResponse
    {
        public bool IsValid { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string Scope { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public AuthErrorResponse Error { get; set; }

        public int HttpStatusCode => Error == null ? 200 : (int)Error.HttpStatusCode;

        public JObject ToJson()
        {
            var json = new JObject { ["isValid"] = IsValid };
            if (IsValid)
            {
                json["userName"] = UserName;
                json["domain"] = Domain;
                json["client_id"] = ClientId;
                json["scope"] = Scope;
                json["expires_at"] = ExpiresAt?.ToString("o");
            }
            if (Error != null)
            {
                json["error"] = Error.Error;
                json["error_description"] = Error.Description;
            }
            return json;
        }
    }

    /// <summary>A pending authorization (the code request of a client, waiting for the user's sign-in).</summary>
    public partial class AuthorizationCodeResponse
    {
        public string InternalState { get; set; }
        public string Code { get; set; }
        public string State { get; set; }
        public string ClientId { get; set; }
        public string ApplicationName { get; set; }
        public string RedirectUri { get; set; }
        public string Scope { get; set; }
        public string UserName { get; set; }
        public AuthErrorResponse Error { get; set; }
        public bool HasError => Error != null;

        /// <summary>redirect_uri?code=..&amp;state=.. once the code is issued.</summary>
        public string CallbackUrl
        {
            get
            {
                if (string.IsNullOrEmpty(RedirectUri) || string.IsNullOrEmpty(Code))
                {
                    return null;
                }
                return RedirectUri + (RedirectUri.Contains("?") ? "&" : "?") + "code=" + Uri.EscapeDataString(Code)
                    + (string.IsNullOrEmpty(State) ? "" : "&state=" + Uri.EscapeDataString(State));
            }
        }
    }

    /// <summary>The answer of creating or updating a client application.</summary>
    public partial class OAuth2ApplicationResponse
    {
        public bool Success { get; set; }
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public AuthErrorResponse Error { get; set; }

        public JObject ToJson()
        {
            var json = new JObject { ["success"] = Success };
            if (Success)
            {
                json["data"] = new JObject
                {
                    ["id"] = Id?.ToString(),
                    ["name"] = Name,
                    ["client_id"] = ClientId,
                    ["client_secret"] = ClientSecret
                };
            }
            if (Error != null)
            {
                json["error"] = Error.Error;
                json["error_description"] = Error.Description;
            }
            return json;
        }
    }

    /// <summary>The answer of the OAuth2 identity provider's logout.</summary>
    public partial class OAuth2LogOutResponse
    {
        public bool Logout { get; set; }
        public int RevokedTokens { get; set; }
        public string RedirectUrl { get; set; }
        public string Message { get; set; }

        public JObject ToJson()
        {
            return new JObject { ["logout"] = Logout, ["revokedTokens"] = RevokedTokens, ["redirectUrl"] = RedirectUrl, ["message"] = Message };
        }
    }

    /// <summary>The answer of the OAuth2 identity provider's login page.</summary>
    public partial class OAuth2ProviderResponse
    {
        public bool IsAuthenticate { get; set; }
        public bool RequiresMFA { get; set; }
        public string RedirectUrl { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
        public int HttpStatusCode { get; set; } = 200;

        public JObject ToJson()
        {
            return new JObject
            {
                ["isAuthenticate"] = IsAuthenticate,
                ["requiresMFA"] = RequiresMFA,
                ["redirectUrl"] = RedirectUrl,
                ["error"] = Error,
                ["message"] = Message,
                ["httpStatusCode"] = HttpStatusCode
            };
        }
    }
}
