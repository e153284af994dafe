/*
 * Reads and saves the trace configuration tree under api/Trace by delegating both actions to the
 * injected trace configuration manager.
 */
using PrireNor.Authentication.CustomAttributes;
using Prirenor.Trace;
using Prirenor.Trace.Model;
using System.Net.Http;
using System.Web.Http;
using System.Web.SessionState;
using PrireNor.Defs;
using PrireNor.Log;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.Trace
{
    /// <summary>
    /// Controller for Trace configuration tree
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Trace")]
    public class TraceController : ApiController
    {
        private ITraceConfigurationManager _traceConfigurationManager;

        public TraceController(ITraceConfigurationManager traceConfigurationManager)
        {
            _traceConfigurationManager = traceConfigurationManager;
        }

        /// <summary>
        /// Return tree construct from metadata collection
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Configuration")]
        public TreeTrace GetTraceConfiguration()
        {
            // The tree is returned as the manager builds it and written out by Web API's content
            // negotiation.
            return this._traceConfigurationManager.GetTraceConfiguration();
        }

        /// <summary>
        /// Saves tree configuration
        /// </summary>
        /// <param name="tree">Complete tree configuration</param>
        [HttpPost]
        [Route("SaveConfiguration")]
        public bool SaveTraceConfiguration([FromBody]string tree)
        {
            // Any exception from the save is caught and discarded, so a failed save still answers
            // with a normal response whose body is false. The error itself is neither returned nor
            // logged here, and a true result only means no exception was thrown.
            try
            {
                this._traceConfigurationManager.SaveTraceConfiguration(tree);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
