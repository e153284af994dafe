/*
 * Serves read-only OData metadata under odata/metadata for four roots: stakeholders with their
 * stuff, searches and relevants, plus process definitions. Each route loads metadata through the
 * injected services and turns it into a JToken through _jsons. Navigation routes pass a root
 * entity and an ordered list of navigation ids to _navigations, which yields the target entity
 * whose navigations or actions are then listed, up to three levels deep. Collection routes either
 * page in memory with $skip and $top or, when the query string contains $filter, leave filtering,
 * paging and counting to the framework. The two overrides at the end trace each response and error
 * when the trace level allows it.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Configuration;
using PrireNor.Defs;
using PrireNor.Defs.Traces;
using PrireNor.EntityManager;
using Prirenor.Metadata;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Util;
using PrireNor.Web.Interfaces.Entities.Actions;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Entities.Rubik;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.Web.Interfaces.Searches.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.WFES;
using PrivaTo.Rest.oData.Metadata;
using PrivaTo.Rest.oData.Trace;
using PrivaTo.Rest.oData.Utils;
using Prirenor.BusinessEntities.Entities;
using Prirenor.BusinessEntities.Entities.Billing;
using Prirenor.Diagnostics.Collector;
using Prirenor.Interfaces.Templates.Model;
using Prirenor.Metadata.Entities;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Searches.Contracts;
using Prirenor.Metadata.Entities.Shortcuts;
using Prirenor.oData.Controllers;
using Prirenor.oData.Core.Routing;
using Prirenor.oData.Metadata;
using Prirenor.oData.Metadata.Queries;
using Prirenor.Trace;
using Prirenor.WebApi.ActionHandlers;
using Prirenor.WebApi.Models.Cases;
using Prirenor.WebApi.Models.Process;
using Prirenor.WFES.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirenor.oData.Core.Models;
using Prirenor.Interfaces.Templates;

#endregion

namespace PrivaTo.Rest.oData
{
    /// <summary>
    /// Every route template below is relative to the odata/metadata prefix. For example, the
    /// stakeholders({stakeholderId}) template is reached as
    /// odata/metadata/stakeholders(&lt;guid&gt;), and the Guid in parentheses binds to the
    /// parameter with the same name.
    /// </summary>
    [AllowOAuth2]
    [RoutePrefix("odata/metadata")]
    public class ODataMetadataController : oDataController
    {
        /// <summary>
        /// The builder picks one of the two strategy types once for each controller instance.
        /// CallBackResponse and CallBackError both write through this instance.
        /// </summary>
        private readonly ITraceStrategy<ODataTraceProperties> _traceStrategy =
            TraceStrategyBuilder.GetStrategy<ODataCloudTraceStrategy, ODataOnPremiseTraceStrategy, ODataTraceProperties>();

        /// <summary>
        /// The null initializers are always overwritten by the constructor, which is the only place
        /// these read-only fields are set.
        /// </summary>
        private readonly IJsonServices _jsons = null;
        private readonly IRubikServices _rubik = null;
        private readonly IWorkflowServices _workflow = null;
        private readonly IConfigurationManager _configurationManager = null;
        private readonly IEntitiesService _entitiesService = null;
        private readonly PrireNor.BL.EntityTemplates.ITemplates _templates = null;
        private readonly PrivaTo.Rest.oData.Utils.Utils.INavigationIdsResolver _navigations = null;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;


        /// <summary>
        /// The base controller receives this descriptor as a resource value, not as a value built
        /// at run time.
        /// </summary>
        protected override string MetadataDescriptor => MetadataResources.metadata;

        /// <summary>
        /// The dependencies are stored exactly as passed, with no null checks, so a missing service
        /// only fails when a route first uses it.
        /// </summary>
        public ODataMetadataController(IJsonServices jsons,
          IRubikServices rubik,
          IWorkflowServices workflow,
          IConfigurationManager configurationManager,
          IEntitiesService entitiesService,
          PrireNor.BL.EntityTemplates.ITemplates templates,
          PrivaTo.Rest.oData.Utils.Utils.INavigationIdsResolver navigationIdsResolver,
          IAuthenticationService authenticationService,
          IAuthorizationHandlerFacade authorizationFacade
          )
        {
            _jsons = jsons;
            _rubik = rubik;
            _workflow = workflow;
            _configurationManager = configurationManager;
            _entitiesService = entitiesService;
            _templates = templates;
            _navigations = navigationIdsResolver;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        [oDataRoute("stakeholders")]
        internal JToken GetStakeholders()
        {
            // This route returns the full list from _rubik and takes no $top, $skip or count
            // parameters, so nothing is paged.
            var stakeholders = _rubik.GetStakeholders();
            return _jsons.StakeholdersToJson(stakeholders);
        }

        [oDataRoute("stakeholders({stakeholderId})")]
        internal JToken GetStakeholder(Guid stakeholderId)
        {
            var bEntity = _rubik.GetStakeholder(stakeholderId);
            // This call passes null as the stakeholder list, while every other single-item route
            // passes a one-element list holding the route's stakeholder id.
            return _jsons.StakeholderToJson(bEntity, null);
        }

        /// <summary>
        /// The attribute names the page, and the method body then validates it explicitly by
        /// passing its own MethodInfo, which carries this attribute.
        /// </summary>
        [AuthorizedPages(AuthorizationPages.Stuff)]
        [oDataRoute("stakeholders({stakeholderId})/stuff")]
        internal JToken GetStuffs(Guid stakeholderId, [oDataTotalCount] out int count,
          [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            // Authorization runs before any metadata is read. If the credential fails validation,
            // nothing below runs.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());
            // The flag starts false so that the in-memory branch leaves paging marked as already
            // done. Only the $filter branch switches it to true.
            letTheFrameworkDoTheJob = false;
            var stuffs = _rubik.GetStuffsMetadata(stakeholderId);

            // Count must be taken before Skip and Take so that it reports the total before paging,
            // not the size of the returned page.
            if (!QueryParamFilterIsIncluded())
            {
                count = stuffs.Count();
                stuffs = stuffs.Skip(skip).Take(top);
            }
            else
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            // The result is tagged with a one-element list holding this stakeholder's id, the same
            // way as the other stakeholder routes.
            return _jsons.StuffsToJson(stuffs, new List<Guid> { stakeholderId });
        }

        [AuthorizedPages(AuthorizationPages.Stuff)]
        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})")]
        internal JToken GetStuff(Guid stakeholderId, Guid stuffId)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());
            // The stuff is looked up by stuffId alone; the stakeholder id only tags the JSON
            // output.
            var stuff = _rubik.GetStuffMetadata(stuffId);
            return _jsons.StuffToJson(stuff, new List<Guid> { stakeholderId });
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/actions")]
        internal JToken GetStuffActions(Guid stakeholderId, Guid stuffId, [oDataTotalCount] out int count,
          [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            var stuff = _rubik.GetStuffMetadata(stuffId);
            // A stuff's actions belong to the entity in its GuidRightEntity. The list has a Count
            // property, so the paged result is converted back to a list with ToList.
            var actions = _rubik.GetEntityActions(stuff.GuidRightEntity);
            if (!QueryParamFilterIsIncluded())
            {
                count = actions.Count;
                actions = actions.Skip(skip).Take(top).ToList();
            }
            else
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            return _jsons.ActionsToJsonFromJsonVO(actions, new List<Guid> { stakeholderId });
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/actions({actionId})")]
        internal JToken GetStuffAction(Guid stakeholderId, Guid stuffId, Guid actionId)
        {
            // The action is fetched by actionId alone through the shared GetAction helper. The
            // stuffId segment only shapes the route.
            return GetAction(stakeholderId, actionId);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations")]
        internal JToken GetTemplateNavigations(Guid stakeholderId, Guid stuffId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            // The first navigation level lists the navigations of the stuff's GuidRightEntity.
            return GetTemplateNavigationsFromEntity(stuff.GuidRightEntity);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})")]
        internal JToken GetTemplateNavigation(Guid stakeholderId, Guid stuffId, Guid entityId)
        {
            // The match compares the string form of each item's id with Guid.ToString(), which is
            // lowercase and hyphenated. First throws InvalidOperationException when no navigation
            // matches.
            return GetTemplateNavigations(stakeholderId, stuffId).First(t => t["id"].ToString() == entityId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations")]
        internal JToken GetTemplateNavigations_secondLevel(Guid stakeholderId, Guid stuffId, Guid entityId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId };

            // A one-step path is resolved from the stuff's entity, giving the entity that the
            // navigation entityId points to, whose own navigations are then listed.
            var id = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetTemplateNavigationsFromEntity(id);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations({entityId2})")]
        internal JToken GetTemplateNavigation_secondLevel(Guid stakeholderId, Guid stuffId, Guid entityId, Guid entityId2)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId };
            // Only the first hop is resolved here. entityId2 is then picked from the target's
            // navigations, so it names a navigation and is not followed as a step.
            var id = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetTemplateNavigationsFromEntity_level(id, entityId2);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations({entityId2})/navigations")]
        internal JToken GetTemplateNavigations_thirdLevel(Guid stakeholderId, Guid stuffId, Guid entityId, Guid entityId2)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            // Both hops are followed in order, entityId and then entityId2. The navigations of the
            // final target are listed.
            var navigations = new List<Guid> { entityId, entityId2 };

            var id = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetTemplateNavigationsFromEntity(id);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})")]
        internal JToken GetTemplateNavigation_thirdLevel(Guid stakeholderId, Guid stuffId, Guid entityId, Guid entityId2, Guid entityId3)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            // The path again stops after two hops, and entityId3 is matched among the resulting
            // navigations with First, which throws when it is absent.
            var navigations = new List<Guid> { entityId, entityId2 };

            var id = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetTemplateNavigationsFromEntity(id).First(t => t["id"].ToString() == entityId3.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/actions")]
        internal JToken GetTemplateNavigationActions(Guid stakeholderId, Guid stuffId, Guid entityId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId };

            // The parameter is reused to hold the resolved target entity, whose actions are listed
            // without paging.
            entityId = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetActions(entityId, stakeholderId);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/actions({actionId})")]
        internal JToken GetTemplateNavigationActions(Guid stakeholderId, Guid stuffId, Guid entityId, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId };

            entityId = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            // FirstOrDefault returns null for an unknown action id, whereas the single-navigation
            // routes use First and throw.
            return GetActions(entityId, stakeholderId).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations({entityId2})/actions")]
        internal JToken GetTemplateNavigationActions_secondLevel(Guid stakeholderId, Guid stuffId, Guid entityId, Guid entityId2)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId, entityId2 };

            // All action routes under navigations resolve the full path of given ids, here two
            // hops, and list the actions of the entity reached.
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetActions(entityId2, stakeholderId);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations({entityId2})/actions({actionId})")]
        internal JToken GetTemplateNavigationActions_secondLevel(Guid stakeholderId, Guid stuffId, Guid entityId, Guid entityId2, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId, entityId2 };

            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetActions(entityId2, stakeholderId).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})/actions")]
        internal JToken GetTemplateNavigationActions_thirdLevel(Guid stakeholderId, Guid stuffId, Guid entityId, Guid entityId2, Guid entityId3)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId, entityId2, entityId3 };

            // Here the path has three hops and all three are followed before the target's actions
            // are listed.
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetActions(entityId3, stakeholderId);
        }

        [oDataRoute("stakeholders({stakeholderId})/stuff({stuffId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})/actions({actionId})")]
        internal JToken GetTemplateNavigationActions_thirdLevel(Guid stakeholderId, Guid stuffId, Guid entityId, Guid entityId2, Guid entityId3, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var navigations = new List<Guid> { entityId, entityId2, entityId3 };

            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, navigations);
            return GetActions(entityId3, stakeholderId).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/searches")]
        internal JToken GetSearches(Guid stakeholderId, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
          [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            // GetSearches is scoped by stakeholder id. Paging follows the same $filter rule as the
            // stuff list.
            var searches = _rubik.GetSearches(stakeholderId);
            if (!QueryParamFilterIsIncluded())
            {
                count = searches.Count();
                searches = searches.Skip(skip).Take(top);
            }
            else
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            return _jsons.SearchesToJson(searches, new List<Guid> { stakeholderId });
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})")]
        internal JToken GetSearch(Guid stakeholderId, Guid searchId)
        {
            // Searches are looked up with both ids, unlike stuff and relevants, which are looked
            // up by their own id only.
            var search = _rubik.GetSearch(stakeholderId, searchId);
            return _jsons.SearchToJson(search, new List<Guid> { stakeholderId });
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/actions")]
        internal JToken GetSearchesActions(Guid stakeholderId, Guid searchId, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
          [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            var search = _rubik.GetSearch(stakeholderId, searchId);
            // A search's actions, like its navigations below, come from the entity in
            // search.Entity.
            var actions = _rubik.GetEntityActions(search.Entity);
            if (!QueryParamFilterIsIncluded())
            {
                count = actions.Count;
                actions = actions.Skip(skip).Take(top).ToList();
            }
            else
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            return _jsons.ActionsToJsonFromJsonVO(actions, new List<Guid> { stakeholderId });
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/actions({actionId})")]
        internal JToken GetSearchAction(Guid stakeholderId, Guid searchId, Guid actionId)
        {
            // The searchId segment does not take part in the lookup; the action comes from
            // actionId alone.
            return GetAction(stakeholderId, actionId);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations")]
        internal JToken GetSearchNavigations(Guid stakeholderId, Guid searchId)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            return GetTemplateNavigationsFromEntity(search.Entity);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})")]
        internal JToken GetSearchNavigation(Guid stakeholderId, Guid searchId, Guid entityId)
        {
            // When entityId is not among the search's navigations, First throws.
            return GetSearchNavigations(stakeholderId, searchId).First(t => t["id"].ToString() == entityId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations")]
        internal JToken GetSearchNavigations_secondLevel(Guid stakeholderId, Guid searchId, Guid entityId)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId };

            // The search's entity is the root of the navigation path, in the same way as
            // GuidRightEntity for stuff.
            var id = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            return GetTemplateNavigationsFromEntity(id);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations({entityId2})")]
        internal JToken GetSearchNavigation_secondLevel(Guid stakeholderId, Guid searchId, Guid entityId, Guid entityId2)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId };

            var id = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            // One hop is resolved, and entityId2 is selected among the navigations of that target.
            return GetTemplateNavigationsFromEntity_level(id, entityId2);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations({entityId2})/navigations")]
        internal JToken GetSearchNavigations_thirdLevel(Guid stakeholderId, Guid searchId, Guid entityId, Guid entityId2)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId, entityId2 };

            var id = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            return GetTemplateNavigationsFromEntity(id);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})")]
        internal JToken GetSearchNavigation_thirdLevel(Guid stakeholderId, Guid searchId, Guid entityId, Guid entityId2, Guid entityId3)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId, entityId2 };

            var id = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            // Two hops are resolved, and entityId3 is selected among the resulting navigations
            // through the helper, which throws when it is missing.
            return GetTemplateNavigationsFromEntity_level(id, entityId3);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/actions")]
        internal JToken GetSearchNavigationActions(Guid stakeholderId, Guid searchId, Guid entityId)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId };

            entityId = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            // The resolved target's actions are listed without paging, tagged with the stakeholder
            // id.
            return GetActions(entityId, stakeholderId);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/actions({actionId})")]
        internal JToken GetSearchNavigationActions(Guid stakeholderId, Guid searchId, Guid entityId, Guid actionId)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId };

            entityId = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            // Returns null when no action of the resolved entity has this id.
            return GetActions(entityId, stakeholderId).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations({entityId2})/actions")]
        internal JToken GetSearchNavigationActions_secondLevel(Guid stakeholderId, Guid searchId, Guid entityId, Guid entityId2)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId, entityId2 };

            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            // Both hops are followed, and the actions of the second target are returned.
            return GetActions(entityId2, stakeholderId);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations({entityId2})/actions({actionId})")]
        internal JToken GetSearchNavigationActions_secondLevel(Guid stakeholderId, Guid searchId, Guid entityId, Guid entityId2, Guid actionId)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId, entityId2 };

            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            return GetActions(entityId2, stakeholderId).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})/actions")]
        internal JToken GetSearchNavigationActions_thirdLevel(Guid stakeholderId, Guid searchId, Guid entityId, Guid entityId2, Guid entityId3)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId, entityId2, entityId3 };

            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            // All three hops are followed before the actions are listed.
            return GetActions(entityId3, stakeholderId);
        }

        [oDataRoute("stakeholders({stakeholderId})/searches({searchId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})/actions({actionId})")]
        internal JToken GetSearchNavigationActions_thirdLevel(Guid stakeholderId, Guid searchId, Guid entityId, Guid entityId2, Guid entityId3, Guid actionId)
        {
            var search = _rubik.GetSearch(stakeholderId, searchId);
            var navigations = new List<Guid> { entityId, entityId2, entityId3 };

            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, navigations);
            return GetActions(entityId3, stakeholderId).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("stakeholders({stakeholderId})/relevants")]
        internal JToken GetRelevants(Guid stakeholderId, [oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
          [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            // Relevants use the same paging and count rules as the other stakeholder collections.
            var relevants = _rubik.GetRelevants(stakeholderId);
            if (!QueryParamFilterIsIncluded())
            {
                count = relevants.Count();
                relevants = relevants.Skip(skip).Take(top);
            }
            else
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            return _jsons.RelevantsToJson(relevants, new List<Guid> { stakeholderId });
        }

        [oDataRoute("stakeholders({stakeholderId})/relevants({relevantId})")]
        internal JToken GetRelevant(Guid stakeholderId, Guid relevantId)
        {
            // The relevant is looked up by relevantId alone; the stakeholder id only tags the JSON
            // output.
            var relevant = _rubik.GetRelevant(relevantId);
            return _jsons.RelevantToJson(relevant, new List<Guid> { stakeholderId });
        }

        [oDataRoute("stakeholders({stakeholderId})/relevants({relevantId})/actions")]
        internal JToken GetRelevantActions(Guid stakeholderId, Guid relevantId, [oDataTotalCount] out int count,
          [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            letTheFrameworkDoTheJob = false;
            var relevant = _rubik.GetRelevant(relevantId);
            // The chain runs from the relevant to its process definition, then to the process
            // entity id, then to the entity metadata. Its Guid comes as a string and is parsed
            // below; new Guid throws FormatException if it is not a valid Guid.
            var entity = CEntityManagerMD.GetEntityMD(_workflow.GetProcessDefinition(relevant.Process).GetProcessEntityId());
            var actions = _rubik.GetEntityActions(new Guid(entity.Guid));
            if (!QueryParamFilterIsIncluded())
            {
                count = actions.Count;
                actions = actions.Skip(skip).Take(top).ToList();
            }
            else
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);

            return _jsons.ActionsToJsonFromJsonVO(actions, new List<Guid> { stakeholderId });
        }


        /// <summary>
        /// The relevantId segment does not take part in the lookup; the action comes from actionId
        /// alone.
        /// </summary>
        [oDataRoute("stakeholders({stakeholderId})/relevants({relevantId})/actions({actionId})")]
        internal JToken GetRelevantAction(Guid stakeholderId, Guid relevantId, Guid actionId)
        {
            return GetAction(stakeholderId, actionId);
        }

        /// <summary>
        /// Processes default to $top=1000, not the 100 used elsewhere.
        /// </summary>
        [AuthorizedPages(AuthorizationPages.Processes)]
        [oDataRoute("processes")]
        internal JToken GetProcesses([oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
          [oDataQueryOption("$top")] int top = 1000, [oDataQueryOption("$skip")] int skip = 0)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());
            letTheFrameworkDoTheJob = false;
            var processes = _workflow.GetProcessDefinitionList();
            // The definitions are copied into an array and typed as objects so that Skip and Take
            // work on a plain sequence. count comes from the original list, so it is the total
            // before paging.
            IEnumerable<object> list = processes.ToArray();

            if (!QueryParamFilterIsIncluded())
            {
                count = processes.Count;
                // For example, with 1500 definitions and no $top or $skip, count is 1500 and the
                // first 1000 are returned.
                list = list.Skip(skip).Take(top);
            }
            else
                SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
            return _jsons.ProcessesToJson(list);
        }

        [AuthorizedPages(AuthorizationPages.Processes)]
        [oDataRoute("processes({processId})")]
        internal JToken GetProcess(Guid processId)
        {

            // Authorization runs first, as it does for the process list.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());
            var process = _workflow.GetProcessDefinition(processId);
            return _jsons.ProcessToJson(process);

        }

        [oDataRoute("processes({processId})/actions")]
        internal JToken GetProcessEntityActions(Guid processId, [oDataTotalCount] out int count,
          [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            // count is preset to -1 because the branch where the entity is null assigns nothing
            // else. That branch returns an empty array with count -1 and the flag still false.
            count = -1;
            letTheFrameworkDoTheJob = false;
            var entity = GetProcessEntityMD(processId);
            if (entity != null)
            {
                var actions = _rubik.GetEntityActions(entity.GuidEnt);
                if (!QueryParamFilterIsIncluded())
                {
                    count = actions.Count;
                    actions = actions.Skip(skip).Take(top).ToList();
                }
                else
                    SetValuesForFrameworkToDoTheJob(out count, out letTheFrameworkDoTheJob);
                // Process actions carry an empty stakeholder list, since no stakeholder is part of
                // this route.
                return _jsons.ActionsToJsonFromJsonVO(actions, new List<Guid>());
            }
            return new JArray { };
        }

        [oDataRoute("processes({processId})/actions({actionId})")]
        internal JToken GetProcessEntityActions(Guid processId, Guid actionId)
        {
            // The action is fetched by actionId alone, and its JSON carries an empty stakeholder
            // list.
            var action = _rubik.GetActionByActionId(actionId);
            return _jsons.ActionToJson(action, new List<Guid>());
        }

        [oDataRoute("processes({processId})/navigations")]
        internal JToken GetProcessEntityNavigations(Guid processId)
        {
            var entity = GetProcessEntityMD(processId);
            if (entity != null)
            {
                // The navigations of a process come from the template xpaths of the process
                // entity, the same way GetTemplateNavigationsFromEntity does it for a Guid.
                var xpaths = _rubik.GetTemplateXPaths(entity.GuidEnt);
                return _jsons.EntitiesToJson(entity, xpaths);
            }
            return new JArray { };
        }

        [oDataRoute("processes({processId})/navigations({entityId})")]
        internal JToken GetProcessEntityNavigation(Guid processId, Guid entityId)
        {
            // When the process has no entity, the list is an empty array and First throws for any
            // entityId.
            return GetProcessEntityNavigations(processId).First(t => t["id"].ToString() == entityId.ToString());
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations")]
        internal JToken GetProcessEntityNavigations_secondLevel(Guid processId, Guid entityId)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId };

            // The process entity's GuidEnt is the root of the navigation path.
            var id = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            return GetTemplateNavigationsFromEntity(id);
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations({entityId2})")]
        internal JToken GetProcessEntityNavigation_secondLevel(Guid processId, Guid entityId, Guid entityId2)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId };

            var id = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // One hop is resolved, then entityId2 is matched among that target's navigations.
            return GetTemplateNavigationsFromEntity_level(id, entityId2);
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations({entityId2})/navigations")]
        internal JToken GetProcessEntityNavigations_thirdLevel(Guid processId, Guid entityId, Guid entityId2)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId, entityId2 };

            var id = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // Both hops are resolved, and the final entity's navigations are listed.
            return GetTemplateNavigationsFromEntity(id);
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})")]
        internal JToken GetProcessEntityNavigation_thirdLevel(Guid processId, Guid entityId, Guid entityId2, Guid entityId3)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId, entityId2 };

            var id = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // Two hops are resolved, and entityId3 is matched among the navigations of the second
            // target.
            return GetTemplateNavigationsFromEntity_level(id, entityId3);
        }

        [oDataRoute("processes({processId})/navigations({entityId})/actions")]
        internal JToken GetProcessEntityNavigationActions(Guid processId, Guid entityId)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId };

            entityId = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // No stakeholder is passed, so the JSON carries an empty stakeholder list.
            return GetActions(entityId);
        }

        [oDataRoute("processes({processId})/navigations({entityId})/actions({actionId})")]
        internal JToken GetProcessEntityNavigationActions(Guid processId, Guid entityId, Guid actionId)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId };

            entityId = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // Returns null when the resolved entity has no action with this id.
            return GetActions(entityId).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations({entityId2})/actions")]
        internal JToken GetProcessEntityNavigationActions_secondLevel(Guid processId, Guid entityId, Guid entityId2)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId, entityId2 };

            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // Both hops are followed, and the actions of the entity reached are returned.
            return GetActions(entityId2);
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations({entityId2})/actions({actionId})")]
        internal JToken GetProcessEntityNavigationActions_secondLevel(Guid processId, Guid entityId, Guid entityId2, Guid actionId)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId, entityId2 };

            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            return GetActions(entityId2).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})/actions")]
        internal JToken GetProcessEntityNavigationActions_thirdLevel(Guid processId, Guid entityId, Guid entityId2, Guid entityId3)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId, entityId2, entityId3 };

            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // Three hops are followed before the actions are listed.
            return GetActions(entityId3);
        }

        [oDataRoute("processes({processId})/navigations({entityId})/navigations({entityId2})/navigations({entityId3})/actions({actionId})")]
        internal JToken GetProcessEntityNavigationActions_thirdLevel(Guid processId, Guid entityId, Guid entityId2, Guid entityId3, Guid actionId)
        {
            var entity = GetProcessEntityMD(processId);
            var navigations = new List<Guid> { entityId, entityId2, entityId3 };

            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(entity.GuidEnt, navigations);
            // Three hops are followed, then the one action with actionId is returned, or null if
            // there is none.
            return GetActions(entityId3).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        [AuthorizedPages(AuthorizationPages.SettingsMobile)]
        [oDataRoute("getProject()")]
        internal JToken GetProjectName()
        {
            // The project name is returned only after the SettingsMobile page check passes.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodInfo.GetCurrentMethod());
            // The explicit cast turns the configured project name into a JToken, which is the type
            // every route returns.
            return (JToken)_configurationManager.GetProjectName();
        }

        /// <summary>
        /// Decides which side pages a collection. The test is a substring match on the raw query
        /// string, so any occurrence of the text $filter, such as ?$top=5&amp;$filter=x, counts as
        /// true.
        /// </summary>
        private bool QueryParamFilterIsIncluded()
        {
            return Request.RequestUri.Query.Contains("$filter");
        }

        /// <summary>
        /// Sets count to -1, meaning this method reports no total, and sets the flag bound to the
        /// oDataManageQueryOptions parameter to true. The caller then returns the unpaged sequence.
        /// </summary>
        private static void SetValuesForFrameworkToDoTheJob(out int count, out bool letTheFrameworkDoTheJob)
        {
            letTheFrameworkDoTheJob = true;
            count = -1;
        }

        /// <summary>
        /// The process entity id is numeric. Zero or a negative value means the process has no
        /// entity, and the method returns null; callers above either check for null or use the
        /// result directly.
        /// </summary>
        private CEntity GetProcessEntityMD(Guid processId)
        {
            var entityId = _workflow.GetProcessDefinition(processId).GetProcessEntityId();
            if (entityId > 0)
                return CEntityManager.GetEntity(entityId);
            return null;
        }

        /// <summary>
        /// Pairs the entity's metadata with its template xpaths and returns the JSON navigations
        /// built from the two.
        /// </summary>
        private JToken GetTemplateNavigationsFromEntity(Guid id)
        {
            var entity = CEntityManager.GetEntity(id);
            var xpaths = _rubik.GetTemplateXPaths(id);
            return _jsons.EntitiesToJson(entity, xpaths);
        }

        /// <summary>
        /// The stakeholder list stays empty when no stakeholderId is given, which is the case for
        /// the process routes. The returned actions are never paged.
        /// </summary>
        private JToken GetActions(Guid entityId, Guid? stakeholderId = null)
        {
            var actions = _rubik.GetEntityActions(entityId);
            var stakeholders = new List<Guid>();
            if (stakeholderId.HasValue)
                stakeholders.Add(stakeholderId.Value);
            return _jsons.ActionsToJsonFromJsonVO(actions, stakeholders);
        }

        /// <summary>
        /// Shared by the stuff, search and relevant single-action routes. The lookup uses actionId
        /// alone, and stakeholderId only tags the output.
        /// </summary>
        private JToken GetAction(Guid stakeholderId, Guid actionId)
        {
            var action = _rubik.GetActionByActionId(actionId);
            return _jsons.ActionToJson(action, new List<Guid> { stakeholderId });
        }

        /// <summary>
        /// Selects one navigation by id from the navigations of entityId, comparing string forms,
        /// and throws when there is no match.
        /// </summary>
        private JToken GetTemplateNavigationsFromEntity_level(Guid entityId, Guid entityId2)
        {
            var navigations = GetTemplateNavigationsFromEntity(entityId);
            return navigations.First(t => t["id"].ToString() == entityId2.ToString());
        }

        /// <summary>
        /// The message, which embeds the query string, body and full response JSON, is built only
        /// when Info tracing is enabled for this trace. A call for /stakeholders produces a message
        /// titled with that URL that lists the endpoint, the query, the body, the divider line and
        /// the response.
        /// </summary>
        public override void CallBackResponse(string url, JObject querystring, JObject body, JToken data)
        {

            if (TraceManager.GetTrace(PrireNorTraces.METADATA_ODATA_WEBAPI).IsLevelEnabled(TraceLevel.Info))
            {
                var divider = "#--------------------------------#";
                var msg = $"Endpoint: {url}\n QueryString: {querystring} \n Body: {body}\n{divider}\n Response: {data}";
                _traceStrategy
                  .Trace(new ODataTraceProperties
                  {
                      Title = url
                  }, msg);
            }
        }


        /// <summary>
        /// Error tracing is gated on the Error level of the same trace and sets Level to Error
        /// explicitly. Response traces set only Title.
        /// </summary>
        public override void CallBackError(string message, string status)
        {
            if (TraceManager.GetTrace(PrireNorTraces.METADATA_ODATA_WEBAPI).IsLevelEnabled(TraceLevel.Error))
            {
                // The message names this controller as its source and includes the error message
                // text.
                string msg = $"Source: Metadata controller \n Message: {message} \n";
                _traceStrategy.Trace(new ODataTraceProperties
                {
                    Title = "Error",
                    Level = System.Diagnostics.TraceLevel.Error
                }, msg);
            }
        }


    }

}
