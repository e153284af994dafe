/*
 * Handles OData routes that run a process-entity action for a case and list running cases with
 * their work items. It also holds private helpers for those and related endpoints. The helpers
 * resolve work items, process entities, surrogate keys and navigation XPaths, and _jsons turns the
 * resolved entities, actions and related entities into JSON. Paging helpers decide when filtering
 * and paging are left to the OData framework, which is signalled by a count of -1. Operation-cache
 * helpers come in register/unregister pairs, and the two callback overrides trace responses and
 * errors when the ODATA trace level allows it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using PrireNor.Cache;
using PrireNor.EntityManager;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.WFES;
using PrivaTo.Rest.oData.Trace;
using Prirenor.BusinessEntities.Processes;
using Prirenor.Interfaces.Templates.Model;
using Prirenor.oData.Core.Routing;
using Prirenor.oData.Controllers;
using Prirenor.Trace;
using PrireNor.Defs.Traces;
using Prirenor.UtilCommon;
using PrireNor.Defs.QueryEngine;
using PrireNor.EntityManager.Util;
using PrireNor.PAL;
using PrireNor.PAL.Util;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData
{
    public partial class ODataDataController : oDataController
    {
        #region Routes

        /// <summary>
        /// Resolves the case's process entity and entity-manager id through the inbox service,
        /// fetches the requested action for them, and creates a case from that action with the
        /// caller's parameters. The response is the new instance's Id.
        /// </summary>
        [oDataRoute("cases({caseId})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteActionForProcessEntityGivenCaseId(long caseId, Guid actionId, JToken parameters)
        {
            var processEntityId = Guid.Empty;
            long emId;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processEntityId,
                                                                   out emId);

            // The out call overwrites the initial value, so Guid.Empty here means the case has no
            // process entity and the request ends in the exception below.
            if (processEntityId != Guid.Empty)
            {
                // A null emId is passed as 0 here, but CreateCaseFromPrirenorAction below converts
                // emId directly.
                var action = _rubik.GetAction(processEntityId, (!UtilCommons.IsNull(emId) ? Convert.ToInt64(emId) : 0), actionId, Credential);
                var instance =_rubik.CreateCaseFromPrirenorAction(Credential, processEntityId, Convert.ToInt64(emId), action, parameters);
                return instance.Id;
            }
            throw new Exception("Process has no process entity with actions");
        }

        /// <summary>
        /// Builds a query definition from the OData $filter, $orderby, $skip and $top options,
        /// limited to cases in the "Running" state, and returns the pending cases with work items
        /// from the inbox service.
        /// </summary>
        [oDataRoute("casesWithWorkitems")]
        internal JToken GetCasesWithWorkItems(
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$top")] int top = 10,
            [oDataQueryOption("$skip")] int skip = 0,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$allUsers")] bool allUsers = false
            )
        {
            // The out parameter must be assigned before the builder call, which then overwrites it
            // with its own decision.
            letTheFrameworkDoTheJob = false;
            var queryDefinition = this._queryDefinitionBuilder.GetQueryDefinitionOld(filter, orderby, skip, top, out letTheFrameworkDoTheJob, null, null, "Running");
            if (allUsers)
            {
                // Adds the all-cases search flag, so the query is not limited by the default user
                // scope the flag switches off.
                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.OtSearchWithAllCases, true);
            }
            JArray result = _inboxService.GetPendingCasesWithWorkitems(Credential, queryDefinition, out count, true);

            // When the builder hands filtering and paging to the framework, -1 is reported as the
            // count instead of the service's total.
            if (letTheFrameworkDoTheJob)
                count = -1;

            return result;
        }

        /// <summary>
        /// Looks up one running case by id with the same service as the list route. The query is
        /// built directly rather than from OData options and is marked OnlyForOData.
        /// </summary>
        [oDataRoute("casesWithWorkitems({caseId})")]
        internal JToken GetCaseWithWorkItems(
            int caseId,
            [Prirenor.oData.Core.Routing.oDataQueryOption("$allUsers")] bool allUsers = false
            )
        {
            int actualPage = 0;
            var queryDefinition = new CaseQueryDefinition();
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.CaseID, Convert.ToInt32(caseId));
            queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.State, "Running");
            if (allUsers)
            {
                queryDefinition.AddExactSearchParameter(EQueryEngineInternalParam.OtSearchWithAllCases, true);
            }
            queryDefinition.Configuration.OnlyForOData = true;
            var caseWithWorkItems = this._inboxService.GetPendingCasesWithWorkitems(Credential, queryDefinition, out actualPage, true);
            // The first row is returned when the case matches; an empty JObject is returned when
            // no running case has that id.
            return caseWithWorkItems.Count > 0 ? caseWithWorkItems[0] : new JObject();
        }
        #endregion

        #region CCache

        /// <summary>
        /// Registers the operation cache and sets FlagSOA to 1 on the shared SOA logger.
        /// destroySOALogger undoes the cache part.
        /// </summary>
        private void initSOALogger()
        {
            CCacheManager.RegisterOperationCache();
            var logger = CSOALogger.getSOALogger();
            var error = logger.ErrorLogger;
            logger.FlagSOA = 1;
        }

        /// <summary>
        /// Unregisters the operation cache and removes the "SLOG" entries under keys "1" and "2".
        /// </summary>
        private void destroySOALogger()
        {
            CCacheManager.UnregisterOperationCache();
            CCacheManager.OperationCache.Remove("SLOG", "1");
            CCacheManager.OperationCache.Remove("SLOG", "2");
        }

        #endregion


        #region Helpers Methods

        /// <summary>
        /// Returns the task of an open work item together with the case as a CProcess. A work item
        /// counts as open unless Closed is exactly 1.
        /// </summary>
        private Tuple<Task, CProcess> GetTaskAndProcess(int caseId, long workItemId)
        {
            var wk = Prirenor.DataServices.DataContext.Processes.GetWorkItem(workItemId);
            if (wk != null && wk.Closed != 1)
            {
                var tsk = Prirenor.DataServices.DataContext.Processes.GetTask(wk.IdTask);
                // The case id is passed as a string filter, and only the first returned case is
                // used.
                var cases = _workflow.GetCases(string.Empty, Credential, Convert.ToString(caseId));
                if (cases.Count > 0)
                {
                    var process = (CProcess)cases[0];
                    return new Tuple<Task,CProcess>(tsk,process);
                }
                throw new Exception(string.Format("The provided caseId {0} is not valid. Please check if case exists", caseId));
            }
            // Also reached when the work item does not exist, since a null work item skips the
            // block above.
            throw new Exception(string.Format("The provided workItemId {0} is not available for this user.", workItemId));
        }

        /// <summary>
        /// This is a plain substring test on the raw query string, so "$filter" appearing anywhere
        /// in it counts. There is no request outside an HTTP call, and that case yields false.
        /// </summary>
        private bool QueryParamFilterIsIncluded()
        {
            if (Request != null)
                return Request.RequestUri.Query.Contains("$filter");
            return false;
        }

        /// <summary>
        /// Puts the out pair into the framework-handles-it state: flag true and count -1, the same
        /// convention the list route uses.
        /// </summary>
        private static void SetValuesForFrameworkToDoTheJob(out int count, out bool letTheFrameworkDoTheJob)
        {
            letTheFrameworkDoTheJob = true;
            count = -1;
        }

        /// <summary>
        /// "[]" means the query engine produced no search options, and the parameters come back
        /// unchanged. Otherwise the engine JSON replaces empty or null parameters. For non-empty
        /// parameters it is merged into the parameters array using JArray.Merge's default
        /// concatenation, so [a] with "[b]" gives [a, b].
        /// </summary>
        private JToken MergeSearchOptions(JToken parameters, string queryEngineJson)
        {
            if (queryEngineJson != "[]")
            {
                var jsonsearchOptions = JArray.Parse(queryEngineJson);
                var parametersArray = parameters as JArray;

                if (parameters != null && parameters.Count() > 0)
                {
                    parametersArray.Merge(jsonsearchOptions);
                    return parametersArray;
                }

                return jsonsearchOptions;
            }

            return parameters;
        }

        /// <summary>
        /// Applies the same condition as ValidateIfODataFrameworkShouldDoTheFilterAndpaging. When a
        /// filter exists that the query engine did not translate, it widens the fetch to the first
        /// 1000 records from page 1, overwriting the caller's values.
        /// </summary>
        private void ResetDefaultValuesIfQueryEngineIsNotHandlingTheFilter(string filters, string QueryEngineJson, ref int skip, ref int top, ref int actualPage)
        {
            if (filters != string.Empty && QueryEngineJson == "[]")
            {
                top = 1000;
                skip = 0;
                actualPage = 1;
            }
        }

        /// <summary>
        /// A null filter is not string.Empty, so it also yields true when the query engine JSON is
        /// "[]".
        /// </summary>
        private bool ValidateIfODataFrameworkShouldDoTheFilterAndpaging(string filters, string QueryEngineJson)
        {
            return (filters != string.Empty && QueryEngineJson == "[]");
        }

        /// <summary>
        /// Any "$search" in the lowercased absolute URI forces a count of -1. This method reads
        /// Request without a null check.
        /// </summary>
        private int GetCount(int totalRecords)
        {
            if (Request.RequestUri.AbsoluteUri.ToLower().Contains("$search"))
                return -1;
            return totalRecords;
        }

        /// <summary>
        /// Gives a 1-based page number by integer division. For example, top 10 and skip 25 give
        /// 25/10 = 2, plus 1, which is page 3. A top of 0 throws DivideByZeroException.
        /// </summary>
        private int GetActualPage(int top, int skip)
        {
            return (skip / top) + 1;
        }

        /// <summary>
        /// Leaves the out values as null and 0 when the process definition reports no process
        /// entity, meaning an id of 0 or less.
        /// </summary>
        private void GetProcessEntityAndSurrogateKeyValue(Guid processId, long caseId, out CEntityMD processEntityMD,
                                                          out object surrogateKeyValue)
        {
            processEntityMD = null;
            surrogateKeyValue = 0;
            var process = _workflow.GetProcessDefinition(processId);
            int mdProcessEntityId = process.GetProcessEntityId();
            if (mdProcessEntityId > 0)
            {
                processEntityMD = CEntityManagerMD.GetEntityMD(mdProcessEntityId);
                surrogateKeyValue = GetProcessEntitySurrogateKeyValue(caseId, process);
            }
        }

        /// <summary>
        /// Loads the instance of the process PV's entity whose key is caseId. It returns the value
        /// of the attribute named by the definition as the link to the process entity.
        /// </summary>
        private static object GetProcessEntitySurrogateKeyValue(long caseId, CProcessDefinition processDefinition)
        {
            int entityId = processDefinition.GetProcessPV().Value;
            string sourceAttributeName = processDefinition.GetPVToProcessRelatedAttributeName();
            CEntity entity = CEntityManager.GetEntity(entityId, caseId);
            return entity.Attributes[sourceAttributeName].Value;
        }

        /// <summary>
        /// Navigates from one instance of the left entity along the template XPath matching
        /// rightObjectId. It then serialises the reached entity's instances with that entity's own
        /// template XPaths, passing the left entity and its surrogate key as the link.
        /// </summary>
        private JArray GetNavigationEntityInstancesJson(Guid leftEntityGuid,
                                                        long leftEntitySurrogateKey, Guid rightObjectId)
        {
            CEntity entityToNavigateFrom = CEntityManager.GetEntity(leftEntityGuid);

            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(leftEntityGuid);
            string xPathToNavigateTo = GetNavigationXPath(entityToNavigateFrom, templateXPaths, rightObjectId);

            CEntity entityToNavigateTo = BACEntityManagerUtil.GetEMEntityXPath(entityToNavigateFrom, xPathToNavigateTo);

            var newTemplateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(entityToNavigateTo.GuidEnt);

            return _jsons.GetEntityInstancesDataJson(entityToNavigateTo, newTemplateXPaths, leftEntityGuid,
                                                     leftEntitySurrogateKey, xPathToNavigateTo);
        }
        

        /// <summary>
        /// Tries an exact match first: the template XPath whose generated guid equals
        /// rightObjectId.
        /// </summary>
        private string GetNavigationXPath(CEntity entity, ProcessEntityTemplateXPath templateXPaths, Guid rightObjectId)
        {
            CAttribute attribute;
            var templateXPathToGo =
                templateXPaths.TemplateXPaths.FirstOrDefault( tx => _navigations.GenerateGuidFromXPath(tx.XPath) == rightObjectId)?.XPath;

            if (templateXPathToGo != null)
                return templateXPathToGo;

            //try to search by name
            foreach (TemplateXPath tx in templateXPaths.TemplateXPaths)
            {
                // Takes the first segment of the XPath as the relation name, so "A.B" gives "A"
                // and "A" stays "A".
                string name = tx.XPath.Contains(".") ? tx.XPath.Substring(0, tx.XPath.IndexOf(".")) : tx.XPath;
                if (tx.ElementType == EElementType.Relation)
                {
                    // When the name is an attribute, only its guid decides, and the fact-table
                    // check is skipped for this template even if the guid differs.
                    if (entity.TryGetEMAttXPath(name, out attribute))
                    {
                        if (attribute.GuidAttrib != rightObjectId)
                            continue;
                        return tx.XPath;
                    }
                    //Not an attribute, try with fact-table
                    if (entity.GetEMFactXPath(name).GuidFact == rightObjectId)
                    {
                        return tx.XPath;
                    }
                }
            }

            // No match in either pass gives an empty XPath, which the caller then uses as is.
            return String.Empty;
        }

        /// <summary>
        /// Serialises one stored instance with the entity's OData template XPaths. When no instance
        /// has the surrogate key, null is passed as the base entity.
        /// </summary>
        private JToken GetEntityInstanceJson(Guid entityId, long entitySurrogateKey)
        {
            CEntity entity = CEntityManager.GetEntity(entityId);
            IBaseEntity baseEntity = null;
            List<IBaseEntity> baseEntityResList = GetBaseEntityRes(entityId, entitySurrogateKey);

            if (baseEntityResList.Count > 0)
            {
                baseEntity = baseEntityResList[0];
            }

            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(entityId);
            return _jsons.GetEntityInstanceDataJson(entity, templateXPaths, baseEntity, "");
        }

        /// <summary>
        /// Returns the entity's relations only, meaning template XPaths of element type Relation,
        /// as JSON. An empty guid gives an empty array with no lookups.
        /// </summary>
        private JToken GetEntityNavigations(Guid entityId)
        {
            if (entityId == Guid.Empty)
            {
                return new JArray();
            }
            CEntity entity = CEntityManager.GetEntity(entityId);

            IEnumerable<TemplateXPath> templateXpaths = _rubik.GetTemplateXPaths(entityId).Where(t => t.ElementType == EElementType.Relation);
            var json = _jsons.EntitiesToJson(entity, templateXpaths);
            return json;
        }

        private long GetIdByGuid(Guid guidEnt, Guid instanceGuid)
        {
            var idInstance = PrirenorIdUtil.GetIdByGuid(guidEnt, instanceGuid);
            // -1 from the id lookup means the instance guid is unknown for that entity, and it is
            // reported as HTTP 500 with the guid in the message.
            if (idInstance == -1)
                throw new HttpException(500, string.Format("Instance Id '{0}' is not valid", instanceGuid));

            return idInstance.Value;
        }

        /// <summary>
        /// Registers the operation cache and marks it with "odata"/"data" = 1. Pair it with
        /// UnRegisterODataOperationCache, which removes that marker.
        /// </summary>
        private void RegisterODataOperationCache()
        {
            CCacheManager.RegisterOperationCache();
            CCacheManager.OperationCache.Add("odata", "data", 1);
        }

        private void UnRegisterODataOperationCache()
        {
            CCacheManager.UnregisterOperationCache();
            CCacheManager.OperationCache.Remove("odata", "data");
        }

        #endregion

        #region Actions Endpoints

        /// <summary>
        /// Serialises the action together with the guids of the entities of every stakeholder
        /// associated with the current user.
        /// </summary>
        private JToken GetAction(Guid actionId)
        {
            var action = _rubik.GetActionByActionId(actionId);
            var allowedEntities = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.ActionToJson(action, allowedEntities);
        }

        #endregion

        #region Process Entities Endpoints

        /// <summary>
        /// Finds the entity the relation points to from the left entity's template XPaths and maps
        /// the instance guid to its surrogate key, which throws 500 when unknown. The target entity
        /// guid is exposed as the extra property "prirenor.entity".
        /// </summary>
        private JToken GetEntityData(
            Guid leftEntityId,
            Guid relationId,
            Guid instanceId,
            [oDataExtraProperties] 
            out Dictionary<string, object> properties)
        {
            var targetEntityGuid = Guid.Empty;
            CEntity leftEntity = CEntityManager.GetEntity(leftEntityId);
            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(leftEntityId);

            targetEntityGuid = _navigations.GetTargetEntityGuid(relationId, leftEntity, templateXPaths);

            var surrogateKey = GetIdByGuid(targetEntityGuid, instanceId);
            properties = new Dictionary<string, object> { { "prirenor.entity", targetEntityGuid } };

            return GetEntityInstanceJson(targetEntityGuid, surrogateKey);
        }

        /// <summary>
        /// Follows the encoded XPath ids from the initial entity to the entity owning instanceId.
        /// The instance JSON is built from that entity and key. The "prirenor.entity" property
        /// instead names the entity one further step along navigationObjectId.
        /// </summary>
        private JToken GetNavigationEntitiesData(Guid initEntityGuid, List<Guid> encodedXPathsIds, Guid instanceId, Guid navigationObjectId, out Dictionary<string, object> properties)
        {
            var targetEntityGuid = _navigations.GetTargetEntityFromPointingObjectId(initEntityGuid, encodedXPathsIds);
            var surrogateKey = GetIdByGuid(targetEntityGuid, instanceId);

            // 3. Get The target entity GUID
            var targetNavEntityGuid = _navigations.GetTargetEntityFromPointingObjectId(targetEntityGuid, new List<Guid> { navigationObjectId });
            properties = new Dictionary<string, object> { { "prirenor.entity", targetNavEntityGuid } };

            return GetNavigationEntityInstancesJson(targetEntityGuid, surrogateKey, navigationObjectId);
        }

        #endregion

        #region Forms Repositories endpoints

        /// <summary>
        /// The action's Reference is used as the form parent guid when collecting related entities.
        /// </summary>
        private JToken GetActionRelatedEntities(Guid actionId)
        {
            var action = _rubik.GetActionByActionId(actionId);

            return _jsons.RelatedEntitiesToJsonGivenFormParentGuid(action.Action.Reference);
        }

        private JToken GetRelatedEntity(Guid searchId, Guid actionId, Guid relatedEntityRenderId)
        {
            // First throws InvalidOperationException when no item matches. Matching compares the
            // "id" text with Guid.ToString(), which is the lowercase hyphenated form.
            return GetSearchActionRelatedEntities(searchId, actionId).Cast<JToken>().First(re => re["id"].ToString() == relatedEntityRenderId.ToString());
        }

        private JToken GetRelatedEntityValues(Guid actionId, Guid relatedEntityRenderId)
        {
            var action = _rubik.GetActionByActionId(actionId);
            return _jsons.RelatedEntityValuesToJsonGivenFormParentGuid(action.Action.Reference, relatedEntityRenderId);
        }

        private JToken GetRelatedEntityValue(Guid searchId, Guid actionId, Guid relatedEntityRenderId, Guid valueId)
        {
            // Same lookup as GetRelatedEntity but over the values of one related entity, again
            // throwing when no "id" matches.
            return GetSearchActionRelatedEntityValues(searchId, actionId, relatedEntityRenderId).Cast<JToken>().First(rev => rev["id"].ToString() == valueId.ToString());
        }

        private JToken GetActionStakeholder(Guid actionId)
        {
            var action = _rubik.GetActionByActionId(actionId);
            var allowedEntities = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.ActionToJson(action, allowedEntities);
        }

        #endregion

        #region Queries

        /// <summary>
        /// Scans the pending activities returned for the case, called with the arguments 0 and 100.
        /// It returns the ID of the first one whose LABEL equals eventName exactly, and throws when
        /// none does.
        /// </summary>
        private long ValidateIfEventExist(int caseId, string eventName)
        {
            var totalResults = 0;
            var activities = _inboxService.GetPendingActivities(Credential, 0, 100, caseId, out totalResults);

            foreach (var event1 in activities.ToList())
            {
                if (event1["LABEL"].ToString() == eventName)
                {
                    return (long)event1["ID"];
                }
            }
            throw new Exception("The event '" + eventName + "' doesn't exist in current activities");
        }

        /// <summary>
        /// Returns the first work item of the case whose task has the given name and whose Closed
        /// flag is 0. Unlike GetTaskAndProcess, any Closed value other than 0 is treated as closed
        /// here.
        /// </summary>
        private long GetWorkitemIdFromtskName(int caseId, string taskName)
        {
            foreach (Prirenor.BusinessEntities.Processes.WorkItem workitem in Prirenor.DataServices.DataContext.Processes.GetWorkItemsByWorkflowCase(caseId, true))
            {
                if (workitem.Task.Name == taskName)
                {
                    if (workitem.Closed == 0)
                    {
                        return workitem.Id;
                    }
                }
            }
            throw new Exception("The task '" + taskName + "' doesn't exist in current activities");
        }

        #endregion

        #region Events
        /// <summary>
        /// The trace message is built only when Info is enabled for the ODATA trace. It lists
        /// endpoint, query string, body and response with a separator line, and uses the URL as the
        /// title.
        /// </summary>
        public override void CallBackResponse(string url,JObject querystring, JObject body, JToken data)
        {
             if (TraceManager.GetTrace(PrireNorTraces.ODATA).IsLevelEnabled(TraceLevel.Info))
                {
                    string endline = "#--------------------------------#";
                    string message = $"Endpoint: {url}\n QueryString: {querystring} \n Body: {body}\n{endline}\n Response: {data}";
                    _traceStrategy.Trace(new  ODataTraceProperties{ Title = url} ,message);
                }
        }

        /// <summary>
        /// Writes an Error-level trace with the message, prefixed with the data controller as
        /// source, when Error is enabled for the ODATA trace.
        /// </summary>
        public override void CallBackError(string message, string status)
        {
            if (TraceManager.GetTrace(PrireNorTraces.ODATA).IsLevelEnabled(TraceLevel.Error))
                {
                    string exception = "Source: Data controller " + "\nMessage: " + message + " \n";
                    _traceStrategy.Trace(new ODataTraceProperties { Title = "Error" , Level = TraceLevel.Error  }, exception);
                }
        }

        #endregion

        // The stored instance of the entity with that surrogate key (none when it does not exist).
        private List<IBaseEntity> GetBaseEntityRes(Guid entityId, long entitySurrogateKey)
        {
            var entity = CEntityManager.GetEntity(entityId);
            var persistenceManager = PrireNor.EntityManager.Persistence.PersistenceManagerFactory.getDefaultPersistenceManager();
            // The filter is a text condition on the entity's surrogate key column, so column ID
            // and key 42 give "ID = 42". The results are cast to IBaseEntity.
            return persistenceManager.getEntities(entity.Name, entity.SurrogateKey + " = " + entitySurrogateKey, 0, true)
                .Cast<IBaseEntity>()
                .ToList();
        }
    }
}
