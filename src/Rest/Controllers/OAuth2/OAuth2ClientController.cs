/*
 * Receives the browser's return from an OAuth2 authorization server through three anonymous
 * endpoints under oauth2/client/callback, and every return path answers with a 302 redirect. Each
 * endpoint first asks the injected tools whether the request passed the HTTPS check. If it did
 * not, the browser is sent to an error URI built from state and the HTTPS-required error.
 * Otherwise, a non-empty error value leads to the authorization server's error page. An empty one
 * hands the code or id_token, together with state, to the authentication service, which returns
 * the URL to redirect to. The GET and POST callbacks share one route and differ only in verb and
 * in where the values come from.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.OAuth2.Errors;
using PrireNor.Web.Interfaces.Authentication.OAuth2;
using Newtonsoft.Json;
using PrireNor.Defs;
using PrireNor.Defs.Authentication;
using PrivaTo.Rest.Controllers.OAuth2AuthorizationServer.Model;

namespace PrivaTo.Rest.Controllers.OAuth2
{
    [RoutePrefix("oauth2/client")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class OAuth2ClientController : ApiController
    {
        private readonly IAuthenticationService _authenticationService;

        private readonly IOAuth2AuthorizationServer _authorizationServer;

        private readonly IOAuth2Tools _tools;
        /// <summary>
        /// Supplies the error identifiers, such as HttpsRequired, that go into the redirect error
        /// URIs.
        /// </summary>
        private readonly IOAuth2ErrorResponse _errors;

        public OAuth2ClientController(IAuthenticationService authenticationService, IOAuth2AuthorizationServer authorizationServer, IOAuth2Tools tools, IOAuth2ErrorResponse errors)
        {
            _authenticationService = authenticationService;
            _authorizationServer = authorizationServer;
            _tools = tools;
            _errors = errors;
        }

        [AllowAnonymous]
        [Route("callback")]
        [HttpGet]
        public HttpResponseMessage Callback([FromUri] string code = "", [FromUri] string state = "", [FromUri] string error = "")
        {
            // Validations
            if(!_tools.HttpsValidationSuccess(HttpContext.Current.Request))
            {
                // The HTTPS check comes before anything else, so no code reaches the
                // authentication service when it fails.
                var response = Request.CreateResponse(HttpStatusCode.Found);
                // The incoming state is carried into the error URI along with the HTTPS-required
                // error and the application's full URL.
                response.Headers.Location = new Uri(AuthenticationTools.GenerateAuthenticationUriError(state, _errors.HttpsRequired, HttpContext.Current, AuthenticationTools.GetFullApplicationUrl(HttpContext.Current)));

                return response;
            }

            var urlResponse = "";
            // Trato del error
            if (!string.IsNullOrEmpty(error))
            {
                // The whole query string is passed on, not just error, so the error page can use
                // any accompanying parameters.
                urlResponse = _authorizationServer.GetUrlOAuth2PageError(HttpContext.Current, HttpContext.Current.Request.QueryString);
            }else
            {
                // Exchanges code and state through the authentication service, which returns the
                // absolute URL the browser goes to next.
                urlResponse = _authenticationService.GetAccessTokenFromAuthorizationServer(code, state, HttpContext.Current);
            }

            var responseR = Request.CreateResponse(HttpStatusCode.Found);
            // new Uri throws UriFormatException if the returned string is not an absolute URI.
            responseR.Headers.Location = new Uri(urlResponse);

            return responseR;
        }

        [AllowAnonymous]
        [Route("callback/workportal")]
        [HttpGet]
        public HttpResponseMessage CallbackWorkportal([FromUri] string code = "", [FromUri] string state = "", [FromUri] string error = "")
        {
            // Validations
            if (!_tools.HttpsValidationSuccess(HttpContext.Current.Request))
            {
                var response = Request.CreateResponse(HttpStatusCode.Found);
                response.Headers.Location = new Uri(AuthenticationTools.GenerateAuthenticationUriError(state, _errors.HttpsRequired, HttpContext.Current, AuthenticationTools.GetFullApplicationUrl(HttpContext.Current)));

                return response;
            }

            var urlResponse = "";
            // Trato del error
            if (!string.IsNullOrEmpty(error))
            {
                urlResponse = _authorizationServer.GetUrlOAuth2PageError(HttpContext.Current, HttpContext.Current.Request.QueryString);
            }
            else
            {
                urlResponse = _authenticationService.GetAccessTokenForWorkportal(code, state, HttpContext.Current);
            }

            var responseR = Request.CreateResponse(HttpStatusCode.Found);
            responseR.Headers.Location = new Uri(urlResponse);

            return responseR;
        }

        [AllowAnonymous]
        [Route("callback")]
        [HttpPost]
        public HttpResponseMessage CallbackToken(FormData formData)
        {
            // Validations
            if (!_tools.HttpsValidationSuccess(HttpContext.Current.Request))
            {
                var response = Request.CreateResponse(HttpStatusCode.Found);
                response.Headers.Location = new Uri(AuthenticationTools.GenerateAuthenticationUriError(formData.state, _errors.HttpsRequired, HttpContext.Current, AuthenticationTools.GetFullApplicationUrl(HttpContext.Current)));

                return response;
            }

            // With no error, id_token is passed where the GET callback passes code; otherwise the
            // error page is built from the request's query string.
            var urlResponse = string.IsNullOrEmpty(formData.error) ? _authenticationService.GetAccessTokenFromAuthorizationServer(formData.id_token, formData.state, HttpContext.Current) : _authorizationServer.GetUrlOAuth2PageError(HttpContext.Current, HttpContext.Current.Request.QueryString);

            var responseR = Request.CreateResponse(HttpStatusCode.Found);
            responseR.Headers.Location = new Uri(urlResponse);

            return responseR;
        }
    }
}
