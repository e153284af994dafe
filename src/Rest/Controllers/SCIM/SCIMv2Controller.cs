/*
 * Serves a SCIM 2.0 HTTP API under scim/v2 for users, roles, groups, resource types, schemas and
 * the service provider configuration. Every action except the group list hands its work to the
 * injected ISCIMv2Service, passing HttpContext.Current along. Create, UpdateFull and Patch first
 * read the raw request body and deserialize it with Json.NET through GetRawContent. Each service
 * result exposes HasError: on success the controller copies the result's status code and JSON into
 * the response, and on failure it sends the error's HttpStatus and JSON. All bodies are written as
 * UTF-8 with the application/scim+json media type.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using PrireNor.Organization.SCIM;
using PrireNor.Organization.SCIM.Model;
using PrireNor.Organization.SCIM.Schema;
using Newtonsoft.Json;
using PrireNor.Organization.SCIM.Attributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Defs.Authentication.OAuth2.Model;

namespace PrivaTo.Rest.Controllers.SCIM
{
    /// <summary>
    /// Every route below is relative to scim/v2, and the OAuth2 attributes on the class apply to
    /// every action in it.
    /// </summary>
    [RoutePrefix("scim/v2")]
    [AllowOAuth2]
    [OAuth2Scope(OAuth2Scope.ScopeManagement)]
    public class SCIMv2Controller : ApiController
    {
        /// <summary>
        /// Assigned once in the constructor and shared by all actions; the controller keeps no
        /// other state.
        /// </summary>
        private readonly ISCIMv2Service _SCIMv2Service;

        public SCIMv2Controller(ISCIMv2Service SCIMv2Service)
        {
            _SCIMv2Service = SCIMv2Service;
        }

        #region Creation of new users (HTTP POST)
        [HttpPost, Route("Users")]
        public async Task<HttpResponseMessage> Create()
        {
            // The Created status is only a starting value; both branches below overwrite it from
            // the service result.
            var response = Request.CreateResponse(HttpStatusCode.Created);

            // GetRawContent returns null on any read or parse failure, so a malformed body reaches
            // CreateUser as a null resource rather than raising here.
            var userResource = this.GetRawContent<UserResource>(HttpContext.Current.Request);
            var userResourceResponse = await _SCIMv2Service.CreateUser(userResource, HttpContext.Current);

            if (!userResourceResponse.HasError)
            {
                // The null-conditional chain yields null when UserResource or its Metadata is
                // missing, and the Location header is then left unset.
                string locationHeaderValue = userResourceResponse?.UserResource?.Metadata?.Location;

                if (!string.IsNullOrEmpty(locationHeaderValue))
                {
                    // The single-argument Uri constructor throws UriFormatException on a relative
                    // string, so the stored location must be an absolute URI.
                    response.Headers.Location = new System.Uri(locationHeaderValue);
                }

                response.StatusCode = userResourceResponse.StatusCode;
                // The cast routes the call to Resource's ToJson; this action always passes true as
                // its flag.
                response.Content = new StringContent(((PrireNor.Organization.SCIM.Schema.Resource)userResourceResponse.UserResource).ToJson(true).ToString(), Encoding.UTF8, "application/scim+json");
            }
            else
            {
                // On failure the status comes from the Error object, not from the result's own
                // StatusCode.
                response.StatusCode = userResourceResponse.Error.HttpStatus;
                response.Content = new StringContent(userResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
            }

            return response;
        }
        #endregion Creation of new users (HTTP POST)

        #region Update or Replace Users (HTTP PUT)

        [HttpPut, Route("Users/{idUserOrUsername}")]
        public async Task<HttpResponseMessage> UpdateFull(string idUserOrUsername)
        {
            var response = Request.CreateResponse(HttpStatusCode.Created);

            var userResource = this.GetRawContent<UserResource>(HttpContext.Current.Request);
            // The route value is passed unchanged as the lookup key, together with the parsed
            // body, the current context and a constant false.
            var userResourceResponse = await _SCIMv2Service.UpdateFullUserNotAllowDeletedUsers(idUserOrUsername, userResource, HttpContext.Current, false);

            if (!userResourceResponse.HasError)
            {
                string locationHeaderValue = userResourceResponse?.UserResource?.Metadata?.Location;

                if (!string.IsNullOrEmpty(locationHeaderValue))
                {
                    response.Headers.Location = new System.Uri(locationHeaderValue);
                }

                response.StatusCode = userResourceResponse.StatusCode;
                response.Content = new StringContent(((PrireNor.Organization.SCIM.Schema.Resource)userResourceResponse.UserResource).ToJson(true).ToString(), Encoding.UTF8, "application/scim+json");
            }
            else
            {
                response.StatusCode = userResourceResponse.Error.HttpStatus;
                response.Content = new StringContent(userResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
            }
            return response;
        }

        #endregion Update or Replace Users (HTTP PUT)

        #region Partial Updates (PATCH)

        [HttpPatch, Route("Users/{idUserOrUsername}")]
        public async Task<HttpResponseMessage> Patch(string idUserOrUsername)
        {
            // As in Create, the initial Created status is always replaced by one of the branches
            // below.
            var response = Request.CreateResponse(HttpStatusCode.Created);

            // The body is parsed as a PatchRequest; invalid JSON gives null, which is passed on to
            // ModifyPatch.
            PatchRequest patchRequest = this.GetRawContent<PatchRequest>(HttpContext.Current.Request);
            var userResourceResponse = await _SCIMv2Service.ModifyPatch(idUserOrUsername, patchRequest, HttpContext.Current);

            if (!userResourceResponse.HasError)
            {
                string locationHeaderValue = userResourceResponse?.UserResource?.Metadata?.Location;

                if (!string.IsNullOrEmpty(locationHeaderValue))
                {
                    response.Headers.Location = new System.Uri(locationHeaderValue);
                }

                response.StatusCode = userResourceResponse.StatusCode;
                response.Content = new StringContent(((PrireNor.Organization.SCIM.Schema.Resource)(userResourceResponse.UserResource)).ToJson(true).ToString(), Encoding.UTF8, "application/scim+json");
            }
            else
            {
                // The test reads the result's StatusCode, while the status actually sent is
                // Error.HttpStatus; only this 429 path adds Retry-After, whose value of 60 means
                // seconds under HTTP.
                if (userResourceResponse.StatusCode == (HttpStatusCode)429)
                {
                    response.StatusCode = userResourceResponse.Error.HttpStatus;
                    response.Headers.Add("Retry-After", "60");
                    response.Content = new StringContent(userResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
                }
                else
                {
                    response.StatusCode = userResourceResponse.Error.HttpStatus;
                    response.Content = new StringContent(userResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
                }
            }

            return response;
        }

        #endregion Partial Updates (PATCH)

        #region Remove User (HTTP DELETE)

        [HttpDelete, Route("Users/{idUserOrUsername}")]
        public async Task<HttpResponseMessage> Delete(string idUserOrUsername)
        {
            // NoContent is the default and is replaced by the service's status in either branch.
            var response = Request.CreateResponse(HttpStatusCode.NoContent);

            // The body is parsed here, but RemoveUser receives only the route value and the
            // context.
            UserResource userResource = this.GetRawContent<UserResource>(HttpContext.Current.Request);
            var userResourceResponse = await _SCIMv2Service.RemoveUser(idUserOrUsername, HttpContext.Current);

            if (!userResourceResponse.HasError)
            {
                response.StatusCode = userResourceResponse.StatusCode;
                // A successful delete still sends a content type, with an empty body.
                response.Content = new StringContent("", Encoding.UTF8, "application/scim+json");
            }
            else
            {
                response.StatusCode = userResourceResponse.Error.HttpStatus;
                response.Content = new StringContent(userResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
            }

            return response;
        }
        #endregion Remove User (HTTP DELETE)

        #region Listing Users (HTTP GET)

        /// <summary>
        /// Query string values bind through FromUri; omitted ones take these defaults, and
        /// startIndex 1 follows SCIM's one-based paging.
        /// </summary>
        [HttpGet, Route("Users")]
        public HttpResponseMessage GetUsers(
            [FromUri]int? count = -42569,
            [FromUri]string attributes = "",
            [FromUri]string filter = "",
            [FromUri]int startIndex = 1,
            [FromUri]string sortBy = "userName",
            [FromUri]string sortOrder = "ascending")
        {
            var response = Request.CreateResponse(HttpStatusCode.OK);
            // A request without count binds the sentinel and becomes null here, while count=10
            // passes 10 through; a client sending exactly the sentinel value is treated as if
            // count were absent.
            count = count == -42569 ? null : count;
            ListUserResourceResponse listUserResourceResponse;

            listUserResourceResponse = _SCIMv2Service.GetUsers(filter, attributes, startIndex, count, sortBy, sortOrder, HttpContext.Current);

            if (!listUserResourceResponse.HasError)
            {
                response.StatusCode = listUserResourceResponse.StatusCode;
                // The flag is true only when attributes is empty or absent, so attributes=userName
                // makes it false.
                response.Content = new StringContent(listUserResourceResponse.ToJson(string.IsNullOrEmpty(attributes)).ToString(), Encoding.UTF8, "application/scim+json");
            }
            else
            {
                response.StatusCode = listUserResourceResponse.Error.HttpStatus;
                response.Content = new StringContent(listUserResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
            }
            return response;
        }
        #endregion Listing Users (HTTP GET)

        #region Query User (HTTP GET)

        [HttpGet, Route("Users/{idUserOrUsername}")]
        public HttpResponseMessage GetUser(string idUserOrUsername, [FromUri]string attributes = "")
        {
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);

            // The same route value serves as the key for the read, along with the requested
            // attributes.
            UserResourceResponse userResourceResponse = _SCIMv2Service.GetUserResourceByIdOrUsername(idUserOrUsername, attributes, HttpContext.Current);

            if (!userResourceResponse.HasError)
            {
                string locationHeaderValue = userResourceResponse?.UserResource?.Metadata?.Location;

                if (!string.IsNullOrEmpty(locationHeaderValue))
                {
                    response.Headers.Location = new System.Uri(locationHeaderValue);
                }

                response.StatusCode = userResourceResponse.StatusCode;
                // As in GetUsers, the ToJson flag is true only when no attributes were requested.
                response.Content = new StringContent(((PrireNor.Organization.SCIM.Schema.Resource)userResourceResponse.UserResource).ToJson(string.IsNullOrEmpty(attributes)).ToString(), Encoding.UTF8, "application/scim+json");
            }
            else
            {
                response.StatusCode = userResourceResponse.Error.HttpStatus;
                response.Content = new StringContent(userResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
            }

            return response;
        }

        #endregion Query User (HTTP GET)

        #region Listing Resources

        [HttpGet, Route("Groups")]
        public HttpResponseMessage GetGroups()
        {
            var response = Request.CreateResponse(HttpStatusCode.OK);

            // A fixed ListResponse with totalResults 0 and an empty Resources array is always
            // returned; the service is not called and query strings are ignored.
            var groups = @"{
	                                                ""schemas"" : [""urn:ietf:params:scim:api:messages:2.0:ListResponse""],
	                                                ""totalResults"" : 0,
	                                                ""Resources"" : [
	                                                ]
                                                }";
            // No StatusCode assignment follows, so this action always answers 200.
            response.Content = new StringContent(groups, Encoding.UTF8, "application/scim+json");

            return response;
        }

        #endregion Listing Resources

        #region Retrieving Resource Types (GET)

        [HttpGet, Route("ResourceTypes")]
        public HttpResponseMessage ResourceTypesRepresentation()
        {
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);

            // The cast gives the null literal the string type, so the whole collection is
            // requested from the same service method that takes an id.
            var resourceTypesRepresentation = _SCIMv2Service.GetResourceTypesRepresentation((string)null, HttpContext.Current);
            response.Content = new StringContent(resourceTypesRepresentation, Encoding.UTF8, "application/scim+json");

            return response;
        }

        /// <summary>
        /// The length(0,50) constraint keeps ids over 50 characters from matching this route, and
        /// the default empty string applies only if the value is missing.
        /// </summary>
        [HttpGet, Route("ResourceTypes/{id:length(0,50)}")]
        public HttpResponseMessage ResourceTypesRepresentation(string id = "")
        {
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);
            var resourceTypesRepresentation = _SCIMv2Service.GetResourceTypesRepresentation(id, HttpContext.Current);
            // The service returns a ready JSON string, which is sent as is with status 200.
            response.Content = new StringContent(resourceTypesRepresentation, Encoding.UTF8, "application/scim+json");
            return response;
        }

        #endregion Retrieving Resource Types (GET)

        #region Retrieving Service Provider Configuration (GET)

        [HttpGet, Route("ServiceProviderConfig")]
        public HttpResponseMessage ServiceProviderConfig()
        {
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);

            var serviceProviderConfig = _SCIMv2Service.GetServiceProviderConfig(HttpContext.Current);
            // The configuration arrives already serialized, and the response stays at 200.
            response.Content = new StringContent(serviceProviderConfig, Encoding.UTF8, "application/scim+json");
            return response;
        }

        #endregion Retrieving Service Provider Configuration (GET)

        #region Schemas (GET)

        [HttpGet, Route("Schemas")]
        public HttpResponseMessage Schemas()
        {
            // The collection route reuses the id route by passing null, so both share one response
            // path.
            return Schemas(null);
        }

        [HttpGet, Route("Schemas/{id:length(0,50)}")]
        public HttpResponseMessage Schemas(string id)
        {
            HttpResponseMessage response = Request.CreateResponse(HttpStatusCode.OK);

            // Unlike resource types, the schema lookup reports errors through HasError and Error.
            var resourceSchemaRepresentationResponse = _SCIMv2Service.GetResourceSchemaRepresentation(id, HttpContext.Current);

            if (!resourceSchemaRepresentationResponse.HasError)
            {
                response.StatusCode = resourceSchemaRepresentationResponse.StatusCode;
                // Schema is already a JSON string and is not serialized again.
                response.Content = new StringContent(resourceSchemaRepresentationResponse.Schema, Encoding.UTF8, "application/scim+json");
            }
            else
            {
                response.StatusCode = resourceSchemaRepresentationResponse.Error.HttpStatus;
                response.Content = new StringContent(resourceSchemaRepresentationResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
            }
            return response;
        }
        #endregion Schemas (GET)

        #region Roles
        #region Roles (GET)
        [HttpGet, Route("Roles")]
        public HttpResponseMessage GetRoles(
            [FromUri]int? count = -42569,
            [FromUri]string filter = "",
            [FromUri]int startIndex = 1,
            [FromUri]string sortBy = "display",
            [FromUri]string sortOrder = "ascending")
        {
            var response = Request.CreateResponse(HttpStatusCode.OK);

            // As in GetUsers, the sentinel default for an absent count is mapped back to null.
            count = count == -42569 ? null : count;
            // Roles have no attributes parameter, and the remaining paging and sorting values pass
            // through unchanged.
            ListRoleResourceResponde listRolesResourceResponse = _SCIMv2Service.GetRoles(filter, startIndex, count, sortBy, sortOrder, HttpContext.Current);

            if (!listRolesResourceResponse.HasError)
            {
                response.StatusCode = listRolesResourceResponse.StatusCode;
                // Roles are always serialized with the flag set to true.
                response.Content = new StringContent(listRolesResourceResponse.ToJson(true).ToString(), Encoding.UTF8, "application/scim+json");
            }
            else
            {
                response.StatusCode = listRolesResourceResponse.Error.HttpStatus;
                response.Content = new StringContent(listRolesResourceResponse.Error.ToJson().ToString(), Encoding.UTF8, "application/scim+json");
            }
            return response;
        }
        #endregion Roles (GET)
        #endregion Roles

        #region private methods
        /// <summary>
        /// Any exception from reading or deserializing is swallowed and default(T) is returned,
        /// which is null for class types, so callers cannot tell an empty body from a malformed
        /// one.
        /// </summary>
        private T GetRawContent<T>(HttpRequest Request)
        {
            try
            {
                // An empty body string makes DeserializeObject return null for these class types
                // rather than throw.
                return JsonConvert.DeserializeObject<T>(ReadRawContentFromBody(Request));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private string ReadRawContentFromBody(HttpRequest Request)
        {
            // The using block disposes the request's input stream after reading, so the body can
            // be read this way only once per request.
            using (var inputStream = Request.InputStream)
            {
                // The reader decodes as UTF-8 by default, but a byte order mark at the start of
                // the body can switch it to another encoding.
                using (var reader = new StreamReader(inputStream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        #endregion
    }
}
