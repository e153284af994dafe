/*
 * Serves the api/Project/Name route so callers can read and change the configured project name.
 * Both actions first resolve the caller's credential from the current HTTP context. They then pass
 * it and the executing method to the authorization facade, and only afterwards call the
 * configuration manager. Reading returns the name wrapped in an object; writing maps the manager's
 * boolean outcome to an HTTP status with no body.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web;
using System.Web.Http;
using PrivaTo.Rest.Controllers.DTO;
using PrireNor.Configuration;
using Prirenor.Metadata;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.Project
{
    /// <summary>
    /// Controller to manage project requests
    /// </summary>
    [RoutePrefix("api/Project")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class ProjectController : ApiController
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// The configuration manager holds the project name; the other two services handle identity
        /// and page-level authorization for every action.
        /// </summary>
        public ProjectController(IConfigurationManager configurationManager, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _configurationManager = configurationManager;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        [HttpGet]
        [AuthorizedPages(AuthorizationPages.IntegrationWebToolAdminPage)]
        [Route("Name")]
        public object GetProjectName()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // The reflected method lets the facade check the credential against this specific
            // action, and this check runs before the configuration is touched.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // The name is wrapped in a ValueWrapper, so the response body is an object instead of
            // a bare string.
            return new ValueWrapper<string>(_configurationManager.GetProjectName());
        }

        [HttpPost]
        [AuthorizedPages(AuthorizationPages.IntegrationWebToolAdminPage)]
        [Route("Name")]
        public HttpResponseMessage SetProjectName(FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // A missing projectName field reads as null from the form collection and is passed to
            // the configuration manager as is.
            var projectName = formData["projectName"];
            var result = _configurationManager.SetProjectName(projectName);

            System.Net.Http.HttpResponseMessage msg;
            // A true result gives 200 OK and false gives 400 Bad Request; neither response has
            // content, so the client only sees the status.
            if (result)
            {
                msg = new System.Net.Http.HttpResponseMessage( HttpStatusCode.OK);
            }
            else
            {
                msg = new System.Net.Http.HttpResponseMessage( HttpStatusCode.BadRequest);
            }

            return msg;
        }
    }
}
