/*
 * Serves two read-only endpoints under api/Environment: the name of the current environment, read
 * from the injected info manager, and every feature setting from the injected feature manager,
 * returned as JSON. The controller holds no state of its own between requests.
 */
using System.Threading.Tasks;
using System.Web.Http;
using Prirenor.Metadata.Configuration;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Features;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Newtonsoft.Json;

namespace PrivaTo.Rest.Controllers.Environments
{
    /// <summary>
    ///     Controller for handle enviroment data.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Environment")]
    public class EnvironmentController : ApiController
    {
        private readonly IPrirenorInfoManager _infoManager;
        private readonly IFeatureManager _featureManager;

        public EnvironmentController(IPrirenorInfoManager infoManager, IFeatureManager featureManager)
        {
            _infoManager = infoManager;
            _featureManager = featureManager;
        }

        /// <summary>
        ///     Returns the current enviroment.
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("Current")]
        public async Task<IHttpActionResult> Current()
        {
            try
            {
                // Task.Run moves the synchronous lookup onto a thread-pool thread; the value is
                // wrapped in an anonymous object, so the body is a single "env" property with a
                // 200 response.
                return await Task.Run(() => Ok(new {env = _infoManager.GetValue(PrirenorInfoKeys.CurrentEnvironment)}));
            }
            catch
            {
                // Any exception from the lookup, which await rethrows here, is swallowed and
                // answered with a bare 500 that carries no detail.
                return await Task.Run(InternalServerError);
            }
        }

        /// <summary>
        ///     Returns the app features config.
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("Features")]
        public JsonContent GetFeatures()
        {
            var featureSettings = _featureManager.GetAllFeatureSettings();
            // Serialized with JsonConvert's default settings, so property names keep their
            // declared casing.
            return new JsonContent(JsonConvert.SerializeObject(featureSettings));
        }
    }
}
