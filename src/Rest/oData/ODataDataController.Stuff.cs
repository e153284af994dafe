/*
 * Serves read-only OData routes over "stuff" items and searches, plus one route that turns a stuff
 * action into a case. Most methods load the stuff's metadata through _rubik, map a row Guid to its
 * internal id with GetIdByGuid, and pass the data with the user's stakeholder entity Guids to a
 * _jsons serializer. Collection routes page the data themselves unless a filter query parameter is
 * present, in which case counting and paging are left to the framework. Navigation routes go up to
 * three levels deep by passing the chain of relation ids from the URL to _navigations. Routes for
 * a single item call the matching collection method and pick the element whose "id" matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Prirenor.oData.Core.Routing;
using Prirenor.oData.Controllers;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.OAuth2.CustomAttributes;
using PrivaTo.Rest.oData.Utils;
using PrivaTo.Rest.oData.Utils.Filters;
using PrivaTo.Rest.oData.Utils.Utils;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData
{
    public partial class ODataDataController : oDataController
    {
        /// <summary>
        /// Lists every stuff the credential can see. The total is taken before paging: with 250
        /// items, skip 200 and top 100, count is 250 and 50 items are returned.
        /// </summary>
        [oDataRoute("stuff")]
        internal JToken GetStuffs(
            [oDataTotalCount]out int count,
            [oDataManageQueryOptions]out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$top")]int top = 100,
            [oDataQueryOption("$skip")]int skip = 0)
        {
            // Out parameters must be assigned on every path, so this starts false and only the
            // filter branch below changes it.
            letTheFrameworkDoTheJob = false;

            var stuffs = _rubik.GetStuffsMetadata(Credential);
            // With a filter in the query, paging here would drop rows before the filter ran, so
            // this method only pages when no filter parameter is present.
            if (!QueryParamFilterIsIncluded())
            {
                count = stuffs.Count();

                stuffs = stuffs.Skip(skip).Take(top);
            }
            else
            {
                // Assigns both out values so the framework applies the filter, then counts and
                // pages the full sequence.
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }

            // The serializer gets the Guids of the entities the current user is linked to as a
            // stakeholder, not the stakeholder objects themselves.
            var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.StuffsToJson(stuffs, stakeholders);
        }

        /// <summary>
        /// Single stuff by id, serialized with the same stakeholder list as the collection route.
        /// </summary>
        [oDataRoute("stuff({stuffId})")]
        internal JToken GetStuffs(Guid stuffId)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);

            var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.StuffToJson(stuff, stakeholders);
        }

        [oDataRoute("stuff({stuffId})/actions")]
        internal JToken GetStuffActions(Guid stuffId, [oDataTotalCount]out int count, [oDataManageQueryOptions]out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")]int top = 100, [oDataQueryOption("$skip")]int skip = 0)
        {
            letTheFrameworkDoTheJob = false;

            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);

            // Actions are looked up on the stuff's right entity, not on the stuff id, so the stuff
            // metadata has to be loaded first.
            var entityActions = _rubik.GetEntityActionsInContext(stuff.GuidRightEntity, Credential);
            if (!QueryParamFilterIsIncluded())
            {
                count = entityActions.Count();

                entityActions = entityActions.Skip(skip).Take(top);
            }
            else
            {
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }

            var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.ActionsToJson(entityActions, stakeholders);
        }

        /// <summary>
        /// Only actionId is passed on, to the GetAction overload that takes a single Guid, so the
        /// stuff id in the route does not take part in the lookup.
        /// </summary>
        [oDataRoute("stuff({stuffId})/actions({actionId})")]
        internal JToken GetStuffAction(Guid stuffId, Guid actionId)
        {
            return GetAction(actionId);
        }

        /// <summary>
        /// Returns the data rows of a stuff. The default page size here is 1000, not the 100 used
        /// by the metadata routes.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values")]
        internal JToken GetStuffEntities(
            Guid stuffId,
            [oDataTotalCount]out int count,
            [oDataManageQueryOptions]out bool letTheFrameworkDoTheJob,
            [oDataExtraProperties]out Dictionary<string, object> properties,
            [oDataQueryOption("$filter")]string filters = "",
            [oDataQueryOption("$skip")]int skip = 0,
            [oDataQueryOption("$top")]int top = 1000)
        {
            // The raw $filter is kept next to the transformed one, because the check further down
            // compares the two.
            var transformedFilter = _filterTransformer.Transform(filters);

            // Page number for the query engine, worked out from top and skip, since the engine
            // takes a page rather than an offset.
            var defaultPage = GetActualPage(top, skip);

            // When the query engine can't take the filter, it is asked for the first 1000 rows, which the
            // framework then filters and pages.
            ResetDefaultValuesIfQueryEngineIsNotHandlingTheFilter(filters, transformedFilter, ref skip, ref top, ref defaultPage);

            // transformedFilter is passed by ref, so after this call it holds the filter the
            // engine actually used, and that value feeds the check at the end. The engine can also
            // set letTheFrameworkDoTheJob here by itself.
            var result = _rubik.GetStuffDataCollection(Credential, stuffId, defaultPage, top, ref transformedFilter, out letTheFrameworkDoTheJob);
            // The engine's total, used unchanged only when the engine did the filtering and
            // paging.
            count = result.TotalRecords;

            var stuff = _rubik.GetStuffMetadata(stuffId);

            // Sent as an extra property so the payload carries the Guid of the entity the rows
            // belong to.
            properties = new Dictionary<string, object> { { "prirenor.entity", stuff.GuidRightEntity } };

            var json = _jsons.CollectionDataToJson(stuff.GuidRightEntity, result.CollectionsData);

            // Second check, run only when the engine did not already ask the framework to filter
            // and page. It decides from the raw and transformed filters.
            if (!letTheFrameworkDoTheJob)
                letTheFrameworkDoTheJob = ValidateIfODataFrameworkShouldDoTheFilterAndpaging(filters, transformedFilter);

            // Once the framework filters the returned rows, the engine's TotalRecords no longer
            // matches what the client receives. For example, 1000 rows fetched and 12 left after
            // the filter would still report the engine's total, so -1 is reported instead.
            if (letTheFrameworkDoTheJob)
                count = -1;

            return json;
        }

        [oDataRoute("stuff({stuffId})/values({id})")]
        internal JToken GetStuffEntity(
            Guid stuffId,
            Guid id,
            [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);

            // Maps the public row Guid to the internal id that GetEntityInstanceJson expects for
            // this entity.
            var prirenorId = GetIdByGuid(stuff.GuidRightEntity, id);

            properties = new Dictionary<string, object> { { "prirenor.entity", stuff.GuidRightEntity } };

            return GetEntityInstanceJson(stuff.GuidRightEntity, prirenorId);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations")]
        internal JToken GetStuffNavigations(Guid stuffId, Guid id)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);

            // The list is built from the stuff's entity alone, so the row id does not enter the
            // call.
            return GetEntityNavigations(stuff.GuidRightEntity);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})")]
        internal JToken GetStuffNavigation(Guid stuffId, Guid id, Guid entityId)
        {
            // Uses First, so an entityId with no matching navigation throws
            // InvalidOperationException instead of returning null. Ids are compared by their
            // string form, and the navigations result must be a JArray or the cast throws.
            return ((JArray)GetStuffNavigations(stuffId, id)).First(t => t["id"].ToString() == entityId.ToString());
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values")]
        internal JToken GetStuffNavigationEntitiesData(Guid stuffId, Guid id, Guid entityId, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);
            var prirenorId = GetIdByGuid(stuff.GuidRightEntity, id);

            // Chain of relation ids taken from the URL in path order; at this depth it holds one
            // id.
            var relations = new List<Guid> { entityId };
            // Walks the chain of relation ids from the business object's entity to reach the
            // entity they point to. That entity, not the root, is reported as prirenor.entity for
            // the returned rows.
            Guid targetEntity = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, relations);

            properties = new Dictionary<string, object> { { "prirenor.entity", targetEntity } };
            // Rows are read from the root entity and row through the relation entityId, while the
            // extra property set just above names the target entity.
            return GetNavigationEntityInstancesJson(stuff.GuidRightEntity, prirenorId, entityId);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({relationId})/values({id2})")]
        internal JToken GetStuffNavigationEntityData(Guid stuffId, Guid id, Guid relationId, Guid id2, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);

            // The root entity and relationId identify where row id2 lives. properties is filled by
            // GetEntityData.
            return GetEntityData(stuff.GuidRightEntity, relationId, id2, out properties);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations")]
        internal JToken GetStuffNavigationsEntity_secondLevel(
            Guid stuffId, Guid id, Guid entityId, Guid id2)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);
            var relations = new List<Guid> { entityId };
            // Resolves the entity reached through the first relation; its navigations are the
            // second-level ones.
            Guid entityGuid = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, relations);
            return GetEntityNavigations(entityGuid);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})")]
        internal JToken GetStuffNavigationEntity_secondLevel(
            Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2)
        {
            // Same lookup by string id as the first level; throws when entityId2 is not among the
            // second-level navigations.
            return ((JArray)GetStuffNavigationsEntity_secondLevel(stuffId, id, entityId, id2)).First(t => t["id"].ToString() == entityId2.ToString());
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values")]
        internal JToken GetStuffNavigationEntitiesData_secondLevel(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);
            var relations = new List<Guid> { entityId };
            // The chain up to the current entity, the row id2 and the next relation entityId2 are
            // passed together; properties is filled by GetNavigationEntitiesData.
            return GetNavigationEntitiesData(stuff.GuidRightEntity, relations, id2, entityId2, out properties);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})")]
        internal JToken GetStuffNavigationEntityData_secondLevel(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);

            var relations = new List<Guid> { entityId };
            // The pattern at each depth is the same: resolve the entity reached by the earlier
            // relations, then read the row through the last relation, here entityId2 and id3.
            Guid entityGuid = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, relations);
            return GetEntityData(entityGuid, entityId2, id3, out properties);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations")]
        internal JToken GetStuffNavigationsEntity_thirdLevel(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);
            // Two relations in path order lead to the entity whose navigations are the third-level
            // ones.
            var relations = new List<Guid> { entityId, entityId2 };
            Guid entityGuid = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, relations);
            return GetEntityNavigations(entityGuid);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})")]
        internal JToken GetStuffNavigationEntity_thirdLevel(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3)
        {
            // Throws when entityId3 matches no third-level navigation.
            return ((JArray)GetStuffNavigationsEntity_thirdLevel(stuffId, id, entityId, id2, entityId2, id3)).First(t => t["id"].ToString() == entityId3.ToString());
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values")]
        internal JToken GetStuffNavigationEntitiesData_thirdLevel(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);
            // Order matters: entityId must come before entityId2, because the chain is walked from
            // the root entity.
            var relations = new List<Guid>();
            relations.Add(entityId);
            relations.Add(entityId2);
            return GetNavigationEntitiesData(stuff.GuidRightEntity, relations, id3, entityId3, out properties);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})")]
        internal JToken GetStuffNavigationEntitiesData_thirdLevel(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            var stuff = _rubik.GetStuffMetadata(Credential, stuffId);
            var relations = new List<Guid> { entityId, entityId2 };
            Guid entityGuid = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, relations);
            // Reads row id4 through the third relation from the entity reached by the first two.
            return GetEntityData(entityGuid, entityId3, id4, out properties);
        }

        /// <summary>
        /// Actions of one row of a stuff, counted and paged the same way as the stuff-level actions
        /// route.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/actions")]
        internal JToken GetActions(Guid stuffId, Guid id,
            [oDataTotalCount]out int count, [oDataManageQueryOptions]out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$top")]int top = 100, [oDataQueryOption("$skip")]int skip = 0)
        {
            letTheFrameworkDoTheJob = false;

            var stuff = _rubik.GetStuffMetadata(stuffId);

            var prirenorId = GetIdByGuid(stuff.GuidRightEntity, id);

            // Unlike GetStuffActions, the actions here depend on the row instance as well as on
            // the entity.
            var entityActions = _rubik.GetActions(stuff.GuidRightEntity, prirenorId, Credential);
            if (!QueryParamFilterIsIncluded())
            {
                count = entityActions.Count();
                entityActions = entityActions.Skip(skip).Take(top);
            }
            else
            {
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            }

            var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.ActionsToJson(entityActions, stakeholders);
        }

        [oDataRoute("stuff({stuffId})/values({id})/actions({actionId})")]
        internal JToken GetAction(Guid stuffId, Guid id, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);

            var prirenorId = GetIdByGuid(stuff.GuidRightEntity, id);

            // The action is resolved for this row and credential, with the same lookup sequence
            // used by the related-entity and execute routes below.
            var action = _rubik.GetAction(stuff.GuidRightEntity, prirenorId, actionId, Credential);

            var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.ActionToJson(action, stakeholders);
        }

        [oDataRoute("stuff({stuffId})/values({id})/actions({actionId})/relatedEntities")]
        internal JToken GetActionRelatedEntities(Guid stuffId, Guid id, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);

            var prirenorId = GetIdByGuid(stuff.GuidRightEntity, id);

            var action = _rubik.GetAction(stuff.GuidRightEntity, prirenorId, actionId, Credential);

            // Related entities are built from the form the action refers to, through
            // action.Action.Reference.
            return _jsons.RelatedEntitiesToJsonGivenFormParentGuid(action.Action.Reference);
        }

        [oDataRoute("stuff({stuffId})/values({id})/actions({actionId})/relatedEntities({relatedEntityRenderId})")]
        internal JToken GetActionRelatedEntity(Guid stuffId, Guid id, Guid actionId, Guid relatedEntityRenderId)
        {
            // Throws when no related entity has the requested id.
            return ((JArray)GetActionRelatedEntities(stuffId, id, actionId)).First(re => re["id"].ToString() == relatedEntityRenderId.ToString());
        }

        [oDataRoute("stuff({stuffId})/values({id})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values")]
        internal JToken GetActionRelatedEntityValues(Guid stuffId, Guid id, Guid actionId, Guid relatedEntityRenderId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);

            var prirenorId = GetIdByGuid(stuff.GuidRightEntity, id);

            var action = _rubik.GetAction(stuff.GuidRightEntity, prirenorId, actionId, Credential);

            // Values of one related entity of the action's form, chosen by its render id.
            return _jsons.RelatedEntityValuesToJsonGivenFormParentGuid(action.Action.Reference, relatedEntityRenderId);
        }

        [oDataRoute("stuff({stuffId})/values({id})/actions({actionId})/relatedEntities({relatedEntityRenderId})/values({valueId})")]
        internal JToken GetActionRelatedEntityValue(Guid stuffId, Guid id, Guid actionId, Guid relatedEntityRenderId, Guid valueId)
        {
            // Throws when valueId is not among the related entity's values.
            return ((JArray)GetActionRelatedEntityValues(stuffId, id, actionId, relatedEntityRenderId)).First(rev => rev["id"].ToString() == valueId.ToString());
        }

        /// <summary>
        /// Resolves the row and action as GetAction does, then creates a case from the action with
        /// the client's parameters.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteActionForStuff(Guid stuffId, Guid id, Guid actionId, JToken parameters)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);

            var prirenorId = GetIdByGuid(stuff.GuidRightEntity, id);

            var action = _rubik.GetAction(stuff.GuidRightEntity, prirenorId, actionId, Credential);

            // Only the id of the created case is returned, not the case itself.
            return _rubik.CreateCaseFromPrirenorAction(Credential, stuff.GuidRightEntity, prirenorId, action, parameters).Id;
        }

        [oDataRoute("searches")]
        internal JToken GetSearches()
        {
            // Searches visible to the credential, serialized with the user's stakeholder entity
            // Guids.
            var searches = _rubik.GetSearches(Credential);

            var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.SearchesToJson(searches, stakeholders);
        }

        [oDataRoute("searches({searchId})")]
        internal JToken GetSearch(Guid searchId)
        {
            var search = _rubik.GetSearch(Credential, searchId);

            var stakeholders = _stakeholderFacade.GetStakeHolderAssociatedUser(Credential.UserId).Select(sh => sh.GuidEntity).ToList();
            return _jsons.SearchToJson(search, stakeholders);
        }

        [oDataRoute("searches({searchId})/relatedEntities")]
        internal JToken GetSearchRelatedEntities(Guid searchId)
        {
            var search = _rubik.GetSearch(Credential, searchId);

            // Related entities come from the search's form, while the action routes use the
            // action's referenced form.
            return _jsons.RelatedEntitiesToJsonGivenFormGuid(search.Form);
        }

        [oDataRoute("searches({searchId})/relatedEntities({relatedEntityId})")]
        internal JToken GetSearchRelatedEntities(Guid searchId, Guid relatedEntityId)
        {
            // Throws when relatedEntityId matches no related entity of the search form.
            return ((JArray)GetSearchRelatedEntities(searchId)).First(re => re["id"].ToString() == relatedEntityId.ToString());
        }

        [oDataRoute("searches({searchId})/relatedEntities({relatedEntityId})/values")]
        internal JToken GetSearchRelatedEntityValues(Guid searchId, Guid relatedEntityRenderId)
        {
            var search = _rubik.GetSearch(Credential, searchId);

            return _jsons.RelatedEntityValuesToJsonGivenFormGuid(search.Form, Guid.Empty, relatedEntityRenderId, null);
        }

        [oDataRoute("searches({searchId})/relatedEntities({relatedEntityId})/values({id})")]
        internal JToken GetSearchRelatedEntityValue(Guid searchId, Guid relatedEntityRenderId, Guid valueId)
        {
            // FirstOrDefault here returns null when no value matches, while the other single-item
            // routes in this class throw.
            return ((JArray)GetSearchRelatedEntityValues(searchId, relatedEntityRenderId)).FirstOrDefault(r => r["id"].ToString() == valueId.ToString());
        }
    }
}
