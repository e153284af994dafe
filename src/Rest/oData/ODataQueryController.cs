/*
 * Exposes entity metadata and entity data as OData-style query routes. Metadata routes read cached
 * lists of entities, processes and process-entity relations, and describe each entity with its
 * attributes, the xpaths that can be reached from them, and the processes tied to it. Every data
 * route goes through GetEntityData, which rewrites the PrirenorId alias and rejects case-info
 * entities. It then runs either a plain entity query through the query facade or, when '@' process
 * fields are asked for on a process entity, a case query through the inbox service. Entity rows
 * are keyed by xpath, get id and PrirenorId from the surrogate key, and have their dates written
 * through CustomDateConverter; the trace callbacks write request, response and error text when the
 * trace level allows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Prirenor.Interfaces.MetadataManager;
using Prirenor.Interfaces.Templates;
using Prirenor.Interfaces.Templates.Model;
using Prirenor.Metadata;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Process.Catalog;
using PrireNor.Authentication;
using PrireNor.Authentication.Service;
using PrireNor.Cache;
using Prirenor.Metadata.Entities;
using Prirenor.oData.Controllers;
using Prirenor.oData.Core.Routing;
using PrireNor.Defs;
using PrireNor.EntityManager;
using PrireNor.BL.EntityTemplates;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.QueryEngine;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Interfaces.QueryEngine.Result;
using PrireNor.WFES.Query;
using PrireNor.WFES.Query.Facade;
using PrivaTo.Rest.oData.Metadata;
using PrivaTo.Rest.oData.Utils;
using PrivaTo.Rest.oData.Utils.Filters;
using PrivaTo.Rest.oData.Utils.QueryEntity;
using PrivaTo.Rest.oData.ValueObjects;
using Prirenor.Trace;
using PrireNor.Defs.Authentication.OAuth2.Model;
using PrireNor.Defs.QueryEngine;
using PrireNor.Defs.WFES;
using PrivaTo.Rest.oData.Trace;
using PrireNor.Defs.Traces;
using Newtonsoft.Json.Linq;

// ReSharper disable once CheckNamespace
namespace PrivaTo.Rest.oData
{
    /// <summary>
    /// Callers need the OAuth2 ReadOData scope to reach any route of this controller.
    /// </summary>
    [OAuth2ScopeAttribute(OAuth2Scope.ReadOData)]
    [AllowOAuth2]
    [RoutePrefix("odata/query")]
    public class ODataQueryController : oDataController
    {
        //create this strategy so it retrieves the object adecuatly according to the deployment
        private readonly ITraceStrategy<ODataTraceProperties> _traceStrategy = 
            TraceStrategyBuilder.GetStrategy<ODataCloudTraceStrategy,ODataOnPremiseTraceStrategy, ODataTraceProperties>();

        private readonly IQueryFacade _queryFacade;
        private readonly Utils.Filters.IFilterTransformerToJson _filterTransformer;
        private readonly IFilterTransformerToSQL _filterSQL;
        private readonly IWorkflowServices _workflow;
        private readonly IEntityHelper _entityHelper;
        private readonly IEntitiesService _entitiesService;
        private readonly IInboxServices _inboxService;
        private readonly IAuthenticationService _authentication;
        private readonly IMetadataManager _metadataManager;
        private readonly IJsonServices _jsonServices;
        private readonly IQueryDefinitionBuilder _queryDefinitionBuilder;
        private readonly IDateForQueryEngineUtil _dateForQueryEngineUtil;
        private readonly IFilesImagesHandler _filesImagesHandler;
        private readonly IFilterInboxToQueryDefinition _filterInboxToQueryDefinition;
        private readonly ITemplates _templates;

        protected override string MetadataDescriptor => MetadataResources.query;

        /// <summary>
        /// Each read loads the credential again from the current HttpContext; nothing is kept
        /// between reads, so every query method that reads it gets a fresh lookup.
        /// </summary>
        protected ICredential Credential
        {
            get
            {
                var authUser = _authentication.LoadCredential(HttpContext.Current);
                if (authUser == null)
                {
                    // A missing credential becomes an HTTP 401 instead of reaching the query
                    // services with a null caller.
                    throw new HttpException((int)HttpStatusCode.Unauthorized, "Authentication error");
                }

                return authUser;
            }
        }

        /// <summary>
        /// Fixed process-level fields offered under the pseudo-attribute built in BuildAttribs.
        /// Their '@' prefix is what GetEntityData looks for when it decides to run a process case
        /// query instead of a plain entity query.
        /// </summary>
        private readonly string[] xpathsProcessEntity = new[] {"@ProcessId","@CaseRadNumber", "@CaseNumber", "@CreationDate",
                "@EstimatedSolutionDate", "@SolutionDate", "@ProcessName","@Closed","@WorkItems" };

        public ODataQueryController(IQueryFacade queryFacade, Utils.Filters.IFilterTransformerToJson filterTransformer,
            IFilterTransformerToSQL filterSQL, IWorkflowServices workflow,
            IEntitiesService entitiesService, IInboxServices inboxService, IEntityHelper entityHelper,
            IAuthenticationService auth, IMetadataManager metadataManager, IJsonServices jsons,
            IQueryDefinitionBuilder queryDefinitionBuilder, IDateForQueryEngineUtil dateForQueryEngine,
            IFilesImagesHandler filesImagesHandler, IFilterInboxToQueryDefinition filterInboxToQueryDefinition, ITemplates templates )
        {
            _queryFacade = queryFacade;
            _filterTransformer = filterTransformer;
            _filterSQL = filterSQL;
            _workflow = workflow;
            _entitiesService = entitiesService;
            _inboxService = inboxService;
            _entityHelper = entityHelper;
            _authentication = auth;
            _metadataManager = metadataManager;
            _jsonServices = jsons;
            _queryDefinitionBuilder = queryDefinitionBuilder;
            _dateForQueryEngineUtil = dateForQueryEngine;
            _filesImagesHandler = filesImagesHandler;
            _filterInboxToQueryDefinition = filterInboxToQueryDefinition;
            _templates = templates;
        }

        #region Get Entities
        /// <summary>
        /// Get cases entitites
        /// </summary>
        /// <returns>Entities of cases</returns>
        [oDataRouteAttribute("entity")]
        internal JToken GetEntities()
        {
            // Lists every master entity with its attributes and related processes. The entity,
            // relation and process lists come from the global cache, or are loaded on a miss.
            var masterEntities = new JArray();
            var Entities = GetMasterEntities();
            // Each relation's Content is JSON; it is parsed once here so the per-entity loop below
            // only compares tokens. ParentId is the id of the process that owns the relation.
            var processEntities = GetProcessEntitiesRelationList().Select(relation => new { processId = relation.ParentId, content = JObject.Parse(relation.Content) }).ToList();
            var processes = GetListProcesses();

            foreach (var ent in Entities)
            {
                // A relation belongs to this entity when its entity.baref.ref token, as text,
                // equals the entity id in its Guid string form. The comparison is case-sensitive
                // string equality.
                var filteredPROcesses = processEntities.FindAll(p => p.content.SelectToken("entity.baref.ref").ToString() == ent.Id.Value.ToString());

                // isProcessEntity is true when at least one relation matched. relatedProcesses
                // pairs each matching process id with the display name of the process that has
                // that id. The attributes are built with the same process flag, so only process
                // entities get the extra process-field attribute.
                masterEntities.Add(JObject.FromObject(new
                {
                    entityId = ent.Id.Value,
                    entityName = ent.CatalogName,
                    entity_type = ent.EntityType.ToString(),
                    isProcessEntity = filteredPROcesses.Count > 0 ? true : false,
                    relatedProcesses = filteredPROcesses.Select(p => new KeyValuePair<Guid?, string>(p.processId, processes.Find(pr => pr.Id == p.processId).DisplayName)),
                    attributes = this.BuildAttribs(ent.Id.Value, filteredPROcesses.Count > 0 ? true : false, ent.CatalogName)
                }));
            }

            return masterEntities;
        }

        /// <summary>
        /// Method to Query a specific entity
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        [oDataRouteAttribute("entity({entityId})")]
        internal JToken GetEntity(Guid entityId)
        {
            // Single-entity form of GetEntities. Metadata comes through GetEntityMetadata, so a
            // case-info entity is rejected before any relation is read; the result has no
            // entity_type field.
            var Entitie = GetEntityMetadata(entityId);
            var processEntities = GetProcessEntitiesRelationList().Select(relation => new { processId = relation.ParentId, content = JObject.Parse(relation.Content) }).ToList();
            var processes = GetListProcesses();
            var filteredPROcesses = processEntities.FindAll(p => p.content.SelectToken("entity.baref.ref").ToString() == Entitie.Id.Value.ToString());


            return JObject.FromObject(new
            {
                entityId = Entitie.Id.Value,
                entityName = Entitie.CatalogName,
                isProcessEntity = filteredPROcesses.Count > 0 ? true : false,
                relatedProcesses = filteredPROcesses.Select(p => new KeyValuePair<Guid?, string>(p.processId, processes.Find(pr => pr.Id == p.processId).DisplayName)),
                attributes = this.BuildAttribs(Entitie.Id.Value, filteredPROcesses.Count > 0 ? true : false, Entitie.CatalogName)
            });
        }
        #endregion

        #region Execute Entity Query

        [oDataRouteAttribute("entity({entityId})/executeQuery(parameters={parameters})")]
        internal JToken GetEntity(Guid entityId, JToken parameters, [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$skip")] int skip = 0,
                [oDataQueryOption("$top")] int top = 10000, [oDataQueryOption("$filter")] string filter = "")
        {
            // Resolves the entity guid to its catalog name, then takes the same query path as
            // ExecuteEntityQuery.
            var Entitie = GetEntityMetadata(entityId);
            return GetEntityData(parameters, out count, out letTheFrameworkDoTheJob, skip, top, filter, Entitie.CatalogName);
        }

        #region Get Enity

        [oDataRouteAttribute("entity({entityId})/entityInstance")]
        internal JToken GetEntityInstace(Guid entityId)
        {
            // No parameters and no filter, so this returns every row of the entity up to the
            // 10000-row page; the count and framework flag set by the call are not passed on.
            var count = 1;
            var Entitie = GetEntityMetadata(entityId);
            var letTheFrameworkDoTheJob = false;
            return GetEntityData(parameters: null, count: out count, letTheFrameworkDoTheJob: out letTheFrameworkDoTheJob, skip: 0, top: 10000, filter: "", entityName: Entitie.CatalogName);
            
        }

        [oDataRouteAttribute("entity({entityId})/entityInstance({entityInstanceGuid})")]
        internal JToken GetEntityInstace(Guid entityId, Guid entityInstanceGuid)
        {
            var count = 1;
            var Entitie = GetEntityMetadata(entityId);
            // The instance guid is turned into the numeric surrogate id used in the filter below;
            // both null and -1 mean there is no such instance.
            var entityInstanceId = _entityHelper.GetIdByGuid(entityId, entityInstanceGuid);
            if (entityInstanceId == null || entityInstanceId == -1)
            {
                throw new HttpException((int)HttpStatusCode.NotFound, "Entity instance not found");
            }
            var letTheFrameworkDoTheJob = false;
            // Filters on the entity's real surrogate key column directly, so the PrirenorId
            // rewrite in GetEntityData has nothing to replace.
            var filter = entityInstanceId != null ? $"{Entitie.SurrogateKey} eq {entityInstanceId}" : string.Empty;
            // When the guid maps to no id, a not-found error is raised before querying. When the
            // query returns no rows, indexing [0] throws.
            return GetEntityData(parameters: null, count: out count, letTheFrameworkDoTheJob: out letTheFrameworkDoTheJob, skip: 0, top: 10000, filter: filter, entityName: Entitie.CatalogName)[0];
            
        }

        #endregion

        [oDataRouteAttribute("executeEntityQuery(parameters={parameters})")]
        internal JToken ExecuteEntityQuery(JToken parameters, [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$skip")] int skip = 0,
                [oDataQueryOption("$top")] int top = 10000, [oDataQueryOption("$filter")] string filter = "")
        {
            // The "entity" parameter is a catalog name, not a guid, and is passed unchanged to
            // GetEntityData.
            var entityName = parameters["entity"].ToString();
            return GetEntityData(parameters, out count, out letTheFrameworkDoTheJob, skip, top, filter, entityName);
        }

        private JToken GetEntityData(JToken parameters, out int count, out bool letTheFrameworkDoTheJob, int skip, int top, string filter, string entityName)
        {

            //Get the properties of the process
            var processId = parameters?["processId"] != null ? Guid.Parse(parameters["processId"].ToString()) : Guid.Empty;
            // parameters may be null, as from the entityInstance routes; every read goes through
            // ?. so the defaults are then an empty process id, no xpaths and no process filter.
            var xpaths = parameters?["xpaths"] != null ? parameters.Value<JArray>("xpaths") : new JArray();
            var filterProcess = parameters?["processFilter"] != null ? parameters.Value<JArray>("processFilter") : new JArray();


            // The entity is looked up by catalog name in the entity manager, not through the
            // metadata cache used by the guid routes.
            var entity = CEntityManager.GetEntity(entityName);

            // The client filters on the alias PrirenorId; it is rewritten to the entity's real
            // surrogate key column before anything else reads the filter. This is a plain text
            // replace, so every occurrence of PrirenorId in the filter text is swapped, including
            // inside literal values.
            filter = filter.Replace("PrirenorId", entity.SurrogateKey);

            letTheFrameworkDoTheJob = false;
            // The case-info check runs on every data query, including the ExecuteEntityQuery
            // route, which bypasses GetEntityMetadata.
            this.ValidateEntityCaseInfoType(entity.Type);

            // Only the first relation that points at this entity is kept; its process is used when
            // the caller gives no processId.
            var processRelated = GetProcessEntitiesRelationList().FirstOrDefault(relation => this.GetProcessRelated(relation, entity.GuidEnt.ToString()));

            var isProcessEntity = processRelated != null;


            // Any xpath with an '@' anywhere in it counts as a process field. For example
            // [{"xpath":"Name"}] is false, and [{"xpath":"@CaseNumber"}] is true.
            bool containsProcessXpaths = xpaths.Where(x => x["xpath"].ToString().IndexOf("@") != -1).Count() >0 ? true : false;

            // Asking for process fields on an entity that no process is tied to fails here, before
            // any query runs.
            if (containsProcessXpaths && !isProcessEntity)
            {
                throw new System.Exception("Process xpaths are allowed only for process entities");
            }

            // Same as "not both a process entity and process xpaths": a business entity, or a
            // process entity queried only for its own attributes, takes the plain entity query.
            if (!isProcessEntity || isProcessEntity && !containsProcessXpaths)
            {
                return QueryBusinessDataEntity(entity, xpaths, filter, skip, top, out count);
            }
            else
            {
                // With no processId given, the process from the first matching relation is used.
                if (processId == Guid.Empty)
                {
                    processId = processRelated.ParentId.Value;
                }
                return QueryProcessDataEntity(entity, processId, xpaths, filterProcess, filter, skip, top, out count, out letTheFrameworkDoTheJob);
            }

        }

        

        private bool GetProcessRelated(ProcessEntityRelation relation, string entityGuid)
        {
            // Parses the relation's JSON on every call and matches its entity.baref.ref token
            // against the entity guid string passed in.
            var jobj = (JToken)JObject.Parse(relation.Content);
            return jobj.SelectToken("entity.baref.ref").ToString() == entityGuid;
        }

        private int GetCount(int totalRecords)
        {
            // Lower-casing the URI makes the check case-insensitive. Any $search or $filter in it
            // gives -1 instead of the total, so a filtered request gets no total count.
            string fullUri = Request.RequestUri.AbsoluteUri.ToLower();
            if (fullUri.Contains("$search") || fullUri.Contains("$filter"))
            {
                return -1;
            }

            return totalRecords;
        }

        /// <summary>
        /// Get the list of processes from cache
        /// </summary>
        /// <returns>List of processes from cache/database</returns>
        private List<ProcessClassCatalog> GetListProcesses()
        {
            // Reads the process list from the global cache under key PROCSCLASS and "*"; on a miss
            // it loads all processes and stores them. The cast assumes the cached object is that
            // list.
            var listProcesses = CCacheManager.GlobalCache.GetData("PROCSCLASS", "*");
            if (listProcesses == null)
            {
                listProcesses = _metadataManager.GetAll<ProcessClassCatalog>(LoadType.Full);
                CCacheManager.GlobalCache.Add("PROCSCLASS", "*", listProcesses);
            }

            return (List<ProcessClassCatalog>)listProcesses;
        }

        /// <summary>
        /// Get all the process entity relationship
        /// </summary>
        /// <returns>process entity relationship from cache/database</returns>
        private List<ProcessEntityRelation> GetProcessEntitiesRelationList()
        {
            // Same read-through cache pattern as GetListProcesses, under key PER, for
            // process-entity relations.
            var relationsProcessEntity = CCacheManager.GlobalCache.GetData("PER", "*");
            if (relationsProcessEntity == null)
            {
                relationsProcessEntity = _metadataManager.GetAll<ProcessEntityRelation>(LoadType.Full);
                CCacheManager.GlobalCache.Add("PER", "*", relationsProcessEntity);
            }

            return (List<ProcessEntityRelation>)relationsProcessEntity;
        }

        /// <summary>
        /// Get all the entities
        /// </summary>
        /// <returns>list of entities from cache/database</returns>
        private List<Entity> GetMasterEntities()
        {
            // Same read-through cache pattern, under key MTEL, for all entities.
            var Entities = CCacheManager.GlobalCache.GetData("MTEL", "*");
            if (Entities == null)
            {
                Entities = _metadataManager.GetAll<Entity>(LoadType.Full);
                CCacheManager.GlobalCache.Add("MTEL", "*", Entities);
            }

            return (List<Entity>)Entities;
        }

        /// <summary>
        /// Get the metada of a specific entity
        /// </summary>
        /// <param name="guidEntity">whole entity guid</param>
        /// <returns>a specific entity information</returns>
        private Entity GetEntityMetadata(Guid guidEntity)
        {
            // Cached per entity guid under key ME. The case-info check runs before Add, so a
            // case-info entity is never cached and throws on every request; a cached entry has
            // already passed the check.
            var Entitie = CCacheManager.GlobalCache.GetData("ME", guidEntity.ToString());
            if (Entitie == null)
            {
                Entitie = _metadataManager.GetById<Entity>(guidEntity, LoadType.Full);
                this.ValidateEntityCaseInfoType(((Entity)Entitie).EntityType);
                CCacheManager.GlobalCache.Add("ME", guidEntity.ToString(), Entitie);
            }

            return (Entity)Entitie;
        }

        private void ValidateEntityCaseInfoType(object entityType)
        {
            Prirenor.Metadata.Entities.Enum.EntityType entityTypeEnum;
            Prirenor.Interfaces.Entities.EntityType entityTypeInterface;
            var invalidEntity = false;

            // The type's string form is tried against two EntityType enums; if either parses to
            // CaseInfo the entity is refused. A value that parses in neither enum passes.
            if (Enum.TryParse(entityType.ToString(), out entityTypeEnum) && entityTypeEnum == Prirenor.Metadata.Entities.Enum.EntityType.CaseInfo)
            {
                invalidEntity = true;
            }
            if (Enum.TryParse(entityType.ToString(), out entityTypeInterface) && entityTypeInterface == Prirenor.Interfaces.Entities.EntityType.CaseInfo)
            {
                invalidEntity = true;
            }
            
            if (invalidEntity)
            {
                throw new UnauthorizedAccessException("Current restrictions don't allow displaying information related to this entity type");
            }
        }

        private JArray BuildAttribs(Guid idEntity, bool isProcessEntity, string entityName)
        {

            // Returns one JSON entry per attribute with the xpaths a client may request.
            // Attributes that end up with no xpath after the template filter are left out.
            var attributes = new JArray();
            var entity = CEntityManager.GetEntity(idEntity);
            // The OData template for this entity decides which xpaths are exposed; when it is the
            // default template, every attribute and one level of related attributes is listed.
            var lstTemplateXPath = _templates.GetProcessEntityOnlyOdataTemplateXPaths(idEntity);
            foreach (string keyAtr in entity.Attributes.Keys)
            {
                CAttribute atr = entity.Attributes[keyAtr];
                var arrXpaths = new List<dynamic>();

                // Collects the attribute itself and, for a relation, each attribute of the related
                // entity one level down, prefixed with the attribute name.
                BuildXpaths(atr, string.Empty, true, ref arrXpaths, lstTemplateXPath);
                if (arrXpaths.Count > 0)
                {
                    var existAttributeName = lstTemplateXPath.TemplateXPaths.Select(xpath => xpath.XPath).Contains(atr.Name);

                    // With a custom template, a relation attribute whose own name is not in the
                    // template but that kept some child xpaths still gets its bare name listed
                    // first, so the parent can be requested alongside its children.
                    if(!lstTemplateXPath.IsDefaultTemplate && atr.RelatedEntity != null && !existAttributeName)
                    {
                        arrXpaths.Insert(0, JObject.FromObject(new
                        {
                            name = atr.Name
                        }));
                    }

                    attributes.Add(
                        JObject.FromObject(new
                        {
                            id = atr.Id,
                            name = atr.Name,
                            xpaths = arrXpaths
                        })
                    );
                }
            }

            // Process entities get one more entry with id -1 and the fixed '@' process fields,
            // which GetEntityData later routes to the case query.
            if (isProcessEntity)
            {
                attributes.Add(
                        JObject.FromObject(new
                        {
                            id = -1,
                            name = "ProcessEntityXpaths",
                            xpaths = xpathsProcessEntity.Select(x => new { name = x })
                        })
                    );
            }

            return attributes;

        }
        
        private void BuildXpaths(CAttribute atr, string entityName, bool nextLevel, ref List<dynamic> arrXpaths, ProcessEntityTemplateXPath lstTemplateXPath)
        {

            // Builds the dotted name from the prefix. For example, attribute Customer related to
            // an entity with Name and City yields Customer, Customer.Name and Customer.City under
            // the default template.
            var atrName = string.IsNullOrEmpty(entityName) ? atr.Name : entityName + "." + atr.Name;
            if (!lstTemplateXPath.IsDefaultTemplate)
            {
                AddXpathIfIsContainedInOdataTemplate(atr, arrXpaths, lstTemplateXPath, atrName);
            }
            else
            {
                arrXpaths.Add(JObject.FromObject(new
                {
                    name = atrName
                })

                );
            }

            // nextLevel is true only on the top-level call and false in the recursion, so
            // expansion stops at one related level and nested relations are listed by name only.
            if (atr.RelatedEntity != null && nextLevel)
            {
                foreach (string keyAtr in atr.RelatedEntity.Attributes.Keys)
                {
                    CAttribute atrChild = atr.RelatedEntity.Attributes[keyAtr];
                    // entityName is empty on the first call, so children are prefixed with just
                    // the parent attribute name.
                    BuildXpaths(atrChild, entityName != string.Empty ? entityName + "." + atr.Name : atr.Name, false, ref arrXpaths, lstTemplateXPath);
                }
            }
        }

        private static void AddXpathIfIsContainedInOdataTemplate(CAttribute atr, List<dynamic> arrXpaths, ProcessEntityTemplateXPath lstTemplateXPath, string atrName)
        {
            // Adds the xpath only when the template lists that exact dotted name; matching is
            // exact and case-sensitive.
            if (lstTemplateXPath.TemplateXPaths.Select(xpath => xpath.XPath).Contains(atrName))
            {
                arrXpaths.Add(
                    JObject.FromObject(new
                    {
                        name = atrName
                    })
                );
            }
        }

        private JArray QueryProcessDataEntity(CEntity entity, Guid? processId, JArray xpaths, JArray filterProcess, string filter, int skip, int top, out int count, out bool letTheFrameworkDoTheJob)
        {
            // Runs a case query limited to one process's workflow and returns the requested xpaths
            // for each case's entity data. The framework flag stays false unless the filter
            // builder sets it.
            letTheFrameworkDoTheJob = false;

            //Get the Process information
            var processDefinition = _workflow.GetProcessDefinition(processId.Value);

            // An unknown processId, given or taken from the relation, stops the query here.
            if (processDefinition == null)
            {
                throw new System.Exception("No process found. Specify a valid processId");
            }

            QueryDefinition queryDefinition = new CaseQueryDefinition();

            if (!string.IsNullOrEmpty(filter))
            {
                var relatedAttribute = processDefinition.GetPVToProcessRelatedAttributeName();
                // An empty related-attribute name is turned into null before it reaches the query
                // builder.
                relatedAttribute = relatedAttribute != null && relatedAttribute.Equals("") ? null : relatedAttribute;
                // With an OData filter, the builder parses it together with paging into the query
                // definition, across all case states, and may report that the framework must apply
                // the query options itself.
                queryDefinition = _queryDefinitionBuilder.GetQueryDefinition(filter, "", skip, top, out letTheFrameworkDoTheJob,
                    caseState : "ALL", relatedPVToProcessEntityAttribName: relatedAttribute);
            }
            else
            {
                queryDefinition = new CaseQueryDefinition();
                // Without a filter, the case state comes from the processFilter entry whose field
                // is @Closed, with its value passed as is; when no such entry exists the state is
                // ALL.
                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.CaseState,
                    filterProcess == null
                        ? "ALL" 
                        : filterProcess.ToList().Find(x => x["field"].ToString() == "@Closed") == null ? "ALL" : filterProcess.ToList().Find(x => x["field"].ToString() == "@Closed")["value"]);
                ManageDateFiltersProcessDataEntity(queryDefinition, filterProcess);

                queryDefinition.Configuration.PageSize = top;
                // Integer division maps skip and top to a 1-based page: skip 20 and top 10 give
                // page 3, and skip 25 and top 10 also give page 3. A top of 0 throws
                // DivideByZeroException.
                queryDefinition.Configuration.Page = ((skip / top) + 1); ;
            }

            // Limits results to cases of this process's workflow class, on both branches above.
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.WorkflowId, processDefinition.WorkflowClassId);

            //To include inprocess, terminated and canceled cases in the report
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.OnlyForOData, "True");

            queryDefinition.Configuration.OnlyForOData = true;

            // Reads the credential once more; the inbox service fills count with the number of
            // matching cases.
            var dataBusiness = _inboxService.GetCasesODataReportBusinessData(Credential, queryDefinition, entity, xpaths, out count, true);

            // When the framework applies the query options, the total returned here would not
            // match what the caller sees, so -1 is reported instead.
            if (letTheFrameworkDoTheJob)
            {
                count = -1;
            }

            return dataBusiness;
        }

        private void ManageDateFiltersProcessDataEntity(QueryDefinition queryDefinition, JArray filterProcess)
        {
            if (filterProcess == null) return;
            // Only entries for @CreationDate, @EstimatedSolutionDate and @SolutionDate are handled
            // here; @Closed and other fields are skipped.
            foreach (var filterProcessItem in
                    filterProcess.ToList().FindAll(x => x["field"].ToString() == "@CreationDate"
                                                        || x["field"].ToString() == "@EstimatedSolutionDate"
                                                        || x["field"].ToString() == "@SolutionDate"))
            {
                // eq sets an exact date, ge the lower bound and le the upper bound of a range. For
                // example {"field":"@SolutionDate","operator":"ge","value":...} sets the
                // SolutionDate lower bound; any other operator throws.
                switch (filterProcessItem["operator"].ToString())
                {
                    case "eq":
                        queryDefinition.AddExactSearchParameter(GetInternalParamByFieldName(filterProcessItem["field"].ToString()),
                                                                _dateForQueryEngineUtil.GetDateForQueryEngine(filterProcessItem["value"].ToString()));
                        break;
                    case "ge":
                        queryDefinition.AddBetweenParameterFrom(GetInternalParamByFieldName(filterProcessItem["field"].ToString()),
                                                                _dateForQueryEngineUtil.GetDateForQueryEngine(filterProcessItem["value"].ToString()));
                        break;
                    case "le":
                        queryDefinition.AddBetweenParameterTo(GetInternalParamByFieldName(filterProcessItem["field"].ToString()),
                                                              _dateForQueryEngineUtil.GetDateForQueryEngine(filterProcessItem["value"].ToString()));
                        break;
                    default:
                        throw new System.Exception("Date operator not supported");
                }
            }
        }

        /// <summary>
        /// Map a property from Query->filter to a QueryEngine parameter to after send it to queryDefinition object
        /// </summary>
        /// <param name="fieldName">name of the property that should be consider in the query</param>
        /// <returns>the QueryEngine that maps the name received as paremeter</returns>
        private EQueryEngineInternalParam GetInternalParamByFieldName(string fieldName)
        {
            // @EstimatedSolutionDate maps to the PlannedAuxiliarSolutionDate parameter. Unknown
            // names throw instead of being ignored.
            switch (fieldName)
            {
                case "@CreationDate":
                    return EQueryEngineInternalParam.CreationDate;
                case "@EstimatedSolutionDate":
                    return EQueryEngineInternalParam.PlannedAuxiliarSolutionDate;
                case "@SolutionDate":
                    return EQueryEngineInternalParam.SolutionDate;
                case "@Closed":
                    return EQueryEngineInternalParam.CaseState;
                default:
                    throw new System.Exception("Field not supported");
            }
        }

        private JArray QueryBusinessDataEntity(CEntity entity, JArray xpaths, string filter, int skip, int top, out int count)
        {
           
            // Plain entity query, with no case or process involved.
            EntityQueryDefinition queryDefinition = new EntityQueryDefinition(entity.Id);
            // The OData filter, with PrirenorId already rewritten, is turned into SQL and used as
            // an extra WHERE clause.
            queryDefinition.AdditionalWhereClause = _filterSQL.Transform(filter);
            // The surrogate key is always requested so every row can be given its id and
            // PrirenorId.
            queryDefinition.AddOutputXPaths(entity.SurrogateKey);
            // With a custom template, requested xpaths it does not list are dropped without an
            // error; with the default template every requested xpath is output.
            var lstTemplateXPaths = _templates.GetProcessEntityOnlyOdataTemplateXPaths(entity.GuidEnt, false);
            foreach (var xpath in xpaths)
            {
                if (!lstTemplateXPaths.IsDefaultTemplate)
                {
                    if (lstTemplateXPaths.TemplateXPaths.Select(x => x.XPath).Contains(xpath["xpath"].ToString()))
                    {
                        queryDefinition.AddOutputXPaths(xpath["xpath"].ToString());
                    }
                    
                }
                else
                {
                    queryDefinition.AddOutputXPaths(xpath["xpath"].ToString());
                }
            }

            queryDefinition.Configuration.PageSize = top;
            // The division is done in floating point, so skip 25 and top 10 give page 3.5 rather
            // than 3; with top 0 the result is Infinity or NaN instead of an exception.
            queryDefinition.Configuration.Page = ((skip / (double)top) + 1);

            
            QueryResultsHandler queryResult = _queryFacade.ExecuteQuery(EQueryClass.Default, queryDefinition, Credential, CultureInformation.InvariantCulture());
            // The result handler is set to the same page before GetCurrentPageData reads it.
            queryResult.CurrentPageNumber = queryDefinition.Configuration.Page;

            var data = queryResult.GetCurrentPageData();
            // Count is the total reported by the query result, not the number of rows in this
            // page.
            count = queryResult.Count;

            var jsonRecordsArray = BuildJsonBodyResponse(data, queryResult.QueryColumns, entity);
            // The converter writes each DateTime in the serialized rows in its fixed format.
            var jsonSerializer = new Newtonsoft.Json.JsonSerializer();
            jsonSerializer.Converters.Add(new CustomDateConverter());

            return JArray.FromObject(jsonRecordsArray ,jsonSerializer);
        }

        /// <summary>
        /// Creates a JSON  object of every record of an excecuted query from entity
        /// </summary>
        /// <param name="data">The data of query</param>
        /// <param name="QueryColumns">Columns of Query to get the xpaths</param>
        /// 
        ///<returns>An json  object of a query</returns>
        private List<ExpandoObject> BuildJsonBodyResponse(List<List<object>> data, List<QueryColumnResultMetadata> QueryColumns, CEntity entity)
        {
            // Turns each result row into an object keyed by column xpath. Column i of QueryColumns
            // reads rowData[i + 1], so the first element of each row is never emitted.
            var jsonRecordsArray = new List<ExpandoObject>();

            foreach (var rowData in data)
            {
                long prirenorId = 0;

                // The variable is dynamic but holds the ExpandoObject, so the same object is
                // written through both row.id-style members and dictionary casts.
                dynamic row = new ExpandoObject() as IDictionary<string, Object>;
                for (int i = 0; i < QueryColumns.Count; i++)
                {
                    // Columns whose xpath contains ".guid" are left out of the output.
                    if (QueryColumns[i].Xpath.IndexOf(".guid") != -1)
                    {
                        continue;
                    }
                    if (QueryColumns[i].Xpath == entity.SurrogateKey)
                    {
                        // The surrogate key column is not output under its own name; it becomes
                        // PrirenorId plus id, the instance guid found through the entity helper.
                        prirenorId = Convert.ToInt64(rowData[i + 1]);

                        // The surrogate key may appear in more than one column; only the first one
                        // sets id and PrirenorId, so the key is looked up as a guid once per row.
                        bool containsKeyPrirenorId = ((IDictionary<string, object>)row).ContainsKey("PrirenorId");
                        if (!containsKeyPrirenorId)
                        {
                            var idGuid = _entityHelper.GetGuidById(entity.GuidEnt, prirenorId);
                            row.id = idGuid;
                            row.PrirenorId = prirenorId;
                        }
                        continue;
                    }

                    // Every other column is added under its xpath; a second column with the same
                    // xpath makes the dictionary Add throw ArgumentException.
                    var atrName = QueryColumns[i].Xpath;
                    var value = rowData[i + 1];
                    // This uses the PrirenorId set by an earlier surrogate-key column in the same
                    // row. When no key column has come before this one, it is still 0.
                    var fileDataList = _filesImagesHandler.GetValueFromXPath(entity, prirenorId, atrName);
                    // When the xpath holds files or images for this instance, the raw value is
                    // replaced by an array of objects with fileName and data.
                    if (fileDataList.Count > 0)
                    {
                        value = new JArray();
                        foreach (var fileData in fileDataList)
                        {
                            var fileName = new JProperty("fileName", fileData.FileName);
                            var file = new JProperty("data", fileData.FileData);
                            var objFileUpload = new JObject();
                            objFileUpload.Add(fileName);
                            objFileUpload.Add(file);
                            ((JArray)value).Add(objFileUpload);
                        }

                    }
                    
                    ((IDictionary<string, object>)row).Add(QueryColumns[i].Xpath, value);
                }

                jsonRecordsArray.Add(row);
            }
            
            return jsonRecordsArray;
        }

        /// <summary>
        /// Builds one flat JSON record from a DataRow, writing every value as a string.
        /// </summary>
        private JObject CreateJsonRecord(DataRow item, DataTable table, CEntity entity)
        {
            JObject jsonRecord = new JObject();
            foreach (DataColumn column in table.Columns)
            {
                string name = column.Caption;

                // The fixed column name and columns with an empty caption are left out.
                if (column.Caption == "COUNTBIZAGI" || column.Caption == "")
                    continue;

                // The surrogate key column is renamed "@prirenor.id" here, not PrirenorId as in
                // BuildJsonBodyResponse.
                if (column.Caption == entity.SurrogateKey)
                {
                    name = "@prirenor.id";
                }

                jsonRecord[name] = item[column.ColumnName].ToString();
            }

            return jsonRecord;
        }
        #endregion

        #region implement abstract trace
        /// <summary>
        /// Traces the endpoint, query string, body and response, titled with the URL; the text is
        /// built only when Info is enabled on the REST essentials trace.
        /// </summary>
        public override void CallBackResponse(string url, JObject querystring, JObject body, JToken data)
        {
            var traceProperties = new ODataTraceProperties
            {
                Title = url
            };

            if (TraceManager.GetTrace(PrireNorTraces.RestAPIEsssentials).IsLevelEnabled(TraceLevel.Info))
            {
                var separator = "#--------------------------------#";
                var trace = $"Endpoint: {url}\n QueryString: {querystring} \n Body: {body}\n{separator}\n Response: {data}";

                this._traceStrategy.Trace(traceProperties, trace);
            }


        }

        /// <summary>
        /// Writes an error-level trace that carries the message only.
        /// </summary>
        public override void CallBackError(string message, string status)
        {

            var traceProperties = new ODataTraceProperties
            {
                Title = "Error"
            };
            traceProperties.Level = TraceLevel.Error;


            if (TraceManager.GetTrace(PrireNorTraces.RestAPIEsssentials).IsLevelEnabled(TraceLevel.Error))
            {
                var trace = "Source: Query controller " + "\nMessage: " + message + " \n";


                _traceStrategy.Trace(traceProperties, trace);
            }
        }
        #endregion

        #region Auxiliar Classes
        /// <summary>
        /// converts dates to and from the format yyyy-MM-ddTHH:mm:ss.fffZ
        /// </summary>
        public class CustomDateConverter : Newtonsoft.Json.Converters.DateTimeConverterBase
        {
            /// <summary>
            /// Quoted parts are literal text, including the trailing Z.
            /// </summary>
            private static readonly string DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'";

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                DateTime dt;
                // When the text does not match the format exactly, TryParseExact leaves
                // DateTime.MinValue, and that value is returned rather than an error.
                DateTime.TryParseExact(reader.Value.ToString(), DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out dt);
                return dt;
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                // The Z is literal: the value is written as stored, with no conversion to UTC.
                writer.WriteValue(((DateTime)value).ToString(DateTimeFormat));
            }
        }
        #endregion
    }
}
