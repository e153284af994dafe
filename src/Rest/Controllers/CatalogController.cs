/*
 * Web API endpoints under api/catalog, marked AllowUserAuthenticated and AllowOAuth2, that pass a
 * posted JSON body as text to the injected catalog client: query returns the client's JSON string,
 * and executeChangeset applies a change set.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using Prirenor.Catalog.Interfaces;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.UtilCommon.JSON;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers
{
	[AllowUserAuthenticated]
	[AllowOAuth2]
	[RoutePrefix("api/catalog")]
	public class CatalogController : ApiController
	{
		#region Fields
		ICatalogQLClientServices _catalogManager;
		#endregion

		#region Constructor
		public CatalogController(ICatalogQLClientServices catalogManager)
		{
			_catalogManager = catalogManager;
		}
		#endregion
		[Route("query")]
		[HttpPost]
		public HttpResponseMessage Query([FromBody]JObject raw)
		{
			var json = raw.ToString();
			var result = _catalogManager.QueryJson(json);
			var responseMessage = new HttpResponseMessage();
			
			responseMessage.Content = new StringContent(result);
			// The result string is sent unchanged under an application/json content type instead
			// of being serialized again by Web API.
			responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			return responseMessage;
			
		}

        /// <summary>
        /// Returns void, so a successful call answers with an empty 204 response.
        /// </summary>
        [Route("executeChangeset")]
        [HttpPost]
        public void ExecuteChangeset([FromBody] JObject raw)
        {
            var json = raw.ToString();
            _catalogManager.ExecuteChangeSet(json, false, true);
        }

	}
}
