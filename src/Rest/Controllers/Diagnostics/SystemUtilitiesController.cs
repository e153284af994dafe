/*
 * Serves two HTTP GET database benchmark endpoints under rest/Diagnostics. Each action first
 * passes the current request's credential and its own method info to the authorization facade. It
 * then hands its query parameters to the system utilities facade and returns that result
 * unchanged.
 */
using System.Reflection;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Facade;
using PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Prirenor.Metadata;

namespace PrivaTo.Rest.Controllers.Diagnostics
{
    /// <summary>
    /// These class-level attributes apply to both actions, and each action also carries its own
    /// page authorization attribute.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Diagnostics")]
    public class SystemUtilitiesController : ApiController
    {
        private readonly ISystemUtilitiesHandlerFacade _systemUtilitiesFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        /// <summary>
        /// All three dependencies are supplied through the constructor and kept for the
        /// controller's lifetime.
        /// </summary>
        public SystemUtilitiesController(ISystemUtilitiesHandlerFacade systemUtilitiesFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _systemUtilitiesFacade = systemUtilitiesFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        [HttpGet, AuthorizedPages(AuthorizationPages.Diagnostics)]
        [Route("Database")]
        public DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnosticsFull(int maxSecondsByTest = 10, int maxIterationsByTest = 5)
        {
            // GetCurrentMethod supplies this action's reflection info, which carries its
            // AuthorizedPages attribute.
            _authorizationFacade.ValidatePageAuthorization(_authenticationService.GetCurrentCredential(HttpContext.Current), MethodBase.GetCurrentMethod());
            var result = _systemUtilitiesFacade.DatabaseBenchmarkDiagnostics(maxSecondsByTest, maxIterationsByTest);
            
            return result;
        }
        
        [HttpGet, AuthorizedPages(AuthorizationPages.Diagnostics)]
        [Route("Database/Latency")]
        public DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnosticsLatency(int maxSecondsByTest = 10, int numQueries = 1000)
        {
            _authorizationFacade.ValidatePageAuthorization(_authenticationService.GetCurrentCredential(HttpContext.Current), MethodBase.GetCurrentMethod());
            var result = _systemUtilitiesFacade.DatabaseBenchmarkDiagnosticsLatency(maxSecondsByTest, numQueries);
            
            return result;
        }
    }
}
