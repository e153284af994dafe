/*
 * Handles WS-Federation sign-in responses and logout under wsfed. The anonymous assertionConsumer
 * POST reads the wctx parameter. When the identity-provider utility recognises it as an OAuth2
 * call, that utility builds the whole response. Otherwise the WS-Fed flow authenticates the user
 * from the current HTTP context and redirects with 302 Found to the configured web app URL. An
 * authentication failure that carries an error text redirects instead to an error URI built by
 * AuthenticationTools, with the user name and post-logout redirect appended when they are present.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Model;
using PrireNor.Authentication.Service;
using PrireNor.Authentication.Util;
using PrireNor.Defs.Authentication;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.WSFederation
{
    [AllowUserAuthenticated]
    [RoutePrefix("wsfed")]
    [AllowOAuth2]
    public class WSFedController : ApiController
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IIdentityProviderServiceUtil _identityProviderServiceUtil;
        
        public WSFedController(IAuthenticationService authenticationService, IIdentityProviderServiceUtil identityProviderServiceUtil)
        {
            _authenticationService = authenticationService;
            _identityProviderServiceUtil = identityProviderServiceUtil;
        }

        [AllowAnonymous]
        [HttpPost, Route("assertionConsumer")]
        public HttpResponseMessage AssertionConsumer()
        {
            // The 302 response is created here and passed into whichever flow runs. The WS-Fed
            // path then sets its Location header.
            var httpResponse = Request.CreateResponse(HttpStatusCode.Found);

            var wctxParam = HttpContext.Current.Request.Params["wctx"];
            var isAnOAuth2AuthenticationCall = _identityProviderServiceUtil.IsAnOAuth2AuthenticationCall(wctxParam);

            if (isAnOAuth2AuthenticationCall)
            {
                return _identityProviderServiceUtil.OAuth2AuthenticationFlow(httpResponse, wctxParam, Request);
            }
            return WSFedAuthenticationFlow(httpResponse);
        }

        [AllowAnonymous]
        [HttpPost]
        [HttpGet]
        [Route("logout")]
        public LogOutResponse Logout()
        {
            // Both GET and POST reach this action without authentication; the service's
            // LogOutResponse is returned as the body.
            return _authenticationService.LogOut(HttpContext.Current, SourceLogout.User, "");
        }

        private HttpResponseMessage WSFedAuthenticationFlow(HttpResponseMessage httpResponse)
        {
            var authResponse = _authenticationService.UserAuthenticate(new CredentialsFromUser(), HttpContext.Current);

            // A failed authentication with an empty Error falls through to the normal redirect, so
            // both conditions must hold to take the error path.
            if (!authResponse.IsAuthenticate && !string.IsNullOrEmpty(authResponse.Error))
            {
                // An empty post-logout URI is passed here, so GetErrorResponse never appends that
                // parameter for this call.
                return SendErrorResponse(authResponse, authResponse.DomainAndUsername, string.Empty, authResponse.AssertionId);
            }
            
            var wsFederateOptions = _authenticationService.GetAuthenticationOptions<WSFederateOptions>();
            httpResponse.Headers.Location = new Uri(wsFederateOptions.PrirenorWebAppURL);
            return httpResponse;
        }
        private HttpResponseMessage SendErrorResponse(AuthenticationResponse authResponse, string domainAndUsername, string postLogoutRedirectUri, string idAssertion)
        {
            var error = new AuthErrorResponse
            {
                Name = authResponse.Error,
                ErrorDescription = authResponse.Message,
                HttpStatusCode = authResponse.HttpStatusCode,
                State = authResponse.ErrorState
            };
            return GetErrorResponse(error, domainAndUsername, postLogoutRedirectUri, idAssertion);
        }
        private HttpResponseMessage GetErrorResponse(AuthErrorResponse error, string domainAndUsername, string postLogoutRedirectUri, string idAssertion)
        {
            var httpResponse = Request.CreateResponse(HttpStatusCode.Found);
            var uriTemplate = AuthenticationTools.GenerateAuthenticationUriError(error.State, error, HttpContext.Current, AuthenticationTools.GetFullApplicationUrl(HttpContext.Current), idAssertion);

            if (!string.IsNullOrEmpty(domainAndUsername))
            {
                uriTemplate += string.Concat("&domainAndUsername=", domainAndUsername);
            }

            if (!string.IsNullOrEmpty(postLogoutRedirectUri))
            {
                uriTemplate += string.Concat("&post_logout_redirect_uri=", postLogoutRedirectUri);
            }

            // The Uri constructor throws a UriFormatException if the composed string is not a
            // valid absolute URI.
            httpResponse.Headers.Location = new Uri(uriTemplate);
            return httpResponse;
        }
    }
}
