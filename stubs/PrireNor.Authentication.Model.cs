// Stand-in for the missing product library PrireNor.Authentication.Model: what a login posts
// (credentials) and what the authentication service answers.
using System.Net;
using Newtonsoft.Json.Linq;

namespace PrireNor.Authentication.Model
{
    /// <summary>The credentials a user types on the login page.</summary>
    public partial class CredentialsFromUser
    {
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string LoginOption { get; set; }
    }

    /// <summary>The credentials posted to the OAuth2 identity provider's login page.</summary>
    public partial class CredentialsFromClientOAuth2 : CredentialsFromUser
    {
        public string AccessToken { get; set; }
        public string OAuth2InternalState { get; set; }
        public bool KeepAuthentication { get; set; } = true;
    }

    /// <summary>The outcome of a sign-in.</summary>
    public partial class AuthenticationResponse
    {
        public bool IsAuthenticate { get; set; }
        /// <summary>The error code when the sign-in was refused (null when accepted).</summary>
        public string Error { get; set; }
        public string Message { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; } = HttpStatusCode.OK;
        public string ErrorState { get; set; }
        public string DomainAndUsername { get; set; }
        public string AssertionId { get; set; }
        public int IdUser { get; set; }
        public string FullName { get; set; }
        /// <summary>The password was right and a second-factor code is now due (User/SendCode, User/ValidateCode).</summary>
        public bool RequiresMFA { get; set; }
        public string XsrfToken { get; set; }
        public string RedirectUrl { get; set; }

        public JObject ToJson()
        {
            return new JObject
            {
                ["isAuthenticate"] = IsAuthenticate,
                ["error"] = Error,
                ["message"] = Message,
                ["httpStatusCode"] = (int)HttpStatusCode,
                ["domainAndUsername"] = DomainAndUsername,
                ["idUser"] = IdUser,
                ["fullName"] = FullName,
                ["requiresMFA"] = RequiresMFA,
                ["xsrfToken"] = XsrfToken,
                ["redirectUrl"] = RedirectUrl
            };
        }
    }
}
