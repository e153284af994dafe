/*
 * Exposes two database benchmark diagnostics over GET. Each one forwards its query-string limits
 * to the injected system utilities facade and returns the facade's result object for Web API to
 * serialize.
 */
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Facade;
using PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Model;

namespace PrivaTo.Rest.Controllers.Diagnostics
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Diagnostics")]
    public class SystemUtilitiesController : ApiController
    {
        private readonly ISystemUtilitiesHandlerFacade _systemUtilitiesFacade;

        public SystemUtilitiesController(ISystemUtilitiesHandlerFacade systemUtilitiesFacade)
        {
            _systemUtilitiesFacade = systemUtilitiesFacade;
        }

        /// <summary>
        /// When the query string omits them, each test defaults to 10 seconds and 5 iterations.
        /// </summary>
        [HttpGet]
        [Route("Database")]
        public DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnosticsFull(int maxSecondsByTest = 10, int maxIterationsByTest = 5)
        {
            var result = _systemUtilitiesFacade.DatabaseBenchmarkDiagnostics(maxSecondsByTest, maxIterationsByTest);
            
            return result;
        }
        
        /// <summary>
        /// For the latency run, each test defaults to 10 seconds and 1000 queries.
        /// </summary>
        [HttpGet]
        [Route("Database/Latency")]
        public DatabaseBenchmarkDiagnosticsResult DatabaseBenchmarkDiagnosticsLatency(int maxSecondsByTest = 10, int numQueries = 1000)
        {
            var result = _systemUtilitiesFacade.DatabaseBenchmarkDiagnosticsLatency(maxSecondsByTest, numQueries);
            
            return result;
        }
    }
}
