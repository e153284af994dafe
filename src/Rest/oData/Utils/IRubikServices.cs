/*
 * Reads stakeholder metadata and data (stakeholders, stuffs, searches, relevants and entity
 * actions) and creates cases. Most lookups come in overload pairs: one keyed by a stakeholder or
 * item id, the other by the caller's credential. Case creation returns a Case and can start either
 * from an entity action or directly from a process guid.
 */
using PrireNor.Defs;
using PrireNor.EntityManager;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.WFES.ProcessEngine.Entities;
using Prirenor.BusinessEntities.Entities;
using Prirenor.Interfaces.Templates.Model;
using Prirenor.Metadata.Entities.Actions;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Shortcuts;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using PrireNor.Web.Services.Rest.UserHandler.Model;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IRubikServices
    {
        List<Entity> GetStakeholders();
        CEntityMD GetStakeholder(Guid stakeholderId);
        IEnumerable<EntityFact> GetStuffsMetadata(Guid stakeholderId);
        IEnumerable<EntityFact> GetStuffsMetadata(ICredential credential);
        EntityFact GetStuffMetadata(ICredential credential, Guid stuffId);
        EntityFact GetStuffMetadata(Guid stuffId);
        IEnumerable<MySearch> GetSearches(Guid stakeholderId);
        IEnumerable<MySearch> GetSearches(ICredential credential);
        MySearch GetSearch(Guid stakeholderId, Guid searchId);
        MySearch GetSearch(ICredential credential, Guid searchId);
        IEnumerable<ProcessShortcut> GetRelevants(Guid stakeholderId);
        ProcessShortcut GetRelevant(Guid relevantId);
        IEnumerable<ProcessShortcut> GetRelevants(ICredential credential);
        ProcessShortcut GetRelevant(ICredential credential, Guid relevantId);
        /// <summary>
        /// queryEngineFilter is passed by ref, so the call can change the caller's filter string.
        /// letTheFrameworkDoTheJob comes back as an out value.
        /// </summary>
        CollectionsDataFiltered GetStuffDataCollection(ICredential credential, Guid stuffId, int actualPage, int count, ref string queryEngineFilter, out bool letTheFrameworkDoTheJob);
        IEnumerable<EntityAction> GetActions(Guid entityId, long surrogateKey, ICredential credential);
        EntityAction GetAction(Guid entityId, long surrogateKey, Guid actionId, ICredential credential);
        CollectionsDataFiltered GetSearchResults(ICredential credential, Guid searchEntityGuid, string xpaths, int actualPage, int count);
        EntityTemplateData GetSearchResult(ICredential credential, Guid searchEntityGuid, string xpaths, long surrogateKey, int actualPage, int count);
        IEnumerable<CEntityMD> GetUserStakeholders(ICredential credential);
        /// <summary>
        /// Starts a case from an action on one entity instance, given by guid and surrogate key,
        /// with JSON parameters.
        /// </summary>
        Case CreateCaseFromPrirenorAction(ICredential credential, Guid entityGuid, long entitySurrogateKey, EntityAction action, JToken parameters);
        Case CreateCase(ICredential credential, Guid processGuid, JToken parameters);
        /// <summary>
        /// Same as the overload above, plus an organization id for the new case.
        /// </summary>
        Case CreateCase(ICredential credential, Guid processGuid, JToken parameters, int organizationIdNewCase);
        List<TemplateXPath> GetTemplateXPaths(Guid entityId);
        List<EntityActionVO> GetEntityActions(Guid entityId);

        EntityAction GetActionByActionId(Guid actionId);
        /// <summary>
        /// Credential-aware variant of the entity actions lookup.
        /// </summary>
        IEnumerable<EntityAction> GetEntityActionsInContext(Guid entityId, ICredential credential);
    }
}
