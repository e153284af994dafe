/*
 * Exposes entity, collection, process and search metadata and the matching record data to
 * authenticated or OAuth2 callers as JSON. The metadata endpoints describe stakeholders, their
 * collections, process definitions and saved searches. Each one lists flattened fields produced by
 * GetEntityFields, with the entity's related attributes followed up to two levels deep. The data
 * endpoints take a JSON array of xpaths and resolve each xpath against collection items, running
 * cases or search results. GetEntityInstance turns each item into a dictionary keyed by xpath and
 * can drop items that fail an optional text filter. Every endpoint calls EntityBuilder.GetAssembly
 * before touching entity metadata.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs.WFES;
using PrireNor.EntityManager;
using PrireNor.EntityManager.ClassGenerator;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.PAL;
using PrireNor.PAL.BeanUtils;
using PrireNor.WFES;
using PrireNor.WFES.Query;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.Web.Interfaces.QueryEngine;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Interfaces.User;
using Prirenor.Injection;
using Prirenor.Metadata.Cache;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Forms;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Workportal;
using Prirenor.BusinessEntities.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.Plans
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/sites")]
    public class SitesController : ApiController
    {
        #region Declarations

        private readonly IAuthenticationService _authenticationService;
        private readonly IStakeHolderFacade _stakeHolderFacade;
        private readonly IEntityMDFacade _entityMdFacade;
        private readonly PrireNor.Web.Interfaces.Collections.ICollections _userManager;
        private readonly IMetadataManager _metadataManager;
        private readonly ICacheManager _cacheManager;
        private readonly ISearches _searches;
        private readonly ISearchesManager _searchesManager;

        #endregion Declarations

        #region Properties

        /// <summary>
        /// The credential is not cached: each read resolves the current principal's domain and user
        /// name and loads the credential again, so a method that reads it twice makes two loads.
        /// </summary>
        private PrireNor.Defs.ICredential Credential
        {
            get
            {
                string userName =
                    PrireNor.Defs.Authentication.AuthenticationTools.GetDomainAndUsernameFromPrincipal(
                        HttpContext.Current.User);
                return _authenticationService.LoadCredential(userName);
            }
        }

        #endregion

        #region Constructors

        public SitesController(IAuthenticationService authenticationService, IStakeHolderFacade stakeHolderFacade, PrireNor.Web.Interfaces.Collections.ICollections userManager, IMetadataManager metadataManager, IEntityMDFacade entityMdFacade, ICacheManager cacheManager, ISearches searches, ISearchesManager searchesManager)
        {
            _authenticationService = authenticationService;
            _stakeHolderFacade = stakeHolderFacade;
            _userManager = userManager;
            _metadataManager = metadataManager;
            _entityMdFacade = entityMdFacade;
            _cacheManager = cacheManager;
            _searches = searches;
            _searchesManager = searchesManager;
        }

        #endregion

        #region Methods

        #region API method: GetCollections

        /// <summary>
        /// Lists the facts of the entity with this GUID as collections, each with its id, its
        /// display name and the fields of the entity on the fact's right side.
        /// </summary>
        [HttpGet]
        [Route("collections/{stakeholderId:Guid}")]
        public object GetCollections(Guid stakeholderId)
        {
            EntityBuilder.GetAssembly();
            var entity = CEntityManager.GetEntity(CEntityManager.GetEntityIdFromGuid(stakeholderId));
            var result = new List<object>();
            foreach (CFact carpeta_entity in entity.Facts.Values)
            {
                result.Add(new
                {
                    id = carpeta_entity.GuidFact,
                    name = carpeta_entity.DisplayName,
                    fields = GetCollectionFields(carpeta_entity)
                });
            }

            return new { data = result };
        }

        #endregion API method: GetCollections

        #region API method: GetStakeholders

        [HttpGet]
        [Route("stakeholders")]
        public object GetStakeholders()
        {
            EntityBuilder.GetAssembly();
            // The "as" cast gives null if the facade's result is not an enumerable of Entity.
            var entities = _entityMdFacade.GetAllStakeHolderEntitiesInfo() as IEnumerable<Prirenor.BusinessEntities.Entities.Entity>;

            return new
            {
                data = entities.Select(c => new
                {
                    id = c.Guid,
                    name = c.DisplayName,
                    icon = GetEntityIcon(c.Guid)
                })
            };
        }

        #endregion API method: GetStakeholders

        #region API method: GetProcesses

        /// <summary>
        /// Lists every process definition with the fields of the entity that its process-entity
        /// related attribute points to.
        /// </summary>
        [HttpGet]
        [Route("processes")]
        public object GetProcesses()
        {
            EntityBuilder.GetAssembly();

            return new
            {
                data = CProcessDefinitionManager.getAllProcessDefinitionList().Cast<CProcessDefinition>().Select(c => new
                {
                    id = c.Id,
                    name = ((CWorkflowClassVO)c).DisplayName,
                    fields = GetProcessEntityFields(c)
                })
            };
        }

        #endregion API method: GetProcesses

        #region API method: GetSearches

        [HttpGet]
        [Route("searches/{stakeholderId:Guid}")]
        public object GetSearches(Guid stakeholderId)
        {
            EntityBuilder.GetAssembly();

            return new
            {
                data = _metadataManager.GetSearchesByEntityId(stakeholderId, _cacheManager).Select(c => new
                {
                    id = c.Id,
                    name = c.DisplayName,
                    fields = GetSearchEntityFields(c)
                })
            };
        }

        #endregion API method: GetSearches

        #region API method: GetCollectionData

        /// <summary>
        /// xpaths is a JSON array of strings in the URL, e.g. ["Name","Address.City"]. The response
        /// data holds one dictionary per collection item that passes the filter, or an empty list
        /// if the collection, its left entity or its items cannot be found for the user.
        /// </summary>
        [HttpGet]
        [Route("collections/{collectionId:length(0,50)}/{xpaths}")]
        public HttpResponseMessage GetCollectionData(string collectionId, string xpaths)
        {
            string filter = Request.GetQueryNameValuePairs().Where(kv => kv.Key == "filter").Select(kv => kv.Value).FirstOrDefault();

            EntityBuilder.GetAssembly();
            // Guid.Parse throws a FormatException when the route value is not GUID text, even
            // though the route constraint only checks its length.
            Guid guidCollection = Guid.Parse(collectionId);

            // Only collections visible to the calling user are searched, so an unknown or foreign
            // collection id gives an empty result rather than an error.
            EntityFact collection = _userManager.GetCollections(Credential.UserId).FirstOrDefault(c => c.GuidCollection == guidCollection);

            dynamic result = new ArrayList();

            if (collection != null)
            {
                // The stakeholder instance is the user's base entity whose entity GUID matches the
                // collection's left entity; the collection's xpath is then read on it to get the
                // items.
                var entity = _stakeHolderFacade.GetBaseEntitieStakeholders(Credential.UserId).FirstOrDefault(a => a.getGuidEnt().Equals(collection.GuidLeftEntity));
                if (entity != null)
                {
                    var items = entity.getXPath(collection.Xpath).getValueAsCollection();
                    if (items != null)
                    {
                        var xpathList = JsonConvert.DeserializeObject<JArray>(xpaths).Select(o => o.Value<string>()).ToArray();
                        result = GetCollectionInstances(items, xpathList, filter);
                    }
                }
            }

            var responseBody = new { data = result };

            // A fresh formatter with DefaultContractResolver writes property names and dictionary
            // keys, including the xpath strings, exactly as declared, whatever resolver the global
            // formatter uses.
            var jsonformatter = new JsonMediaTypeFormatter();
            jsonformatter.SerializerSettings.ContractResolver = new DefaultContractResolver();
            return Request.CreateResponse(HttpStatusCode.OK, responseBody, jsonformatter);
        }

        #endregion API method: GetCollectionData

        #region API method: GetCasesData

        /// <summary>
        /// Queries the cases of this process whose status is "Running" and maps each one's process
        /// entity into a dictionary of the requested xpaths, dropping those that fail the filter.
        /// </summary>
        [HttpGet]
        [Route("cases/{processId:int}/{xpaths}")]
        public HttpResponseMessage GetCasesData(int processId, string xpaths)
        {
            string filter = Request.GetQueryNameValuePairs().Where(kv => kv.Key == "filter").Select(kv => kv.Value).FirstOrDefault();

            EntityBuilder.GetAssembly();
            CaseQueryDefinition queryDefinition = new CaseQueryDefinition();
            queryDefinition.AddExactSearchParameter(PrireNor.Defs.QueryEngine.EQueryEngineInternalParam.ProcessStatus, "Running");
            queryDefinition.AddExactSearchParameter(PrireNor.Defs.QueryEngine.EQueryEngineInternalParam.ProcessId, processId);

            // Only the idCase column of the first result table is used; the ids are turned into
            // entity data later in GetCaseFields.
            var queryResult = ServiceLocator.GlobalLazyComponentForLegacyCode<IQueryFacade>.Service
                .ExecuteQuery(EQueryClass.Cases, queryDefinition, Credential, CultureInformation.CurrentCulture())
                .Data.Tables[0].AsEnumerable().Select(r => r.Field<int>("idCase")).ToList();

            var xpathList = JsonConvert.DeserializeObject<JArray>(xpaths).Select(o => o.Value<string>()).ToArray();

            var responseBody = new { data = GetCaseFields(queryResult, xpathList, filter) };

            var jsonformatter = new JsonMediaTypeFormatter();
            jsonformatter.SerializerSettings.ContractResolver = new DefaultContractResolver();
            return Request.CreateResponse(HttpStatusCode.OK, responseBody, jsonformatter);
        }

        #endregion API method: GetCasesData

        #region API method: GetSearchData

        /// <summary>
        /// Runs the saved search's entity template, with the filter text applied as a Contains
        /// condition on each requested xpath, and maps each result row to the xpath values of its
        /// admin-scope entity.
        /// </summary>
        [HttpGet]
        [Route("searchresults/{searchId:Guid}/{xpaths}")]
        public HttpResponseMessage GetSearchData(Guid searchId, string xpaths)
        {
            string filter = Request.GetQueryNameValuePairs().Where(kv => kv.Key == "filter").Select(kv => kv.Value).FirstOrDefault();
            // A missing filter becomes "", so searchFilters always gets a value to compare
            // against.
            if (filter == null)
            {
                filter = "";
            }
            EntityBuilder.GetAssembly();
            var searchEntityId = _searches.GetSearchById(searchId, Credential).Entity;
            var xpathList = JsonConvert.DeserializeObject<JArray>(xpaths).Select(o => o.Value<string>()).ToArray();

            // Any xpath whose JSON text contains "image" gets no filter condition, which keeps
            // image fields out of the Contains comparison.
            var searchFilters = JsonConvert.DeserializeObject<JArray>(xpaths)
                .Where(xpath => !xpath.ToString().Contains("image"))
                .Select(xpath => new ParameterVo
                {
                    Xpath = xpath.ToString(),
                    SearchType = ComparisonType.Contains,
                    Value = filter
                }).ToList();

            // GetAdminScopeData passes no filter to GetEntityInstance, so it never returns null;
            // filtering for this endpoint happens only through searchFilters.
            var responseBody = new { data = _searchesManager.GetEntityDataByTemplate(searchEntityId, searchFilters, 1, 10, Credential).CollectionsData.Select(d => GetAdminScopeData(d, xpathList)).Where(data => data != null) };

            var jsonformatter = new JsonMediaTypeFormatter();
            jsonformatter.SerializerSettings.ContractResolver = new DefaultContractResolver();
            return Request.CreateResponse(HttpStatusCode.OK, responseBody, jsonformatter);
        }

        #endregion API method: GetSearchData
        #region Private methods

        /// <summary>
        /// Builds an admin scope from the row's entity GUID and its "id" value, then reads the
        /// requested xpaths from that scope's base entity.
        /// </summary>
        private object GetAdminScopeData(PrireNor.Web.Interfaces.Entities.Model.EntityTemplateData templateData, string[] xpaths)
        {
            var scopeManager = ServiceLocator.GlobalLazyComponentForLegacyCode<IScopeManager>.Service;
            var entitiy = scopeManager.createAdminScope(Guid.Parse(templateData.GuidEntity), Convert.ToInt32(templateData.Data["id"])).getBaseEntity(true);
            return GetEntityInstance(entitiy, xpaths);
        }

        private ArrayList GetCollectionFields(CFact collection)
        {
            var entity = CEntityManager.GetEntity(collection.IdRightEntity);
            return GetEntityFields(entity);
        }

        /// <summary>
        /// Flattens an entity's attributes into name/displayName/type entries, all added to one
        /// shared list. A related attribute is expanded in place only while level is below 2. The
        /// nested prefix is the related attribute's own name, not namePrefix plus that name. For
        /// example, Address linking to an entity with City gives "Address.City" and "Address -
        /// City".
        /// </summary>
        private ArrayList GetEntityFields(CEntity entity, ArrayList result = null, int level = 0, string namePrefix = "", string displayNamePrefix = "")
        {
            result = result ?? new ArrayList();
            foreach (CAttribute field in entity.Attributes.Values)
            {
                if (field.RelatedEntity == null)
                {
                    result.Add(new
                    {
                        name = namePrefix + field.Name,
                        displayName = displayNamePrefix + field.DisplayName,
                        type = GetAttributeType(field.AttributeType)
                    });
                }
                else if (level < 2)
                {
                    // Related attributes met at level 2 are skipped altogether, so they add no
                    // entry at all.
                    GetEntityFields(field.RelatedEntity, result, level + 1, field.Name + ".", field.DisplayName + " - ");
                }
            }
            return result;
        }

        /// <summary>
        /// Checks run in this order and the first match wins; any type that is not numeric,
        /// boolean, datetime or image upload is reported as "text".
        /// </summary>
        private string GetAttributeType(PrireNor.Defs.EntityManager.MD.IAttributeTypeMD type)
        {
            if (type.IsNumeric)
            {
                return "number";
            }
            if (type.IsBoolean)
            {
                return "boolean";
            }
            if (type.IsDateTime)
            {
                return "datetime";
            }
            if (type.IsImageUpload)
            {
                return "image";
            }
            return "text";
        }

        /// <summary>
        /// Items for which GetEntityInstance returns null because they failed the filter are left
        /// out, so the list can be shorter than the source collection.
        /// </summary>
        private ArrayList GetCollectionInstances(PrirenorArrayList items, string[] xpaths, string filter = null)
        {
            var instances = new ArrayList();
            foreach (IBaseEntity collectionItem in items)
            {
                var instance = GetEntityInstance(collectionItem, xpaths, filter);
                if (instance != null)
                {
                    instances.Add(instance);
                }
            }

            return instances;
        }

        /// <summary>
        /// Reads each xpath into a dictionary keyed by that xpath and reports whether the item
        /// passes the filter. A null filter or an empty one keeps the item. Otherwise one xpath
        /// value whose text contains the filter, ignoring case, is enough; if none matches, null is
        /// returned.
        /// </summary>
        private Dictionary<string, dynamic> GetEntityInstance(IXPathable item, string[] xpaths, string filter = null)
        {
            var instance = new Dictionary<string, dynamic>();
            // With a null filter the item is kept even when every xpath yields a file upload,
            // because only the non-file branch can set this flag.
            bool resultDeterm = filter == null;
            foreach (var xpath in xpaths)
            {
                var data = item.getXPath(xpath);
                instance[xpath] = data;
                // File upload values are replaced with their content as Base64 text and never take
                // part in filter matching.
                if (data is IFileUploadRecord)
                {
                    instance[xpath] = Convert.ToBase64String((byte[])(object)(data as IFileUploadRecord).getData());
                }
                else {
                    if (string.IsNullOrEmpty(filter))
                    {
                        resultDeterm = true;
                    }
                    if (!string.IsNullOrEmpty(filter) && data != null)
                    {
                        // Entity and list values are stored as they are but are never compared
                        // against the filter text.
                        if (!(data is IBaseEntity) && !(data is PrirenorArrayList))
                        {
                            if (data.ToString().ToLower().Contains(filter.ToLower()))
                            {
                                resultDeterm = true;
                            }
                        }
                    }
                }
            }

            if (!resultDeterm)
            {
                return null;
            }

            return instance;
        }

        /// <summary>
        /// Reads the process's PV entity and follows its application-related attribute to the
        /// entity whose fields are listed.
        /// </summary>
        private object GetProcessEntityFields(CProcessDefinition process)
        {
            int? processPv = process.GetProcessPV();
            int? idProcessRelatedAttribute = process.GetProcessEntity_ApplicationRelatedAttribute();
            var entity = CEntityManager.GetEntity(processPv.Value).AttributesID[idProcessRelatedAttribute].RelatedEntity;

            return GetEntityFields(entity);
        }

        private object GetSearchEntityFields(MySearch search)
        {
            var entity = CEntityManager.GetEntity(search.Entity);
            return GetEntityFields(entity);
        }

        /// <summary>
        /// The result is a lazy query: the cases are loaded and filtered only when the response is
        /// serialized, and the credential is loaded again for each case at that point.
        /// </summary>
        private object GetCaseFields(List<int> cases, string[] xpathList, string filter)
        {
            // Each case's process entity is reached by reading the PV-to-process related attribute
            // name as an xpath on the case's scope.
            var instances = cases.Select(idCase => CWorkflowManager.WfManager.getProcessInstance((PrireNor.Authentication.CCredential)Credential, idCase))
                .Select(@case => GetBaseEntityInstanceForCase(@case).getXPath(@case.ProcessDefinition.GetPVToProcessRelatedAttributeName()))
                .Select(entity => GetEntityInstance((IBaseEntity)entity, xpathList, filter))
                .Where(data => data != null);
            return instances;
        }

        /// <summary>
        /// A case with no current work items uses its case scope; otherwise the scope of the first
        /// current work item is used.
        /// </summary>
        private IXPathable GetBaseEntityInstanceForCase(CProcess @case)
        {
            ArrayList currentWorkItems = @case.CurrentWorkItems;
            if (currentWorkItems.Count == 0)
            {
                return @case.caseScope;

            }
            return ((CWorkItem)currentWorkItems[0]).Scope;
        }

        /// <summary>
        /// Gives the font of the first icon stored under the entity, or an empty string when it has
        /// none.
        /// </summary>
        private string GetEntityIcon(Guid entityId)
        {
            List<Icon> icons = _metadataManager.GetByParentId<Icon>(entityId);
            return icons != null && icons.Count > 0 ? icons[0].Font : "";

        }

        #endregion Private methods

        #endregion Methods
    }
}
