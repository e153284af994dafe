using Prirenor.Injection.Attributes;
using PrireNor.Defs.Authentication;
using PrireNor.OAuth2.Errors;
using PrivaTo.Rest.Configuration.Security.Rules;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http.Controllers;

namespace PrivaTo.Rest.Configuration.Security.Errors {

    /// <summary>
    ///     The response error class, this class genereta the error response when
    ///     the authorization process faill.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Singleton)]
    public class ResponseError : IResponseError {

        /// <summary>
        ///     The rule tool interface
        /// </summary>
        private readonly IRuleTool _ruleTool;

        /// <summary>
        ///     The error get the authenticaton errors
        /// </summary>
        private readonly IOAuth2ErrorResponse _errors;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ResponseError" /> class.
        /// </summary>
        /// <param name="ruleTool">
        ///     The rule tool interface
        /// </param>
        /// <param name="errors">
        ///     The errors interface
        /// </param>
        public ResponseError(IRuleTool ruleTool, IOAuth2ErrorResponse errors) {
            _ruleTool = ruleTool;
            _errors = errors;
        }

        /// <summary>
        ///     Gets the response error.
        /// </summary>
        /// <param name="actionContext">
        ///     The action context.
        /// </param>
        /// <param name="httpContext">
        ///     The HTTP context.
        /// </param>
        /// <param name="enviromentRule">
        ///     The environment rule.
        /// </param>
        /// <returns>
        ///     The http response message.
        /// </returns>
        public HttpResponseMessage GetResponseError(
            HttpActionContext actionContext,
            HttpContext httpContext,
            IAttributeRestActionRule enviromentRule) {
            // Default reply is a bare 401 with no body; every branch below replaces it with a
            // response carrying a JSON body.
            HttpResponseMessage responseMessage = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            responseMessage.StatusCode = HttpStatusCode.Unauthorized;

            // A user-not-found marker in the request items takes precedence over every rule-based
            // branch.
            if (HasUserNotFoundError(httpContext)) {
                responseMessage = GetUserNotFoundErrorResponse(actionContext, httpContext);
            }

            // the user has session and OAuth2
            else if (_ruleTool.HasUserAuthenticatedAndOAuth2Attribute(enviromentRule)) {
                // With both session and OAuth2 allowed, a request carrying OAuth2 credentials gets
                // invalid_token; otherwise the client is reported as invalid.
                if (_ruleTool.IsOAuth2Request()) {
                    responseMessage = GetOAuth2InvalidTokenErrorrResponse(actionContext);
                } else {
                    responseMessage = GetOAuth2InvalidClientErrorrResponse(actionContext);
                }
            }

            // the user has OAuth2
            else if (_ruleTool.HasOAuth2Attribute(enviromentRule)) {
                // Invalid token is reported only when no principal was set and the request is
                // OAuth2; a request that already has a principal falls to invalid client.
                if (!_ruleTool.HasPrincipalInRequest() && _ruleTool.IsOAuth2Request()) {
                    responseMessage = GetOAuth2InvalidTokenErrorrResponse(actionContext);
                } else {
                    responseMessage = GetOAuth2InvalidClientErrorrResponse(actionContext);
                }
            }

            // HTTP basic
            else if (_ruleTool.HasHttpBasicRule(enviromentRule)) {
                responseMessage = GetHttpBasicErrorResponse(actionContext);
            }

            // Remaining case case
            // the user has session or OAuth2 or both
            else {
                // Fallback for any rule not matched above, answered with the generic
                // authentication error.
                responseMessage = GetUserAuthenticatedErrorrResponse(actionContext);
            }

            return responseMessage;
        }

        /// <summary>
        ///     The get user authenticated errorr response.
        /// </summary>
        /// <param name="actionContext">
        ///     The action context.
        /// </param>
        /// <returns>
        ///     The http response message.
        /// </returns>
        private HttpResponseMessage GetUserAuthenticatedErrorrResponse(HttpActionContext actionContext) {
            HttpResponseMessage responseMessage = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            responseMessage.StatusCode = HttpStatusCode.Unauthorized;
            JObject jsonRespnse = GetUserAuthenticatedErrorResponse();
            responseMessage.Content = new StringContent(jsonRespnse.ToString(), Encoding.UTF8, "application/json");
            return responseMessage;
        }

        /// <summary>
        ///     The get user authenticated error response.
        /// </summary>
        /// <returns>
        ///     The J object result.
        /// </returns>
        private JObject GetUserAuthenticatedErrorResponse() {
            dynamic jsonRespnse = new JObject();
            jsonRespnse.status = "error";
            jsonRespnse.code = AuthenticationErrors.AuthenticationGenericCode;
            jsonRespnse.type = AuthenticationErrors.AuthenticationGenericType;
            jsonRespnse.message = AuthenticationErrors.AuthenticationGenericMessage;
            return jsonRespnse;
        }

