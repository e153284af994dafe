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
