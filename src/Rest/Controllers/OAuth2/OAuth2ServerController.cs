/*
 * Exposes OAuth2 authorization-server endpoints under the oauth2/server prefix: issuing and
 * checking access tokens, starting authorization by redirect, logout, the approval page, and
 * creating, reading, updating and deleting registered client applications. Each action takes its
 * input from the body, query, route or current HttpContext headers. It hands that input to the
 * injected authorization server, identity provider or tool services and turns their result into
 * JSON or HTML. Token issuing, token checking and authorization first check HTTPS validation and
 * answer with the HttpsRequired error when it fails. Actions marked ManageOAuth2 resolve the
 * caller's credential and validate page authorization before touching data. Most application
 * endpoints answer in a {data, success} envelope.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Defs.Authentication;
using PrireNor.Defs.Authentication.OAuth2.Model;
using PrireNor.Defs.Authentication.OAuth2.Responses;
using PrireNor.OAuth2;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.OAuth2.Errors;
using PrireNor.OAuth2.Loader;
using PrireNor.Rules.DynamicObjects;
using PrireNor.Web;
using PrireNor.Web.Interfaces.Authentication.OAuth2;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Prirenor.Metadata;
using Prirenor.Metadata.Authentication.OAuth2;
using Prirenor.UtilCommon.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.OAuth2
{
	[AllowUserAuthenticated]
	[AllowOAuth2]
	[RoutePrefix("oauth2/server")]
	public class OAuth2ServerController : ApiController
	{
		/// <summary>
		/// Issues and validates tokens and authorization codes and stores client applications; most
		/// actions delegate their work here.
		/// </summary>
		private readonly IOAuth2AuthorizationServer _authorizationServer;

		/// <summary>
		/// Used only by Logout.
		/// </summary>
		private readonly IIdentityProviderService _identityProviderService;

		/// <summary>
		/// Source of the OAuth2 error objects written into responses, such as HttpsRequired,
		/// ServerError and InvalidClient.
		/// </summary>
		private readonly IOAuth2ErrorResponse _errors;

		/// <summary>
		/// Request helpers used across actions: HTTPS validation, reading client keys and access
		/// tokens from headers, token generation, scope parsing and approval HTML.
		/// </summary>
		private readonly IOAuth2Tools _tools;

		/// <summary>
		/// Resolves the caller's credential, which the ManageOAuth2 actions pass to the
		/// authorization facade.
		/// </summary>
		private readonly IAuthenticationService _authentication;

		private readonly IAuthorizationHandlerFacade _authorizationFacade;

		/// <summary>
		/// No argument is checked for null, so a missing service only fails when an action first
		/// uses it.
		/// </summary>
		public OAuth2ServerController(IOAuth2AuthorizationServer authorizationServer, IOAuth2ErrorResponse errors, IOAuth2Tools tools, IIdentityProviderService identityProviderService, IAuthenticationService authentication, IAuthorizationHandlerFacade authorizationFacade)
		{
			_authorizationServer = authorizationServer;
			_errors = errors;
			_tools = tools;
			_identityProviderService = identityProviderService;
			_authentication = authentication;
			_authorizationFacade = authorizationFacade;
		}

		/// <summary>
		/// Gets the token.
		/// </summary>
		/// <param name="parametersIn">The parameters in.</param>
		/// <!--
		///  client to grant_type 2.3.1 point 1
		/// -->
		[HttpPost]
		[Route("token")]
		[AllowAnonymous]
		public HttpResponseMessage Token([FromBody] AccessTokenParameters parametersIn)
		{
			// Created before the try so the catch block has an object to set Error on even when
			// GetAccessToken never returned.
			AccessTokenResponse accessTokenResponse = new AccessTokenResponse();
			HttpResponseMessage result;
			try
			{
				// A failed HTTPS check still answers 200 OK; the error is carried only in the JSON
				// body.
				if (!_tools.HttpsValidationSuccess(HttpContext.Current.Request))
				{
					HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
					response.Content = new StringContent(_errors.HttpsRequired.ToJson().ToString(), Encoding.UTF8, "application/json");
					return response;
				}
				// Credentials from the Authorization header override any client_id and
				// client_secret in the body. If the body was empty, parametersIn is null and the
				// assignment throws, which the catch turns into ServerError.
				string clientKeys = _tools.GetClientKeysFromAuthorizationHeader(HttpContext.Current.Request);
				if (!string.IsNullOrEmpty(clientKeys))
				{
					parametersIn.Client_Id = _tools.GetClientIdFromClientKeys(clientKeys);
					parametersIn.Client_Secret = _tools.GetClientSecretFromClientKeys(clientKeys);
					// The mobile client id is read from a header only when header client keys are
					// present; otherwise the body value is kept.
					parametersIn.Client_Id_Mobile = _tools.GetCliendIdMobileFromHeader(HttpContext.Current.Request);
				}
				accessTokenResponse = _authorizationServer.GetAccessToken(parametersIn);
			}
			catch (Exception)
			{
				// Any exception from the tools or the server is reported as ServerError in the
				// body instead of propagating.
				accessTokenResponse.Error = _errors.ServerError;
			}
			// The reply is built after the try/catch, so success and failure paths both go through
			// the same 401 check and JSON body.
			result = Request.CreateResponse(HttpStatusCode.OK);
			// Only a 401 on the response object changes the HTTP status. For example,
			// HttpStatusCode 400 still goes out as 200 with the error in JSON, while 401 becomes
			// Unauthorized plus a Basic challenge header.
			if (accessTokenResponse.HttpStatusCode == 401)
			{
				result.StatusCode = HttpStatusCode.Unauthorized;
				result.Headers.Add("WWW-Authenticate", "Basic realm=\"prirenor\"");
			}
			result.Content = new StringContent(accessTokenResponse.ToJson().ToString(), Encoding.UTF8, "application/json");
			return result;
		}

		/// <summary>
		/// Authorize client and request redirect to choose provider or redirect to redirect_uri send as parameter from client 1.1
		/// </summary>
		/// <param name="parametersIn">The parameters in.</param>
		/// <param name="response_type"> Type of the response.</param>
		/// <param name="client_id"> The client identifier.</param>
		/// <param name="redirect_uri"> The redirect URI.</param>
		/// <param name="state"> The state.</param>
		/// <param name="scope"> The scope.</param>
		/// <param name="sso"> if set to <c>true</c> [sso].</param>
		/// <param name="nonce">
		/// A String value used to associate a Client session with an ID Token, and to mitigate replay attacks.
		/// The value is passed through unmodified from the Authentication Request to the ID Token.
		/// Sufficient entropy MUST be present in the nonce values used to prevent attackers from guessing values.
		/// For implementation notes, see Section 15.5.2.
		/// </param>
		/// <param name="errorPage">
		/// URL of the source form where user is performing action. This will only be used if it come unknown error.
		/// Use this to let user continue where it was before or can retry.
		/// </param>
		/// <returns>
		/// Response error_code: (Client_Error) and specific code error if error
		/// </returns>
		[HttpGet]
		[Route("authorize")]
		[AllowAnonymous]
		public HttpResponseMessage Authorize([FromBody] AuthorizeParameters parametersIn, string response_type = "", string client_id = "", string redirect_uri = "", string state = "", string scope = "", bool sso = false, string nonce = "", string b_username = "", string b_origin = "", string errorPage = "")
		{
			// An HTTPS failure is reported by redirect to an error URI built from the application
			// URL of the query redirect_uri and carrying state. That query value is used even when
			// parameters came in the body, and it must be an absolute URI or the Uri constructor
			// throws.
			if (!_tools.HttpsValidationSuccess(HttpContext.Current.Request))
			{
				HttpResponseMessage resp = Request.CreateResponse(HttpStatusCode.Found);
				string applicationUrl = AuthenticationTools.GetFullApplicationUrl(new Uri(redirect_uri));
				resp.Headers.Location = new Uri(AuthenticationTools.GenerateAuthenticationUriError(state, _errors.HttpsRequired, HttpContext.Current, applicationUrl));
				return resp;
			}
			// The query values are copied into a new AuthorizeParameters only when no body was
			// bound, so a bound body wins entirely over the query string.
			if (parametersIn == null)
			{
				parametersIn = new AuthorizeParameters();
				parametersIn.Response_Type = response_type;
				parametersIn.Client_Id = client_id;
				parametersIn.Redirect_Uri = redirect_uri;
				parametersIn.State = state;
				parametersIn.Scope = scope;
				parametersIn.SSO = sso;
				parametersIn.Nonce = nonce;
				parametersIn.B_Origin = b_origin;
				parametersIn.B_Username = b_username;
				parametersIn.ErrorPage = errorPage;
			}
			if (HttpContext.Current.Request.UrlReferrer != null)
			{
				parametersIn.ErrorPage = (string.IsNullOrEmpty(parametersIn.ErrorPage) ? HttpContext.Current.Request.UrlReferrer.ToString() : parametersIn.ErrorPage);
			}
			// The server returns the next location as a string; it must be absolute because it is
			// parsed with new Uri for the Location header of the 302.
			string authorizeUri = _authorizationServer.RequestAuthorizationCode(parametersIn, HttpContext.Current);
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.Found);
			response.Headers.Location = new Uri(authorizeUri);
			return response;
		}

		/// <summary>
		/// Checks if token in Authorization header is valid.
		/// The access token is in header authorization.
		/// </summary>
		/// <returns>IsValidAccessTokenResponse model if valid or not.</returns>
		[HttpGet]
		[Route("token/isValid")]
		public HttpResponseMessage IsValidToken()
		{
			// Same HTTPS rule as Token: a 200 reply with the HttpsRequired error body.
			if (!_tools.HttpsValidationSuccess(HttpContext.Current.Request))
			{
				HttpResponseMessage response2 = Request.CreateResponse(HttpStatusCode.OK);
				response2.Content = new StringContent(_errors.HttpsRequired.ToJson().ToString(), Encoding.UTF8, "application/json");
				return response2;
			}
			// Created before the try for the same reason as in Token, so the catch always has a
			// response to mark with ServerError.
			IsValidAccessTokenResponse isValidAccessTokenResponse = new IsValidAccessTokenResponse();
			HttpResponseMessage response;
			try
			{
				string accessToken = _tools.GetAccessTokenFromAuthorizationHeader(HttpContext.Current.Request);
				// When the Authorization header yields no access token, the request is answered
				// with InvalidClient without consulting the server.
				if (!string.IsNullOrEmpty(accessToken))
				{
					isValidAccessTokenResponse = _authorizationServer.IsAccessTokenValid(accessToken);
				}
				else
				{
					isValidAccessTokenResponse.Error = _errors.InvalidClient;
				}
			}
			catch (Exception)
			{
				isValidAccessTokenResponse.Error = _errors.ServerError;
			}
			response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(isValidAccessTokenResponse.ToJson().ToString(), Encoding.UTF8, "application/json");
			// Unlike Token, a 401 here only adds the challenge header; the status line stays 200
			// OK.
			if (isValidAccessTokenResponse.HttpStatusCode == 401)
			{
				response.Headers.Add("WWW-Authenticate", "Basic realm=\"prirenor\"");
			}
			return response;
		}

		[HttpGet]
		[Route("logout")]
		[AllowAnonymous]
		public HttpResponseMessage Logout(string sourceLogout = "user", string invalidateAccessToken = "", string userIdentity = "")
		{
			// All logout work is done by the identity provider service. When the query omits them,
			// the defaults pass sourceLogout "user" and empty strings for the token and identity.
			OAuth2LogOutResponse oAuth2LogOutResponse = _identityProviderService.OAuth2Logout(sourceLogout, invalidateAccessToken, userIdentity, HttpContext.Current);
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(oAuth2LogOutResponse.ToJson().ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpGet]
		[Route("approval")]
		[AllowAnonymous]
		public HttpResponseMessage Approval([FromUri] string oAuth2InternalState)
		{
			// The internal state from the query selects the pending code. The tools render it as
			// an HTML page, which is returned with status 200 whatever the lookup produced.
			AuthorizationCodeResponse code = _authorizationServer.GetAuthorizationCodeByInternalState(oAuth2InternalState);
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(_tools.GetHtmlApprovalResponse(code), Encoding.UTF8, "text/html");
			return response;
		}

		[HttpGet]
		[Route("allowScopes")]
		public HttpResponseMessage AllowScopes()
		{
			// Serialized with Json.NET as a bare JSON array, without the data/success envelope
			// used by the application endpoints.
			List<string> allowOAuth2Scopes = _authorizationServer.GetAllowOAuth2Scopes();
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(JsonConvert.SerializeObject(allowOAuth2Scopes).ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpGet]
		[AuthorizedPages(AuthorizationPages.ManageOAuth2)]
		[Route("application")]
		public HttpResponseMessage GetApplications()
		{
			ICredential currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
			// GetCurrentMethod yields this action's MethodBase, so the facade checks against this
			// specific action; the check runs before any data is read.
			_authorizationFacade.ValidatePageAuthorization(currentCredential, System.Reflection.MethodBase.GetCurrentMethod());
			List<OAuth2ServerApp> applications = _authorizationServer.GetApplications();
			JSONObject jSONObject = new JSONObject();
			// The list is serialized with Json.NET and reparsed into a JSONArray, so it nests as
			// an array under data rather than as a quoted string.
			jSONObject.put("data", new JSONArray(JsonConvert.SerializeObject(applications)));
			jSONObject.put("success", value: true);
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpGet]
		[AuthorizedPages(AuthorizationPages.ManageOAuth2)]
		[Route("application/id/{idApplication:guid}")]
		public HttpResponseMessage GetApplicationById([FromUri] Guid idApplication)
		{
			ICredential currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
			_authorizationFacade.ValidatePageAuthorization(currentCredential, System.Reflection.MethodBase.GetCurrentMethod());
			OAuth2ServerApp applicationById = _authorizationServer.GetApplicationById(idApplication);
			JSONObject jSONObject = new JSONObject();
			// An application without an Id is treated as not found: success is false and data
			// holds the literal string "{}".
			if (applicationById.Id.HasValue)
			{
				// For native applications the client id and secret are overwritten with fixed
				// asterisk masks before serialization, so the response shows masks instead of the
				// values.
				if (applicationById.IsNative)
				{
					applicationById.ClientId = "****************************************";
					applicationById.ClientSecret = "****************************************";
				}
				jSONObject.put("data", applicationById.ToJson());
				jSONObject.put("success", value: true);
			}
			else
			{
				jSONObject.put("success", value: false);
				jSONObject.put("data", "{}");
			}
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpGet]
		[AuthorizedPages(AuthorizationPages.ManageOAuth2)]
		[Route("application/name/{name:maxlength(250)}")]
		public HttpResponseMessage GetApplicationByName([FromUri] string name)
		{
			ICredential currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
			_authorizationFacade.ValidatePageAuthorization(currentCredential, System.Reflection.MethodBase.GetCurrentMethod());
			OAuth2ServerApp applicationByName = _authorizationServer.GetApplicationByName(name);
			JSONObject jSONObject = new JSONObject();
			// Same not-found and native-masking rules as GetApplicationById; the route constraint
			// limits name to 250 characters.
			if (applicationByName.Id.HasValue)
			{
				if (applicationByName.IsNative)
				{
					applicationByName.ClientId = "****************************************";
					applicationByName.ClientSecret = "****************************************";
				}
				jSONObject.put("data", applicationByName.ToJson());
				jSONObject.put("success", value: true);
			}
			else
			{
				jSONObject.put("success", value: false);
				jSONObject.put("data", "{}");
			}
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpGet]
		[Route("application/{idApplication:guid}/scope")]
		public HttpResponseMessage GetScopeApplication([FromUri] Guid idApplication)
		{
			// The server returns the raw scope string. Null is treated as not found and gives
			// success false with data "{}"; an empty string still counts as found.
			string scopeApplicationRawById = _authorizationServer.GetScopeApplicationRawById(idApplication);
			JSONObject jSONObject = new JSONObject();
			if (scopeApplicationRawById != null)
			{
				jSONObject.put("data", scopeApplicationRawById);
				jSONObject.put("success", value: true);
			}
			else
			{
				jSONObject.put("success", value: false);
				jSONObject.put("data", "{}");
			}
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpDelete]
		[AuthorizedPages(AuthorizationPages.ManageOAuth2)]
		[Route("application/{idApplication:guid}")]
		public HttpResponseMessage DeleteApplication([FromUri] Guid idApplication)
		{
			ICredential currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
			_authorizationFacade.ValidatePageAuthorization(currentCredential, System.Reflection.MethodBase.GetCurrentMethod());
			// Removes the application and its tokens in one server call. A returned app without an
			// Id gives success false; otherwise the app is serialized under data.
			OAuth2ServerApp oAuth2ServerApp = _authorizationServer.RemoveApplicationAndTokensByIdApplication(idApplication);
			JSONObject jSONObject = new JSONObject();
			if (oAuth2ServerApp.Id.HasValue)
			{
				jSONObject.put("data", oAuth2ServerApp.ToJson());
				jSONObject.put("success", value: true);
			}
			else
			{
				jSONObject.put("success", value: false);
				jSONObject.put("data", "{}");
			}
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpPost]
		[AuthorizedPages(AuthorizationPages.ManageOAuth2)]
		[Route("application")]
		public HttpResponseMessage CreateApplication([FromBody] ApplicationParameters appParameters)
		{
			ICredential currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
			_authorizationFacade.ValidatePageAuthorization(currentCredential, System.Reflection.MethodBase.GetCurrentMethod());
			// Client credentials sent by the caller are discarded, so CreateApplication never
			// receives caller-chosen values for them.
			appParameters.ClientId = null;
			appParameters.ClientSecret = null;
			OAuth2ApplicationResponse oAuth2ApplicationResponse = _authorizationServer.CreateApplication(appParameters, HttpContext.Current);
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(oAuth2ApplicationResponse.ToJson().ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpPut]
		[AuthorizedPages(AuthorizationPages.ManageOAuth2)]
		[Route("application/{idApplication:guid}")]
		public HttpResponseMessage UpdateApplication([FromUri] Guid idApplication, [FromBody] ApplicationParameters appParameters)
		{
			ICredential currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
			_authorizationFacade.ValidatePageAuthorization(currentCredential, System.Reflection.MethodBase.GetCurrentMethod());
			// The update is built from a fresh object, so only the fields copied below reach
			// UpdateApplication. Id comes from the route rather than the body, and client id and
			// secret are not copied at all.
			OAuth2ServerApp oAuth2ServerApp = new OAuth2ServerApp();
			oAuth2ServerApp.Id = idApplication;
			oAuth2ServerApp.AuthorizationGrantType = appParameters.Authorization_Grant_Type;
			oAuth2ServerApp.RedirectUri = appParameters.Redirect_Uri;
			oAuth2ServerApp.UsernameCreator = appParameters.Username_Creator;
			oAuth2ServerApp.DefaultUserDomain = appParameters.Default_UserDomain;
			oAuth2ServerApp.DefaultUserName = appParameters.Default_UserName;
			oAuth2ServerApp.Description = appParameters.Description;
			oAuth2ServerApp.Name = appParameters.Name;
			oAuth2ServerApp.Website = appParameters.Website;
			// Allowed_Scope arrives raw and is parsed by the tools; the lifetime type arrives raw
			// and is converted by TokenLifetimeTypeParser.
			oAuth2ServerApp.AllowedScope = _tools.ParseScopes(appParameters.Allowed_Scope);
			oAuth2ServerApp.AccessTokenLifetimeInMinutes = appParameters.AccessTokenLifetimeInMinutes;
			oAuth2ServerApp.RedirectUriStrategy = appParameters.Redirect_Uri_Strategy;
			oAuth2ServerApp.TokenLifetimeType = TokenLifetimeTypeParser.ToType(appParameters.TokenLifetimeType);
			OAuth2ApplicationResponse oAuth2ApplicationResponse = _authorizationServer.UpdateApplication(oAuth2ServerApp);
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(oAuth2ApplicationResponse.ToJson().ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpPut]
		[AuthorizedPages(AuthorizationPages.ManageOAuth2)]
		[Route("application/{idApplication:guid}/updateClientSecretKeys")]
		public HttpResponseMessage UpdateClientSecretKeys([FromUri] Guid idApplication, [FromBody] JObject jsonData)
		{
			ICredential currentCredential = _authentication.GetCurrentCredential(HttpContext.Current);
			_authorizationFacade.ValidatePageAuthorization(currentCredential, System.Reflection.MethodBase.GetCurrentMethod());
			// Without a body, empty strings are passed to the server as the current client id and
			// secret.
			string clientId = string.Empty;
			string clientSecret = string.Empty;
			if (jsonData != null)
			{
				clientId = ((dynamic)jsonData).client_id;
				clientSecret = ((dynamic)jsonData).client_secret;
			}
			// The caller's client id and secret go to the server together with two fresh
			// GenerateToken values created on every call. The same call also removes the
			// application's tokens.
			OAuth2ServerApp oAuth2ServerApp = _authorizationServer.RefreshClientSecretKeysAndRemoveTokens(idApplication, clientId, clientSecret, _tools.GenerateToken(), _tools.GenerateToken());
			JSONObject jSONObject = new JSONObject();
			if (oAuth2ServerApp.Id.HasValue)
			{
				if (oAuth2ServerApp.IsNative)
				{
					oAuth2ServerApp.ClientId = "****************************************";
					oAuth2ServerApp.ClientSecret = "****************************************";
				}
				jSONObject.put("data", oAuth2ServerApp.ToJson());
				jSONObject.put("success", value: true);
			}
			else
			{
				jSONObject.put("success", value: false);
				jSONObject.put("data", "{}");
			}
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpPut]
		[Route("application/{idApplication:guid}/clearTokens")]
		public HttpResponseMessage ClearTokens([FromUri] Guid idApplication, [FromBody] JObject jsonData)
		{
			// A body is required: with a null jsonData the dynamic member access throws a
			// RuntimeBinderException, which this action does not catch.
			string clientId = ((dynamic)jsonData).client_id;
			string clientSecret = ((dynamic)jsonData).client_secret;
			// The route id and the body's client id and secret go to ClearAllTokens. The same
			// not-found and native-masking rules as the read actions apply to the returned app.
			OAuth2ServerApp oAuth2ServerApp = _authorizationServer.ClearAllTokens(idApplication, clientId, clientSecret);
			JSONObject jSONObject = new JSONObject();
			if (oAuth2ServerApp.Id.HasValue)
			{
				if (oAuth2ServerApp.IsNative)
				{
					oAuth2ServerApp.ClientId = "****************************************";
					oAuth2ServerApp.ClientSecret = "****************************************";
				}
				jSONObject.put("data", oAuth2ServerApp.ToJson());
				jSONObject.put("success", value: true);
			}
			else
			{
				jSONObject.put("success", value: false);
				jSONObject.put("data", "{}");
			}
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}

		[HttpGet]
		[Route("application/redirectUriStrategy")]
		public HttpResponseMessage GetRedirectUriStrategy()
		{
			JSONObject jSONObject = new JSONObject();
			// The strategies are serialized with JavaScriptSerializer and reparsed into a
			// JSONArray, so data is a real JSON array and success is always true.
			jSONObject.put("data", new JSONArray(new JavaScriptSerializer().Serialize(CallbackUriStrategy.Strategies)));
			jSONObject.put("success", value: true);
			HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
			response.Content = new StringContent(jSONObject.ToString(), Encoding.UTF8, "application/json");
			return response;
		}
	}
}
