/*
 * Exposes the same diagnostics operations under rest/Diagnostics for OAuth2 callers, and wraps
 * each reply in JsonContent with an application/json type. The settings calls pass straight
 * through to PrirenorDiagnostics. The health check gets its analyzer from DiagnosticsController
 * through the service locator, which gives both routes the same test set and the same
 * {"result","data"} reply shape.
 */
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrivaTo.Rest.Controllers.ControllerUtil;
using Newtonsoft.Json.Linq;
using System.Web.Http;
using System.Collections.Generic;
using Prirenor.Catalog.Interfaces;
using Prirenor.Diagnostics.Collector;
using Prirenor.Diagnostics.Collector.Health;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.Diagnostics
{
    [AllowOAuth2]
    [RoutePrefix("rest/Diagnostics")]
    public partial class DiagnosticsRestController : ApiController
    {
        #region Variables

        private readonly ICatalogQLClientServices _mdManager;

        #endregion Variables

        #region Constructor
        public DiagnosticsRestController(ICatalogQLClientServices metadataManager)
        {
            _mdManager = metadataManager;
        }

        #endregion Constructor

        [HttpGet]
        [Route("GetSettings")]
        public JsonContent GetSettings()
        {
            
            var responseSettings = new JsonContent(JObject.Parse(PrirenorDiagnostics.GetSettings()), null, "application/json");
        
            return responseSettings;
        }

        [HttpPost]
        [Route("UpdateSettings")]
        public JsonContent UpdateSettings([FromBody]string newSettings)
        {
            // Unlike the api/Diagnostics variant, the raw body string is handed over without being
            // parsed first.
            PrirenorDiagnostics.UpdateSettings(newSettings);
            
            return new JsonContent(Serializer.SerializeValue("result", "succeed"));
        }


        /// <summary>
        /// Execute avilability test tests
        /// </summary>
        /// <returns>Test results</returns>
        [HttpGet]
        [Route("ServiceHealth")]
        public JsonContent ServiceHealth()
        {
            // DiagnosticsController is resolved through the global lazy service locator, so its
            // injected metadata, info and catalog services build the tests; this is possible
            // because CreateAnalyzerFromDatabase is internal and sits in this assembly.
            List<HealthAnalyerItem> analyzerresult = Prirenor.Injection.ServiceLocator.GlobalLazyComponentForLegacyCode<DiagnosticsController>.Service.CreateAnalyzerFromDatabase().Analyze();

            return new JsonContent( Serialize(analyzerresult), null, "application/json");
        }

        private JObject Serialize(List<HealthAnalyerItem> analyzerresult)
        {
            // The result has the shape {"result":"succeed","data":[…]}, with each analyzer item
            // serialized by JArray.FromObject.
            JObject samlSettings = new JObject
            {
                {
                    "result", "succeed"
                },
                {"data", JArray.FromObject(analyzerresult)}
            };
            return samlSettings;
        }

      

    }
}
