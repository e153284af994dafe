/*
 * Exposes catalog metadata, searches, process shortcuts, collection data, entity actions and case
 * creation to the OData layer by delegating to injected platform services. Nearly every public
 * method wraps one delegated call in the same handler: it logs the exception message and stack
 * trace to the event log, then rethrows an HttpException with status 500. Overloads that take an
 * ICredential first narrow the metadata to the user's stakeholder context through the private
 * *InContext helpers. Case creation builds an xpath-to-stakeholder Hashtable from the user's
 * associated stakeholders before calling the workflow service. Search execution deserializes JSON
 * parameters, validates them against the search's form, converts date values, and only then
 * queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security.AntiXss;
using System.Xml;
using Prirenor.Catalog;
using Prirenor.DA.Defs;
using Prirenor.Injection.Attributes;
using Prirenor.Interfaces.Templates.Model;
using Prirenor.Metadata.Cache;
using Prirenor.Metadata.Entities.Actions;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Shortcuts;
using Prirenor.Metadata.Forms;
using Prirenor.Metadata.Interfaces;
using Prirenor.UtilCommon.Logger.EventLogCore;
using Prirenor.Web.Interfaces.Collections;
using PrireNor.BL.EntityMapping;
using PrireNor.BL.EntityTemplates;
using PrireNor.Defs;
using PrireNor.Defs.EntityManager.Entities;
using PrireNor.EntityManager;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.PAL.Util;
using PrireNor.Render.JQuery.Metadata;
using PrireNor.Render.JQuery.Model.Controls;
using PrireNor.WFES.ExceptionManagement.WFE;
using PrireNor.Web.Interfaces.Collections;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.Web.Interfaces.User;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Case = PrireNor.WFES.ProcessEngine.Entities.Case;
using Entity = Prirenor.BusinessEntities.Entities.Entity;
using Exception = System.Exception;
namespace PrivaTo.Rest.oData.Utils
{

    /// <summary>
    /// Registered as a singleton, so one instance serves every caller; it holds only the readonly
    /// dependencies set in the constructor and keeps no per-request state.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    internal class RubikServices : IRubikServices
    {
        /// <summary>
        /// Every field is assigned once in the constructor and never reassigned afterwards.
        /// </summary>
        private readonly IWorkflowServices _workflowServices;
        private readonly ICollections _collectionsManager;
        private readonly IEntityMDFacade _entityMdFacade;
        private readonly ICacheManager _cacheManager;
        private readonly IMetadataManager _metadataManager;
        private readonly IStakeholderContext _stakeholderContext;
        private readonly ISearches _searches;
        private readonly ISuggested _suggested;
        private readonly IStakeHolderFacade _stakeholderFacade;
        private readonly IEntityDataNavigation _entityDataNavigation;
        private readonly IVirtualCollectionManager _virtualCollectionManager;
        private readonly IActionManager _actionManager;
        private readonly ISearchesManager _searchesManager;
        private readonly IEntityMapper _entityMapper;
        private readonly IEventLogService _eventLogService;
        private readonly ITemplates _templates;
        private readonly IActionsManagerHelper _actionsManagerHelper;
        private readonly IDateForQueryEngineUtil _dateForQueryEngineUtil;
        private readonly IFormServices _formServices;
        private readonly IQueryServices _queryServices;

        /// <summary>
        /// Parameter names do not always match field names: searches goes to _searches (ISearches)
        /// and search goes to _searchesManager (ISearchesManager). Keep the two apart when editing
        /// the wiring.
        /// </summary>
        public RubikServices(
            IWorkflowServices workflowServices,
            ICollections collections, 
            IEntityMDFacade entityFacade, 
            ICacheManager cache, 
            IMetadataManager mdManager, 
            IStakeholderContext stContext,
            ISearches searches,
            ISuggested suggested,
            IStakeHolderFacade shFacade,
            IEntityDataNavigation entNav,
            IVirtualCollectionManager virtualColMan,
            IActionManager actMan,
            ISearchesManager search,
            IEntityMapper entityMapper,
            IEventLogService eventLogService,
            ITemplates templates,
            IActionsManagerHelper actionsManagerHelper,
            IDateForQueryEngineUtil dateForQueryEngineUtil,
            IFormServices formServices,
            IQueryServices queryServices
            )
        {
            _collectionsManager = collections;
            _entityMdFacade = entityFacade;
            _cacheManager = cache;
            _metadataManager = mdManager;
            _stakeholderContext = stContext;
            _searches = searches;
            _suggested = suggested;
            _stakeholderFacade = shFacade;
            _entityDataNavigation = entNav;
            _virtualCollectionManager = virtualColMan;
            _actionManager = actMan;
            _searchesManager = search;
            _workflowServices = workflowServices;
            _entityMapper = entityMapper;
            _eventLogService = eventLogService;
            _templates = templates;
            _actionsManagerHelper = actionsManagerHelper;
            _dateForQueryEngineUtil = dateForQueryEngineUtil;
            _formServices = formServices;
            _queryServices = queryServices;
        }

        /// <summary>
        /// The catch block here is the pattern most public methods repeat: message and stack trace
        /// are joined with CRLF, logged under the "PrireNor" source, and the original exception is
        /// kept as the inner exception of a 500 HttpException.
        /// </summary>
        public List<Entity> GetStakeholders()
        {
            try
            {
                return _entityMdFacade.GetAllStakeHolderEntitiesInfo();
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                 throw new HttpException(500, "Could not retrieve stakeholders information", e);
            }
        }

        public CEntityMD GetStakeholder(Guid stakeholderId)
        {
            try
            {
                // Uses the static CEntityManagerMD rather than an injected service, so this lookup
                // cannot be replaced through the container.
                return CEntityManagerMD.GetEntityMD(stakeholderId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve information for stakeholder '{0}'", stakeholderId), e);
            }
        }

        /// <summary>
        /// Reads the cached collections for a stakeholder id with no user filter; the ICredential
        /// overload below narrows the list to the caller's stakeholder context.
        /// </summary>
        public IEnumerable<EntityFact> GetStuffsMetadata(Guid stakeholderId)
        {
            try
            {
                return _collectionsManager.GetCollectionsFromCache(stakeholderId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Stuffs for stakeholder '{0}'", stakeholderId), e);
            }
        }
        public EntityFact GetStuffMetadata(Guid stuffId)
        {
            try
            {
                return _collectionsManager.GetCollectionById(stuffId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Stuff '{0}'", stuffId), e);
            }
        }
        public IEnumerable<MySearch> GetSearches(Guid stakeholderId)
        {
            try
            {
                return _metadataManager.GetSearchesByEntityId(stakeholderId,_cacheManager);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Searches for stakeholder '{0}'", stakeholderId), e);
            }
        }
        public MySearch GetSearch(Guid stakehoderId, Guid searchId)
        {
            try
            {
                // First throws InvalidOperationException when no search has the id, and the catch
                // turns that into a 500 response rather than a not-found status.
                return _metadataManager.GetSearchesByEntityId(stakehoderId, _cacheManager).First(s => s.Id == searchId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Search with id '{0}'", searchId), e);
            }
        }


        public IEnumerable<ProcessShortcut> GetRelevants(Guid stakeholderId)
        {
            try
            {
                return _metadataManager.GetShortcutsByEntityId(stakeholderId, _cacheManager);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Relevant processes for stakeholder '{0}'", stakeholderId), e);
            }
        }
        public ProcessShortcut GetRelevant(Guid relevantId)
        {
            try
            {
                // Looks up a shortcut by id alone, without checking it against any stakeholder.
                return _metadataManager.GetShortcutsById(relevantId, _cacheManager);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Relevant process with id '{0}'", relevantId), e);
            }
        }
        public List<TemplateXPath> GetTemplateXPaths(Guid entityId)
        {
            try
            {
                // Only the TemplateXPaths list of the entity's OData template is returned.
                return _templates.GetProcessEntityOdataTemplateXPaths(entityId).TemplateXPaths;
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve template XPaths for entity with id '{0}'", entityId), e);
            }
        }

        public IEnumerable<EntityFact> GetStuffsMetadata(ICredential credential)
        {
            try
            {
                return GetStuffsInContext(credential);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, "Could not retrieve Stuffs", e);
            }
        }
        public EntityFact GetStuffMetadata(ICredential credential, Guid stuffId)
        {
            try
            {
                // The stuff must appear in the user's in-context list; an id outside it makes
                // First throw, which is reported as a 500.
                return GetStuffsInContext(credential).First(c => c.GuidCollection == stuffId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Stuff '{0}'", stuffId), e);
            }
        }
        public IEnumerable<MySearch> GetSearches(ICredential credential)
        {
            try
            {
                return GetSearchesInContext(credential);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, "Could not retrieve Searches", e);
            }
        }
        public MySearch GetSearch(ICredential credential, Guid searchId)
        {
            try
            {
                // The same lookup as GetSearch by stakeholder, but run against the searches
                // filtered for this credential.
                return GetSearchesInContext(credential).First(s => s.Id == searchId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Search '{0}'", searchId));
            }
        }
        public IEnumerable<ProcessShortcut> GetRelevants(ICredential credential)
        {
            try
            {
                return GetRelevantsInContext(credential);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, "Could not retrieve Relevants", e);
            }
        }
        public ProcessShortcut GetRelevant(ICredential credential, Guid relevantId)
        {
            try
            {
                // FirstOrDefault returns null when the id is not among the user's relevants,
                // whereas GetSearch and GetStuffMetadata throw in that case, so callers have to
                // check for null.
                return GetRelevantsInContext(credential).FirstOrDefault(r => r.Id == relevantId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve Relevant '{0}'", relevantId), e);
            }
        }

        /// <summary>
        /// The filter is passed by ref and the flag is returned through out, both from
        /// GetStuffData. The flag is true only for a virtual collection whose filter is not "[]".
        /// </summary>
        public CollectionsDataFiltered GetStuffDataCollection(ICredential credential, Guid stuffId, int actualPage, int count, ref string queryEngineFilter, out bool letTheFrameworkDoTheJob)
        {
            try
            {
                return InternalGetStuffDataCollection(credential, stuffId, actualPage, count, ref queryEngineFilter, out letTheFrameworkDoTheJob);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve data collection from stuff '{0}' for user '{1}@{2}'", stuffId, 1, 2), e);
            }
        }

        public IEnumerable<EntityAction> GetActions(Guid entityId, long surrogateKey, ICredential credential)
        {
            try
            {
                // Only actions of type Process are kept; the instance-level availability check
                // itself happens in the action manager.
                return _actionManager.GetActions(entityId, surrogateKey, credential).Where(a => a.Action.Type == EnumEntityActionType.Process);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve actions for entity instance '{0}'", surrogateKey), e);
            }
        }
        public EntityAction GetAction(Guid entityId, long surrogateKey, Guid actionId, ICredential credential)
        {
            try
            {
                // Matches on both the action id (Id is nullable and read via Value) and the
                // Process type, so a non-process action with the requested id yields a 500.
                return _actionManager.GetActions(entityId, surrogateKey, credential).First(a => a.Id.Value == actionId && a.Action.Type == EnumEntityActionType.Process);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve action '{0}' for user '{1}@{2}'", actionId, 1, 2), e);
            }
        }
        public List<EntityActionVO> GetEntityActions(Guid entityId)
        {
            try
            {
                // Returns every Process action defined on the entity type, with no instance or
                // credential check.
                return _actionsManagerHelper.GetEntityActionsByEntityGuid(entityId).Where(a => a.ActionType == EnumEntityActionType.Process).ToList();
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500,string.Format("Could not retrieve actions from entity with id '{0}'",entityId), e);
            }
        }
        public EntityAction GetActionByActionId(Guid actionId)
        {
            try
            {
                return _actionsManagerHelper.GetEntityActionByGuidAction(actionId);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve action with Id '{0}'", actionId), e);
            }
        }
        public CollectionsDataFiltered GetSearchResults(ICredential credential, Guid searchEntityGuid, string xpaths, int actualPage, int count)
        {
            // Unlike its siblings this method has no try/catch, so exceptions from ExecuteSearch
            // reach the caller unwrapped.
            return ExecuteSearch(credential, searchEntityGuid, xpaths, actualPage, count);
        }
        public EntityTemplateData GetSearchResult(ICredential credential, Guid searchEntityGuid, string xpaths, long surrogateKey, int actualPage, int count)
        {
            try
            {
                // The search is run for the requested page, and the surrogate key is then looked
                // up only inside that page. An instance on another page gives null.
                return ExecuteSearch(credential, searchEntityGuid, xpaths, actualPage, count).CollectionsData.FirstOrDefault(t => t.SurrogateKey == surrogateKey);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not execute search '{0}' for user '{1}@{2}'", searchEntityGuid, 1, 2), e);
            }
        }
        public IEnumerable<CEntityMD> GetUserStakeholders(ICredential credential)
        {
            try
            {
                // For each stakeholder linked to the user, the full entity metadata is loaded by
                // its GuidEntity.
                return _stakeholderFacade.GetStakeHolderAssociatedUser(credential.UserId).Select(sh => CEntityManagerMD.GetEntityMD(sh.GuidEntity));
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, "Could not retrieve stakeholders", e);
            }
        }

        public Case CreateCase(ICredential credential, Guid processGuid, JToken parameters)
        {

            try
            {
                // Maps each xpath in the process entity that points at one of the user's
                // stakeholders to that stakeholder's id, so the new case is linked to them.
                Hashtable xpathsMapping = GetXpathsMapping(processGuid, credential);
                // The input collection is always passed empty; the caller's values travel in the
                // JSON parameters token.
                Hashtable parametersInputCollection =
                   new Hashtable();
                return _workflowServices.CreateCase(processGuid, credential, parametersInputCollection, xpathsMapping, parameters);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                // An HttpException raised further down is rethrown with its own status and stack
                // intact, so only other exceptions are rewrapped as 500.
                if (e is HttpException) throw;
                // Workflow validation errors that carry XML are turned into readable text by
                // GetMessage before they are appended to the HTTP message.
                string message = GetMessage(e);
                throw new HttpException(500, string.Format("Could not create case for process id '{0}'. {1}", processGuid, message), e);
            }
        }

        /// <summary>
        /// Same flow as the overload above; the only difference is that organizationIdNewCase is
        /// forwarded to the workflow service.
        /// </summary>
        public Case CreateCase(ICredential credential, Guid processGuid, JToken parameters,int organizationIdNewCase)
        {

            try
            {
                Hashtable xpathsMapping = GetXpathsMapping(processGuid, credential);
                Hashtable parametersInputCollection =
                   new Hashtable();
                return _workflowServices.CreateCase(processGuid, credential, parametersInputCollection, xpathsMapping, parameters, organizationIdNewCase);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                if (e is HttpException) throw;
                string message = GetMessage(e);
                throw new HttpException(500, string.Format("Could not create case for process id '{0}'. {1}", processGuid, message), e);
            }
        }

        public Case CreateCaseFromPrirenorAction(ICredential credential, Guid entityGuid, long entitySurrogateKey, EntityAction action, JToken parameters)
        {
            try
            {
                CEntity entity = CEntityManager.GetEntity(entityGuid);
                // The action's Reference holds the workflow class id of the process to start, and
                // that id drives every lookup below.
                Guid idProcess = action.Action.Reference;
                Hashtable xpathsMapping = GetXpathsMapping(idProcess, credential);
                Hashtable parametersInputCollection = new Hashtable();

                // The acted-on instance is mapped only when the user's stakeholders produced at
                // least one xpath; with an empty mapping the action's entity is not linked.
                if (xpathsMapping.Keys.Count > 0)
                {
                    // Finds the process-entity attribute related to the acted-on entity's type; an
                    // empty string means no such attribute exists.
                    string xpath = GetXPathForAssociatedEntity(idProcess, credential, entity);
                    if (xpath != string.Empty)
                    {
                        // If the entity's xpath equals one already produced for a stakeholder,
                        // the acted-on instance replaces the stakeholder value.
                        xpathsMapping[xpath] = entitySurrogateKey;
                    }
                }

                // The surrogate key of the acted-on instance now sits in the same mapping that
                // carries the stakeholder ids.
                return _workflowServices.CreateCase(idProcess, credential, parametersInputCollection, xpathsMapping, parameters);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                if (e is HttpException) throw;
                string message = GetMessage(e);
                // The error text identifies the action by its id, not by the process it starts.
                throw new HttpException(500, string.Format("Could not execute action with id {0}. {1}", action.Id.Value, message), e);
            }
        } 
    
        public IEnumerable<EntityAction> GetEntityActionsInContext(Guid entityId, ICredential credential)
        {
            try
            {
                // Lists the entity type's available actions without evaluating their expressions,
                // then keeps only Process actions.
                return _actionManager.GetAvailableActionsNotFilteredByExpression(entityId, credential).Where(a => a.Action.Type == EnumEntityActionType.Process);
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new HttpException(500, string.Format("Could not retrieve actions from entity with id '{0}'", entityId), e);
            }
        }

       
        #region Private Methods

        /// <summary>
        /// Builds the text appended to case-creation errors. Only a WorkflowException whose message
        /// begins with "&lt;Entities" is parsed as XML; every other exception falls through to the
        /// encoded-message branch.
        /// </summary>
        private string GetMessage(Exception e)
        {
            if (e is WorkflowException && e.Message.StartsWith("<Entities"))
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(e.Message);
                var nodeError = xmlDocument.SelectSingleNode("Entities/ErrorMessage");
                var nodePath = xmlDocument.SelectSingleNode("Entities/Path");
                var nodeValue = xmlDocument.SelectSingleNode("Entities/Value");

                // A non-empty ErrorMessage element wins. Otherwise a Path element produces a
                // value/xpath sentence, and if neither exists a fixed hint is returned.
                if (!string.IsNullOrEmpty(nodeError?.InnerText))
                {
                    return nodeError?.InnerText;
                }
                else if (nodePath != null)
                {
                    string xpath = nodePath.InnerText;
                    string value = "";
                    if (nodeValue != null)
                    {
                        value = nodeValue.InnerText;
                    }
                    // Example: a message of
                    // <Entities><Path>Order.Total</Path><Value>abc</Value></Entities> gives "Value
                    // 'abc' is not valid for xpath Order.Total". Without a Value element the
                    // quotes are empty.
                    return "Value '" + value + "' is not valid for xpath " + xpath;
                }
                else
                {
                    return "Please check businessKey values.";
                }
            }
            else
            {
                // Any other exception message is HTML encoded before it is embedded in the HTTP
                // error, so that markup in the message is not passed through.
                // HttpUtility: Mono, the host here, has no AntiXssEncoder.
                return HttpUtility.HtmlEncode(e.Message);
            }
        }



      /// <summary>
      /// Resolves the process entity from the workflow class, then checks each stakeholder
      /// associated with the user for an attribute of the process entity that relates to that
      /// stakeholder's entity. Each hit adds the xpath as key and IdStakeHolder as value.
      /// </summary>
      private Hashtable GetXpathsMapping(Guid idWfClass, ICredential credential)
        {
            int processEntityId = _workflowServices.GetProcessEntityId(idWfClass,credential);      
            CEntity processEntity = _entityMapper.GetEntity(processEntityId);

            Hashtable xpathsMapping = new Hashtable();
            foreach (StakeholderAssociatedUser stakeHolder in _stakeholderFacade.GetStakeHolderAssociatedUser(credential.UserId))
            {
                CEntity stakeHolderEntity = _entityMapper.GetEntity(stakeHolder.IdEntity);
                // A null result means the process entity has no attribute pointing at this
                // stakeholder's entity, so that stakeholder is skipped.
                PrireNor.BL.Entity.ActionMapping.EntityRelated attribute = _entityMapper.GetAttributeToMap(processEntity, stakeHolderEntity, null);
                if (attribute != null)
                {
                    // Hashtable.Add throws ArgumentException if two stakeholders produce the same
                    // xpath; inside the CreateCase methods that surfaces as a 500.
                    xpathsMapping.Add(GetXpaths(attribute, processEntity.Name), stakeHolder.IdStakeHolder); 
                }
            }
            return xpathsMapping;
        }

        /// <summary>
        /// The same attribute lookup as GetXpathsMapping, done for one target entity. It returns
        /// string.Empty instead of a mapping entry when no attribute relates the two entities.
        /// </summary>
        private string GetXPathForAssociatedEntity(Guid idWfClass, ICredential credential, CEntity targetEntity)
        {
            int processEntityId = _workflowServices.GetProcessEntityId(idWfClass, credential);      
            CEntity processEntity = _entityMapper.GetEntity(processEntityId);
            PrireNor.BL.Entity.ActionMapping.EntityRelated attribute = _entityMapper.GetAttributeToMap(processEntity, targetEntity, null);
            if (attribute != null)
            {
                return GetXpaths(attribute, processEntity.Name);
            }
            return string.Empty;
        }

        private string GetXpaths(PrireNor.BL.Entity.ActionMapping.EntityRelated attribute, string entityName)
        {
            // Example: process entity "Order" with attribute "Customer" of AttributeType
            // "Attribute" gives "Order.Customer". Any other AttributeType value gives
            // "Order.Customer[]".
            return string.Format(attribute.AttributeType == "Attribute" ? "{0}.{1}" : "{0}.{1}[]", entityName, attribute.Name);
        }

        /// <summary>
        /// The search is taken from the user's in-context searches, so only searches visible to
        /// this credential can run. Its parameters are then validated against the form, dates are
        /// converted, and the query is issued for the given page.
        /// </summary>
        private CollectionsDataFiltered ExecuteSearch(ICredential credential, Guid searchEntityGuid, string xpaths, int actualPage, int count)
        {
            MySearch search = GetSearchesInContext(credential).FirstOrDefault(s => s.Id.Value == searchEntityGuid);
            var preparedParameters = ValidateAndCorrectSentParameters(xpaths, search);
            // Date conversion has to follow validation, because it works on the corrected list and
            // resolves each xpath against the search's entity.
            HandleTypes(search.Entity, preparedParameters);

            var result = _searchesManager.GetEntityDataByTemplate(search.Entity, preparedParameters, actualPage, count, credential, false);
            return result;
        }

        /// <summary>
        /// Turns the caller's JSON into the parameter list the query engine receives. The "id"
        /// parameter (the surrogate key) is copied through first. All other parameters are checked
        /// against the controls of the search's form, and only what the form callback keeps ends up
        /// in the returned list.
        /// </summary>
        private List<ParameterVo> ValidateAndCorrectSentParameters(string xpaths, MySearch search)
        {
            // The form is loaded through a directly created MetadataService, by the string form of
            // the search's Form guid.
            ContainerControl form = new MetadataService().GetFormByGuid(search.Form.ToString());

            // Despite its name, the xpaths argument is a JSON array of ParameterVo objects, for
            // example [{"Xpath":"Order.Total","Value":"10"}].
            List<ParameterVo> parameters = JsonConvert.DeserializeObject<List<ParameterVo>>(xpaths);

            // This must run before the form walk, so that the callback never sees a parameter with
            // search type Auto.
            PutExactSearchTypeIfNoneDefined(parameters);

            // "id" is left out of the xpath list, so required/forbidden validation only looks at
            // form fields.
            List<string> parametersXpaths = parameters.Select(p => p.Xpath).Where(x => x != "id").ToList();
            List<string> xpathsNotFound = new List<string>();
            List<ParameterVo> newparameters = new List<ParameterVo>();
            var surrogateParameter = parameters.FirstOrDefault(p => p.Xpath == "id");
            if (surrogateParameter != null)
            {
                newparameters.Add(surrogateParameter);
            }

            // The method group is converted to a Func so that BrowseFormElements can call it for
            // each control it visits.
            Func<object[], BasicControl, string, Guid?, bool> func = _queryServices.CorrectSearchTypeAndValues;

            // The lists in this array are the same instances used below and returned, so whatever
            // the callback adds to xpathsNotFound or newparameters is seen by the validation call
            // and the return value.
            _formServices.BrowseFormElements(form.ChildControls, string.Empty, new object[] { form.XmlDefinition.Entity, parameters,parametersXpaths,xpathsNotFound,newparameters }, func);
            
            _formServices.ValidateRequiredAndForbiddenFields(parametersXpaths, xpathsNotFound);

            return newparameters;
        }

        private void HandleTypes(Guid entityId, List<ParameterVo> parameters)
        {
            // Each parameter is changed in place; the list itself is not replaced.
            parameters.ForEach(p => HandleParameterType(entityId, p));
        }

        private void HandleParameterType(Guid entityId, ParameterVo p)
        {
            CAttribute attVariableReference;
            // Parameters whose xpath does not resolve to an attribute of the entity, and
            // attributes that are not Date or DateTime, are left unchanged.
            if (BACEntityManagerUtil.TryGetEMAttXPath(CEntityManager.GetEntity(entityId), p.Xpath, out attVariableReference))
            {
                if (attVariableReference.Type == EDataType.Date || attVariableReference.Type == EDataType.DateTime)
                {
                    // The date value is converted through its string form into the format the
                    // query engine expects.
                    p.Value = _dateForQueryEngineUtil.GetDateForQueryEngine(p.Value.ToString());
                }
            }
        }

        private void PutExactSearchTypeIfNoneDefined(List<ParameterVo> parameters)
        {
            // ToList is needed because ForEach exists on List, not on IEnumerable. Every Auto
            // comparison becomes Exact, and other search types stay as they are.
            parameters.Where(p => p.SearchType == ComparisonType.Auto).ToList().ForEach(p => p.SearchType = ComparisonType.Exact);
        }
        
        /// <summary>
        /// Picks the data source by collection type. A virtual collection with any filter other
        /// than the empty JSON array "[]" is fetched unfiltered by page as page 1 with up to 1000
        /// rows, and the flag tells the caller to do the filtering. For example, page 3 of 20 with
        /// a filter becomes page 1 of 1000, with the flag set to true.
        /// </summary>
        private CollectionsDataFiltered GetStuffData(EntityFact fact, ICredential credential, int actualPage, int count, ref string filter, out bool letTheFrameworkDoTheJob)
        {
            letTheFrameworkDoTheJob = false;
            if (fact.CollectionType == CollectionType.Virtual)
            {
                if (filter != "[]")
                {
                    actualPage = 1;
                    count = 1000;
                    letTheFrameworkDoTheJob = true;
                }
                else
                {
                    letTheFrameworkDoTheJob = false;
                }

                // The filter string is still passed to the virtual collection manager in both
                // branches; only the paging and the flag differ.
                return FillEdmCollectionFromVirtualCollection(fact, fact.SurrogateKeyLeftEntity, credential, filter, actualPage, count);
            }

            // Entity collections keep the caller's page, page size and filter, and the flag stays
            // false.
            return FillEdmCollectionFromEntityCollection(fact, fact.SurrogateKeyLeftEntity, credential, filter, actualPage, count);
        }

        private CollectionsDataFiltered FillEdmCollectionFromEntityCollection(EntityFact fact, long idStakeHolder, ICredential credential, string filter, int actualPage, int count)
        {
            // The stuff is addressed through its left entity, its name used as the xpath, and its
            // collection id. The surrogate key is narrowed with Convert.ToInt32, which throws
            // OverflowException for a key outside the Int32 range.
            var parameterCollection = new ParameterDataCollectionsVO
            {
                DeviceType = "Desktop",
                Credential = credential,
                IsProcessData = false,
                TemplateType = TemplateType.Buildin,
                EntityGuid = fact.GuidLeftEntity,
                SurrogateKey = Convert.ToInt32(idStakeHolder),
                Xpath = fact.Name,
                Filters = filter,
                ActualPage = actualPage,
                PageSize = count,
                CollectionId = fact.GuidCollection,
                DefaultFilterApplied = true,
                IsOData = true
            };

            return _entityDataNavigation.GetEntityPolimorphicDataByTemplate(parameterCollection);
        }

        private CollectionsDataFiltered FillEdmCollectionFromVirtualCollection(EntityFact fact, long idStakeHolder, ICredential credential, string filter, int actualPage, int count)
        {

            // Unlike the entity-collection request, no EntityGuid, Xpath, CollectionId or
            // DefaultFilterApplied is set here. The collection is identified by the GuidCollection
            // argument in the call below.
            var parameterCollection = new ParameterDataCollectionsVO
            {
                DeviceType = "Desktop",
                Credential = credential,
                IsProcessData = false,
                TemplateType = TemplateType.Buildin,
                SurrogateKey = Convert.ToInt32(idStakeHolder),
                Filters = filter,
                ActualPage = actualPage,
                PageSize = count,
                IsOData = true
            };

            return _virtualCollectionManager.GetVirtualCollectionData(fact.GuidCollection,credential, parameterCollection);
        }

        private IEnumerable<ProcessShortcut> GetRelevantsInContext(ICredential credential)
        {
            // The user's suggested shortcuts are the starting set, and the stakeholder context
            // then filters them.
            IEnumerable<ProcessShortcut> suggestedRelevants = _suggested.GetSuggested(credential);

            // ToList materializes the filtered list here, inside the caller's try block, rather
            // than when the caller enumerates it.
            return _stakeholderContext.GetContextByStakeholder(credential, suggestedRelevants, Objects.ProcessShortcut).ToList();
        }

        private IEnumerable<MySearch> GetSearchesInContext(ICredential credential)
        {
            IEnumerable<MySearch> searches = _searches.GetMySearches(credential);

            // Same pattern as GetRelevantsInContext, applied to the user's saved searches.
            return _stakeholderContext.GetContextByStakeholder(credential, searches, Objects.MySearch).ToList();
        }

        private IEnumerable<EntityFact> GetStuffsInContext(ICredential credential)
        {
            IEnumerable<EntityFact> collections = _collectionsManager.GetCollections(credential.UserId);
            // The same user collection list is filtered twice, once as entity collections and once
            // as virtual collections.
            IEnumerable<EntityFact> entityCollectionsInStakeholders = _stakeholderContext.GetContextByStakeholder(credential, collections, Objects.CollectionEntity);
            IEnumerable<EntityFact> virtualCollectionsInStakeholders = _stakeholderContext.GetContextByStakeholder(credential, collections, Objects.VirtualCollection);
            // Union drops duplicates using EntityFact's default equality, and it is deferred, so
            // the merge happens when the result is enumerated.
            return entityCollectionsInStakeholders.Union(virtualCollectionsInStakeholders);
        }

        private CollectionsDataFiltered InternalGetStuffDataCollection(ICredential credential, Guid stuffId, int actualPage, int count, ref string queryEngineFilter,out bool letTheFrameworkDoTheJob)
        {
            IEnumerable<EntityFact> collectionsInContext = GetStuffsInContext(credential);

            // Looking the id up in the credential-filtered list, rather than by id alone, limits
            // the data read to the stuffs GetStuffsInContext returns for this user.
            EntityFact fact = collectionsInContext.FirstOrDefault(c => c.GuidCollection == stuffId);
          
            return GetStuffData(fact, credential, actualPage, count, ref queryEngineFilter,out letTheFrameworkDoTheJob);
        }
        #endregion
    }
}