        /// <summary>
        ///     The get user not found error response.
        /// </summary>
        /// <param name="actionContext">
        ///     The action context.
        /// </param>
        /// <param name="httpContext">
        ///     The HTTP context.
        /// </param>
        /// <returns>
        ///     The http response message.
        /// </returns>
        private HttpResponseMessage GetUserNotFoundErrorResponse(HttpActionContext actionContext, HttpContext httpContext) {
            HttpResponseMessage responseMessage = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            responseMessage.StatusCode = HttpStatusCode.Unauthorized;
            JObject jsonRespnse = GetUserNotFoundErrorResponse(httpContext);
            responseMessage.Content = new StringContent(jsonRespnse.ToString(), Encoding.UTF8, "application/json");
            return responseMessage;
        }

        /// <summary>
        ///     The has user not found error.
        /// </summary>
        /// <param name="httpContext">
        ///     The HTTP context.
        /// </param>
        /// <returns>
        ///     The bool result.
        /// </returns>
        private bool HasUserNotFoundError(HttpContext httpContext) {
            bool hasError = false;

            // Reads HttpContext.Current rather than the passed context; any non-null item under
            // this key counts as the error.
            if (HttpContext.Current.Items[AuthenticationErrors.AuthenticationUserNotFoundCode] != null) {
                hasError = true;
            }

            return hasError;
        }

        /// <summary>
        ///     The get user not found error response.
        /// </summary>
        /// <param name="httpContext">
        ///     The HTTP context.
        /// </param>
        /// <returns>
        ///     The J object result.
        /// </returns>
        private JObject GetUserNotFoundErrorResponse(HttpContext httpContext) {
            dynamic jsonRespnse = new JObject();
            jsonRespnse.status = "error";
            jsonRespnse.code = AuthenticationErrors.AuthenticationUserNotFoundCode;
            jsonRespnse.type = AuthenticationErrors.AuthenticationUserNotFoundType;
            jsonRespnse.message = this.GetDomainAndUsername(httpContext) + " " + AuthenticationErrors.AuthenticationUserNotFoundMessage;
            return jsonRespnse;
        }

        /// <summary>
        ///     The get domain and username.
        /// </summary>
        /// <param name="httpContext">
        ///     The HTTP context.
        /// </param>
        /// <returns>
        ///     The string result.
        /// </returns>
        private string GetDomainAndUsername(HttpContext httpContext) {
            // The stored item must be a string or null; any other type makes this cast throw.
            string userWithDomain = (string)HttpContext.Current.Items[AuthenticationErrors.AuthenticationUserNotFoundCode];
            
            if (userWithDomain == null) {
                userWithDomain = string.Empty;
            }

            userWithDomain = userWithDomain.Replace("\\", "\\\\");
            return userWithDomain;
        }

        /// <summary>
        ///     The get OAuth 2 invalid client errorr response.
        /// </summary>
        /// <param name="actionContext">
        ///     The action context.
        /// </param>
        /// <returns>
        ///     The http response message.
        /// </returns>
        private HttpResponseMessage GetOAuth2InvalidClientErrorrResponse(HttpActionContext actionContext) {
            AuthErrorResponse invalidClientResponse = _errors.InvalidClient;
            HttpResponseMessage responseMessage = actionContext.Request.CreateResponse(invalidClientResponse.HttpStatusCode);
            responseMessage.StatusCode = invalidClientResponse.HttpStatusCode;
            responseMessage.Content = new StringContent(invalidClientResponse.ToJson().ToString(), Encoding.UTF8, "application/json");
            // The Bearer challenge header accompanies both OAuth2 error replies so clients know
            // which scheme to retry with.
            responseMessage.Headers.Add("WWW-Authenticate", "Bearer");
            return responseMessage;
        }

        /// <summary>
        ///     The get OAuth 2 invalid token errorr response.
        /// </summary>
        /// <param name="actionContext">
        ///     The action context.
        /// </param>
        /// <returns>
        ///     The http response message.
        /// </returns>
        private HttpResponseMessage GetOAuth2InvalidTokenErrorrResponse(HttpActionContext actionContext) {
            AuthErrorResponse invalidTokenResponse = _errors.InvalidToken;
            HttpResponseMessage responseMessage = actionContext.Request.CreateResponse(invalidTokenResponse.HttpStatusCode);
            responseMessage.StatusCode = invalidTokenResponse.HttpStatusCode;
            responseMessage.Content = new StringContent(invalidTokenResponse.ToJson().ToString(), Encoding.UTF8, "application/json");
            responseMessage.Headers.Add("WWW-Authenticate", "Bearer");
            return responseMessage;
        }

        /// <summary>
        ///     The get HTTP basic errorr response.
        /// </summary>
        /// <param name="actionContext">
        ///     The action context.
        /// </param>
        /// <returns>
        ///     The http response message.
        /// </returns>
        private HttpResponseMessage GetHttpBasicErrorResponse(HttpActionContext actionContext) {
            AuthErrorResponse invalidBasicRequest = _errors.HttpBasicUnauthorized;
            HttpResponseMessage responseMessage = actionContext.Request.CreateResponse(invalidBasicRequest.HttpStatusCode);
            responseMessage.StatusCode = invalidBasicRequest.HttpStatusCode;
            responseMessage.Content = new StringContent(invalidBasicRequest.ToJson().ToString(), Encoding.UTF8, "application/json");
            // Basic challenge with a fixed realm, matching the HTTP basic rule branch.
            responseMessage.Headers.Add("WWW-Authenticate", "Basic realm=\"Realm\"");
            return responseMessage;
        }
    }
}
