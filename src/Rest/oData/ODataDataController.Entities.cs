/*
 * Serves entity data over OData routes. It covers entity lists and single instances, navigation
 * chains between entities up to three levels deep, creation and edition parameters, instance
 * creation and update, saved query forms, and running an action on an entity reached by navigating
 * from a case. Route methods turn instance guids from the URL into numeric ids with GetIdByGuid
 * and resolve chains of navigation guids to a target entity through the navigation resolver. They
 * then hand the work to injected services that return JSON. Most single-item routes load the whole
 * collection and pick the element whose "id" string equals the URL guid.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.EntityManager;
using PrivaTo.Rest.oData.Utils;
using PrivaTo.Rest.oData.Utils.Filters;
using PrivaTo.Rest.oData.Trace;
using Prirenor.Metadata;
using Prirenor.oData.Controllers;
using Prirenor.oData.Core.Routing;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using PrireNor.Defs;
using PrivaTo.Rest.oData.Utils.Utils;
using PrireNor.PAL;
using PrireNor.EntityManager.EntityFacade;
using Prirenor.Metadata.Entities.Actions;
using PrireNor.Defs.EntityManager.Entities;
using PrireNor.Web.Interfaces.User;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.BL.EntityTemplates;
using PrireNor.Defs.Traces;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;

namespace PrivaTo.Rest.oData
{
    public partial class ODataDataController : oDataController
    {
        /// <summary>
        /// Built once per controller instance by TraceStrategyBuilder from the cloud and on-premise
        /// strategy types, typed to ODataTraceProperties.
        /// </summary>
        private readonly ITraceStrategy<ODataTraceProperties> _traceStrategy =
                    TraceStrategyBuilder.GetStrategy<ODataCloudTraceStrategy, ODataOnPremiseTraceStrategy, ODataTraceProperties>();

        /// <summary>
        /// Reloads the credential from the current HTTP context on every read, so a method that
        /// reads it twice (as GetNavigationActions does) calls LoadCredential twice.
        /// </summary>
        protected ICredential Credential
        {
            get
            {
                ICredential credential = _authentication.LoadCredential(HttpContext.Current);
                // A missing credential ends the request with HTTP 401 instead of passing null on
                // to the services, so every member that reads Credential needs an authenticated
                // context.
                if (credential == null)
                {
                    throw new HttpException(401, "Authentication error");
                }
                return credential;
            }
        }

        /// <summary>
        /// auth and authenticationService have the same interface type but go to separate fields:
        /// Credential reads _authentication, while GetEntities checks authorization with the
        /// credential from _authenticationService.
        /// </summary>
        public ODataDataController(PrireNor.Authentication.Service.IAuthenticationService auth,
            PrivaTo.Rest.oData.Utils.IJsonServices jsons,
            PrivaTo.Rest.oData.Utils.IRubikServices rubik,
            PrivaTo.Rest.oData.Utils.IWorkflowServices workflow,
            ITemplates templates,
            IScopeManager scopeManager,
            IStakeHolderFacade stakeholderFacade,
            ISearchesManager searchesManager,
            Utils.Filters.IFilterTransformerToJson filterTransformer,
            IInboxServices inboxService,
            IInboxFilterService inboxFilterService,
            IEntityHelper entityHelper,
            IQueryServices queryServices,
            IEntitiesService entitiesService,
            IQueryDefinitionBuilder queryDefinitionBuilder,
            INavigationIdsResolver navigationIdsResolver,
            PrireNor.Authentication.Service.IAuthenticationService authenticationService,
            PrireNor.Web.Services.Rest.AuthorizationHandler.Facade.IAuthorizationHandlerFacade authorizationFacade
            )
        {
            _authentication = auth;
            _jsons = jsons;
            _rubik = rubik;
            _workflow = workflow;
            _templates = templates;
            _scopeManager = scopeManager;
            _stakeholderFacade = stakeholderFacade;
            _searchesManager = searchesManager;
            _filterTransformer = filterTransformer;
            _inboxService = inboxService;
            _inboxFilterService = inboxFilterService;
            _entityHelper = entityHelper;
            _queryServices = queryServices;
            _entitiesService = entitiesService;
            _queryDefinitionBuilder = queryDefinitionBuilder;
            _navigations = navigationIdsResolver;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;

            // Subscribes this instance's handlers to the operational-cache register and unregister
            // events, so they run whenever those events are raised for this controller.
            RegisterIsODataInOperationalCache += RegisterODataOperationCache;
            UnregisterIsODataFromOperationalCache += UnRegisterODataOperationCache;
        }

        #region Navigation Actions

        /// <summary>
        /// /odata/cases(100)/navigations({entityid})/values({entityId2})/navigations({entityId3})
        /// </summary>
        [oDataRoute("cases({caseId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})/actions({actionId})/execute(parameters={parameters})")]
        internal JToken ExecuteCaseNavigationActionsLevel3(long caseId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3, Guid id4, Guid actionId, JToken parameters)
        {
            Guid processId;
            long idCase;
            // The case id from the URL is turned into the process id through the inbox service.
            // The navigation chain below starts from that process.
            _inboxService.GetProcessEntityInformationFromIdCase(caseId, this.Credential, out processId, out idCase);

            var navigationEntities = new List<Guid>() { entityId, entityId2, entityId3 };
            // The three navigation guids are followed in order from the process to find the entity
            // that owns the action. This resolution uses only the process and the chain, and id4
            // names the instance that receives the action.
            entityId3 = _navigations.GetTargetEntityFromPointingObjectId(processId, navigationEntities);
            return ExecuteAction(entityId3, id4, actionId, parameters);
        }



        /// <summary>
        /// Builds the action list for one entity instance. The stakeholder entity guids linked to
        /// the current user are passed with the actions so ActionsToJson can render them for this
        /// user.
        /// </summary>
        private JToken GetNavigationActions(Guid entityId, Guid entityInstanceId)
        {
            var id = GetIdByGuid(entityId, entityInstanceId);
            var actions = _rubik.GetActions(entityId, id, this.Credential);
            var myStakeholdersids = _stakeholderFacade.GetStakeHolderAssociatedUser(this.Credential.UserId).Select(sh => sh.GuidEntity).ToList();

            return _jsons.ActionsToJson(actions, myStakeholdersids);
        }

        private JToken GetNavigationAction(Guid entityId, Guid id2, Guid actionId)
        {
            // The cast throws InvalidCastException unless ActionsToJson returns a JArray. The
            // match compares strings, and Guid.ToString gives the lowercase hyphenated "D" format,
            // so an id stored in another format returns null.
            return ((JArray)GetNavigationActions(entityId, id2)).FirstOrDefault(t => t["id"].ToString() == actionId.ToString());
        }

        /// <summary>
        /// Loads the action's metadata for the instance and creates a new case from it with the
        /// caller's parameters. The new case id is returned, converted implicitly to a JToken.
        /// </summary>
        private JToken ExecuteAction(Guid entityId, Guid entityInstanceId, Guid actionId, JToken parameters)
        {
            var id = GetIdByGuid(entityId, entityInstanceId);

            EntityAction action = _rubik.GetAction(entityId, id, actionId, this.Credential);

            var newCase = _rubik.CreateCaseFromPrirenorAction(this.Credential, entityId, id, action, parameters);

            return newCase.Id;
        }




        private CEntity GetProcessEntityMD(Guid processId)
        {
            var processDefinition = _workflow.GetProcessDefinition(processId);
            // The workflow definition gives the process entity's numeric id. Zero or a negative
            // value means there is no entity, and null is returned instead of calling
            // CEntityManager.
            int idEntity = processDefinition.GetProcessEntityId();

            if (idEntity > 0)
            {
                return CEntityManager.GetEntity(idEntity);
            }

            return null;
        }

        #endregion

        #region Entities

        [oDataRoute("entities")]
        [AuthorizedPages(AuthorizationPages.Entities)]
        internal JToken GetEntities()
        {
            // Page authorization uses the credential from _authenticationService and the
            // reflection info of this method, while the data itself is fetched with the Credential
            // property. Routes that call GetEntities also pass through this check.
            var authenticatedCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(authenticatedCredential, MethodBase.GetCurrentMethod());
            return _entitiesService.GetParametricAndStakeholderEntities(Credential);
        }

        [oDataRoute("entities({entityId})")]
        internal JToken GetEntity(Guid entityId)
        {
            // First throws InvalidOperationException when no entity id matches, so an unknown guid
            // fails instead of returning null.
            return GetEntities()
                .First(e => e["id"].ToString() == entityId.ToString());
        }

        [oDataRoute("entities({entityId})/values")]
        internal JToken GetEntityValues(Guid entityId,
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$top")] int top = 10, 
            [oDataQueryOption("$skip")] int skip = 0,
            [oDataQueryOption("$filter")] string filter = "")
        {
            // Paging defaults to the first 10 rows. The service takes skip before top, which is
            // the reverse of the parameter order here, and its out values decide whether the OData
            // framework pages and filters afterwards.
            return _entitiesService.GetEntities(entityId, out count, out letTheFrameworkDoTheJob, skip, top, filter);
        }

        [oDataRoute("entities({entityId})/values({entityInstanceId})")]
        internal JToken GetEntityValue(Guid entityId, Guid entityInstanceId)
        {
            // The instance guid is turned into a numeric id and sent as a text filter. For
            // example, id 42 becomes "id = 42".
            long id = this.GetIdByGuid(entityId, entityInstanceId);

            return _entitiesService.GetEntity(entityId, String.Format("id = {0}", id));
        }

        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations")]
        internal JToken GetEntitiesNavigations(Guid entityId, Guid entityInstanceId)
        {
            // Navigations depend only on the entity type, so the instance guid in the route is not
            // read.
            return GetEntityNavigations(entityId);
        }

        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations({entityId1})")]
        internal JToken GetEntitiesNavigation(Guid entityId, Guid entityInstanceId, Guid entityId1)
        {
            // Picks one navigation from the type's list, and First throws if none has the
            // requested id.
            return GetEntityNavigations(entityId)
                .First(t => t["id"].ToString() == entityId1.ToString());
        }


        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations({entityId1})/values")]
        internal JToken GetEntitiesNavigationValues(Guid entityId, Guid entityInstanceId, Guid entityId1, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // The numeric id of the source instance is what GetNavigationEntityInstancesJson uses
            // to find the linked rows.
            long id = this.GetIdByGuid(entityId, entityInstanceId);
            var navigationEntities = new List<Guid>() { entityId1 };

            // The navigation guid is resolved to the entity it points at. That target is reported
            // in "prirenor.entity", while the instances are read through the source entity and the
            // navigation.
            Guid destinationEntity = _navigations.GetTargetEntityFromPointingObjectId(entityId, navigationEntities);

            properties = new Dictionary<string, object>() { { "prirenor.entity", destinationEntity} };
            return GetNavigationEntityInstancesJson(entityId, id, entityId1);
        }

        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations({entityId1})/values({entityInstanceId2})")]
        internal JToken GetEntitiesNavigationValue(Guid entityId, Guid entityInstanceId, Guid id, Guid entityInstanceId2, [oDataExtraProperties] out Dictionary<string, object> properties)
        {
            // A single navigation hop gives the entity type of the linked instance. The guid of
            // that instance is then resolved against that type, not the source entity.
            Guid navigationTargetEntityId1 = _navigations.GetTargetEntityFromPointingObjectId(entityId, new List<Guid>() { id });

            long id2 = this.GetIdByGuid(navigationTargetEntityId1, entityInstanceId2);

            // "prirenor.entity" tells the client which entity type the returned instance belongs
            // to.
            properties = new Dictionary<string, object>() { { "prirenor.entity", navigationTargetEntityId1 } };
            return GetEntityInstanceJson(navigationTargetEntityId1, id2);
        }


        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations({entityId1})/values({entityInstanceId2})/navigations")]
        internal JToken GetEntitiesNavigations_secondLevel(Guid entityId, Guid entityInstanceId, Guid entityId1, Guid entityInstanceId2)
        {
            // The navigations listed are those of the entity reached by the first hop, because
            // entityId1 is overwritten with the resolved target before the lookup.
            entityId1 = _navigations.GetTargetEntityFromPointingObjectId(entityId, new List<Guid>() { entityId1 });
            return GetEntityNavigations(entityId1);
        }

        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations({entityId1})/values({entityInstanceId2})/navigations({entityId2})")]
        internal JToken GetEntitiesNavigation_secondLevel(Guid entityId, Guid entityInstanceId, Guid entityId1, Guid entityInstanceId2, Guid entityId2)
        {
            // Same first-hop resolution as the list route. The requested navigation is then picked
            // from the target's navigations, and First throws when it is absent.
            entityId1 = _navigations.GetTargetEntityFromPointingObjectId(entityId, new List<Guid>() { entityId1 });
            return GetEntityNavigations(entityId1)
                .First(t => t["id"].ToString() == entityId2.ToString());
        }


        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations({entityId1})/values({entityInstanceId2})/navigations({entityId2})/values")]
        internal JToken GetEntitiesNavigationValues_secondLevel(Guid entityId, Guid entityInstanceId, Guid id, Guid entityInstanceId2, Guid entityId2, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // Example of a two-hop chain: entity A reached through navigation N1 gives entity B,
            // and the instance guid is resolved to a numeric id inside B.
            Guid navigationTargetEntityId1 = _navigations.GetTargetEntityFromPointingObjectId(entityId, new List<Guid>() { id });
            long id2 = this.GetIdByGuid(navigationTargetEntityId1, entityInstanceId2);

            // Following both hops, A through N1 then N2, gives entity C. C is reported as
            // "prirenor.entity" while the rows are read from B's instance through N2.
            Guid destinationEntityFullRoute = _navigations.GetTargetEntityFromPointingObjectId(entityId, new List<Guid>() { id, entityId2});

            properties = new Dictionary<string, object>() { { "prirenor.entity", destinationEntityFullRoute } };
            return GetNavigationEntityInstancesJson(navigationTargetEntityId1, id2, entityId2);
        }

        [oDataRoute("entities({entityId})/values({entityInstanceId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})")]
        internal JToken GetEntitiesNavigationValue_secondLevel(Guid processId, Guid entityInstanceId, Guid entityId, Guid id2, Guid id, Guid id3, [oDataExtraProperties]out Dictionary<string, object> properties)
        {

            // The two navigation guids are followed from processId to reach the second-level
            // entity, and id3 is resolved to a numeric id inside that entity.
            Guid navigationTargetEntityId2 = _navigations.GetTargetEntityFromPointingObjectId(processId, new List<Guid>() { entityId, id });
            long idRelatedEntityInstance2 = this.GetIdByGuid(navigationTargetEntityId2, id3);

            properties = new Dictionary<string, object>() { { "prirenor.entity", navigationTargetEntityId2 } };
            return GetEntityInstanceJson(navigationTargetEntityId2, idRelatedEntityInstance2);
        }

        [oDataRoute("entities({processId})/values({entityInstanceId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations")]
        internal JToken GetEntitiesNavigations_thirdLevel(Guid processId, Guid entityInstanceId, Guid entityId, Guid id2, Guid entityId2, Guid id3)
        {
            // Two hops from the process give the entity whose navigations are listed. The instance
            // guids along the route are not used.
            entityId2 = _navigations.GetTargetEntityFromPointingObjectId(processId, new List<Guid>() { entityId, entityId2 });
            return GetEntityNavigations(entityId2);
        }

        [oDataRoute("entities({processId})/values({entityInstanceId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})")]
        internal JToken GetEntitiesNavigation_thirdLevel(Guid processId, Guid entityInstanceId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid entityId3)
        {
            // Reuses the third-level list and picks the matching navigation. First throws
            // InvalidOperationException when entityId3 is not in the list.
            return GetEntitiesNavigations_thirdLevel(processId, entityInstanceId, entityId, id2, entityId2, id3)
                .First(t => t["id"].ToString() == entityId3.ToString());
        }

        [oDataRoute("entities({processId})/values({entityInstanceId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values")]
        internal JToken GetEntityNavigationEntitiesData_thirdLevel(Guid processId, Guid entityInstanceId, Guid entityId, Guid id2, Guid id, Guid id3, Guid entityId3, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // The rows come from the instance reached after two hops through navigation entityId3.
            // The reported entity follows all three hops, so it names the entity type of those
            // rows.
            Guid navigationTargetEntityId2 = _navigations.GetTargetEntityFromPointingObjectId(processId, new List<Guid>() { entityId, id});
            long idRelatedEntityInstance2 =  this.GetIdByGuid(navigationTargetEntityId2, id3);

            Guid destinationEntity3 = _navigations.GetTargetEntityFromPointingObjectId(processId, new List<Guid>() { entityId, id, entityId3 });

            properties = new Dictionary<string, object>() { { "prirenor.entity", destinationEntity3} };
            return GetNavigationEntityInstancesJson(navigationTargetEntityId2, idRelatedEntityInstance2, entityId3);
        }

        [oDataRoute("entities({processId})/values({entityInstanceId})/navigations({entityId})/values({id2})/navigations({entityId2})/values({id3})/navigations({entityId3})/values({id4})")]
        internal JToken GetEntityNavigationEntityData_thirdLevel(Guid processId, Guid entityInstanceId, Guid entityId, Guid id2, Guid entityId2, Guid id3, Guid id, Guid id4, [oDataExtraProperties]out Dictionary<string, object> properties)
        {
            // Three hops from the process give the entity of the final instance, and id4 is
            // resolved inside it before the instance JSON is built.
            Guid navigationTargetEntityId2 = _navigations.GetTargetEntityFromPointingObjectId(processId, new List<Guid>() { entityId, entityId2, id });
            long idRelatedEntityInstance3 = this.GetIdByGuid(navigationTargetEntityId2, id4);

            properties = new Dictionary<string, object>() { { "prirenor.entity", navigationTargetEntityId2 } };
            return GetEntityInstanceJson(navigationTargetEntityId2, idRelatedEntityInstance3);
        }

        #endregion

        #region Creation

        [oDataRoute("entities({entityId})/creationParameters")]
        internal JToken GetEntityCreationParameters(Guid entityId)
        {
            // Creation parameters are loaded for the current credential, so what is returned can
            // differ between users.
            return _entitiesService.GetEntityCreationParameters(entityId, Credential);
        }

        [oDataRoute("entities({entityId})/creationParameters({creationParameterId})")]
        internal JToken GetEntityCreationParameter(Guid entityId, Guid creationParameterId)
        {
            // The full parameter list is fetched again and searched by id. First throws when
            // nothing matches.
            return _entitiesService.GetEntityCreationParameters(entityId, Credential)
                    .First(e => e["id"].ToString() == creationParameterId.ToString());
        }

        [oDataRoute("entities({entityId})/creationParameters({creationParameterId})/values")]
        internal JToken GetEntityCreationParameterValues(Guid entityId, Guid creationParameterId)
        {
            return _entitiesService.GetEntityCreationParametersValues(entityId, creationParameterId, Credential);
        }


        [oDataRoute("entities({entityId})/creationParameters({creationParameterId})/values({relatedEntityRenderId})")]
        internal JToken GetEntityCreationParameterValue(Guid entityId, Guid creationParameterId, Guid relatedEntityRenderId)
        {
            // Unlike the parameter lookup above, FirstOrDefault here returns null when no value
            // has the requested id.
            return _entitiesService.GetEntityCreationParametersValues(entityId, creationParameterId, Credential)
                    .FirstOrDefault(r => r["id"].ToString() == relatedEntityRenderId.ToString());
        }


        [oDataRoute("entities({entityId})/editionParameters")]
        internal JToken GetEntityEditionParameters(Guid entityId)
        {
            return _entitiesService.GetEntityEditionParameters(entityId, Credential);
        }

        [oDataRoute("entities({entityId})/editionParameters({editionParameterId})")]
        internal JToken GetEntityEditionParameter(Guid entityId, Guid editionParameterId)
        {
            // Same list-then-pick pattern as creation parameters. First throws when the edition
            // parameter id is not found.
            return _entitiesService.GetEntityEditionParameters(entityId, Credential)
                    .First(e => e["id"].ToString() == editionParameterId.ToString());
        }

        [oDataRoute("entities({entityId})/editionParameters({editionParameterId})/values")]
        internal JToken GetEntityEditionParameterValues(Guid entityId, Guid editionParameterId)
        {
            return _entitiesService.GetEntityEditionParametersValues(entityId, editionParameterId, Credential);
        }


        [oDataRoute("entities({entityId})/editionParameters({editionParameterId})/values({relatedEntityRenderId})")]
        internal JToken GetEntityEditionParameterValue(Guid entityId, Guid editionParameterId, Guid relatedEntityRenderId)
        {
            // Returns null rather than throwing when no edition value matches.
            return _entitiesService.GetEntityEditionParametersValues(entityId, editionParameterId, Credential)
                    .FirstOrDefault(r => r["id"].ToString() == relatedEntityRenderId.ToString());
        }

        #endregion




        #region Create and update instances

        [oDataRoute("entities({entityId})/create(parameters={parameters})")]
        internal JToken CreateEntityInstance(Guid entityId, JToken parameters)
        {
            // The body must be a JSON array. Any other token makes the direct cast throw
            // InvalidCastException before the service is called.
            return _entitiesService.CreateEntityInstance(entityId, (JArray)parameters, Credential);
        }

        [oDataRoute("entities({entityId})/values({entityInstanceId})/update(parameters={parameters})")]
        internal JToken EditEntityInstance(Guid entityId, Guid entityInstanceId, JToken parameters)
        {
            // The instance guid goes to the service unchanged here, without a GetIdByGuid lookup
            // in this controller. The body must be a JSON array as for creation.
            return _entitiesService.EditEntityInstance(entityId, entityInstanceId, (JArray)parameters, Credential);
        }


        #endregion

        #region QueryEngine - Search queries

        [oDataRoute("queries")]
        internal JToken GetQueryCasesAvailable()
        {
            // The list of query forms depends on the current credential.
            return _queryServices.GetAvailableQueryCases(Credential);
        }

        [oDataRoute("queries({queryId})")]
        internal JToken GetQueryCase(Guid queryId)
        {
            // First throws InvalidOperationException when the query id is not among the forms
            // available to this user.
            return _queryServices.GetAvailableQueryCases(Credential)
                                .First(t => t["id"].ToString() == queryId.ToString());
        }

        [oDataRoute("queries({queryId})/parameters")]
        internal JToken GetQueryCaseParameters(Guid queryFormId)
        {
            return _queryServices.GetQueryParameters(Credential, queryFormId);
        }

        [oDataRoute("queries({queryId})/parameters({parameterRenderGuid})")]
        internal JToken GetQueryCaseParameter(Guid queryFormId, Guid parameterRenderGuid)
        {
            return _queryServices.GetQueryParameters(Credential, queryFormId)
                                    .FirstOrDefault(p => p["id"].ToString() == parameterRenderGuid.ToString());
        }

        [oDataRoute("queries({queryId})/parameters({parameterRenderGuid})/values")]
        internal JToken GetQueryCaseParameterValues(Guid queryFormId, Guid parameterRenderGuid)
        {
            // Guid.Empty and null are fixed arguments, so the values depend only on the form and
            // the parameter render guid.
            return _jsons.RelatedEntityValuesToJsonGivenFormGuid(queryFormId, Guid.Empty, parameterRenderGuid, null);
        }

        [oDataRoute("queries({queryId})/parameters({parameterRenderGuid})/values({relatedEntityRenderId})")]
        internal JToken GetQueryCaseParameterValue(Guid queryFormId, Guid parameterRenderGuid, string relatedEntityRenderId)
        {
            // The route value stays a string and is compared as text with each value's "id". A
            // missing match returns null.
            return _jsons.RelatedEntityValuesToJsonGivenFormGuid(queryFormId, Guid.Empty, parameterRenderGuid, null)
                                .FirstOrDefault(r => r["id"].ToString() == relatedEntityRenderId.ToString());
        }


        [oDataRoute("queries({queryId})/executeQuery(parameters={parameters})")]
        internal JToken ExecuteQueryFormSearch(Guid queryFormId,
                    JToken parameters, 
                    [oDataTotalCount]out int count,
                    [oDataManageQueryOptions]out bool letTheFrameworkDoTheJob,
                    [oDataQueryOption("$top")] int top = 10,
                    [oDataQueryOption("$skip")] int skip = 0,
                    [oDataQueryOption("$filter")] string filter = "",
                    [oDataQueryOption("$orderby")] string orderby = ""
            )
        {
            //Needed to check if OData is able to do filters and pagination
            string filterTransform = this._filterTransformer.Transform(filter);

            // The translated filter is merged into the search parameters before the page is
            // computed, so the query service receives it with the other options.
            parameters = MergeSearchOptions(parameters, filterTransform);

            int page = GetActualPage(top, skip);

            // Passed by reference: when the query engine cannot handle the filter, skip, top and
            // page are reset. This must run before the search so the engine does not page over
            // rows the framework will filter afterwards.
            ResetDefaultValuesIfQueryEngineIsNotHandlingTheFilter(filter, filterTransform, ref skip, ref top, ref page);

            // Recompilation is on only when the setting is exactly "1". Any other value turns it
            // off.
            bool useRecompile = Prirenor.Settings.CSettingsFactory.Settings["RecompileQueryEngineQueries"] == "1";

            JArray ret = _queryServices.ExecuteQueryFormSearch(this.Credential, queryFormId, parameters.ToString(), top, page, out count, useRecompile, true);
            // When the framework is to filter and page, the service's total is replaced by -1
            // below, and the framework works on the returned array.
            letTheFrameworkDoTheJob = ValidateIfODataFrameworkShouldDoTheFilterAndpaging(filter, filterTransform);
            if(letTheFrameworkDoTheJob)
            {
                count = -1;
            }

            return ret;
        }

        #endregion

        protected override string MetadataDescriptor
        {
            get
            {
                // The OData metadata for this controller comes from a compiled resource string and
                // is not built from the route methods.
                return PrivaTo.Rest.oData.Metadata.MetadataResources.data;
            }
        }      
    }
}
