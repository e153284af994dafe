/*
 * Converts metadata and data objects into JSON. Most conversions come in pairs: a plural method
 * returns a JArray, and a singular one returns a JObject or JToken for one item. Many of them also
 * take a list of stakeholder ids. Other members build JSON for entity instance data, template
 * data, process trees, related entities of a form and the templates of an entity.
 */
using PrireNor.EntityManager;
using PrireNor.PAL;
using PrireNor.WFES;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Facts.Model;
using Prirenor.BusinessEntities.Entities;
using Prirenor.Interfaces.Templates.Model;
using Prirenor.Metadata.Entities.Actions;
using Prirenor.Metadata.Entities.Searches;
using Prirenor.Metadata.Entities.Shortcuts;
using Prirenor.Metadata.Process.AdHoc;
using Prirenor.Metadata.Workportals;
using Prirenor.MD.BusinessEntities.Forms;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using PrireNor.Defs;
using Prirenor.Metadata.Templates;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using Prirenor.Metadata.Process;
using PrireNor.Defs.WFES;

namespace PrivaTo.Rest.oData.Utils
{
    public interface IJsonServices
    {
        /// <summary>
        /// This StakeholdersToJson overload takes a list of Entity objects. The other overload
        /// takes CEntityMD items with a credential.
        /// </summary>
        JArray StakeholdersToJson(List<Entity> stakeHolders);
        JObject StakeholderToJson(CEntityMD stakeholder, ICredential credential = null);
        JArray StuffsToJson(IEnumerable<EntityFact> facts, List<Guid> stakeholderId);
        JObject StuffToJson(EntityFact collection, List<Guid> stakeholderId);
        JArray SearchesToJson(IEnumerable<MySearch> searches, List<Guid> stakeholderId);
        JObject SearchToJson(MySearch search, List<Guid> stakeholderId);
        JArray RelevantsToJson(IEnumerable<ProcessShortcut> relevants, List<Guid> stakeholderId);
        JObject RelevantToJson(ProcessShortcut relevant, List<Guid> stakeholderId);
        JArray ActionsToJson(IEnumerable<EntityAction> actions, List<Guid> stakeholderId);
        JObject ActionToJson(EntityAction action, List<Guid> stakeholderId);
        JArray CollectionDataToJson(Guid entityGuid, IEnumerable<EntityTemplateData> collectionData);
        JObject EntityDataToJson(Guid entityGuid, EntityTemplateData templateData);
        /// <summary>
        /// Takes items typed as object, so the signature does not fix the element types.
        /// </summary>
        JArray ProcessesToJson(IEnumerable<object> processes);
        JObject ProcessToJson(CProcessDefinition process);
        JObject ProcessWorkportalToJson(CProcessDefinition process);
        JArray StakeholdersToJson(IEnumerable<CEntityMD> stakeHolders, ICredential credential);
        JToken userToJson(UserVO userInfo);
        JToken CasesToJson(IEnumerable<object> processes, CProcessDefinition processDefinition);
        JToken CaseToJson(CProcess process, CEntityMD entityMD, ProcessEntityTemplateXPath templateXPaths);
        JArray AdhocProcessesToJson(List<AdhocProcess> processes);
        JObject AdhocProcessToJson(AdhocProcess process);
        JToken AdhocCasesToJson(IEnumerable<object> processes, Form globalForm);
        JToken AdhocCaseToJson(CProcess p, Form globalForm);
        JArray EntitiesToJson(CEntity entity, IEnumerable<TemplateXPath> templateXPaths);
        /// <summary>
        /// targetType says whether the resulting token points at a single entity or at a
        /// collection.
        /// </summary>
        JToken EntityToJson(Guid id, Guid entityId, string name, string displayName, LinkTargetType targetType);
        JArray ActionsToJsonFromJsonVO(IEnumerable<EntityActionVO> entityActions, List<Guid> stakeholderId);
        /// <summary>
        /// Reads instance data for the left entity, given by guid and surrogate key, starting from
        /// xpathInit.
        /// </summary>
        JArray GetEntityInstancesDataJson(CEntity entity, ProcessEntityTemplateXPath templateXPaths, Guid leftEntityGuid, long leftEntitySurrogateKey, string xpathInit);
        /// <summary>
        /// Single-instance counterpart that takes an already loaded base entity instead of a guid
        /// and key.
        /// </summary>
        JObject GetEntityInstanceDataJson(CEntity entity, ProcessEntityTemplateXPath templateXPaths, IBaseEntity baseEntity, string xpathInit, bool includeDisabled = false);
        JArray GetEntityParametersDataFromTemplate(EntityTemplateData templateData, Guid entityGuid);

        /// <summary>
        /// Both tree methods take a paged sequence of items typed as object. The workportal variant
        /// is a separate member.
        /// </summary>
        JArray ProcessesTreeCategoryToJson(IEnumerable<object> pagedProcesses);
        JArray ProcessesWorkportalTreeCategoryToJson(IEnumerable<object> pagedProcesses);


        /// <summary>
        /// Related entity lookups come in two families: keyed by form parent guid, or keyed by form
        /// guid. The form-guid value lookup also takes the parent guid and an optional entity guid.
        /// </summary>
        JArray RelatedEntitiesToJsonGivenFormParentGuid(Guid formParentGuid);
        JArray RelatedEntityValuesToJsonGivenFormParentGuid(Guid formParentGuid, Guid renderGuid);

        JArray RelatedEntitiesToJsonGivenFormGuid(Guid formGuid);
        JArray RelatedEntityValuesToJsonGivenFormGuid(Guid form, Guid formParentGuid, Guid renderGuid, Guid? entityGuid = null);

        JArray GetTemplates(Guid entityId);
        /// <summary>
        /// The array form takes TreeCategory items, while the single form takes one process
        /// definition.
        /// </summary>
        JArray QueryProcessesToJson(IEnumerable<TreeCategory> processDefinitions);
        JObject QueryProcessToJson(CProcessDefinition processDefinition);
    }
}
