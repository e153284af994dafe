/*
 * Serves stored files and pictures over HTTP GET to callers that carry a credential. Each action
 * first checks that a credential loads from the current HTTP context. It then decodes the base64
 * `code` query value into a JSON object that names what to fetch. GetFile resolves an upload
 * record through an admin scope built from entity and key, and returns its raw bytes with a
 * content type taken from the file name. GetPictureA returns either a user picture or an entity
 * picture sized to width and height, and answers 304 when the If-None-Match version equals the
 * current timestamp.
 */
namespace PrivaTo.Rest.oData
{
    using PrireNor.Authentication.Service;
    using PrireNor.PAL;
    using PrireNor.Render.JQuery.ExceptionManagement;
    using PrireNor.Render.JQuery.View;
    using PrireNor.Web.Interfaces.Entities;
    using PrireNor.Web.Interfaces.Services;
    using PrivaTo.Rest.oData.Utils;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web;
    using System.Web.Http;
    using System.Linq;

    /// <summary>
    /// AllowAnonymous lets requests reach the actions without framework authorization, so each
    /// action calls CheckAuthentication itself before doing any work.
    /// </summary>
    [AllowAnonymous]
    [RoutePrefix("odata")]
    public class ODataImagesController : ApiController
    {
        private readonly IEntityDataManager _entityDataManager;
        private readonly IAuthenticationService _authentication;
        private readonly IFileUploadRecordServices _imageServices;
        private readonly IUserPictureService _userPictureService;
        private readonly IScopeManager _scopeManager;
        public ODataImagesController(IEntityDataManager entityDataManager, IAuthenticationService authenticationService, IFileUploadRecordServices imageServices, IUserPictureService userPictureService, IScopeManager scopeManager)
        {
            _entityDataManager = entityDataManager;
            _authentication = authenticationService;
            _imageServices = imageServices;
            _userPictureService = userPictureService;
            _scopeManager = scopeManager;
        }

        [HttpGet]
        [Route("file")]
        public HttpResponseMessage GetFile([FromUri]string code)
        {
            // Runs before decoding, so a call without a credential fails with 401 before any data
            // is read.
            CheckAuthentication();

            HttpResponseMessage toReturn = new HttpResponseMessage();

            // The decoded JSON must carry entity (Guid), key (int), xpath and field. A missing or
            // mistyped entity or key makes its conversion throw.
            var oObject = JObject.Parse(this._imageServices.DecodeDataFromBase64(code));

            //Get information
            Guid entity = (Guid)oObject["entity"];
            int key = (int)oObject["key"];
            string xpath = (string)oObject["xpath"];
            string field = (string)oObject["field"];

            IScope oResultScope = this._scopeManager.createAdminScope(entity, key);
            // The lookup path appends an id predicate to the given xpath; for example, xpath
            // "Attachments" with field "7" becomes "Attachments[id=7]". A null lookup result stays
            // null through the cast and ends in the 400 below.
            IFileUploadRecord record = (IFileUploadRecord)oResultScope.getXPath(xpath + "[id=" + field + "]");

            if (record != null)
            {
                string filename = record.getFileName();
                object data = record.getData();

                try
                {
                    // Stored data is an sbyte array. Buffer.BlockCopy copies raw bytes, so -1
                    // becomes 255 with no per-element conversion. Null data gives an empty body
                    // with status 200.
                    var dataBytes = (sbyte[])data;
                    byte[] bytes = new byte[0];
                    if (dataBytes != null)
                    {
                        bytes = new byte[dataBytes.Length];
                        Buffer.BlockCopy(dataBytes, 0, bytes, 0, dataBytes.Length);
                    }

                    toReturn.Headers.CacheControl = new CacheControlHeaderValue()
                    {
                        NoCache = true,
                    };
                    toReturn.StatusCode = HttpStatusCode.OK;
                    toReturn.Content = new ByteArrayContent(bytes);
                    // The media type is inferred from the record's file name, not from the bytes.
                    toReturn.Content.Headers.ContentType = new MediaTypeHeaderValue(ViewUtil.GetContentType(filename));

                    return toReturn;
                }
                catch (IOException ex)
                {
                    // Only IOException is wrapped into BaseException; any other exception
                    // propagates unchanged.
                    throw new BaseException(ex);
                }
            }
            // Reached only when the scope lookup returned no record.
            throw new HttpException((int)HttpStatusCode.BadRequest, "Invalid Request");

        }


        /// <summary>
        /// Width and height default to 120 and go to the picture services, which return the sized
        /// image.
        /// </summary>
        [HttpGet]
        [Route("image")]
        public HttpResponseMessage GetPictureA([FromUri]string code, [FromUri]int width = 120, [FromUri]int height = 120)
        {
            CheckAuthentication();

            HttpResponseMessage toReturn = new HttpResponseMessage();

            string imageVersionCode = string.Empty;
            // Only the first If-None-Match value is used, with all double quotes stripped, so
            // "\"abc\"" becomes abc. This matches the quoted ETag that this action sends back.
            if (Request.Headers.Contains("If-None-Match"))
            {
                imageVersionCode = Request.Headers.GetValues("If-None-Match").First();
                imageVersionCode = imageVersionCode.Replace("\"", "");
            }
            // The timestamp starts as the client's version. The entity branch passes it by ref so
            // the service can replace it with the picture's current version.
            string timestamp = imageVersionCode;

            var oObject = JObject.Parse(this._imageServices.DecodeDataFromBase64(code));
            byte[] data = null;
            //Get information
            if (oObject.Properties().Count() == 1)
            {
                // A JSON object with exactly one property is treated as a user-picture request
                // keyed by idUser. Any other property count takes the entity branch.
                int userId = (int)oObject["idUser"];
                data = _userPictureService.GetUserPicture(userId, width, height).BytesData;
            }
            else
            {
                Guid entity = (Guid)oObject["entity"];
                int key = (int)oObject["key"];
                string xpath = (string)oObject["xpath"];
                data = this._entityDataManager.GetPictureBySurrogateKey(entity, key, xpath, width, height, ref timestamp);
            }

            toReturn.Headers.CacheControl =
            new CacheControlHeaderValue()
            {
                NoCache = true,
            };

            // The not-modified check comes before the null-data check, so a matching version
            // yields 304 even when no picture data was found.
            if (!string.IsNullOrEmpty(imageVersionCode) &&
                timestamp == imageVersionCode)
            {
                toReturn.StatusCode = HttpStatusCode.NotModified;
                toReturn.Headers.ETag = new EntityTagHeaderValue("\"" + imageVersionCode + "\"");
                return toReturn;
            }
            else if (data == null)
            {
                toReturn.StatusCode = HttpStatusCode.NotFound;
                return toReturn;
            }

            toReturn.StatusCode = HttpStatusCode.OK;
            toReturn.Content = new ByteArrayContent(data);
            // The returned ETag quotes the timestamp, so the client's next If-None-Match can be
            // compared after quote stripping.
            toReturn.Headers.ETag = new EntityTagHeaderValue("\"" + timestamp + "\"");
            toReturn.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return toReturn;
        }

        /// <summary>
        /// Throws HttpException 401 when no credential can be loaded from HttpContext.Current.
        /// </summary>
        private void CheckAuthentication()
        {
            var credential = this._authentication.LoadCredential(HttpContext.Current);
            if (credential == null)
            {
                throw new HttpException((int)HttpStatusCode.Unauthorized, "Authentication error");
            }
        }
    }

}
