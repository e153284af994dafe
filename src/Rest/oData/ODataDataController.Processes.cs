/*
 * Serves oData routes for relevants, process definitions, their running cases, the pending work
 * items of a case, and navigations from a case's process entity, returning JSON tokens built from
 * the workflow, inbox, entity and navigation services. Collection routes either page the results
 * themselves and report a total count, or, when a query filter is present, hand filtering and
 * paging to the framework through SetValuesForFrameworkToDoTheJob. Most single-item routes call
 * the matching collection route and pick the first element whose "id" text equals the requested
 * id. Navigation routes find the entity bound to a case through the inbox service, then walk an
 * ordered list of relation guids with GetTargetEntityFromPointingObjectId to reach the entity at
 * the second or third level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using Prirenor.oData.Controllers;
using Prirenor.oData.Core.Routing;
using PrireNor.Authentication.Service;
using Prirenor.Metadata;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrivaTo.Rest.oData;
using PrireNor.Authentication.CustomAttributes;
using System.Reflection;
using PrireNor.Defs;
using PrireNor.Defs.EntityManager.Entities;
using PrireNor.Defs.QueryEngine;
using PrireNor.EntityManager;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.UI;
using Prirenor.Metadata.Entities;
using Prirenor.Metadata.Entities.Actions;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrivaTo.Rest.oData.Utils;

namespace PrivaTo.Rest.oData
{

    public partial class ODataDataController : oDataController
    {
        #region Relevant
        [oDataRoute("relevants({searchId})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetRelevantActionRelatedEntityValue(Guid searchId, Guid actionId, Guid relatedEntityRenderId, Guid valueId)
        {
            // Passes all four ids on unchanged, so the search id takes the place of the relevant
            // id in the shared lookup.
            return GetRelatedEntityValue(searchId, actionId, relatedEntityRenderId, valueId);
        }

        [oDataRoute("relevants({relevantId})/relatedEntities")]
        internal JToken GetRelevantRelatedEntities(Guid relevantId)
        {
            // The relevant's Process value is the form parent guid that its related entities are
            // looked up by.
            var relevant = _rubik.GetRelevant(Credential, relevantId);
            return _jsons.RelatedEntitiesToJsonGivenFormParentGuid(relevant.Process);
        }

        [oDataRoute("relevants({relevantId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetRelevantRelatedEntity(Guid relevantId, Guid relatedEntityRenderId)
        {
            // First throws InvalidOperationException when nothing matches. The match compares
            // text, and Guid.ToString() gives the lowercase hyphenated form, so an "id" stored in
            // any other text form does not match.
            return GetRelevantRelatedEntities(relevantId).First(re => ((JToken)re["id"]).ToString() == relatedEntityRenderId.ToString());
        }

        [oDataRoute("relevants({relevantId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetRelevantRelatedEntityValues(Guid relevantId, Guid relatedEntityRenderId)
        {
            var relevant = _rubik.GetRelevant(Credential, relevantId);
            return _jsons.RelatedEntityValuesToJsonGivenFormParentGuid(relevant.Process, relatedEntityRenderId);
        }

        [oDataRoute("relevants({relevantId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetRelevantRelatedEntityValue(Guid relevantId, Guid relatedEntityRenderId, Guid valueId)
        {
            // Same lookup as the related entity route, one level down. A value id that is not
            // present throws from First instead of returning null.
            return GetRelevantRelatedEntityValues(relevantId, relatedEntityRenderId).First(rev => ((JToken)rev["id"]).ToString() == valueId.ToString());
        }

        [oDataRoute("relevants({relevantId})/start(parameters={parameters})")]
        internal JToken StartRelevant(Guid relevantId, JToken parameters)
        {
            var relevant = _rubik.GetRelevant(Credential, relevantId);
            // The new case is created for the relevant's process with the caller's parameters.
            // Only its Id is returned, converted implicitly to a JToken.
            return _rubik.CreateCase(Credential, relevant.Process, parameters).Id;
        }
        #endregion

        #region Process

        [oDataRoute("processes")]
        internal JToken GetProcesses([oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 1000, [oDataQueryOption("$skip")] int skip = 0)
        {
            // Calls GetPagedProcesses without a credential, so the process list comes from
            // GetProcessByUser(null) rather than from a named user.
            var processes = GetPagedProcesses(out count, out letTheFrameworkDoTheJob, top, skip);
            return _jsons.ProcessesTreeCategoryToJson(processes);
        }

        [oDataRoute("processesByUser(parameters={parameters})")]
        internal JToken GetProcessesByUser(JToken parameters, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            // Both "domain" and "user" must be present. If either is missing, or LoadCredential
            // returns null, the method falls through and returns an empty array.
            if (parameters != null && parameters["domain"] != null && parameters["user"] != null)
            {
                var credential = _authentication.LoadCredential(parameters["domain"].ToString(), parameters["user"].ToString());
                if (credential != null)
                {
                    var processes = GetPagedProcesses(out count, out letTheFrameworkDoTheJob, top, skip, credential);
                    return _jsons.ProcessesTreeCategoryToJson(processes);
                }
            }

            // Sets count and the framework flag on the failure path as well, because both out
            // parameters must be assigned before returning.
            SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            return new JArray();
        }

        /// <summary>
        /// Pages the user's process list unless a filter is included. In that case the full list is
        /// returned so the framework can filter first and page afterwards; paging here first would
        /// drop matches. Example: with 250 processes, top 100 and skip 200, it returns 50 items and
        /// count 250.
        /// </summary>
        public IEnumerable<object> GetPagedProcesses(out int count, out bool letTheFrameworkDoTheJob, int top, int skip, ICredential credential = null)
        {
            // Assigned at the start so every path sets the out parameter. The filter path
            // overwrites it through SetValuesForFrameworkToDoTheJob.
            letTheFrameworkDoTheJob = false;
            var processes = _workflow.GetProcessByUser(credential);
            // Skip and Take are deferred, so this sequence is only enumerated when it is returned
            // on the no-filter path.
            var pagedProcesses = processes.Skip(skip).Take(top);
            if (!QueryParamFilterIsIncluded())
            {
                // The count is the total before paging, not the size of the returned page.
                count = processes.Count;
                return pagedProcesses;
            }

            SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            return processes;
        }

        [oDataRoute("processes({processId})")]
        internal JToken GetProcess(Guid processId)
        {
            // The result comes from the workflow process definition alone. No credential is passed
            // to this lookup.
            var process = _workflow.GetProcessDefinition(processId);
            return _jsons.ProcessToJson(process);
        }

        [oDataRoute("processes({processId})/relatedEntities")]
        internal JToken GetProcessStartFormRelatedEntities(Guid processId)
        {
            var processDefinition = _workflow.GetProcessDefinition(processId);
            // The start form is keyed by the definition's GuidWfClass, which acts as the form
            // parent guid here, just as Process does for relevants.
            return _jsons.RelatedEntitiesToJsonGivenFormParentGuid(processDefinition.GuidWfClass);
        }

        [oDataRoute("processes({processId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetProcessStartFormRelatedEntity(Guid processId, Guid relatedEntityRenderId)
        {
            // Throws from First when the render id is not among the start form's related entities.
            return GetProcessStartFormRelatedEntities(processId).First(re => ((JToken)re["id"]).ToString() == relatedEntityRenderId.ToString());
        }

        [oDataRoute("processes({processId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetProcessStartFormRelatedEntityValues(Guid processId, Guid relatedEntityRenderId)
        {
            var processDefinition = _workflow.GetProcessDefinition(processId);
            return _jsons.RelatedEntityValuesToJsonGivenFormParentGuid(processDefinition.GuidWfClass, relatedEntityRenderId);
        }

        [oDataRoute("processes({processId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetProcessStartFormRelatedEntityValue(Guid processId, Guid relatedEntityRenderId, Guid valueId)
        {
            // Reuses the values collection and matches on the "id" text. A missing value id throws
            // instead of returning null.
            return GetProcessStartFormRelatedEntityValues(processId, relatedEntityRenderId).First(rev => ((JToken)rev["id"]).ToString() == valueId.ToString());
        }

        [oDataRoute("processes({processId})/actions")]
        internal JToken GetProcessActions(Guid processId, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            // Resolves the entity metadata of the process's entity, whose Guid is then used to
            // list actions in context for the current credential.
            var entity = CEntityManagerMD.GetEntityMD(_workflow.GetProcessDefinition(processId).GetProcessEntityId());
            var actions = _rubik.GetEntityActionsInContext(new Guid(entity.Guid), Credential);
            if (!QueryParamFilterIsIncluded())
            {
                // Count is taken before Skip and Take. Example: 30 actions with top 10 and skip 20
                // give count 30 and the last 10 actions.
                count = actions.Count();
                actions = actions.Skip(skip).Take(top);
            }
            else
            {
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }

            // Collects the entity guids of the stakeholders linked to the current user, so
            // ActionsToJson can relate each action to them.
            var myStakeHolders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.ActionsToJson(actions, myStakeHolders);
        }

        [oDataRoute("processes({processId})/actions({actionId})")]
        internal JToken GetProcessAction(Guid processId, Guid actionId)
        {
            // processId plays no part here. The action is resolved by actionId alone.
            return GetActionStakeholder(actionId);
        }

        [oDataRoute("processes({processId})/cases")]
        internal JToken GetCases(Guid processId, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataExtraProperties] out Dictionary<string, object> properties,
            [oDataQueryOption("$filter")]  string filter = "", [oDataQueryOption("$skip")] int skip = 0, [oDataQueryOption("$top")] int top = 10, [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$allUsers")] bool allUsers = false)
        {
            var wfClass = _workflow.GetProcessDefinition(processId);
            // The entity guid is returned to the framework as the extra property "prirenor.entity"
            // alongside the cases.
            var entityGuid = _entityHelper.GetEntityGuidFromId(wfClass.GetProcessEntityId());

            properties = new Dictionary<string, object>()
            {
                {"prirenor.entity", entityGuid}
            };
            // Initialised for definite assignment. GetQueryDefinitionOld then overwrites it
            // through its out parameter.
            letTheFrameworkDoTheJob = false;

            //Defining the relatedAttribute
            var relatedAttribute = wfClass.GetPVToProcessRelatedAttributeName();
            // Treats an empty attribute name the same as null, so the query builder only ever
            // receives null for "no related attribute".
            relatedAttribute = relatedAttribute == null || relatedAttribute.Equals("") ? null : relatedAttribute;
            
            // Builds the query from the raw filter, orderby, skip and top, restricted to
            // "Running". The builder also decides whether the framework applies the query options.
            var query = _queryDefinitionBuilder.GetQueryDefinitionOld(filter, orderby, skip, top, out letTheFrameworkDoTheJob, null, null, "Running", relatedAttribute);
            
            // Limits the query to this process's workflow class. ShowAllCases is added only on
            // request, widening the results beyond the current user's cases.
            query.AddExactSearchParameter(EQueryEngineInternalParam.IdWfClass, wfClass.WorkflowClassId);
            if (allUsers)
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.ShowAllCases, true);
            }

            var cases = _inboxService.GetPendingCases(Credential, query, out count, true);

            if (letTheFrameworkDoTheJob)
            {
                // When the framework does the paging, -1 replaces the count returned by
                // GetPendingCases.
                count = -1;
            }

            return cases;
        }

        [oDataRoute("processes({processId})/cases({caseId})")]
        internal JToken GetCase(Guid processId, long caseId, [oDataExtraProperties] out Dictionary<string, object> properties, [oDataQueryOption("$allUsers")] bool allUsers = false)
        {
            // Both locals are only placeholders for out parameters. GetQueryDefinitionOld and
            // GetPendingCases overwrite them.
            int count = 1;
            var letTheFrameworkDoTheJob = false;
            var wfClass = _workflow.GetProcessDefinition(processId);
            var entityGuid = _entityHelper.GetEntityGuidFromId(wfClass.GetProcessEntityId());

            properties = new Dictionary<string, object>()
            {
                {"prirenor.entity", entityGuid}
            };

            //Defining the relatedAttribute
            var relatedAttribute = wfClass.GetPVToProcessRelatedAttributeName();
            relatedAttribute = relatedAttribute == null || relatedAttribute.Equals("") ? null : relatedAttribute;

            // Uses no filter or order, skip 0 and top 10. The case itself is selected by its
            // Radnumber below.
            var query = _queryDefinitionBuilder.GetQueryDefinitionOld("", "", 0, 10, out letTheFrameworkDoTheJob, null, null, "Running", relatedAttribute);
            query.AddExactSearchParameter(EQueryEngineInternalParam.Radnumber, caseId);

            if (allUsers)
            {
                query.AddExactSearchParameter(EQueryEngineInternalParam.ShowAllCases, true);
            }

            var cases = _inboxService.GetPendingCases(Credential, query, out count, true);
            // Returns the first case found, or an empty object when the case is not visible.
            // Unlike the First-based routes, this path does not throw.
            return cases.Count > 0 ? cases[0] : new JObject();
        }

        [oDataRoute("processes({processId})/cases({caseId})/workitems")]
        internal JToken GetPendingActivities(Guid processId, int caseId, [oDataTotalCount] out int count, [oDataQueryOption("$top")] int top = 10, [oDataQueryOption("$skip")] int skip = 0)
        {
            // processId does not take part. Work items are paged by skip and top for caseId under
            // the current credential.
            return _inboxService.GetPendingActivities(Credential, skip, top, caseId, out count);
        }

        [oDataRoute("processes({processId})/cases({caseId})/workitems({workItemId})")]
        internal JToken GetPendingActivity(Guid processId, int caseId, long workItemId)
        {
            int count = -1;
            // Only work items 0 to 99 of the case are searched. A work item outside that window,
            // or one the user cannot see, ends in the exception below.
            var workItem = _inboxService.GetPendingActivities(Credential, 0, 100, caseId, out count).FirstOrDefault(t => ((JToken)t["id"]).ToString() == workItemId.ToString());
            if (workItem == null)
            {
                throw new Exception(string.Format("The provided workItemId {0} is not available for this user.", workItemId));
            }
            return workItem;
        }

        [oDataRoute("processes({processId})/cases({caseId})/workitems({workItemId})/relatedEntities")]
        internal JToken GetPendingActivityRelatedEntities(Guid processId, int caseId, long workItemId)
        {
            // Forwards to the overload without processId, so the process in the route does not
            // constrain the lookup.
            return GetPendingActivityRelatedEntities(caseId, workItemId);
        }

        [oDataRoute("processes({processId})/cases({caseId})/workitems({workItemId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetPendingActivityRelatedEntity(Guid processId, int caseId, long workItemId, Guid relatedEntityRenderId)
        {
            // Forwards to the overload without processId, using only the case, work item and
            // render id.
            return GetPendingActivityRelatedEntity(caseId, workItemId, relatedEntityRenderId);
        }

        [oDataRoute("processes({processId})/cases({caseId})/workitems({workItemId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetPendingActivityRelatedEntityValues(Guid processId, int caseId, long workItemId, Guid relatedEntityRenderId)
        {
            // Forwards to the overload without processId, using only the case, work item and
            // render id.
            return GetPendingActivityRelatedEntityValues(caseId, workItemId, relatedEntityRenderId);
        }

        [oDataRoute("processes({processId})/cases({caseId})/workitems({workItemId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetPendingActivityRelatedEntityValue(Guid processId, int caseId, long workItemId, Guid relatedEntityRenderId, Guid valueId)
        {
            // Forwards to the overload without processId, using only the case, work item, render
            // and value ids.
            return GetPendingActivityRelatedEntityValue(caseId, workItemId, relatedEntityRenderId, valueId);
        }

        [oDataRoute("processes({processId})/cases({caseId})/workitems({workItemId})/next(parameters={parameters})")]
        internal JToken AdvancePendingActivity(Guid processId, int caseId, long workItemId, JToken parameters)
        {
            // Advancing the work item is forwarded to the overload without processId, together
            // with the caller's parameters.
            return AdvancePendingActivity(caseId, workItemId, parameters);
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations")]
        internal JToken GetProcessNavigations(Guid processId, long caseId)
        {
            var wfClass = _workflow.GetProcessDefinition(processId);
            // A process entity id of 0 or less means the process has no entity, so an empty
            // navigation array is returned.
            if (wfClass.GetProcessEntityId() > 0)
            {
                var entity = CEntityManager.GetEntity(wfClass.GetProcessEntityId());
                return GetEntityNavigations(entity.GuidEnt);
            }

            return new JArray();
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})")]
        internal JToken GetProcessNavigation(Guid processId, long caseId, Guid entityId)
        {
            // Picks one navigation from the full list. An unknown entity id throws from First.
            return GetProcessNavigations(processId, caseId).First(t => ((JToken)t["id"]).ToString() == entityId.ToString());
        }

        [AuthorizedPages(AuthorizationPages.InformationBasedProcess)] 
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values")]
        internal JToken GetProcessNavigationEntitiesData(Guid processId, long caseId, Guid entityId, [oDataExtraProperties] out Dictionary<string, object> properties)
        {

            // Page authorization is checked against this method's MethodBase for the credential of
            // the current HTTP context, before any data is read.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            CEntityMD entity;
            object surrogateKeyValue;
            // Yields the process entity metadata and the case's surrogate key value. A null entity
            // leads to the empty result at the end, with Guid.Empty as the entity property.
            GetProcessEntityAndSurrogateKeyValue(processId, caseId, out entity, out surrogateKeyValue);
            if (entity != null)
            {
                Guid processEntity = new Guid(entity.Guid);

                List<Guid> guidNavigationRelatedEntities = new List<Guid>
                {
                    entityId
                };

                _navigations.GetTargetEntityFromPointingObjectId(processEntity, guidNavigationRelatedEntities);

                properties = new Dictionary<string, object>()
                {
                    {"prirenor.entity", processEntity}
                };

                // A null surrogate key, as judged by UtilCommons.IsNull, becomes 0. Otherwise the
                // key is converted to long to select the instances related to the case.
                return GetNavigationEntityInstancesJson(processEntity, !Prirenor.UtilCommon.UtilCommons.IsNull(surrogateKeyValue) ? Convert.ToInt64(surrogateKeyValue) : 0, entityId);
            }

            properties = new Dictionary<string, object>()
            {
                {"prirenor.entity", Guid.Empty}
            };
            return new JArray();
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({relationId})/values({id2})")]
        internal JToken GetProcessNavigationEntityData(Guid processId, long caseId, Guid relationId, Guid id2, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            Guid entityGuidRelatedToCase;
            long entityMirrorIdRelatedToCase;
            // Resolves the entity guid bound to the case for the current credential. The
            // navigation is then read relative to that entity.
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out entityGuidRelatedToCase, out entityMirrorIdRelatedToCase);
            // Reads the single instance id2 along relation relationId from the case's entity.
            return GetEntityData(entityGuidRelatedToCase, relationId, id2, out properties);
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations")]
        internal JToken GetProcessNavigations_secondLevel(Guid processId, long caseId, Guid entityId, Guid id2)
        {
            Guid entityGuidRelatedToCase;
            long entityMirrorIdRelatedToCase;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out entityGuidRelatedToCase, out entityMirrorIdRelatedToCase);

            var guidNavigationRelatedEntities = new List<Guid> { entityId };

            // Follows the first-level relation from the case's entity to its target entity, whose
            // own navigations are then listed.
            Guid entityMDGuid = _navigations.GetTargetEntityFromPointingObjectId(entityGuidRelatedToCase, guidNavigationRelatedEntities);

            return GetEntityNavigations(entityMDGuid);

        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})")]
        internal JToken GetProcessNavigation_secondLevel(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2)
        {
            // Picks one second-level navigation from the list. An unknown entityId2 throws from
            // First.
            return GetProcessNavigations_secondLevel(processId, caseId, entityId, id2).First(t => ((JToken)t["id"]).ToString() == entityId2.ToString());
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values")]
        internal JToken GetProcessNavigationEntitiesData_secondLevel(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            Guid entityGuidRelatedToCase;
            long entityMirrorIdRelatedToCase;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out entityGuidRelatedToCase, out entityMirrorIdRelatedToCase);
            // The path holds one hop. GetNavigationEntitiesData follows it and then relation
            // entityId2 from instance id2.
            var relationshipGuidRelatedEntities = new List<Guid> { entityId };

            return GetNavigationEntitiesData(entityGuidRelatedToCase, relationshipGuidRelatedEntities, id2, entityId2, out properties);
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})")]
        internal JToken GetProcessNavigationEntityData_secondLevel(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            Guid entityGuidRelatedToCase;
            long entityMirrorIdRelatedToCase;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out entityGuidRelatedToCase, out entityMirrorIdRelatedToCase);
            var relationshipEntity = new List<Guid> { entityId };

            // Walks one hop to reach the second-level entity, then reads instance id3 along
            // relation entityId2.
            var entityMDGuid = _navigations.GetTargetEntityFromPointingObjectId(entityGuidRelatedToCase, relationshipEntity);
            return GetEntityData(entityMDGuid, entityId2, id3, out properties);
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations")]
        internal JToken GetProcessNavigations_thirdLevel(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            Guid entityGuidRelatedToCase;
            long entityMirrorIdRelatedToCase;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out entityGuidRelatedToCase, out entityMirrorIdRelatedToCase);

            // The list is ordered: entityId is followed first, then entityId2, to reach the
            // third-level entity.
            var relationshipGuidRelatedEntities = new List<Guid> { entityId, entityId2 };

            Guid entityMDGuid = _navigations.GetTargetEntityFromPointingObjectId(entityGuidRelatedToCase, relationshipGuidRelatedEntities);

            return GetEntityNavigations(entityMDGuid);
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})")]
        internal JToken GetProcessNavigation_thirdLevel(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3)
        {
            // Picks one third-level navigation from the list. An unknown entityId3 throws from
            // First.
            return GetProcessNavigations_thirdLevel(processId, caseId, entityId, id2, entityId2, id3).First(t => ((JToken)t["id"]).ToString() == entityId3.ToString());
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values")]
        internal JToken GetProcessNavigationEntitiesData_thirdLevel(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            Guid entityGuidRelatedToCase;
            long entityMirrorIdRelatedToCase;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out entityGuidRelatedToCase, out entityMirrorIdRelatedToCase);

            var relationshipEntity = new List<Guid> { entityId, entityId2 };

            // Follows the two-hop path and then relation entityId3 from instance id3.
            return GetNavigationEntitiesData(entityGuidRelatedToCase, relationshipEntity, id3, entityId3, out properties);
        }

        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})")]
        internal JToken GetProcessNavigationEntityData_thirdLevel(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            Guid entityGuidRelatedToCase;
            long entityMirrorIdRelatedToCase;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out entityGuidRelatedToCase, out entityMirrorIdRelatedToCase);
            var relationshipEntity = new List<Guid> { entityId, entityId2 };

            // Walks both hops to reach the third-level entity, then reads instance id4 along
            // relation entityId3.
            var entityMDGuid = _navigations.GetTargetEntityFromPointingObjectId(entityGuidRelatedToCase, relationshipEntity);
            return GetEntityData(entityMDGuid, entityId3, id4, out properties);
        }


        #endregion
    }
}
