using Prirenor.Injection;
using Prirenor.WarmUp.Loaders;
using Prirenor.WarmUp.Loaders.Factory;
using Prirenor.WarmUp.Status;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using System.Net.Http;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.Loader
{
    /// <summary>
    /// REST API for return information of the loaders process
    /// </summary>
    [AllowAnonymous]
    [RoutePrefix("api/Loader")]
    public class LoaderController : ApiController
    {
        private ILoader loader;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoaderController"/> class.
        /// </summary>
        public LoaderController(ILoadersFactory factory)
        {
            // The MAIN loader is resolved once, through the global service locator, when the
            // controller is built. Every Status call on this instance reads that same loader.
            loader = ServiceLocator.GlobalLazyComponentForLegacyCode<ILoadersFactory>.Service.GetInstance(LoaderType.MAIN);
        }

        /// <summary>
        /// Gets the state of all loaders
        /// </summary>
        /// <returns>
        ///  Returns status per loader.
        ///     <opener>For example</opener>
        ///     <example>
        ///         {
        ///		        [
        ///			        "CompileForm": "Done",
        ///		        ], 
        ///		        [
        ///			        "DesignSchema": "Ready",
        ///			        "GetFormCategories": "Working", 
        ///		        ]
        ///         }
        ///     </example> 
        /// </returns>
        [HttpGet]
        [Route("Status")]
        public IHttpActionResult Status()
        {
            // The controller is AllowAnonymous, so this per-loader status can be read without a
            // session or token.
            var loaderStates = loader.Status();
            return Ok(loaderStates);
        }
    }
}
