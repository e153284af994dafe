/*
 * Serves the current user's collections under api/CurrentUser/Collections: the collection list, a
 * page of one collection's rows, the action offered for one row, and a collection's icon. Three
 * actions load the caller's credential from the current HttpContext. The row and action lookups
 * identify a collection by its reference GUID, and the action and icon lookups resolve it through
 * ICollections.GetCollectionById before querying the injected managers. No action has a verb
 * attribute, so Web API matches each one to GET through its Get name prefix. GetCollections builds
 * its own JSON formatter, while the others return plain objects or a prepared response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.BL;
using PrireNor.Web.Interfaces.Collections;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Facts.Model;
using Prirenor.Web.Interfaces.Collections;
using PrivaTo.Rest.Controllers.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PrireNor.WFES.ProcessEngine;
using PrireNor.WFES.ProcessEngine.Entities;
using PrireNor.EntityManager;
using PrireNor.Defs;
using Prirenor.Metadata.Entities.Actions;
using Prirenor.Catalog;
using Prirenor.Interfaces.MetadataManager;
using Prirenor.Metadata.Workportal.Images;
using Prirenor.Metadata;
using Prirenor.Metadata.Cache;
using Prirenor.Injection;

namespace PrivaTo.Rest.Controllers.User
{

    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/CurrentUser/Collections")]
    public class CollectionNewController : ApiController
    {
        #region Private

        /// <summary>
        /// Source of the user's collection list and of single collections looked up by id.
        /// </summary>
        private readonly ICollections _userManager;
        private readonly IAuthenticationService _authenticationService;
        private readonly IVirtualCollectionManager _virtualCollectionManager;
        private readonly IActionManager _actionManager;
        private readonly IProcessEngineManager _processEngine;
        /// <summary>
        /// Used only for icon lookups, always together with _cacheManager.
        /// </summary>
        private Prirenor.Metadata.Interfaces.IMetadataManager _metadataManager;

        private ICacheManager _cacheManager;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionNewController"/> class.
        /// </summary>
        public CollectionNewController(
            ICollections userManager,
            IVirtualCollectionManager virtualCollectionManager,
            IActionManager actionManager,
            IProcessEngineManager processEngineManager,
            Prirenor.Metadata.Interfaces.IMetadataManager metadataManager,
            ICacheManager cacheManager,
            IAuthenticationService authenticationService
            )
        {
            this._userManager = userManager;
            this._virtualCollectionManager = virtualCollectionManager;
            this._actionManager = actionManager;
            this._processEngine = processEngineManager;
            this._metadataManager = metadataManager;
            this._cacheManager = cacheManager;
            this._authenticationService = authenticationService;
        }

        #endregion

        /// <summary>
        /// With icon=true, each collection's icon font is added; with the default false, no icon
        /// lookup is made at all.
        /// </summary>
        [Route("")]
        public HttpResponseMessage GetCollections([FromUri] bool icon = false)
        {
            #region user credential

            var credential = _authenticationService.LoadCredential(HttpContext.Current);

            #endregion

            #region Get all collections associated to nonlookup process entities that the user can get.

            // The user's own collection list is the input to each of the three
            // GetContextByStakeholder calls, each made with the caller's credential and a
            // different Objects kind.
            var fkCollections = _userManager.GetCollections(credential.UserId);
            var multiReceiversCollections = ServiceLocator.GlobalLazyComponentForLegacyCode<IStakeholderContext>.Service.GetContextByStakeholder(credential, fkCollections, Objects.Entity);

            #endregion

            var nlCollections = ServiceLocator.GlobalLazyComponentForLegacyCode<IStakeholderContext>.Service.GetContextByStakeholder(credential, fkCollections, Objects.N_Nvirtual);
            var multiReceiversNlCollections = ServiceLocator.GlobalLazyComponentForLegacyCode<IStakeholderContext>.Service.GetContextByStakeholder(credential, fkCollections, Objects.N_Nvirtualmr);

            // Union merges the three results and drops facts that EntityFact's equality treats as
            // duplicates. The merged sequence is evaluated only when the loop below enumerates it.
            var all = multiReceiversCollections.Union(multiReceiversNlCollections).Union(nlCollections);

            var result = new List<object>();

            // Sorting by left entity and then by Order keeps each entity's collections together in
            // ascending Order; foreach casts each item to EntityFact.
            foreach (EntityFact fact in all.OrderBy(i => i.GuidLeftEntity).ThenBy(i => i.Order))
            {
                // The collection's own icon is tried first and the right entity's icon is the
                // fallback. When icon is false, both lookups are skipped and iconObject stays
                // null.
                Prirenor.Metadata.Workportal.Icon iconObject = icon ? _metadataManager.GetIconByParentId(fact.GuidCollection, _cacheManager) : null;

                if (iconObject == null)
                {
                    iconObject = icon ? _metadataManager.GetIconByParentId(fact.GuidRightEntity, _cacheManager) : null;
                }

                // Virtual collections send xpath and no guidEntity, while others send guidEntity
                // and no xpath. Because NullValueHandling.Ignore is set below, the null member is
                // left out instead of sent as null. For example, a Virtual fact with icon=false
                // yields no guidEntity and no icon member.
                result.Add(new
                {
                    id = fact.GuidCollection,
                    guidEntity = fact.CollectionType != CollectionType.Virtual ? (Guid?)fact.GuidLeftEntity : null,
                    xpath = fact.CollectionType == CollectionType.Virtual ? fact.Xpath : null,
                    name = fact.Name,
                    displayName = fact.DisplayName,
                    surrogateKey = fact.SurrogateKeyLeftEntity,
                    type = fact.CollectionType.ToString(),
                    icon = iconObject == null ? null : iconObject.Font,
                });
            }

            // A fresh formatter keeps these settings (omit nulls, indented output, camelCase
            // names) for this response only, leaving the global formatter unchanged.
            var format = new JsonMediaTypeFormatter();
            JsonSerializerSettings formatConfig = format.SerializerSettings;
            formatConfig.NullValueHandling = NullValueHandling.Ignore;
            formatConfig.Formatting = Newtonsoft.Json.Formatting.Indented;
            formatConfig.ContractResolver = new CamelCasePropertyNamesContractResolver();

            return this.Request.CreateResponse(HttpStatusCode.OK, result, format);
        }

        /// <summary>
        /// Route parameter names are matched case-insensitively, so {Reference} binds to reference.
        /// pag and pagSize default to 1 and 10 and become ActualPage and PageSize; filters defaults
        /// to an empty string.
        /// </summary>
        [Route("{Reference:Guid}/Data/{surrogateKey:int}")]
        public object GetInstances(Guid reference, int surrogateKey, [FromUri]int pag = 1, [FromUri]int pagSize = 10, [FromUri]Prirenor.Metadata.Forms.TemplateType templateType = Prirenor.Metadata.Forms.TemplateType.Execution, [FromUri]string filters = "")
        {
            ICredential credential = _authenticationService.LoadCredential(HttpContext.Current);

            // DeviceType is fixed to Desktop and IsProcessData to false. No EntityGuid or Xpath is
            // set, because the collection travels as the separate reference argument.
            var param = new ParameterDataCollectionsVO
            {
                DeviceType = "Desktop",
                Credential = credential,
                IsProcessData = false,
                TemplateType = templateType,
                SurrogateKey = surrogateKey,
                Filters = filters,
                ActualPage = pag,
                PageSize = pagSize
            };

            // The credential goes to the manager both directly and inside param.
            var rowSet = _virtualCollectionManager.GetVirtualCollectionData(reference, credential, param);

            return rowSet.ConvertToRowSet();
        }

        /// <summary>
        /// surrogateKey is a long here, while the Data route constrains it to int.
        /// </summary>
        [Route("{reference:Guid}/{surrogateKey:long}/Actions")]
        public object GetActions(Guid reference, long surrogateKey)
        {
            #region user credential
            var credential = _authenticationService.LoadCredential(HttpContext.Current);
            #endregion

            #region action
            // The collection supplies the left entity and collection ids that GetCollectionAction
            // needs, and later its right entity for non-process actions.
            var collection = _userManager.GetCollectionById(reference);
            var result = _actionManager.GetCollectionAction(collection.GuidLeftEntity, collection.GuidCollection, credential, surrogateKey);

            #endregion

            if (result == null)
            {
                // With no action, the response is an empty JSON object rather than 404 or null;
                // DeserializeObject turns the literal into an empty JObject.
                return JsonConvert.DeserializeObject("{ }");
            }

            // A process action is described by the process entity that its reference resolves to,
            // plus hasForm, which is true only when HasStartForm returns TypeForm.Default.
            if (result.Action.Type == EnumEntityActionType.Process)
            {
                var idWfClass = this._processEngine.GetProcessEntityId(result.Action.Reference, credential);
                // A non-positive id means no process entity was resolved, and the same empty
                // object is returned.
                if (idWfClass <= 0)
                {
                    return JsonConvert.DeserializeObject("{ }");
                }

                var wfClass = CEntityManager.GetEntity(idWfClass);
                return new
                {
                    ((MetadataObjectAdapter)result).Id,
                    ((MetadataObjectAdapter)result).CatalogName,
                    result.DisplayName,
                    action = result.Action.Type.ToString(),
                    SmartFolder = result.Action.Reference,
                    result.Description,
                    guidEntity = wfClass.GuidEnt,
                    entity = wfClass.Name,
                    hasForm = this._processEngine.HasStartForm(result.Action.Reference) == TypeForm.Default
                };
            }
            
            // Every other action type is described by the collection's right entity instead of a
            // process entity.
            var sourceEntity = CEntityManager.GetEntity(collection.GuidRightEntity);
            return new
            {
                ((MetadataObjectAdapter)result).Id,
                ((MetadataObjectAdapter)result).CatalogName,
                result.DisplayName,
                action = result.Action.Type.ToString(),
                SmartFolder = result.Action.Reference,
                result.Description,
                guidEntity = sourceEntity.GuidEnt,
                entity = sourceEntity.Name
            };
        }

        [Route("{reference:Guid}/Icon")]
        public object GetIcon(Guid reference)
        {
            var collection = _userManager.GetCollectionById(reference);
            // Only the right entity's icon is looked up here, whereas GetCollections tries the
            // collection's own icon first.
            var icon = _metadataManager.GetIconByParentId(collection.GuidRightEntity, _cacheManager);
            // When no icon is found, both fontId and fontUnicodeValue are null and the response is
            // still 200.
            var returnValue = new { fontId = icon?.Font, fontUnicodeValue = icon?.Image };
            var response = Request.CreateResponse(HttpStatusCode.OK, returnValue);
            // The one-day max-age lets clients and caches reuse this icon response for a day
            // without asking again.
            response.Headers.CacheControl = new CacheControlHeaderValue
            {
                MaxAge = TimeSpan.FromDays(1)
            };
            return response;
        }

    }
}
