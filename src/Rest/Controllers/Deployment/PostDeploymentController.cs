/*
 * Exposes two POST endpoints under api/PostDeployment, each marked AllowAnonymous, that parse a
 * JSON body into a catalog and act on it. Execute passes the catalog, with the default
 * configuration, to the injected post-deployment service. The root route builds a resources data
 * set from the catalog and hands both to the injected catalog merge. If any step throws, either
 * endpoint returns 400 with the exception message; otherwise it returns 200 with a small JSON body
 * marking success.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Prirenor.DA;
using Prirenor.Metadata.Adapter.Interfaces;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using Newtonsoft.Json;

namespace PrivaTo.Rest.Controllers.Deployment
{
    [RoutePrefix("api/PostDeployment")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class PostDeploymentController: ApiController
    {
        private readonly IAdapterPostDeploymentService _postDeploymentService;
        /// <summary>
        /// The parser is constructed here rather than injected, so each controller instance has its
        /// own.
        /// </summary>
        private readonly CatalogObjectsParser _catalogObjectParser; 
        private readonly ICatalogMerge _catalogMerge;

        public PostDeploymentController(IAdapterPostDeploymentService postDeploymentService, ICatalogMerge catalogMerge)
        {
            _postDeploymentService = postDeploymentService;
            _catalogObjectParser = new CatalogObjectsParser();
            _catalogMerge = catalogMerge;
        }

        [Route("Execute")]
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage Execute([FromBody] dynamic json)
        {
            try
            {
                var catalog = _catalogObjectParser.GetCatalogFromJson(json);
                _postDeploymentService.Execute(catalog, CConfiguration.DefaultConfiguration);
            }
            catch (Exception ex)
            {
                // The reply is plain text holding only the exception message.
                return new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(ex.Message)
                };
            }

            // Reached only when parsing and execution both finish without throwing.
            return new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent(JsonConvert.SerializeObject(new {processExecution = "OK"}), Encoding.UTF8, "application/json")
            };
        }

        [Route("")]
        [HttpPost]
        [AllowAnonymous]
        public HttpResponseMessage DeployMetadata([FromBody] dynamic json)
        {
            try
            {
                // The parse result is dynamic, so it is cast to the deployment Catalog type; if
                // the result is not that type, the cast throws and the catch below returns 400.
                var catalog = (Prirenor.MD.Deployment.Catalog)_catalogObjectParser.GetCatalogFromJson(json);
                // The data set is derived from the same catalog, so the merge receives two forms
                // of one input.
                var resourcesDataSet = _catalogObjectParser.GetDataSetFromCatalog(catalog);
                _catalogMerge.RunPrirenorCatalogMergeProcedure(catalog, resourcesDataSet);
            }
            catch (Exception ex)
            {
                return new HttpResponseMessage
                {
                    StatusCode = HttpStatusCode.BadRequest,
                    Content = new StringContent(ex.Message)
                };
            }

            // The success body is the same as in Execute, so callers see one shape from both
            // routes.
            return new HttpResponseMessage
            {
                StatusCode = HttpStatusCode.OK,
                Content = new StringContent(JsonConvert.SerializeObject(new { processExecution = "OK" }), Encoding.UTF8, "application/json")
            };
        }
    }
}
