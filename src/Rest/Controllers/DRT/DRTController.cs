/*
 * Exposes one configuration endpoint under api/DRT that reports whether OAuth keys are configured.
 * It asks the injected configuration handler for that flag on each call and returns it as a small
 * JSON object.
 */
using Prirenor.UtilCommon.JSON;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.EntityManager;
using PrireNor.Log;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Render.JQuery.Cache.Replicator;
using PrireNor.Render.JQuery.DownloadFile;
using PrireNor.Rules.DynamicTracer.Facade;
using PrireNor.WorkPortal.Core;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrivaTo.Rest.Controllers.Util;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.DRT
{
    [AllowUserAuthenticatedAttribute()]
    [AllowOAuth2()]
    [RoutePrefix("api/DRT")]
    public class DRTController : ApiController
    {
        private readonly IDRTConfigurationHandler _drtConfigurationHandler;
        /// <summary>
        /// The handler is supplied by the container and kept for the lifetime of this controller
        /// instance.
        /// </summary>
        public DRTController(IDRTConfigurationHandler dRTConfigurationHandler) {
            _drtConfigurationHandler = dRTConfigurationHandler;
        }


        /// <summary>
        /// AllowAnonymous on this action lets callers without credentials read the flag, even
        /// though the class requires user or OAuth2 access.
        /// </summary>
        [Route("Configuration")]
        [HttpGet]
        [AllowAnonymous]
        public JsonContent ConfigurationDRT()
        {
            // The body is a single-property object such as {"hasOAuthConfiguration": true}.
            JSONObject response = new JSONObject();
            response.put("hasOAuthConfiguration", _drtConfigurationHandler.HasOAuthKeys());

            return new JsonContent(response);

        }
    }
}
