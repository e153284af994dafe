/*
 * Exposes catalog query endpoints over Web API. Two actions send a JSON query string to the
 * injected catalog query service and return its result, re-serialized as JSON, with status 200. A
 * third action lists catalog object types taken from an enum. The query service, supplied through
 * the constructor, is the only state the actions share.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Prirenor.Catalog;
using Prirenor.Catalog.Interfaces;
using PrireNor.OAuth2.CustomAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.CatalogViewer
{
    [RoutePrefix("api/CatalogViewer")]
    public class CatalogViewerController : ApiController
    {
        private readonly ICatalogQLClientServices _catalogQlClientService;

        public CatalogViewerController(ICatalogQLClientServices catalogQlClientService)
        {
            _catalogQlClientService = catalogQlClientService;
        }

        [HttpPost]
        [Route("query/{rootObject:length(0,150)}")]
        [AllowOAuth2]
        public HttpResponseMessage Query(string rootObject, [FromBody] JObject parameters)
        {
            // Only the "select" member of the body is used: its value is read as a string and
            // passed through unchanged as the whole query.
            var query = parameters.Value<string>("select");
            var result = _catalogQlClientService.QueryjsonContent(query);
            var jsonResult = JsonConvert.SerializeObject(result);

            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(jsonResult)
            };
        }

        [HttpGet]
        [Route("queryReferences/{rootObject}/{parentId:length(0,50)}")]
        [AllowOAuth2]
        public HttpResponseMessage QueryReferences(string rootObject, string parentId)
        {
            // JsonConvert.ToString quotes and escapes parentId, so an id of abc becomes "abc"
            // inside the id array and a quote in the id cannot end the string early. The query
            // asks for all data of that object plus every reference type.
            var query = "{\"select\":[{\"data\":\"*\",\"where\":{\"id\":[" + JsonConvert.ToString(parentId) + "]},\"references\":[{\"type\":\"All\"}]}]}";
            var result = _catalogQlClientService.QueryjsonContent(query);
            var jsonResult = JsonConvert.SerializeObject(result);

            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(jsonResult)
            };
        }

        [HttpGet]
        [Route("getObjectTypes")]
        [AllowOAuth2]
        public HttpResponseMessage GetObjectTypes()
        {
            // Takes every value of Objects except none and workflow. Id is the numeric enum value
            // as text, so a member whose value is 3 yields id "3" beside its name.
            var result = Enum.GetValues(typeof(Objects))
                .Cast<Objects>()
                .Where(obj => obj != Objects.none && obj != Objects.workflow)
                .Select(obj => new ObjectTypes()
                {
                    Id = ((int) obj).ToString(),
                    Name = obj.ToString()
                })
                .ToList();

            var responsetask = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(JsonConvert.SerializeObject(result))
            };

            return responsetask;
        }
    }
    
    /// <summary>
    /// One item of the getObjectTypes response; the JsonProperty names produce lowercase id and
    /// name keys.
    /// </summary>
    public struct ObjectTypes
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
