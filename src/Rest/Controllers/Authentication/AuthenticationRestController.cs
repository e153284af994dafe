/*
 * Serves anonymous account endpoints under rest/Authentication: logging out, listing domains,
 * secret questions, changing passwords, unlocking accounts, listing users for quick login, and
 * recovering a forgotten password. Each action reads named fields from the posted form through
 * WebApiUtil.GetFormValue, where the boolean marks a field as required. It then passes those
 * fields to the injected IAuthenticationService, which builds the typed response. Domain
 * resolution with fallbacks exists only for unlocking, through GetDomain. The user-listing action
 * alone assembles its own HTTP response and refuses to run when the service disallows quick login.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Authentication.Util;
using PrireNor.Defs.Authentication;
using PrireNor.OAuth2.CustomAttributes;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Web;
using System.Web.Http;
using Prirenor.UtilCommon.JSON;

namespace PrivaTo.Rest.Controllers.Authentication
{
    /// <summary>
    /// The class admits user-authenticated and OAuth2 callers, and every public action below also
    /// carries AllowAnonymous.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Authentication")]
    public class AuthenticationRestController : ApiController
    {
        /// <summary>
        /// Performs all the authentication work; the actions only gather inputs and relay the
        /// result.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Read only by GetDomain, to pull a domain out of the user field.
        /// </summary>
        private readonly IAuthenticationUtilities _util;        
        
        public AuthenticationRestController(IAuthenticationService authenticationService, IAuthenticationUtilities util)
        {
            _authenticationService = authenticationService;
            // Both collaborators are stored as given and shared by every action of this controller
            // instance.
            _util = util;
        }
        /// <summary>
        /// Logout
        /// </summary>
        /// <returns>Logoutresponse</returns>
        [HttpPost, Route("logout"), AllowAnonymous]
        public LogOutResponse LogOut([FromBody]FormDataCollection formData)
        {
            // Both logout fields are optional and default to null, so a POST without them still
            // reaches the service, which then receives nulls.
            var sourceLogout = WebApiUtil.GetFormValue<string>(formData, "sourceLogout", false, null);
            var userIdentity = WebApiUtil.GetFormValue<string>(formData, "userIdentity", false, null);
            // The current HttpContext is passed so the service can act on the live request while
            // logging out.
            return _authenticationService.LogOut(HttpContext.Current, sourceLogout, userIdentity);
        }

        /// <summary>
        /// Gets the available domains.
        /// </summary>
        /// <returns>JsonContent</returns>
        [HttpGet, Route("Domains"), AllowAnonymous]
        public JsonContent Domains()
        {
            // The list is serialized under the key "domains", so the body is an object holding
            // that single property.
            var domains = _authenticationService.GetAvailableDomains();
            // Returns the JSON result.
            return new JsonContent(Serializer.Serialize("domains", domains));
        }

        /// <summary>
        /// Gets all available domains.
        /// </summary>
        /// <returns>JsonContent</returns>
        [HttpGet, Route("AllDomains"), AllowAnonymous]
        public JsonContent AllDomains()
        {
            // Same shape as Domains; only the service call differs, and what separates "all" from
            // "available" is decided inside the service.
            var domains = _authenticationService.GetAllAvailableDomains();
            // Returns the JSON result.
            return new JsonContent(Serializer.Serialize("domains", domains));
        }

        /// <summary>
        /// Returns the secret question of the indicated user
        /// </summary>
        /// <returns>SecretQuestionResponse</returns>
        [HttpPost, Route("SecretQuestion"), AllowAnonymous]
        public SecretQuestionResponse SecretQuestion([FromBody]FormDataCollection formData)
        {
            // Gets the parameters of the request.
            var domain = WebApiUtil.GetFormValue<string>(formData, "domain", true);
            // Both domain and user are required here, while the GET variant below takes them from
            // the query string with no such check.
            var user = WebApiUtil.GetFormValue<string>(formData, "user", true);

            // Allows to recover the password.
            return _authenticationService.SecretQuestion(domain, user);
        }

        /// <summary>
        /// Returns the secret question of the indicated user
        /// </summary>
        /// <returns>SecretQuestionResponse</returns>
        [HttpGet, Route("SecretQuestion"), AllowAnonymous]
        public SecretQuestionResponse SecretQuestionGet(string domain, string user)
        {
            // Allows to recover the password.
            return _authenticationService.SecretQuestion(domain, user);
        }

        /// <summary>
        /// Change password
        /// </summary>
        /// <returns>ChangePasswordResponse</returns>
        [HttpPost, Route("ChangePassword"), AllowAnonymous]
        public ChangePasswordResponse NewPassword([FromBody]FormDataCollection formData)
        {
            // Extracts user and password.
            var domain = WebApiUtil.GetFormValue<string>(formData, "domain", true);
            var user = WebApiUtil.GetFormValue<string>(formData, "user", true);
            var password = WebApiUtil.GetFormValue<string>(formData, "password", true);
            var newPassword = WebApiUtil.GetFormValue<string>(formData, "newPassword", true);
            // The confirmation field is requested as required, but its value is discarded and
            // never passed to the service.
            WebApiUtil.GetFormValue<string>(formData, "passwordConfirmation", true);

            // If other data is required extract it
            var secretQuestion = WebApiUtil.GetFormValue(formData, "secretQuestion", false, string.Empty);
            // The secret question and answer default to an empty string rather than null when
            // absent, so the service always receives a string.
            var secretAnswer = WebApiUtil.GetFormValue(formData, "secretAnswer", false, string.Empty);

            // Changes the password.
            return _authenticationService.ChangePassword(HttpContext.Current, domain, user, password, newPassword, secretQuestion, secretAnswer);
        }

        /// <summary>
        /// Unlock user account
        /// </summary>
        /// <returns>UnlockAccountResponse</returns>
        [HttpPost, Route("Unlock"), AllowAnonymous]
        public UnlockAccountResponse UnlockAccount([FromBody]FormDataCollection formData)
        {
            // Extracts user and password.
            var user = WebApiUtil.GetFormValue<string>(formData, "user", true);
            // The user is read first because GetDomain can derive the domain from the user value
            // when the form has none.
            var domain = GetDomain(formData, user);
            var password = WebApiUtil.GetFormValue<string>(formData, "password", true);
            // The observation is required alongside the password and is passed unchanged to the
            // unlock call.
            var observation = WebApiUtil.GetFormValue<string>(formData, "observation", true);

            // Allows to unlock the userAccount
            return _authenticationService.UnlockAccount(domain, user, password, observation);
        }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <param name="formData">The form data.</param>
        /// <param name="user">The user.</param>
        private string GetDomain(FormDataCollection formData, string user)
        {
            // Starts empty so that both a missing field and a failed read lead into the fallback
            // chain below.
            var domain = "";

            // Extracts the domain.
            try
            {
                // Any exception from this required-field read is swallowed by the catch and
                // treated as "no domain supplied".
                domain = WebApiUtil.GetFormValue<string>(formData, "domain", true);
            }
            catch
            {
                // Resetting to empty routes a failed read into the same path as a blank field.
                domain = "";
            }

            // If domain cannot be extracted from form dats, try to extract it directly from user field
            if (string.IsNullOrEmpty(domain))
            {
                // Tries to locate domain into user login credentials.
                domain = _util.ExtractDomain(user);
                // If not, tries to locate the domain from database.
                if (string.IsNullOrEmpty(domain))
                {
                    // Used only when neither the form nor the user value yields a domain.
                    var domains = _authenticationService.GetAvailableDomains();
                    // Example: if the service returns exactly one domain, that entry is used; with
                    // zero domains or two or more, the literal "domain" is returned.
                    if (domains.Count == 1)
                    {
                        // The single entry is cast straight to string, so the collection is
                        // expected to hold domain names as strings.
                        domain = (string)domains.ToArray()[0];
                    }
                    else
                    {
                        domain = "domain";
                    }
                }
            }

            // The result is never null or empty, since every branch assigns a non-empty value or
            // the one the caller supplied.
            return domain;

        }
        /// <summary>
        /// Get Users
        /// </summary>
        /// <returns>HttpResponseMessage</returns>
        [HttpGet, Route("Users"), AllowAnonymous]
        public HttpResponseMessage Users(string domain = null)
        {
            // Creates the http response instance.
            var response = Request.CreateResponse(HttpStatusCode.OK);

            // Quick-login listing is gated by the service, and when it is refused no user data is
            // read.
            if (!_authenticationService.IsQuickLoginAllowed())
            {
                // The redirect URI names the active authentication type in upper case, and
                // backslashes are doubled so the URI survives being embedded in the hand-built
                // JSON literal below.
                var redirectError = PrireNor.Defs.Authentication.AuthenticationTools.GenerateAuthenticationUriError("invalid_action", "", "", "invalid_action", 400, "Quick login functionality is not allowed in a production environment or in " + _authenticationService.GetCurrentAuthenticationType().ToString().ToUpper() + " Authenticator", HttpContext.Current, PrireNor.Defs.Authentication.AuthenticationTools.GetFullApplicationUrl(HttpContext.Current)).Replace("\\", "\\\\");
                // The error body is built by string concatenation rather than through the
                // serializer.
                var result = @"{""error"":""invalid_action"",
                                    ""error_redirect_uri"":""" + redirectError + @"""
                                  }";
                // The status stays 200 as created above, so the refusal is signalled only by the
                // "error" property in the body.
                response.Content = new StringContent(result, Encoding.UTF8, "application/xml");
                return response;
            }

            // Gets the users
            var users = _authenticationService.GetEnabledUsers(domain);
            // Gets a json object.
            var jsonObject = Serializer.Serialize("users", users);
            // Adds the content.
            response.Content = new StringContent(jsonObject.ToString(), Encoding.UTF8, "application/xml");

            // On success the body holds the enabled users serialized under the key "users".
            return response;
        }
        /// <summary>
        /// Forgotten Password
        /// </summary>
        /// <returns>ForgottenPasswordResponse</returns>
        [HttpPost, Route("ForgottenPassword"), AllowAnonymous]
        public ForgottenPasswordResponse ForgottenPassword([FromBody]FormDataCollection formData)
        {
            var domain = WebApiUtil.GetFormValue<string>(formData, "domain", true);
            var user = WebApiUtil.GetFormValue<string>(formData, "user", true);
            // Only the secret answer is optional, defaulting to an empty string.
            var secretAnswer = WebApiUtil.GetFormValue(formData, "secretAnswer", false, string.Empty);

            // Recovery is rejected for Federate and LDAP authentication types before the service
            // is called, so no reset is attempted for them.
            if (_authenticationService.GetCurrentAuthenticationType() == Prirenor.MD.Services.Forms.EAuthenticationType.Federate
               || _authenticationService.GetCurrentAuthenticationType() == Prirenor.MD.Services.Forms.EAuthenticationType.LDAP)
            {
                // A plain Exception is thrown rather than a typed response object, so callers get
                // no ForgottenPasswordResponse in this case.
                throw new Exception("Functionality not allowed when Federate or LDAP authentication type is active");
            }

            // Allows to recover the password.
            return _authenticationService.ForgottenPassword(user, domain, secretAnswer, HttpContext.Current);
        }
    }
}
