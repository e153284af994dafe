/*
 * Serves entity resources under api/Entities: stakeholder pictures with ETag revalidation,
 * attachment ids, administrable and stakeholder entity lists, paged instance data, cases by
 * surrogate keys, and Excel upload, download, state and log. Every dependency is injected and
 * stored read-only. Endpoints marked AuthorizedPages fetch the caller's credential with
 * GetCurrentCredential and pass it, together with the current method's reflection info, to
 * ValidatePageAuthorization before doing their work. The data calls themselves use either that
 * credential or the one returned by LoadCredential, depending on the endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Facts.Model;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Web.Interfaces.BL;
using PrivaTo.Rest.oData.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Web.Services.Rest.EntityHandler.Facade;
using PrireNor.Authentication.Service;
using Prirenor.Web.RestServices.Framework.ValueObjects;
using PrireNor.Web.Services.Rest.EntityUpdateExcel.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil;
using System.Reflection;
using System.Collections;
using Prirenor.Interfaces.Entities;
using PrireNor.EntityManager;
using Prirenor.Interfaces.MetadataManager;
using Prirenor.Metadata.Entities.Actions;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.WFES;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;

namespace PrivaTo.Rest.Controllers.Entity
{
    /// <summary>
    /// Entity resources
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Entities")]
    public class EntityController : ApiController
    {
        /// <summary>
        /// The handler facade
        /// </summary>
        private readonly IEntityHandlerFacade _handlerFacade;

        /// <summary>
        /// The entity data manager
        /// </summary>
        private readonly IEntityDataManager _entityDataManager;

        /// <summary>
        /// The case state manager
        /// </summary>
        private readonly ICaseStateManager _caseStateManager;

        /// <summary>
        /// The authentication service
        /// </summary>
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// The entities service
        /// </summary>
        private readonly IEntitiesService _entitiesService;

        /// <summary>
        /// The EXCEL update facade
        /// </summary>
        private readonly IEntityUpdateHandlerFacade _entityUpdateFacade;

        /// <summary>
        /// The authorization facade
        /// </summary>
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityController"/> class.
        /// </summary>
        /// <param name="handlerFacade">The handler facade.</param>
        /// <param name="entityDataManager">The entity data manager.</param>
        /// <param name="caseStateManager">The case state manager.</param>
        /// <param name="authenticationService">The authentication service.</param>
        /// <param name="entitiesService">The entities service.</param>
        /// <param name="entityFacade">The entity facade.</param>
        /// <param name="authorizationFacade">The authorization Facade.</param>
        public EntityController(
            IEntityHandlerFacade handlerFacade,
            IEntityDataManager entityDataManager,
            ICaseStateManager caseStateManager,
            IAuthenticationService authenticationService,
            IEntitiesService entitiesService, 
            IEntityUpdateHandlerFacade entityFacade,
            IAuthorizationHandlerFacade authorizationFacade)
        {
            // The entityFacade parameter is stored as _entityUpdateFacade, which the Excel
            // endpoints use.
            _handlerFacade = handlerFacade;
            _authenticationService = authenticationService;
            _entityDataManager = entityDataManager;
            _caseStateManager = caseStateManager;
            _entitiesService = entitiesService;
            _entityUpdateFacade = entityFacade;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// Get picture of a stakeholder
        /// </summary>
        /// <param name="entity">entity Guid</param>
        /// <param name="surrogateKey">surrogate key</param>
        /// <param name="xpath">Xpath</param>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        /// <param name = "idcase">caseId(optional)</param>
        /// <param name = "idworkitem"> idworkitem</param>
        /// <param name = "contextxpath"> contextxpath</param>
        /// <returns> picture in h string</returns>
        [HttpGet]
        [Route("{entity:guid}/Picture/{surrogateKey:int}/Array")]
        public HttpResponseMessage GetPictureA(Guid entity, int surrogateKey, [FromUri] string xpath, [FromUri] int width = 120, [FromUri] int height = 120, [FromUri] int idcase = 0, [FromUri] int idworkitem = 0, [FromUri] string contextxpath = "")
        {
            var resp = new HttpResponseMessage();

            // Only the first If-None-Match value is read, and its quotes are stripped so it can be
            // compared with the unquoted tag used by the data manager. For example, "abc" becomes
            // abc.
            string _etag = string.Empty;
            if (Request.Headers.Contains("If-None-Match"))
            {
                _etag = Request.Headers.GetValues("If-None-Match").First();
                _etag = _etag.Replace("\"", "");
            }

            // This starts as the client's tag and is passed by ref. The data manager may replace
            // it with the picture's current tag, which the comparison below depends on.
            string newEtag = _etag;

            CWorkItem workItem = null;

            // A work item is loaded only for a positive idworkitem. Otherwise workItem?.IdScope
            // passes null as the scope.
            if (idworkitem > 0)
            {
                workItem = PrireNor.Render.JQuery.Facade.WFEFacade.GetInstance().GetWorkItem(null, idcase, idworkitem);
            }

            // The picture is fetched before the 304 check, so the data manager has already
            // produced the new tag when the comparison runs.
            var content = _entityDataManager.GetPictureBySurrogateKey(entity, surrogateKey, xpath, width, height, ref newEtag,workItem?.IdScope, contextxpath);

            // With no-cache, clients must revalidate on every use, which sends If-None-Match back
            // each time.
            resp.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };

            // A 304 requires both a client tag and a match with the tag after the call. For
            // example, a client tag abc and a new tag abc give 304, and a new tag abd falls
            // through. This check runs before the null-content check, so a matching tag returns
            // 304 even when content is null.
            if (!string.IsNullOrEmpty(_etag) && (newEtag == _etag))
            {
                resp.StatusCode = HttpStatusCode.NotModified;
                resp.Headers.ETag = new EntityTagHeaderValue($"\"{_etag}\"");

                return resp;
            }

            // Without a matching tag, missing content gives 404 with no body.
            if (content == null)
            {
                resp.StatusCode = HttpStatusCode.NotFound;
                return resp;
            }

            resp.StatusCode = HttpStatusCode.OK;

            resp.Content = new ByteArrayContent(content);

            // The tag is re-quoted here, the inverse of the stripping above, so the next request
            // sends back the same value.
            resp.Headers.ETag = new EntityTagHeaderValue($"\"{newEtag}\"");

            // The bytes are labelled application/octet-stream whatever the image format.
            resp.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            return resp;
        }

        /// <summary>
        /// Get id of attachment of a entity
        /// </summary>
        /// <param name="entity">entity Guid</param>
        /// <param name="surrogateKey">surrogate key</param>
        /// <param name="xpath">Xpath</param>
        /// <returns>id of the file</returns>
        [HttpGet]
        [Route("{entity:guid}/Files/{surrogateKey:int}/Array")]
        public string GetPictureDataFiles(Guid entity, int surrogateKey, [FromUri] string xpath)
        {
            // Returns the data manager's file id string unchanged.
            return _entityDataManager.GetFilesId(entity, surrogateKey, xpath);
        }

        [Route("Parametrics")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.ArtifactExplorer)]
        public IEnumerable<object> GetEntities()
        {
            // The single credential from GetCurrentCredential serves both the page check and the
            // data query.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // MethodInfo.GetCurrentMethod is the static inherited from MethodBase, so it returns
            // this action's method, which carries the AuthorizedPages attribute.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());

            return _entityDataManager.GetAdministrableEntities(credential);
        }

        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.ViewStakeholder)]
        [Route("Stakeholders")]
        public IEnumerable<object> GetAllStakeholders()
        {
            // The current credential is used only for the page check. The stakeholder query uses
            // the one from LoadCredential.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            var credentialBd = _authenticationService.LoadCredential(HttpContext.Current);
            return _entityDataManager.GetAllStakeHolderEntitiesInfo(credentialBd);
        }

        /// <summary>
        /// Get instances of a entity 
        /// </summary>
        /// <param name = "guid" > entity Guid</param>
        /// <returns>instances of entity</returns>
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.ViewStakeholder)]
        [Route("{guid:guid}/Data")]
        public object GetInstances(Guid guid,
            [FromUri] string filters = "", 
            [FromUri] int pag = 1, 
            [FromUri] int pagSize = 10,
            [FromUri] OrderDirection orderType = OrderDirection.Asc, 
            [FromUri] string orderField = "", 
            bool calculateFilters = true)
        {
            // This applies the page check only when the entity is a stakeholder, so other entity
            // types are returned without it despite the attribute.
            ValidateAccessToStakeholder(guid, MethodBase.GetCurrentMethod());

            // The value object carries the entity, the loaded credential and the filter flag.
            // Filters, paging and ordering travel as separate arguments. The defaults are page 1,
            // 10 rows, ascending and no order field.
            var parameterDataCollection = new ParameterDataCollectionsVO
            {
                EntityGuid = guid,
                Credential = _authenticationService.LoadCredential(HttpContext.Current),
                CalculateFilters = calculateFilters
            };
            CollectionsDataFiltered result;

            // Only the data query is guarded. Failures in the access check or in credential
            // loading propagate out of the action.
            try
            {
                result = _entitiesService.GetEntityData(parameterDataCollection, filters, guid, pag, pagSize, orderType, orderField);
            }
            catch (Exception e)
            {

                return InternalServerError(e);
            }

            // The filtered collection is converted to the row-set form returned to the client.
            return result.ConvertToRowSetEntity();
        }

        /// <summary>
        /// Looks the entity up through CEntityManager and runs the page authorization for the given
        /// method only when its type is Stakeholder.
        /// </summary>
        private void ValidateAccessToStakeholder(Guid guid, MethodBase method)
        {
            var entity = CEntityManager.GetEntity(guid);

            if (entity.Type == Prirenor.Interfaces.Entities.EntityType.Stakeholder)
            {
                var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
                _authorizationFacade.ValidatePageAuthorization(credential, method);
            }
        }

        /// <summary>
        /// Gets the cases by surrogated keys.
        /// </summary>
        /// <param name="ids">The ids.</param>
        [Route("Cases")]
        [HttpPost]
        public Object GetCasesBySurrogatedKeys([FromBody] JObject ids)
        {
            // Load Credentials
            var credential = _authenticationService.LoadCredential(HttpContext.Current);
            // The body must have the form {"ids": [...]}. The array's JSON text is deserialized
            // into a List<EntityIds> and passed with the loaded credential.
            var idsEntities = JsonConvert.DeserializeObject<List<EntityIds>>(Convert.ToString(ids["ids"]));
            return _caseStateManager.GetCasesBySurrogatedKeys(idsEntities, credential);
        }

        /// <summary>
        /// Uploads the excel data.
        /// </summary>
        /// <param name="guidEntity">The unique identifier.</param>
        [HttpPost]
        [Route("Excel/{guidEntity:Guid}")]
        public JsonContent UploadExcelData(System.Guid guidEntity)
        {
            // The facade reads the upload from the current HTTP context, given the entity GUID as
            // a string. An empty JSON content is returned once the call completes.
            _entityUpdateFacade.UploadExcelData(HttpContext.Current, guidEntity.ToString());
            return new JsonContent("");
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <param name="guidEntity">The unique identifier.</param>
        [HttpGet]
        [Route("Excel/{guidEntity:Guid}/State")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.ArtifactExplorer)]
        public JObject GetStateExcel(System.Guid guidEntity)
        {
            // The page check runs before the facade reports the import state for the entity.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());

            return _entityUpdateFacade.GetStateExcel(guidEntity);
        }

        /// <summary>
        /// Gets the log excel.
        /// </summary>
        /// <param name="guidEntity">The unique identifier.</param>
        [HttpGet]
        [Route("Excel/{guidEntity:Guid}/Log")]
        public BinaryContent GetLogExcel(System.Guid guidEntity)
        {
            // The facade fills results by ref, and it becomes the download's file name with ".log"
            // added, so "import" gives "import.log". The returned stream is cast to
            // AbstractBinaryStream to reach its bytes.
            string results = "";
            return new BinaryContent(((AbstractBinaryStream)_entityUpdateFacade.GetLogExcel(guidEntity, ref results)).Content, "text/plain", results + ".log");
        }
        /// <summary>
        /// Gets the state log exist.
        /// </summary>
        /// <param name="guidEntity">The unique identifier.</param>
        [HttpGet]
        [Route("Excel/{guidEntity:Guid}/LogExists")]
        [AuthorizedPages(Prirenor.Metadata.AuthorizationPages.ArtifactExplorer)]
        public JObject GetLogExistsExcel(System.Guid guidEntity)
        {
            // As with the state endpoint, the page check runs before the facade reports whether a
            // log exists.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());
            return _entityUpdateFacade.GetLogExistsExcel(guidEntity);
        }

        /// <summary>
        /// Gets the entities excel.
        /// </summary>
        /// <param name="guidEntity">The unique identifier.</param>
        [HttpGet]
        [Route("Excel/{guidEntity:Guid}")]
        public ExcelContent GetEntitiesExcel(System.Guid guidEntity)
        {
            // The facade fills param by ref with the file name used for the workbook download. The
            // stream is cast to AbstractBinaryStream and sent with the xlsx content type.
            var param = "";
            var resp = _entityUpdateFacade.DownloadXLSEntities(guidEntity, ref param);
            return new ExcelContent(((AbstractBinaryStream)resp).Content, param, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }
    }
}
