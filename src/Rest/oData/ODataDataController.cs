/*
 * Exposes OData routes under the odata/data prefix that list, fetch or execute actions on a record
 * reached by one to three navigations. The navigations start from a stuff value, a search result,
 * a process case or a bare case. Each route resolves a starting entity guid for its root and
 * collects the navigation ids from the URL in path order. It asks _navigations for the entity the
 * last navigation points to, then overwrites the deepest navigation id with that result. It passes
 * that entity and the last value id to GetNavigationActions, GetNavigationAction or ExecuteAction,
 * and the route methods write no fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Prirenor.oData.Controllers;
using Prirenor.oData.Core.Routing;
using PrireNor.Authentication;
using PrireNor.Authentication.Service;
using PrireNor.BL.EntityTemplates;
using PrireNor.Configuration;
using PrireNor.Defs;
using PrireNor.EntityManager;
using PrireNor.EntityManager.EntityFacade;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Sorts;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Organization;
using PrireNor.PAL;
using PrireNor.Scheduler.Query.DTOs;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.Web.Interfaces.User;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrivaTo.Rest.oData.Utils;
using PrivaTo.Rest.oData.Utils.Filters;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData
{
    [AllowOAuth2]
    [RoutePrefix("odata/data")]
    public partial class ODataDataController : oDataController
    {
        /// <summary>
        /// Services received by the controller. The navigation action routes below read three of
        /// them: _rubik for stuff and search metadata, _navigations to resolve navigation targets,
        /// and _inboxService to map a case to its process.
        /// </summary>
        private readonly IAuthenticationService _authentication;
        private readonly ITemplates _templates;
        private readonly IJsonServices _jsons;
        /// <summary>
        /// Supplies the stuff metadata (GuidRightEntity) and the search definition (Entity), which
        /// are the starting entities for stuff and search routes.
        /// </summary>
        private readonly IRubikServices _rubik;
        private readonly IWorkflowServices _workflow;
        private readonly IScopeManager _scopeManager;
        private readonly IStakeHolderFacade _stakeholderFacade;
        private readonly ISearchesManager _searchesManager;
        private readonly Utils.Filters.IFilterTransformerToJson _filterTransformer;
        /// <summary>
        /// Case routes use this to learn which process a case belongs to, passing the caller's
        /// Credential along.
        /// </summary>
        private readonly IInboxServices _inboxService;
        private readonly IInboxFilterService _inboxFilterService;
        private readonly IEntityHelper _entityHelper;
        private readonly IQueryServices _queryServices;
        private readonly IEntitiesService _entitiesService;
        private readonly IQueryDefinitionBuilder _queryDefinitionBuilder;
        /// <summary>
        /// Turns a starting entity plus an ordered list of navigation ids into the entity the final
        /// navigation points at; every route here goes through it before delegating.
        /// </summary>
        private readonly Utils.Utils.INavigationIdsResolver _navigations;


        private readonly IUserManager _userManager;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        /// <summary>
        /// Level 1: one navigation hop after the stuff value. Each {name} placeholder in the
        /// template matches a method parameter of the same name and type.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/actions")]
        internal JToken GetStuffNavigationsActionsLevel1(Guid stuffId, Guid id, Guid entityId, Guid id2)
        {
            // The stuff metadata supplies GuidRightEntity, the entity from which the navigation
            // ids are resolved.
            var stuff = _rubik.GetStuffMetadata(stuffId);
            // The list is built before entityId is overwritten, so it holds the navigation id
            // exactly as it came from the URL.
            var entityIds = new List<Guid>() { entityId };
            // Example: for stuff(S)/values(V)/navigations(N)/values(R)/actions, the resolver gets
            // S's GuidRightEntity and [N]. Its result replaces entityId, so the route's own
            // navigation id is gone after this line.
            entityId = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // The resolved target entity plus the record id of the last values segment identify
            // the record whose actions are listed.
            return GetNavigationActions(entityId, id2);
        }

        /// <summary>
        /// Same path as the list route with a trailing actions({actionId}) segment, which selects
        /// one action.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/actions({actionId})")]
        internal JToken GetStuffNavigationsActionLevel1(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var entityIds = new List<Guid>() { entityId };
            // Resolution is identical to the list route; only the final call differs.
            entityId = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // Returns the single action actionId for the resolved entity and record id2.
            return GetNavigationAction(entityId, id2, actionId);
        }

        /// <summary>
        /// The execute route carries its arguments inside the URL as parameters, which arrive here
        /// as a JToken.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteStuffNavigationsActionLevel1(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid actionId, JToken parameters)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var entityIds = new List<Guid>() { entityId };
            entityId = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // parameters is handed on unchanged; interpreting and applying it is left to
            // ExecuteAction.
            return ExecuteAction(entityId, id2, actionId, parameters);
        }

        /// <summary>
        /// Level 2: two navigation hops, each a navigations(...)/values(...) pair.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions")]
        internal JToken GetStuffNavigationsActionsLevel2(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            // The list keeps URL order, first hop first, and the resolver receives both ids rather
            // than only the last one.
            var entityIds = new List<Guid>() { entityId, entityId2 };
            // Example: navigations(A)/values(B)/navigations(C)/values(D) gives [A, C]. The result
            // replaces entityId2 while entityId keeps its route value.
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // Only the deepest pair, the resolved entity and id3, reaches GetNavigationActions.
            return GetNavigationActions(entityId2, id3);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})")]
        internal JToken GetStuffNavigationsActionLevel2(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // Selects actionId on the record id3 of the resolved second-hop entity.
            return GetNavigationAction(entityId2, id3, actionId);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteStuffNavigationsActionLevel2(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId, JToken parameters)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // Runs actionId on record id3 with the route's parameters.
            return ExecuteAction(entityId2, id3, actionId, parameters);
        }

        /// <summary>
        /// Level 3: three navigation hops, the deepest these stuff routes go.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions")]
        internal JToken GetStuffNavigationsActionsLevel3(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            // Three ids in URL order; only entityId3 is overwritten by the resolved target
            // afterwards.
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // The record id of the third values segment, id4, goes with the resolved entity.
            return GetNavigationActions(entityId3, id4);
        }

        /// <summary>
        /// Shares its name with the level 3 list route; the extra actionId parameter makes it a
        /// separate C# overload.
        /// </summary>
        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})")]
        internal JToken GetStuffNavigationsActionsLevel3(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // Looks up actionId for record id4 of the resolved third-hop entity.
            return GetNavigationAction(entityId3, id4, actionId);
        }

        [oDataRoute("stuff({stuffId})/values({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteStuffNavigationsActionsLevel3(Guid stuffId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId, JToken parameters)
        {
            var stuff = _rubik.GetStuffMetadata(stuffId);
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(stuff.GuidRightEntity, entityIds);
            // Executes actionId on record id4, forwarding parameters as received.
            return ExecuteAction(entityId3, id4, actionId, parameters);
        }

        /// <summary>
        /// Search result routes mirror the stuff routes, but the starting entity comes from the
        /// search definition.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/actions")]
        internal JToken GetSearchNavigationsActionsLevel1(Guid searchId, Guid id, Guid entityId, Guid id2)
        {
            // The search is loaded with the caller's Credential, and its Entity then plays the
            // role GuidRightEntity has for stuff routes.
            var search = _rubik.GetSearch(Credential, searchId);
            // Built before entityId is reassigned, so it carries the route value.
            var entityIds = new List<Guid>() { entityId };
            // Example: searches(Q)/results(R)/navigations(N)/values(X)/actions gives the resolver
            // Q's Entity and [N]; the result becomes entityId.
            entityId = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            return GetNavigationActions(entityId, id2);
        }

        /// <summary>
        /// Single-action variant of the level 1 search route.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/actions({actionId})")]
        internal JToken GetSearchNavigationsActionLevel1(Guid searchId, Guid id, Guid entityId, Guid id2, Guid actionId)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityIds = new List<Guid>() { entityId };
            entityId = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            // Returns action actionId for the resolved entity and record id2.
            return GetNavigationAction(entityId, id2, actionId);
        }

        /// <summary>
        /// Execute variant: the parameters JToken comes from the URL and is forwarded as is.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteSearchNavigationsActionLevel1(Guid searchId, Guid id, Guid entityId, Guid id2, Guid actionId, JToken parameters)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityIds = new List<Guid>() { entityId };
            entityId = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            return ExecuteAction(entityId, id2, actionId, parameters);
        }

        /// <summary>
        /// Level 2 search route: two navigation hops below a search result.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions")]
        internal JToken GetSearchNavigationsActionsLevel2(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // Both hop ids are passed in URL order; the resolver's answer replaces entityId2.
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            return GetNavigationActions(entityId2, id3);
        }

        /// <summary>
        /// Same name as the level 2 list route; the added actionId parameter distinguishes the
        /// overload.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})")]
        internal JToken GetSearchNavigationsActionsLevel2(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            // Selects actionId on record id3 of the resolved entity.
            return GetNavigationAction(entityId2, id3, actionId);
        }

        /// <summary>
        /// Executes an action two hops below a search result.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteSearchNavigationsActionsLevel2(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId, JToken parameters)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            return ExecuteAction(entityId2, id3, actionId, parameters);
        }

        /// <summary>
        /// Level 3 search route: three navigation hops below a search result.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions")]
        internal JToken GetSearchNavigationsActionsLevel3(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            // Three ids, first hop first; only entityId3 is replaced by the resolved target.
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            return GetNavigationActions(entityId3, id4);
        }

        /// <summary>
        /// Overload of the level 3 list route, told apart by actionId.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})")]
        internal JToken GetSearchNavigationsActionsLevel3(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            return GetNavigationAction(entityId3, id4, actionId);
        }

        /// <summary>
        /// Executes an action three hops below a search result, forwarding parameters unchanged.
        /// </summary>
        [oDataRoute("searches({searchId})/results({id})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteSearchNavigationsActionsLevel3(Guid searchId, Guid id, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId, JToken parameters)
        {
            var search = _rubik.GetSearch(Credential, searchId);
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(search.Entity, entityIds);
            // id4 is the record in the final values segment; the action runs against it.
            return ExecuteAction(entityId3, id4, actionId, parameters);
        }

        // Navigations action for processes
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/actions")]
        internal JToken GetProcessNavigationsActionsLevel1(Guid processId, long caseId, Guid entityId, Guid id2)
        {
            // GetProcessEntityMD maps the process id to its entity metadata, whose GuidEnt is the
            // starting entity for the navigation ids.
            var processEntity = GetProcessEntityMD(processId);
            // Captured before entityId is overwritten, so the resolver sees the URL's navigation
            // id.
            var entityIds = new List<Guid>() { entityId };
            // Example: processes(P)/cases(C)/navigations(N)/values(X)/actions sends P's GuidEnt
            // and [N] to the resolver, and entityId becomes the result.
            entityId = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            return GetNavigationActions(entityId, id2);
        }

        /// <summary>
        /// Single-action variant below a process case.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/actions({actionId})")]
        internal JToken GetProcessNavigationsActionLevel1(Guid processId, long caseId, Guid entityId, Guid id2, Guid actionId)
        {
            var processEntity = GetProcessEntityMD(processId);
            var entityIds = new List<Guid>() { entityId };
            entityId = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            // Returns actionId for record id2 of the resolved entity.
            return GetNavigationAction(entityId, id2, actionId);
        }

        /// <summary>
        /// Execute variant below a process case; the parameters come from the URL.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteProcessNavigationsActionLevel1(Guid processId, long caseId, Guid entityId, Guid id2, Guid actionId, JToken parameters)
        {
            var processEntity = GetProcessEntityMD(processId);
            var entityIds = new List<Guid>() { entityId };
            entityId = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            // parameters passes through untouched to ExecuteAction.
            return ExecuteAction(entityId, id2, actionId, parameters);
        }

        /// <summary>
        /// Level 2 process route: two hops below a process case.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions")]
        internal JToken GetProcessNavigationActionsLevel2(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            var processEntity = GetProcessEntityMD(processId);
            // First and second hop ids in URL order; entityId2 is then replaced.
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            return GetNavigationActions(entityId2, id3);
        }

        /// <summary>
        /// Single-action variant of the level 2 process route.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})")]
        internal JToken GetProcessNavigationActionLevel2(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId)
        {
            var processEntity = GetProcessEntityMD(processId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            return GetNavigationAction(entityId2, id3, actionId);
        }

        /// <summary>
        /// Executes an action two hops below a process case.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteProcessNavigationActionLevel2(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId, JToken parameters)
        {
            var processEntity = GetProcessEntityMD(processId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            return ExecuteAction(entityId2, id3, actionId, parameters);
        }

        /// <summary>
        /// Level 3 process route: three hops below a process case.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions")]
        internal JToken GetProcessNavigationActionsLevel3(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4)
        {
            var processEntity = GetProcessEntityMD(processId);
            // Three hop ids in path order; only entityId3 receives the resolved target.
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            return GetNavigationActions(entityId3, id4);
        }

        /// <summary>
        /// Same name as the level 3 list route; actionId makes it a separate overload.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})")]
        internal JToken GetProcessNavigationActionsLevel3(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId)
        {
            var processEntity = GetProcessEntityMD(processId);
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            return GetNavigationAction(entityId3, id4, actionId);
        }

        /// <summary>
        /// Executes an action three hops below a process case.
        /// </summary>
        [oDataRoute("processes({processId})/cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteProcessNavigationActionsLevel3(Guid processId, long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId, JToken parameters)
        {
            var processEntity = GetProcessEntityMD(processId);
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(processEntity.GuidEnt, entityIds);
            // id4, the last values segment, is the record the action runs on.
            return ExecuteAction(entityId3, id4, actionId, parameters);
        }

        // Case navigation actions
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/actions")]
        internal JToken GetCaseNavigationActionsLevel1(long caseId, Guid entityId, Guid id2)
        {
            // Left unassigned because the inbox lookup fills both through out parameters.
            Guid processId; long subProcessId;

            // Maps the case number to its process with the caller's Credential. The processId
            // found here is the starting point for resolving the navigation ids.
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            // Holds the route's navigation id before entityId is reassigned below.
            var entityIds = new List<Guid>() { entityId };
            // Processes routes start from GuidEnt of the process entity metadata. Case routes
            // instead pass the process id from the inbox lookup straight to the resolver.
            entityId = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            // Lists actions for record id2 of the resolved entity.
            return GetNavigationActions(entityId, id2);
        }

        /// <summary>
        /// Shares its name with the level 1 case list route; the extra actionId parameter makes it
        /// a distinct overload.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/actions({actionId})")]
        internal JToken GetCaseNavigationActionsLevel1(long caseId, Guid entityId, Guid id2, Guid actionId)
        {
            Guid processId; long subProcessId;

            // Same case-to-process lookup as the list route, so both resolve to the same target.
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            var entityIds = new List<Guid>() { entityId };
            entityId = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            // Returns actionId for record id2 of the resolved entity.
            return GetNavigationAction(entityId, id2, actionId);
        }

        /// <summary>
        /// Execute variant below a bare case, with arguments carried in the URL.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteCaseNavigationActionsLevel1(long caseId, Guid entityId, Guid id2, Guid actionId, JToken parameters)
        {
            Guid processId; long subProcessId;

            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            var entityIds = new List<Guid>() { entityId };
            entityId = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            // Forwards parameters unchanged to ExecuteAction.
            return ExecuteAction(entityId, id2, actionId, parameters);
        }

        /// <summary>
        /// Level 2 case route: two hops below a case.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions")]
        internal JToken GetCaseNavigationActionsLevel2(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            Guid processId; long subProcessId;

            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            // Both hop ids in URL order; the resolved target then replaces entityId2.
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            return GetNavigationActions(entityId2, id3);
        }

        /// <summary>
        /// Overload of the level 2 case list route, distinguished by actionId.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})")]
        internal JToken GetCaseNavigationActionsLevel2(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId)
        {
            Guid processId; long subProcessId;

            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            // Selects actionId on record id3 of the resolved entity.
            return GetNavigationAction(entityId2, id3, actionId);
        }

        /// <summary>
        /// Executes an action two hops below a case.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteCaseNavigationActionsLevel2(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid actionId, JToken parameters)
        {
            Guid processId; long subProcessId;

            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            var entityIds = new List<Guid>() { entityId, entityId2 };
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            // id3 is the record in the second values segment and receives the action.
            return ExecuteAction(entityId2, id3, actionId, parameters);
        }

        /// <summary>
        /// Level 3 case route: three hops below a case.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions")]
        internal JToken GetCaseNavigationActionsLevel3(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4)
        {
            Guid processId; long subProcessId;

            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            // Three hop ids, first hop first; only entityId3 is overwritten.
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            return GetNavigationActions(entityId3, id4);
        }

        /// <summary>
        /// Overload of the level 3 case list route, distinguished by actionId.
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})")]
        internal JToken GetCaseNavigationActionsLevel3(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId)
        {
            Guid processId; long subProcessId;

            _inboxService.GetProcessEntityInformationFromIdCase(caseId, Credential, out processId, out subProcessId);
            var entityIds = new List<Guid>() { entityId, entityId2, entityId3 };
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(processId, entityIds);
            // Returns actionId for record id4 of the entity resolved from the case's process.
            return GetNavigationAction(entityId3, id4, actionId);
        }
    }
}
