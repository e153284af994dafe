/*
 * Serves OData routes for searches and relevants: the actions available on a search's entity or on
 * one result, running a search with $filter and paging, walking navigations from a result up to
 * three levels deep, and executing an action as a case. The listing routes share one paging
 * pattern. Without a query filter they count and slice the sequence themselves; with one they
 * leave the sequence whole and use out parameters to hand counting and paging to the framework.
 * Most result routes first resolve the search to get its entity and then map the result Guid to an
 * entity id through GetIdByGuid. Before action and relevant lists become JSON, the current user's
 * stakeholder Guids are collected and passed along.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Prirenor.Metadata.Entities.Actions;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Shortcuts;
using PrireNor.Defs;
using Prirenor.oData.Controllers;
using Prirenor.oData.Core.Routing;
using PrivaTo.Rest.oData.Utils.Filters;
using PrireNor.EntityManager;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.Defs.EntityManager;
using PrireNor.Defs.EntityManager.Entities;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Entities.Model;
using PrivaTo.Rest.oData.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData
{
    public partial class ODataDataController : oDataController
    {
        #region Search

        /// <summary>
        /// Lists the actions of the search's entity type rather than those of a single result, so
        /// one list applies to every row of the search.
        /// </summary>
        [oDataRoute("searches({searchId})/actions")]
        internal JToken GetSearchActions(Guid searchId, [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // Defaults to false so the framework only takes over query options when the filter
            // branch below sets the flag.
            letTheFrameworkDoTheJob = false;
            var search = _rubik.GetSearch(Credential, searchId);
            var actions = _rubik.GetEntityActionsInContext(search.Entity, Credential);
            // The count is taken before Skip/Take so it reports the full total, not the page size.
            // For example, with 250 actions, skip 200 and top 100, count is 250 and the page holds
            // 50.
            if (!QueryParamFilterIsIncluded())
            {
                count = actions.Count();
                actions = actions.Skip(skip).Take(top);
            }
            else
            {
                // The actions stay unsliced here, so the whole list reaches the JSON. The helper
                // sets both outputs so that the framework applies the filter and paging.
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }

            // The Guid of every stakeholder linked to the current user is materialised into a list
            // and handed to the JSON builder together with the actions.
            var stakeholderGuids =
                _stakeholderFacade.GetStakeHolderAssociatedUser
                    (Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.ActionsToJson(actions, stakeholderGuids);
        }

        [oDataRoute("searches({searchId})/actions({actionId})")]
        internal JToken GetSearchAction(Guid searchId, Guid actionId)
        {
            // The action is looked up by actionId alone through the controller's shared action
            // helper.
            return GetAction(actionId);
        }

        [oDataRoute("searches({searchId})/actions({actionId})/relatedEntities")]
        internal JToken GetSearchActionRelatedEntities(Guid searchId, Guid actionId)
        {
            return GetActionRelatedEntities(actionId);
        }

        [oDataRoute("searches({searchId})/actions({actionId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetSearchActionRelatedEntity(Guid searchId, Guid actionId,
            Guid relatedEntityRenderId)
        {
            // searchId is passed through to the shared related-entity helper along with the action
            // and render ids.
            return GetRelatedEntity(searchId, actionId, relatedEntityRenderId);
        }

        [oDataRoute("searches({searchId})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetSearchActionRelatedEntityValues(Guid searchId, Guid actionId,
            Guid relatedEntityRenderId)
        {
            return GetRelatedEntityValues(actionId, relatedEntityRenderId);
        }

        [oDataRoute("searches({searchId})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetSearchActionRelatedEntityValue(Guid searchId, Guid actionId, Guid relatedEntityRenderId,
            Guid valueId)
        {
            return GetRelatedEntityValue(searchId, actionId, relatedEntityRenderId, valueId);
        }

        [oDataRoute("searches({searchId})/performSearch(parameters={parameters})")]
        internal JToken PerformSearch(Guid searchId, JToken parameters, [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataExtraProperties] out Dictionary<string, object> properties,
            [oDataQueryOption("$filter")] string filters = "",
            [oDataQueryOption("$skip")] int skip = 0, [oDataQueryOption("$top")] int top = 1000)
        {
            // Turns the OData $filter text into the filter form the search engine takes. The
            // result also decides below whether the engine or the framework filters.
            var calculatedFilters = _filterTransformer.Transform(filters);

            // Merges the transformed filter into the caller's search parameters, so the engine
            // receives a single parameter set.
            parameters = MergeSearchOptions(parameters, calculatedFilters);

            // Converts OData skip/top into the page number the engine pages by.
            var remappedPageNumber = GetActualPage(top, skip);
            // Runs before the engine call because it may rewrite skip, top and the page number by
            // ref when the engine is not handling the filter. The call below must use those
            // adjusted values.
            ResetDefaultValuesIfQueryEngineIsNotHandlingTheFilter(filters, calculatedFilters, ref skip, ref top, ref remappedPageNumber);

            // The merged JToken is serialised to a string, since the engine takes the parameters
            // as text.
            var queryResponse = _rubik.GetSearchResults(Credential, searchId,
                parameters.ToString(), remappedPageNumber, top);
            // By default this is the engine's total across all pages; it is overwritten below if
            // the framework takes over.
            count = queryResponse.TotalRecords;

            // The search is fetched to learn its entity, which tags the response and drives the
            // JSON conversion.
            var search = _rubik.GetSearch(Credential, searchId);
            properties = new Dictionary<string, object> { { "prirenor.entity", search.Entity } };

            // Decides, from the raw and transformed filters, whether the framework must apply
            // filtering and paging to the returned rows.
            letTheFrameworkDoTheJob = ValidateIfODataFrameworkShouldDoTheFilterAndpaging(filters, calculatedFilters);

            if(letTheFrameworkDoTheJob)
            {
                // When the framework filters, the engine's total would not match the filtered
                // rows, so -1 replaces it.
                count = -1;
            }

            return _jsons.CollectionDataToJson(search.Entity, queryResponse.CollectionsData);
        }

        [oDataRoute("searches({searchId})/results")]
        internal JToken GetEmptySearchResults(Guid searchId, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
         [oDataExtraProperties] out Dictionary<string, object> properties, [oDataQueryOption("$filter")] string filters = "",
            [oDataQueryOption("$skip")] int skip = 0, [oDataQueryOption("$top")] int top = 1000)
        {
            // Unlike PerformSearch, there are no caller parameters here, so the transformed filter
            // itself is sent to the engine as the search parameters.
            var calculatedFilters = _filterTransformer.Transform(filters);

            var remappedPageNumber = GetActualPage(top, skip);
            // This must precede the engine call for the same reason as in PerformSearch: skip, top
            // and the page may be rewritten by ref.
            ResetDefaultValuesIfQueryEngineIsNotHandlingTheFilter(filters, calculatedFilters, ref skip, ref top, ref remappedPageNumber);

            var queryResponse = _rubik.GetSearchResults(Credential, searchId, calculatedFilters, remappedPageNumber, top);
            // The engine total passes through GetCount here, whereas PerformSearch assigns
            // TotalRecords directly.
            count = GetCount(queryResponse.TotalRecords);
            var search = _rubik.GetSearch(Credential, searchId);
            properties = new Dictionary<string, object> { { "prirenor.entity", search.Entity } };

            letTheFrameworkDoTheJob = ValidateIfODataFrameworkShouldDoTheFilterAndpaging(filters, calculatedFilters);

            if(letTheFrameworkDoTheJob)
            {
                count = -1;
            }

            return _jsons.CollectionDataToJson(search.Entity, queryResponse.CollectionsData);
        }

        [oDataRoute("searches({searchId})/results({id})")]
        internal JToken GetEmptySearchResult(Guid searchId, Guid id, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // Maps the result Guid to the entity's own id, which the filter and the engine call
            // both need.
            var entityId = GetIdByGuid(search.Entity, id);
            // The doubled braces are string.Format escapes for literal braces. An id of 42 yields
            // [{"xpath": "id", "searchType": "exact", "value":"42"}], an exact match on that one
            // record.
            var filter = string.Format("[{{\"xpath\": \"id\", \"searchType\": \"exact\", \"value\":\"{0}\"}}]", entityId);
            var queryResponse = _rubik.GetSearchResult(Credential, searchId, filter, entityId, 1, 1);
            // The response is tagged with the search's entity so the framework knows which entity
            // the single record belongs to.
            properties = new Dictionary<string, object> { { "prirenor.entity", search.Entity } };
            return _jsons.EntityDataToJson(search.Entity, queryResponse);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations")]
        internal JToken GetSearchNavigations(Guid searchId, Guid id)
        {
            // Navigations belong to the entity type, so only the search's entity is needed here,
            // not the result id.
            var search = _rubik.GetSearch(Credential, searchId);
            return GetEntityNavigations(search.Entity);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})")]
        internal JToken GetSearchNavigation(Guid searchId, Guid id, Guid entityId)
        {
            // First throws InvalidOperationException when no navigation matches. The match
            // compares strings, so each JSON id must use Guid's default lowercase hyphenated
            // format to be found.
            return GetSearchNavigations(searchId, id).Cast<JToken>().First(t => t["id"].ToString() == entityId.ToString());
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values")]
        internal JToken GetSearchNavigationEntitiesData(Guid searchId, Guid id, Guid entityId, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // Maps the result Guid to the render id of the record that the navigation starts from.
            var entityRenderId = GetIdByGuid(search.Entity, id);
            var navigationIdChain = new List<Guid> { entityId };
            // A one-hop chain resolves the entity type the navigation points to. The response is
            // tagged with that target, not with the search's entity, because the instances
            // returned belong to it.
            var targetEntityId = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigationIdChain);
            properties = new Dictionary<string, object> { { "prirenor.entity", targetEntityId } };
            // The instances are read from the source side: the search's entity, the starting
            // record and the navigation id.
            return GetNavigationEntityInstancesJson(search.Entity, entityRenderId, entityId);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({relationId})/values({id2})")]
        internal JToken GetSearchNavigationEntityData(Guid searchId, Guid id, Guid relationId, Guid id2, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // The record id2 is read through the relation relationId starting from the search's
            // entity. The helper fills the entity tag.
            return GetEntityData(search.Entity, relationId, id2, out properties);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations")]
        internal JToken GetSearchNavigations_secondLevel(Guid searchId, Guid id, Guid entityId, Guid id2)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var navigationIdChain = new List<Guid> { entityId };
            // The first navigation's target entity is the source for second-level navigations, so
            // its navigation list is returned.
            var entityIdForEntityData = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigationIdChain);
            return GetEntityNavigations(entityIdForEntityData);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})")]
        internal JToken GetSearchNavigation_secondLevel(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2)
        {
            // Picks one navigation from the second-level list with the same string comparison as
            // the first level. It throws if entityId2 is not in that list.
            return
                GetSearchNavigations_secondLevel(searchId, id, entityId, id2).Cast<JToken>()
                    .First(t => t["id"].ToString() == entityId2.ToString());
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values")]
        internal JToken GetSearchNavigationEntitiesData_secondLevel(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // The chain holds only the first hop. The helper follows entityId2 from record id2 to
            // reach the second level.
            var navigationIdChain = new List<Guid> { entityId };
            return GetNavigationEntitiesData(search.Entity, navigationIdChain, id2, entityId2, out properties);
        }

        /// <summary>
        /// This overload of the same name adds id3 and is reached through its own longer route.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})")]
        internal JToken GetSearchNavigationEntitiesData_secondLevel(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var navigationIdChain = new List<Guid> { entityId };
            // The entity reached by the first hop is the source type for reading record id3
            // through navigation entityId2.
            var entityIdForEntityData = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigationIdChain);
            return GetEntityData(entityIdForEntityData, entityId2, id3, out properties);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations")]
        internal JToken GetSearchNavigations_thirdLevel(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // Two hops (entityId then entityId2) give the entity whose navigations form the third
            // level.
            var navigationIdChain = new List<Guid> { entityId, entityId2 };
            var entityIdForEntityData = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigationIdChain);
            return GetEntityNavigations(entityIdForEntityData);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})")]
        internal JToken GetSearchNavigation_thirdLevel(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3)
        {
            // It throws InvalidOperationException if entityId3 matches no third-level navigation.
            return GetSearchNavigations_thirdLevel(searchId, id, entityId, id2, entityId2, id3).Cast<JToken>().First(t => t["id"].ToString() == entityId3.ToString());
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values")]
        internal JToken GetSearchNavigationEntitiesData_thirdLevel(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // The two-hop chain plus record id3 and navigation entityId3 reach the third-level
            // instances.
            var navigationIdChain = new List<Guid> { entityId, entityId2 };
            return GetNavigationEntitiesData(search.Entity, navigationIdChain, id3, entityId3, out properties);
        }

        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})")]
        internal JToken GetSearchNavigationEntitiesData_thirdLevel(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var navigationIdChain = new List<Guid> { entityId, entityId2 };
            // The entity after two hops is the source type for reading record id4 through
            // navigation entityId3.
            var entityIdForEntityData = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigationIdChain);
            return GetEntityData(entityIdForEntityData, entityId3, id4, out properties);
        }

        /// <summary>
        /// Lists the actions for one result record rather than for the entity type. It uses the
        /// same count-then-slice or hand-off pattern as GetSearchActions.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/actions")]
        internal JToken GetEmptySearchResulActions(Guid searchId, Guid id, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$top")] int top = 100,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            var search = _rubik.GetSearch(Credential, searchId);
            var entityId = GetIdByGuid(search.Entity, id);
            // Actions are requested for the specific entity id, so the list can depend on that
            // record.
            var actions = _rubik.GetActions(search.Entity, entityId, Credential);
            if (!QueryParamFilterIsIncluded())
            {
                // The total is counted before slicing, so count covers every action for the
                // record.
                count = actions.Count();
                actions = actions.Skip(skip).Take(top);
            }
            else
            {
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }
            var stakeholderGuids =
                _stakeholderFacade.GetStakeHolderAssociatedUser
                    (Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.ActionsToJson(actions, stakeholderGuids);
        }

        [oDataRoute("searches({searchId})/results({id})/actions({actionId})")]
        internal JToken GetEmptySearchResulActions(Guid searchId, Guid id, Guid actionId)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityId = GetIdByGuid(search.Entity, id);
            // The action is resolved in the context of the one record, by its entity and id.
            var action = _rubik.GetAction(search.Entity, entityId, actionId, Credential);
            var stakeholderGuids =
                _stakeholderFacade.GetStakeHolderAssociatedUser
                    (Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.ActionToJson(action, stakeholderGuids);
        }

        [oDataRoute("searches({searchId})/results({id})/actions({actionId})/relatedEntities")]
        internal JToken GetSearchResultsActionRelatedEntities(Guid searchId, Guid id, Guid actionId)
        {
            // Delegates to the shared helper keyed by actionId, as the search-level route does.
            return GetActionRelatedEntities(actionId);
        }

        [oDataRoute("searches({searchId})/results({id})/actions({actionId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetSearchResultsActionRelatedEntity(Guid searchId, Guid id, Guid actionId,
            Guid relatedEntityRenderId)
        {
            // searchId, not the result id, is what the shared helper receives here.
            return GetRelatedEntity(searchId, actionId, relatedEntityRenderId);
        }

        [oDataRoute("searches({searchId})/results({id})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetSearchResultsActionRelatedEntityValues(Guid searchId, Guid id, Guid actionId,
            Guid relatedEntityRenderId)
        {
            return GetRelatedEntityValues(actionId, relatedEntityRenderId);
        }

        [oDataRoute("searches({searchId})/results({id})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetSearchResultsActionRelatedEntityValue(Guid searchId, Guid id, Guid actionId, Guid relatedEntityRenderId,
            Guid valueId)
        {
            return GetRelatedEntityValue(searchId, actionId, relatedEntityRenderId, valueId);
        }

        /// <summary>
        /// Executes an action on one search result by resolving the record and the action, then
        /// creating a case from them.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteActionForSearch(Guid searchId, Guid id, Guid actionId, JToken parameters)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityId = GetIdByGuid(search.Entity, id);
            // The action is fetched in the record's context before the case is created from it, so
            // the create call gets the resolved action object, not just its id.
            var action = _rubik.GetAction(search.Entity, entityId, actionId, Credential);
            // Caller parameters are passed through unchanged as a JToken. The response's Id is
            // returned to identify the created case.
            var wsResponse = _rubik.CreateCaseFromPrirenorAction(Credential, search.Entity,
                entityId, action, parameters);
            return wsResponse.Id;
        }

        #endregion

        #region Relevants

        /// <summary>
        /// Lists the relevants for the current credential, using the same count-then-slice or
        /// framework hand-off pattern as the action lists.
        /// </summary>
        [oDataRoute("relevants")]
        internal JToken GetRelevants([oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, 
            [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            var relevants = _rubik.GetRelevants(Credential);
            if (!QueryParamFilterIsIncluded())
            {
                // Counted before slicing, so count is the full number of relevants.
                count = relevants.Count();
                relevants = relevants.Skip(skip).Take(top);
            }
            else
            {
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }
            var stakeholderGuids =
                _stakeholderFacade.GetStakeHolderAssociatedUser
                    (Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.RelevantsToJson(relevants, stakeholderGuids);
        }

        [oDataRoute("relevants({relevantId})")]
        internal JToken GetRelevant(Guid relevantId)
        {
            // Fetches one relevant for the credential. Stakeholder Guids are collected as in the
            // list route.
            var relevant = _rubik.GetRelevant(Credential, relevantId);
            var stakeholderGuids =
                _stakeholderFacade.GetStakeHolderAssociatedUser
                    (Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.RelevantToJson(relevant, stakeholderGuids);
        }

        [oDataRoute("relevants({relevantId})/actions")]
        internal JToken GetRelevantActions(Guid relevantId, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
          [oDataQueryOption("$top")] int top = 100,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            var relevant = _rubik.GetRelevant(Credential, relevantId);
            // Follows the relevant's process to its process definition, then to that process's
            // entity id, then to entity metadata. This gives the entity type whose actions apply.
            var relevantMetadata = CEntityManagerMD.GetEntityMD(_workflow.GetProcessDefinition(relevant.Process).GetProcessEntityId());
            // The metadata's Guid is wrapped in a new Guid so it can key the same context action
            // lookup that searches use.
            var actions = _rubik.GetEntityActionsInContext(new Guid(relevantMetadata.Guid), Credential);
            if (!QueryParamFilterIsIncluded())
            {
                // The total is counted before Skip/Take, as in the other list routes.
                count = actions.Count();
                actions = actions.Skip(skip).Take(top);
            }
            else
            {
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }

            var stakeholderGuids =
                _stakeholderFacade.GetStakeHolderAssociatedUser
                    (Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.ActionsToJson(actions, stakeholderGuids);
        }

        [oDataRoute("relevants({relevantId})/actions({actionId})")]
        internal JToken GetRelevantAction(Guid relevantId, Guid actionId)
        {
            // Delegates to the shared action helper by actionId.
            return GetAction(actionId);
        }

        [oDataRoute("relevants({searchId})/actions({actionId})/relatedEntities")]
        internal JToken GetRelevantActionRelatedEntities(Guid searchId, Guid actionId)
        {
            // The route names the relevant's key searchId, and this method passes only actionId
            // on.
            return GetActionRelatedEntities(actionId);
        }

        [oDataRoute("relevants({searchId})/actions({actionId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetRelevantActionRelatedEntity(Guid searchId, Guid actionId,
            Guid relatedEntityRenderId)
        {
            // The relevant's key, bound as searchId, is passed on unchanged to the shared
            // related-entity helper.
            return GetRelatedEntity(searchId, actionId, relatedEntityRenderId);
        }

        [oDataRoute("relevants({searchId})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetRelevantActionRelatedEntityValues(Guid searchId, Guid actionId,
            Guid relatedEntityRenderId)
        {
            // Delegates with only the action and render ids.
            return GetRelatedEntityValues(actionId, relatedEntityRenderId);
        }

        #endregion
    }
}
