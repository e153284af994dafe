/*
 * Maps OData routes for process cases, work items, events, navigations, stakeholders and the user
 * profile onto the controller's shared services. `_rubik` lists and runs actions and creates
 * cases, `_inboxService` looks up cases and work items, `_workflow` advances or saves work,
 * `_navigations` resolves related entities, and `_jsons` shapes results as JSON. Most case routes
 * first resolve the case to a process entity GUID and surrogate key, then use that pair for every
 * later lookup. Collection routes report a total count, and either page in memory with $skip/$top
 * or hand paging to the framework through the letTheFrameworkDoTheJob flag. Most single-item
 * routes call their collection route and pick the element whose "id" matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using PrireNor.EntityManager;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.QueryEngine.Model;
using PrireNor.Web.Services.Rest.ApiController.Attributes;
using PrivaTo.Rest.oData.Utils;
using Prirenor.BusinessEntities.DataModel;
using Prirenor.BusinessEntities.Processes;
using Prirenor.DataServices;
using Prirenor.Diagnostics.Collector;
using Prirenor.Metadata.Entities.Actions;
using Prirenor.oData.Controllers;
using Prirenor.oData.Core.Query;
using Prirenor.oData.Core.Routing;
using Prirenor.UtilCommon;
using Newtonsoft.Json.Linq;
using System.Web.Http.Controllers;
using Prirenor.DA;
using Prirenor.DataServices.DataModel;
using PrireNor.Authorization.UserData;
using PrireNor.Configuration;
using PrireNor.Defs;
using PrireNor.Defs.EntityManager.Entities;
using PrireNor.Defs.QueryEngine;
using PrireNor.Defs.Schema;
using PrireNor.Web.Services.Rest.ApiController.Facades;
using PrireNor.WFES;
using PrireNor.WFES.Defs;
using Newtonsoft.Json;
using CEntityRelationManager = PrireNor.EntityManager.CManagers.CEntityRelationManager;
using CEntityValueManager = PrireNor.EntityManager.CManagers.CEntityValueManager;

namespace PrivaTo.Rest.oData
{
    public partial class ODataDataController : oDataController
    {
        /// <summary>
        /// Lists the actions available on the process entity instance behind a case, addressed by
        /// process and case. The total count and the paging mode come back through the out
        /// parameters marked for the OData framework.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/actions")]
        internal JToken GetProcessEntityActions(Guid processId, long caseId,
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$top")]int top = 100,
            [oDataQueryOption("$skip")]int skip = 0)
        {
            // Both out values must be set before any return, including the empty-array path when
            // no process entity is found.
            letTheFrameworkDoTheJob = false;
            count = 0;

            CEntityMD processEntity;
            object surrogateKeyValue;
            // Resolves the process entity metadata and the case's surrogate key value; a null
            // processEntity sends the method to the empty JArray at the end.
            GetProcessEntityAndSurrogateKeyValue(processId, caseId, out processEntity, out surrogateKeyValue);


            if (processEntity != null)
            {
                // A surrogate key value that UtilCommons.IsNull reports as null becomes 0, so the
                // action lookup still receives a long.
                var actions = _rubik.GetActions(new Guid(processEntity.Guid),
                    !Prirenor.UtilCommon.UtilCommons.IsNull(surrogateKeyValue)
                        ? Convert.ToInt64(surrogateKeyValue)
                        : 0, Credential);

                // Without a $filter the method pages in memory: count is the full total taken
                // before Skip/Take. For example, 250 actions with skip=100 and top=100 return
                // items 101 to 200 with count 250.
                if (!QueryParamFilterIsIncluded())
                {
                    count = actions.Count();
                    actions = actions.Skip(skip).Take(top);
                }
                else
                {
                    // With a $filter the unpaged action set is returned, and the out values are
                    // set so that the framework does the filtering, counting and paging.
                    SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
                }

                // Only the GuidEntity of each stakeholder linked to the current user is kept;
                // ActionsToJson receives this list along with the actions.
                var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId)
                    .Select(sh => sh.GuidEntity).ToList();

                return _jsons.ActionsToJson(actions, stakeholders);
            }

            return new JArray();
        }

        /// <summary>
        /// Returns one action of the case's process entity by action id, or an empty JObject when
        /// no process entity is resolved.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/actions({actionId})")]
        internal JToken GetProcessEntityAction(Guid processId, long caseId, Guid actionId)
        {
            CEntityMD processEntity;
            object surrogateKeyValue;
            GetProcessEntityAndSurrogateKeyValue(processId, caseId, out processEntity, out surrogateKeyValue);

            if (processEntity != null)
            {
                // Uses the same null-to-0 rule for the surrogate key as the action list, so both
                // routes query the same entity instance.
                var action = _rubik.GetAction(new Guid(processEntity.Guid),
                !Prirenor.UtilCommon.UtilCommons.IsNull(surrogateKeyValue)
                    ? Convert.ToInt64(surrogateKeyValue)
                    : 0,
                actionId, Credential);
                var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId)
                    .Select(sh => sh.GuidEntity).ToList();
                return _jsons.ActionToJson(action, stakeholders);
            }


            return new JObject();
        }

        /// <summary>
        /// Runs an action on the case's process entity with the supplied JSON parameters and
        /// returns the id of the resulting case.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteActionForProcessEntity(Guid processId, long caseId, Guid actionId,
                                                      JToken parameters)
        {
            CEntityMD processEntity;
            object surrogateKeyValue;
            GetProcessEntityAndSurrogateKeyValue(processId, caseId, out processEntity, out surrogateKeyValue);

            if (processEntity != null)
            {
                // The action is fetched for this entity instance first, and that action object,
                // not only its id, is passed to case creation.
                var action = _rubik.GetAction(new Guid(processEntity.Guid),
                    !Prirenor.UtilCommon.UtilCommons.IsNull(surrogateKeyValue)
                        ? Convert.ToInt64(surrogateKeyValue)
                        : 0,
                    actionId, Credential);

                // The Id of the created case is converted implicitly into a JToken for the
                // response.
                return _rubik.CreateCaseFromPrirenorAction(Credential, new Guid(processEntity.Guid),
                    Convert.ToInt64(surrogateKeyValue),
                    action, parameters).Id;
            }

            // Unlike the read routes, which return empty JSON, this route throws when no process
            // entity is resolved.
            throw new Exception("Process has no process entity with actions");
        }

        /// <summary>
        /// Creates a new case of the given process from the JSON parameters; $OrganizationIdNewCase
        /// defaults to 0 when the query option is absent.
        /// </summary>
        [oDataRoute("processes({processId})/start(parameters={parameters})")]
        internal JToken StartProcess(Guid processId, JToken parameters, [oDataQueryOption("$OrganizationIdNewCase")] int OrganizationIdNewCase = 0)
        {
            try
            {
                // The logger is set up inside the try block, so destroySOALogger in the finally
                // block runs even if setup or case creation throws.
                initSOALogger();
                return _rubik.CreateCase(Credential, processId, parameters, OrganizationIdNewCase).Id;
            }
            finally
            {
                destroySOALogger();
            }
        }

        [oDataRoute("stakeholders")]
        internal JToken GetStakeholders()
        {
            // Stakeholders are read for the caller's Credential and that same Credential is passed
            // again when shaping the JSON.
            var stakeholders = _rubik.GetUserStakeholders(Credential);
            return _jsons.StakeholdersToJson(stakeholders, Credential);
        }

        [oDataRoute("userProfile")]
        internal JToken GetUserProfile()
        {
            // The profile is read without passing Credential here, unlike most routes in this
            // class.
            var userProfile = _workflow.GetUserProfile();
            return _jsons.userToJson(userProfile);
        }

        /// <summary>
        /// Searches cases by number; $skip and $top are passed straight to the inbox service, which
        /// also fills the total count. $allUsers is forwarded as given.
        /// </summary>
        [oDataRoute("searchByCaseNumber(caseNumber={caseNumber})")]
        internal JToken searchByCaseNumber(
            string caseNumber,
            [oDataTotalCount] out int count,
            [oDataQueryOption("$top")]int top = 10,
            [oDataQueryOption("$skip")]int skip = 0,
            [oDataQueryOption("$allUsers")]bool allUsers = false)
        {
            return _inboxService.SearchByCaseNumber(Credential, caseNumber, skip, top, out count, allUsers);
        }

        /// <summary>
        /// Lists running cases using $filter, $orderby, $skip and $top, with a default page of 10.
        /// </summary>
        [oDataRoute("cases")]
        internal JToken GetPendingCases([oDataTotalCount] out int count,
                                        [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
                                        [oDataQueryOption("$top")]int top = 10,
                                        [oDataQueryOption("$skip")]int skip = 0,
                                        [oDataQueryOption("$filter")]string filter = "",
                                        [oDataQueryOption("$orderby")]string orderby = "",
                                        [oDataQueryOption("$allUsers")]bool allUsers = false)
        {
            letTheFrameworkDoTheJob = false;
            // The builder receives the OData options plus caseState "Running" and sets
            // letTheFrameworkDoTheJob through its out parameter, overwriting the false assigned
            // above.
            var qd = _queryDefinitionBuilder.GetQueryDefinitionOld(
                filter,
                orderby,
                skip, 
                top,
                out letTheFrameworkDoTheJob,
                caseState: "Running");

            // $allUsers=true adds the bPendingtasksReports exact-search parameter to the query
            // definition; otherwise the query is left as built.
            if (allUsers)
            {
                qd.AddExactSearchParameter(EQueryEngineInternalParam.bPendingtasksReports, true);
            }

            // The inbox service runs the query and sets count; the final argument is passed as
            // true.
            var jtokens = _inboxService.GetPendingCases(Credential, qd, out count, true);

            // When the framework handles the query options, count is forced to -1 and replaces the
            // value set by the inbox service.
            if (letTheFrameworkDoTheJob)
            {
                count = -1;
            }

            return jtokens;
        }

        /// <summary>
        /// Returns one running case by id, reusing the pending-case query with no filter or
        /// ordering, skip 0 and top 10.
        /// </summary>
        [oDataRoute("cases({caseId})")]
        internal JToken GetPendingCase(int caseId,
                        [oDataQueryOption("$allUsers")]bool allUsers = false)
        {
            var count = -1;           
            var letTheFrameworkDoTheJob = false;
            var qd = _queryDefinitionBuilder.GetQueryDefinitionOld(
                string.Empty,
                string.Empty,
                0,
                10,
                out letTheFrameworkDoTheJob,
                caseState: "Running");   

            // The idCase exact parameter narrows the running-case query to this case.
            qd.AddExactSearchParameter(EQueryEngineInternalParam.idCase, caseId);

            if (allUsers)
            {
                qd.AddExactSearchParameter(EQueryEngineInternalParam.bPendingtasksReports, true);
            }

            var jtokens = _inboxService.GetPendingCases(Credential, qd, out count, true);

            // The first matching row is returned; when no running case matches, an empty JObject
            // is returned instead of an error.
            if (jtokens.Count > 0)
            {
                return jtokens[0];
            }

            return new JObject();
        }


        /// <summary>
        /// Lists the caller's pending work items for a case; paging and the total count are
        /// delegated entirely to the inbox service.
        /// </summary>
        [oDataRoute("cases({caseId})/workitems")]
        internal JToken GetPendingActivities(int caseId,
            [oDataTotalCount] out int count,
            [oDataQueryOption("$top")]int top = 10,
            [oDataQueryOption("$skip")]int skip = 0)
        {
            return _inboxService.GetPendingActivities(Credential, skip, top, caseId, out count);
        }

        [oDataRoute("cases({caseId})/workitems({workItemId})")]
        internal JToken GetPendingActivity(int caseId, long workItemId)
        {
            var count = -1;
            // Only the first 100 pending activities of the case are searched, and ids are compared
            // as strings. A work item outside that window or not pending for this user raises the
            // exception below.
            var activity = _inboxService.GetPendingActivities(Credential, 0, 100, caseId, out count)
                    .FirstOrDefault(t => t["id"].ToString() == workItemId.ToString());
            if (activity == null)
            {
                throw new Exception(string.Format("The provided workItemId {0} is not available for this user.",
                    workItemId));
            }

            return activity;
        }

        [oDataRoute("cases({caseId})/workitems({workItemId})/relatedEntities")]
        internal JToken GetPendingActivityRelatedEntities(int caseId, long workItemId)
        {
            // Loads the work item directly from the data context by id; the caseId argument does
            // not take part in this lookup.
            var workItem = DataContext.Processes.GetWorkItem(workItemId);

            if (workItem != null)
            {
                var activity = DataContext.Processes.GetTask(workItem.IdTask);

                // A task without a form has no related entities, so an empty JArray is returned.
                if (!activity.IdForm.HasValue)
                {
                    return new JArray();
                }

                return _jsons.RelatedEntitiesToJsonGivenFormGuid(activity.IdForm.Value);
            }

            // A work item id that the data context cannot find throws instead of returning empty
            // JSON.
            throw new Exception(string.Format("The provided workItemId {0} is not available for this user.", workItemId));
        }

        [oDataRoute("cases({caseId})/workitems({workItemId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetPendingActivityRelatedEntity(int caseId, long workItemId, Guid relatedEntityRenderId)
        {
            // Reuses the list route and casts its result to JArray; First throws
            // InvalidOperationException when no related entity has a matching "id".
            var referenceEntities  = (JArray)GetPendingActivityRelatedEntities(caseId, workItemId);
            return referenceEntities.First(re => re["id"].ToString() == relatedEntityRenderId.ToString());
        }

        [oDataRoute("cases({caseId})/workitems({workItemId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetPendingActivityRelatedEntityValues(int caseId, long workItemId, Guid relatedEntityRenderId)
        {
            // GetTaskAndProcess returns a pair: Item1 is the task, whose Id and IdForm are used,
            // and Item2 carries the ProcessDefinition.
            var processAndActivity = GetTaskAndProcess(caseId, workItemId);
            // Reads IdForm.Value directly, so this route expects the task to have a form; reading
            // Value of an empty Nullable throws InvalidOperationException.
            return _jsons.RelatedEntityValuesToJsonGivenFormGuid(processAndActivity.Item1.IdForm.Value, processAndActivity.Item2.ProcessDefinition.GuidWfClass, relatedEntityRenderId);
        }

        [oDataRoute("cases({caseId})/workitems({workItemId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetPendingActivityRelatedEntityValue(int caseId, long workItemId, Guid relatedEntityRenderId,
                                                             Guid valueId)
        {
            // The cast to JArray requires the values route to return an array; First throws when
            // no value has a matching "id".
            var relatedEntityValues = (JArray)GetPendingActivityRelatedEntityValues(caseId, workItemId,
                                                                                    relatedEntityRenderId);
            return relatedEntityValues.First(rev => rev["id"].ToString() == valueId.ToString());
        }

        /// <summary>
        /// Completes the work item and moves the case on, sending the JSON parameters to the
        /// workflow.
        /// </summary>
        [oDataRoute("cases({caseId})/workitems({workItemId})/next(parameters={parameters})")]
        internal JToken AdvancePendingActivity(int caseId, long workItemId, JToken parameters)
        {
            var processAndActivity = GetTaskAndProcess(caseId, workItemId);

            // A task without a form sends Guid.Empty as the form GUID instead of failing.
            var formGuid = !processAndActivity.Item1.IdForm.HasValue
                ? Guid.Empty
                : processAndActivity.Item1.IdForm.Value;

            // DoNext receives the task id from Item1, not the workItemId from the route. The save
            // routes below pass workItemId instead.
            _workflow.DoNext(Credential,
                processAndActivity.Item2.ProcessDefinition.GuidWfClass,
                formGuid,
                caseId,
                processAndActivity.Item1.Id,
                parameters);

            // Returns the case id, converted implicitly from int to JToken.
            return caseId;
        }

        /// <summary>
        /// Advances a case through a named event. $getEventAsTask chooses which lookup turns
        /// eventName into a work item id.
        /// </summary>
        [oDataRoute("cases({caseId})/events({eventName})/next(parameters={parameters})")]
        internal JToken SetEvent(int caseId, string eventName, JToken parameters, [oDataQueryOption("$getEventAsTask")]bool getEventAsTask = false)
        {
            long workItemId = 0;

            if (!getEventAsTask)
            {
                // The default path resolves the name with ValidateIfEventExist;
                // getEventAsTask=true uses GetWorkitemIdFromtskName.
                workItemId = ValidateIfEventExist(caseId, eventName);
            }
            else
            {
                workItemId = GetWorkitemIdFromtskName(caseId, eventName);
            }

            // From here on the flow matches AdvancePendingActivity: resolve the task and process,
            // default a missing form to Guid.Empty, then call DoNext.
            var processAndActivity = GetTaskAndProcess(caseId, workItemId);

            var formGuid = !processAndActivity.Item1.IdForm.HasValue
                ? Guid.Empty
                : processAndActivity.Item1.IdForm.Value;

            _workflow.DoNext(Credential,
                processAndActivity.Item2.ProcessDefinition.GuidWfClass,
                formGuid,
                caseId,
                processAndActivity.Item1.Id,
                parameters);

            return caseId;
        }

        /// <summary>
        /// Saves the work item's parameters without advancing the case, using SaveActivity instead
        /// of DoNext.
        /// </summary>
        [oDataRoute("cases({caseId})/workitems({workItemId})/save(parameters={parameters})")]
        internal JToken SaveWorkItemActivity(int caseId, long workItemId, JToken parameters)
        {
            var processAndActivity = GetTaskAndProcess(caseId, workItemId);

            var formGuid = !processAndActivity.Item1.IdForm.HasValue
                ? Guid.Empty
                : processAndActivity.Item1.IdForm.Value;

            // SaveActivity receives the workItemId from the route, while DoNext in the advance
            // routes receives the task id.
            _workflow.SaveActivity(Credential,
                processAndActivity.Item2.ProcessDefinition.GuidWfClass,
                formGuid,
                caseId,
                workItemId,
                parameters);

            return caseId;
        }

        /// <summary>
        /// Saves by task name instead of work item id; the name is resolved through
        /// ValidateIfEventExist, the same lookup the event route uses by default.
        /// </summary>
        [oDataRoute("cases({caseId})/taskName({taskName})/save(parameters={parameters})")]
        internal JToken SaveWorkItemActivityByTaskName(int caseId, string taskName, JToken parameters)
        {
            long workItemId = 0;
            workItemId = ValidateIfEventExist(caseId, taskName);

            var processAndActivity = GetTaskAndProcess(caseId, workItemId);

            var formGuid = !processAndActivity.Item1.IdForm.HasValue
                ? Guid.Empty
                : processAndActivity.Item1.IdForm.Value;

            _workflow.SaveActivity(Credential,
                processAndActivity.Item2.ProcessDefinition.GuidWfClass,
                formGuid,
                caseId,
                workItemId,
                parameters);
            return caseId;
        }

        /// <summary>
        /// Lists the navigations of the process entity that the inbox service resolves from the
        /// case id.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations")]
        internal JToken GetCaseNavigations(long caseId)
        {
            Guid processEntityGuid; long surrogateKeyValue;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processEntityGuid, out surrogateKeyValue);
            return GetEntityNavigations(processEntityGuid);
        }

        [oDataRoute("cases({caseId})/navigations({entityId})")]
        internal JToken GetCaseNavigation(long caseId, Guid entityId)
        {
            // Picks the navigation whose "id" equals entityId; First throws when none matches.
            return ((JArray)GetCaseNavigations(caseId)).First(t => t["id"].ToString() == entityId.ToString()); ;
        }

        /// <summary>
        /// Returns the records reached through one navigation from the case's process entity, and
        /// reports the navigation's target entity as the extra property "prirenor.entity".
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values")]
        internal JToken GetCaseNavigationEntitiesData(long caseId, Guid entityId,
            [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            Guid processEntityGuid; long surrogateKeyValue;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processEntityGuid, out surrogateKeyValue);

            // When the case resolves to no process entity, the method returns an empty array and
            // reports Guid.Empty as the entity.
            if (processEntityGuid != Guid.Empty)
            {
                // The association path has a single step at this level; deeper levels append one
                // GUID per navigation step.
                var entityAssociations = new List<Guid>() { entityId };

                var targetEntityGuid =
                        (_navigations.GetTargetEntityFromPointingObjectId(processEntityGuid, entityAssociations));

                properties = new Dictionary<string, object>() { { "prirenor.entity", targetEntityGuid } };

                // The surrogate key becomes 0 if UtilCommons.IsNull reports it as null, and it
                // selects the instance whose navigated records are read.
                return GetNavigationEntityInstancesJson(processEntityGuid, UtilCommons.IsNull(surrogateKeyValue) ? 0 : Convert.ToInt64(surrogateKeyValue), entityId);
            }

            properties = new Dictionary<string, object>() { { "prirenor.entity", Guid.Empty } };
            return new JArray();
        }

        /// <summary>
        /// Forwards to the process-based handler with Guid.Empty as the process id, so the case and
        /// navigation arguments identify the data.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})")]
        internal JToken GetCaseNavigationEntityData(long caseId, Guid entityId, Guid id2,
            [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            return GetProcessNavigationEntityData(Guid.Empty, caseId, entityId, id2, out properties);
        }

        /// <summary>
        /// Lists the navigations available on the entity reached through the first navigation step.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations")]
        internal JToken GetCasesNavigations_secondLevel(long caseId, Guid entityId, Guid id2)
        {
            Guid processEntityGuid; long surrogateKeyValue;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processEntityGuid, out surrogateKeyValue);

            var entityAssociations = new List<Guid>() { entityId };
            // The target entity is resolved from the association path {entityId}, starting at the
            // case's process entity.
            var targetEntityGuid =
                    (_navigations.GetTargetEntityFromPointingObjectId(processEntityGuid, entityAssociations));
            return GetEntityNavigations(targetEntityGuid);
        }

        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})")]
        internal JToken GetCaseNavigation_secondLevel(long caseId, Guid entityId, Guid id2, Guid entityId2)
        {
            // Picks the second-level navigation whose "id" equals entityId2; First throws when
            // none matches.
            return ((JArray)GetCasesNavigations_secondLevel(caseId, entityId, id2)).First(t => t["id"].ToString() == entityId2.ToString());
        }

        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values")]
        internal JToken
            GetCaseNavigationEntitiesData_secondLevel(long caseId, Guid entityId, Guid id2, Guid entityId2,
            [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // Forwards to the process-based second-level handler with Guid.Empty as the process
            // id.
            return GetProcessNavigationEntitiesData_secondLevel(Guid.Empty, caseId, entityId, id2, entityId2, out properties);
        }

        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})")]
        internal JToken GetCaseNavigationEntityData_secondLevel(long caseId, Guid entityId, Guid id2, Guid entityId2,
            Guid id3,
            [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // Forwards to the process-based handler for a single second-level record, passing
            // Guid.Empty as the process id.
            return GetProcessNavigationEntityData_secondLevel(Guid.Empty, caseId, entityId, id2, entityId2, id3,
                        out properties);
        }

        /// <summary>
        /// Lists the navigations available on the entity reached after two navigation steps.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations")]
        internal JToken GetCaseNavigations_thirdLevel(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            Guid processEntityGuid; long surrogateKeyValue;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processEntityGuid, out surrogateKeyValue);

            // The two-step path {entityId, entityId2} is resolved from the process entity to find
            // the third-level target entity.
            var entityAssociations = new List<Guid>() { entityId, entityId2 };
            var targetEntityGuid =
                    (_navigations.GetTargetEntityFromPointingObjectId(processEntityGuid, entityAssociations));
            return GetEntityNavigations(targetEntityGuid);
        }

        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})")]
        internal JToken GetCaseNavigation_thirdLevel(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3)
        {
            // Picks the third-level navigation whose "id" equals entityId3; First throws when none
            // matches.
            return ((JArray)GetCaseNavigations_thirdLevel(caseId, entityId, id2, entityId2, id3)).First(t => t["id"].ToString() == entityId3.ToString());
        }

        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values")]
        internal JToken GetCaseNavigationEntitiesData_thirdLevel(long caseId, Guid entityId, Guid id2, Guid entityId2,
            Guid id3, Guid entityId3,
            [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // Forwards to the process-based third-level list handler with Guid.Empty as the
            // process id.
            return GetProcessNavigationEntitiesData_thirdLevel(Guid.Empty, caseId, entityId, id2, entityId2, id3, entityId3, out properties);
        }

        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})")]
        internal JToken GetCaseNavigationEntityData_thirdLevel(long caseId, Guid entityId, Guid id2, Guid entityId2,
            Guid id3, Guid entityId3,
            Guid id4,
            [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // Forwards to the process-based handler for a single third-level record, passing
            // Guid.Empty as the process id.
            return GetProcessNavigationEntityData_thirdLevel(Guid.Empty, caseId, entityId, id2, entityId2,
                id3, entityId3, id4,
                out properties);
        }

        /// <summary>
        /// Same as GetProcessEntityActions, but the process entity is resolved from the case id
        /// alone through the inbox service. A Guid.Empty result counts as not found.
        /// </summary>
        [oDataRoute("cases({caseId})/actions")]
        internal JToken GetProcessEntityActionsGivenCaseId(long caseId,
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$top")]int top = 100,
            [oDataQueryOption("$skip")]int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            count = 0;

            Guid processEntityGuid; long surrogateKeyValue;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processEntityGuid, out surrogateKeyValue);

            if (processEntityGuid != Guid.Empty)
            {
                // The surrogate key again falls back to 0 when UtilCommons.IsNull reports it as
                // null.
                var actions = _rubik.GetActions(processEntityGuid,
                    UtilCommons.IsNull(surrogateKeyValue)
                        ? 0
                        : Convert.ToInt64(surrogateKeyValue), Credential);

                // The paging rules match the process-addressed route: count the whole set, then
                // Skip/Take, unless a $filter hands the work to the framework.
                if (!QueryParamFilterIsIncluded())
                {
                    count = actions.Count();
                    actions = actions.Skip(skip).Take(top);
                }
                else
                {
                    SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
                }

                var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId)
                    .Select(sh => sh.GuidEntity).ToList();

                return _jsons.ActionsToJson(actions, stakeholders);
            }

            return new JArray();
        }

        /// <summary>
        /// Returns one action of the case's process entity, resolved from the case id; an empty
        /// JObject is returned when the case has no process entity.
        /// </summary>
        [oDataRoute("cases({caseId})/actions({actionId})")]
        internal JToken GetCaseEntityActionGivenCaseId(long caseId, Guid actionId)
        {
            Guid processEntityGuid; long surrogateKeyValue;
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processEntityGuid, out surrogateKeyValue);


            if (processEntityGuid != Guid.Empty)
            {
                var action = _rubik.GetAction(processEntityGuid,
                    UtilCommons.IsNull(surrogateKeyValue)
                        ? 0
                        : Convert.ToInt64(surrogateKeyValue),
                    actionId, Credential);

                // The current user's stakeholder GUIDs are passed with the action to ActionToJson,
                // as in the process-addressed single-action route.
                var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId)
                    .Select(sh => sh.GuidEntity).ToList();

                return _jsons.ActionToJson(action, stakeholders);
            }

            return new JObject();
        }
    }
}
