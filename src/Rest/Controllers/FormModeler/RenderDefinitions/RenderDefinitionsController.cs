using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.MD.Services.Rendering;

namespace PrivaTo.Rest.Controllers.FormModeler.RenderDefinitions
{
    /// <summary>
    /// Handle requests to get render definition sample.
    /// </summary>
    
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/RenderDefinitions")]
    public class RenderDefinitionsController : ApiController
    {
        private readonly IRenderingFacade _renderingFacade;

        /// <summary>
        ///     Render definition sample api.
        /// </summary>
        public RenderDefinitionsController(IRenderingFacade renderingFacade)
        {
            _renderingFacade = renderingFacade;
        }

        /// <summary>
        ///     Get render test definition.
        /// </summary>
        [HttpGet, Route("GetRenderTestDefinition")]
        public JsonContent GetRenderTestDefinition()
        {
            var result = _renderingFacade.GetRenderTestDefinition();
            // The facade result goes into JsonContent unchanged. No serialization step happens in
            // this controller.
            return new JsonContent(result);
        }
    }
}
