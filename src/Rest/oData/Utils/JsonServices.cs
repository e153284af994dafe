/*
 * Converts platform metadata and runtime data (process definitions, shortcuts, searches,
 * collections, stakeholders and their contexts, users, cases, ad hoc processes and entity
 * instances) into Newtonsoft JSON objects and arrays for the OData REST layer. Most single-item
 * methods build an anonymous object, usually with id, name and displayName plus nested forms,
 * templates or contexts, and serialize it with JObject.FromObject. The list variants map each
 * element through the matching single-item method. Entity values are driven by template xpaths:
 * for each non-link xpath, a value is read either from an xpath-able scope or from flat template
 * data, converted by attribute type (bool, date, rounded number, file URLs or base64), and emitted
 * as {id: xpath, value}. Ad hoc cases instead parse a form's JSON elements into parameter
 * descriptors that drive a second type switch.
 */
using PrireNor.BL.EntityTemplates;
using PrireNor.EntityManager;
using PrireNor.EntityManager.Entities;
using PrireNor.EntityManager.EntityManager.Entities;
using PrireNor.Logging.WCF.Client;
using PrireNor.WFES.ProcessEngine;
using PrireNor.WFES;
using Prirenor.Metadata.Entities.Shortcuts;
using PrireNor.Web.Interfaces.Entities;
using PrivaTo.Rest.oData.Models;
using PrivaTo.Rest.oData.Models.Adhoc;
using PrivaTo.Rest.oData.Services;
using PrivaTo.Rest.oData.Utils.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrivaTo.Rest.oData.Models.EntityAction;
using PrivaTo.Rest.oData.Models.Process;
using Prirenor.Database.SystemParamUtil;
using PrivaTo.Rest.oData.Models.Shortcut;
using PrivaTo.Rest.oData.Models.Stakeholder;
using PrivaTo.Rest.oData.Models.Context;
using PrivaTo.Rest.oData.Models.TemplateXPath;
using PrivaTo.Rest.oData.Models.Entity;
using PrireNor.Web.Interfaces.Entities.Model;
using Prirenor.Metadata.Entities;
using Prirenor.Metadata.Entities.Contexts;
using PrireNor.PAL.Util;
using PrireNor.Web.Modules.WorkportalServices;
using PrireNor.Util.HashUtil;
using Prirenor.Metadata.Entities.Relationships;
using PrireNor.Security.SecurityAssembly.Core;
using PrireNor.Authentication;
using Prirenor.Interfaces.Authentication.Model;
using PrireNor.Web.Services.Connectivity.WAStub;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using PrireNor.Webapi.Handlers.Controllers.Models;
using PrireNor.PAL;
using PrireNor.Interfaces;
using Prirenor.Interfaces.Templates.Model;
using PrivaTo.Rest.oData.Models.v1;
using Prirenor.MD.BusinessEntities.Forms;
using Prirenor.Metadata.Process.Handlers.Model;
using Prirenor.BusinessEntities.Forms;
using Prirenor.BusinessEntities.Metadata.Forms;
using PrireNor.Web.Interfaces;
using Prirenor.DA.Defs;
using Prirenor.Injection.Attributes;
using PrireNor.Defs;
using Prirenor.Settings;
using Prirenor.Metadata.Cache;
using Prirenor.Metadata.Entities.Workportal;
using Prirenor.Metadata.Interfaces;
using Prirenor.Trace;
using PrireNor.Web.Interfaces.PAL;
using System.Xml;
using PrireNor.Render.Util;
using PrireNor.Defs.AppDomains.Interfaces;
using PrireNor.Defs.WFES;
using Prirenor.BusinessEntities.Entities;
using LinkTargetType = PrivaTo.Rest.oData.Utils.LinkTargetType;
using Prirenor.Metadata.Process.AdHoc;
using System.Security.Cryptography;
using PrireNor.PAL.Query;
using Prirenor.Database.Connections;
using Prirenor.UtilCommon.Logger.EventLogCore;

namespace PrivaTo.Rest.oData.Utils
{
    [DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Hierarchy)]
    internal partial class JSonServices : IJsonServices
    {
        /// <summary>
        /// Injected collaborators. Every field is readonly and assigned only in the constructor, so
        /// the instance keeps no mutable state between calls.
        /// </summary>
        private readonly Prirenor.Metadata.Interfaces.IMetadataManager _metadataManager;
        private readonly ITemplates _templates;
        private readonly IProcessEngineManager _processEngineManager;
        private readonly PrireNor.PAL.IScopeManager _scopeManager;
        private readonly PrireNor.Web.Interfaces.Entities.IEntityDataManager _entityDataManager;
        private readonly IFileUploadRecordServices _imageServices;
        private readonly Prirenor.UtilCommon.Logger.EventLogCore.IEventLogService _eventLogService;
        /// <summary>
        /// Passed to the metadata manager together with a stakeholder id whenever contexts are
        /// loaded, both in ContextsToJson and in GetContextId.
        /// </summary>
        private readonly Prirenor.Metadata.Cache.ICacheManager _cacheManager;
        private readonly IResourceCatalog _resourceCatalog;
        private readonly IRelatedEntitiesService _relatedEntityService;
        private readonly IStakeholderContext _stakeholderContext;
        private readonly IFormServices _formServices;
        private readonly PrireNor.Web.Interfaces.PAL.IBACEntityManagerUtilServices _entityManagerUtil;
        private readonly IWorkflowServices _workflow;
        /// <summary>
        /// Turns raw string values from flat template data into typed values for a given EDataType,
        /// as used for the disabled flag and for default template fields.
        /// </summary>
        private readonly ITypeFieldUtil _typeFieldUtil;

        public JSonServices(
            Prirenor.Metadata.Interfaces.IMetadataManager mdManager,
            ITemplates templates,
            IProcessEngineManager processManager,
            IScopeManager scopeManager,
            IEntityDataManager entityDataManager,
            IFileUploadRecordServices imageServices,
            IEventLogService eventLogService,
            ICacheManager cacheManager,
            IResourceCatalog resourceCatalog,
            IRelatedEntitiesService relatedEntityService,
            IStakeholderContext stakeholderContext,
            IFormServices formServices,
            IBACEntityManagerUtilServices entityManagerUtil,
            IWorkflowServices workflow,
            ITypeFieldUtil typeFieldUtil)
        {
            _metadataManager = mdManager;
            _templates = templates;
            _processEngineManager = processManager;
            _scopeManager = scopeManager;
            _entityDataManager = entityDataManager;
            _imageServices = imageServices;
            _eventLogService = eventLogService;
            _cacheManager = cacheManager;
            _resourceCatalog = resourceCatalog;
            _relatedEntityService = relatedEntityService;
            _stakeholderContext = stakeholderContext;
            _formServices = formServices;
            _entityManagerUtil = entityManagerUtil;
            _workflow = workflow;
            _typeFieldUtil = typeFieldUtil;
        }

        #region Json from metadata processes

        /// <summary>
        /// Resolves each tree category to its process definition by category guid and serializes
        /// it. Adding a sequence to a JArray adds each element as its own item, so the result is a
        /// flat array rather than one nested array.
        /// </summary>
        public JArray QueryProcessesToJson(IEnumerable<TreeCategory> processDefinitions)
        {
            var jarray = new JArray();
            jarray.Add(processDefinitions.Select(c => GetProcessInfo(c.CategoryInfo.GuidCategory)));
            return jarray;
        }

        /// <summary>
        /// Requires a non-null guid, because .Value on an empty Nullable throws
        /// InvalidOperationException.
        /// </summary>
        private JObject GetProcessInfo(Guid? guidCategory)
        {
            var process = CProcessDefinitionManager.getProcessDefinitionByWfClassGuid(null, guidCategory.Value);
            return QueryProcessToJson(process);
        }

        /// <summary>
        /// The creation date is converted to DateTime and written in the fixed
        /// "yyyy-MM-ddTHH:mm:ss" shape, with no fraction or offset, so clients always receive one
        /// format.
        /// </summary>
        public JObject QueryProcessToJson(CProcessDefinition processDefinition)
        {
            var result = new
            {
                id = processDefinition.GuidWfClass,
                name = processDefinition.Name,
                displayName = processDefinition.DisplayName,
                creationDate = XmlConvert.ToString(Convert.ToDateTime(processDefinition.CreationDate), "yyyy-MM-ddTHH:mm:ss"),
                description = processDefinition.Description
            };

            return JObject.FromObject(result);
        }
        #endregion

        #region Json from entity data
        /// <summary>
        /// Lists the fields the entity exposes as templates. Each template becomes {displayName,
        /// value: xpath, type}, built through TemplateToJson and nameType.
        /// </summary>
        public JArray GetTemplates(Guid entityId)
        {
            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(entityId, false);
            var jarray = new JArray();
            jarray.Add(templateXPaths.TemplateXPaths.Select(t => TemplateToJson(entityId, t)));
            return jarray;
        }


        #endregion
        #region Json from entity data
        /// <summary>
        /// These four related-entity methods forward their arguments unchanged to the related
        /// entities service and add no conversion of their own.
        /// </summary>
        public JArray RelatedEntitiesToJsonGivenFormGuid(Guid formGuid)
        {

            return this._relatedEntityService.RelatedEntitiesToJsonGivenFormGuid(formGuid);
        }

        public JArray RelatedEntitiesToJsonGivenFormParentGuid(Guid formParentGuid)
        {

            return this._relatedEntityService.RelatedEntitiesToJsonGivenFormParentGuid(formParentGuid);
        }

        public JArray RelatedEntityValuesToJsonGivenFormParentGuid(Guid formParentGuid, Guid renderGuid)
        {

            return this._relatedEntityService.RelatedEntityValues(formParentGuid, renderGuid);
        }
        public JArray RelatedEntityValuesToJsonGivenFormGuid(Guid form, Guid formParentGuid, Guid renderGuid, Guid? entityGuid = null)
        {

            return this._relatedEntityService.RelatedEntityValuesGivenForm(form, formParentGuid, renderGuid, entityGuid);
        }
        #endregion
        #region Json from metadata process: Relevants

        /// <summary>
        /// The stakeholder list is used only to find the context that references this shortcut (see
        /// GetContextId).
        /// </summary>
        public JObject RelevantToJson(ProcessShortcut relevant, List<Guid> stakeholderId)
        {
            return RelevantItemToJson(relevant, stakeholderId);
        }

        /// <summary>
        /// One object per shortcut. Each item repeats the form, version and context lookups, so
        /// cost grows with the number of shortcuts times the number of stakeholder contexts.
        /// </summary>
        public JArray RelevantsToJson(IEnumerable<ProcessShortcut> relevants, List<Guid> stakeholderId)
        {
            var jarray = new JArray();
            jarray.Add(relevants.Select(r => RelevantItemToJson(r, stakeholderId)));
            return jarray;
        }

        #endregion

        #region Json from metadata process: Searches

        /// <summary>
        /// The stakeholder ids select the contextId. Forms come from the search's form and
        /// templates from the search's entity.
        /// </summary>
        public JObject SearchToJson(Prirenor.Metadata.Entities.Searches.MySearch search, List<Guid> stakeholderId)
        {
            return SearchItemToJson(search, stakeholderId);
        }

        public JArray SearchesToJson(IEnumerable<Prirenor.Metadata.Entities.Searches.MySearch> searches, List<Guid> stakeholderId)
        {
            var jarray = new JArray();
            jarray.Add(searches.Select(s => SearchItemToJson(s, stakeholderId)));
            return jarray;
        }

        #endregion

        #region Json from metadata process: Collections

        /// <summary>
        /// Serializes an entity fact (collection). Its collection guid serves both as the JSON id
        /// and as the object looked up in the stakeholders' contexts.
        /// </summary>
        public JObject StuffToJson(EntityFact collection, List<Guid> stakeholderId)
        {
            return CollectionItemToJson(collection, stakeholderId);
        }

        public JArray StuffsToJson(IEnumerable<EntityFact> facts, List<Guid> stakeholderId)
        {
            var jarray = new JArray();
            jarray.Add(facts.Select(item => CollectionItemToJson(item, stakeholderId)));
            return jarray;
        }
        #endregion

        #region Json from stakeholders

        /// <summary>
        /// Overload without a credential, so the contexts of each stakeholder come from metadata
        /// rather than from the current user's contexts.
        /// </summary>
        public JArray StakeholdersToJson(List<Prirenor.BusinessEntities.Entities.Entity> stakeHolders)
        {
            var jarray = new JArray();
            jarray.Add(stakeHolders.Select(sh => StakeholderToJson(sh.Guid, sh.Name, sh.DisplayName)));
            return jarray;
        }

        /// <summary>
        /// With a credential, each stakeholder's contexts are limited to those the user has whose
        /// ParentId is that stakeholder.
        /// </summary>
        public JArray StakeholdersToJson(IEnumerable<CEntityMD> stakeHolders, ICredential credential)
        {
            var jarray = new JArray();
            jarray.Add(stakeHolders.Select(sh => StakeholderToJson(sh, credential)));
            return jarray;
        }

        public JObject StakeholderToJson(CEntityMD stakeholder, ICredential credential = null)
        {
            // CEntityMD keeps its guid as a string. The Guid constructor throws FormatException
            // when it is not a valid guid text.
            var stakeholderId = new Guid(stakeholder.Guid);
            return StakeholderToJson(stakeholderId, stakeholder.Name, stakeholder.DisplayName, credential);
        }

        #endregion

        #region Entity data
        /// <summary>
        /// One JSON object per template data record, all using the same entity guid as a fallback
        /// when a record carries none.
        /// </summary>
        public JArray CollectionDataToJson(Guid entityGuid, IEnumerable<EntityTemplateData> collectionData)
        {
            var jarray = new JArray();
            foreach (var templateData in collectionData)
            {
                var jobject = EntityDataToJson(entityGuid, templateData);
                jarray.Add(jobject);

            }

            return jarray;
        }

        public JObject EntityDataToJson(Guid entityGuid, EntityTemplateData templateData)
        {
            // A positive stored surrogate key is used as is. Otherwise the key is derived from the
            // record's first data value. The JSON id then combines the entity guid and that key.
            var surrogateKey = templateData.SurrogateKey > 0 ? templateData.SurrogateKey : GetSurrogateKey(templateData);
            return JObject.FromObject(new
            {
                id = _entityManagerUtil.GetGuidById(entityGuid, surrogateKey),
                Properties = GetEntityParametersDataFromTemplate(templateData, entityGuid)
            });
        }

        /// <summary>
        /// Reads the first value in the dictionary's enumeration order as a long. For example, Data
        /// {"idX": "42"} gives 42. Null or empty data gives 0, and any conversion failure, such as
        /// non-numeric text, is swallowed and also gives 0.
        /// </summary>
        private long GetSurrogateKey(EntityTemplateData templateData)
        {
            try
            {
                return templateData.Data != null && templateData.Data.Count > 0 ?
                    Convert.ToInt64(templateData.Data.Values.First()) :
                    0;
            }
            catch
            {
                return 0;
            }
        }
        #endregion

        #region Json from actions

        /// <summary>
        /// Each action goes through ActionToJson with the same stakeholder ids.
        /// </summary>
        public JArray ActionsToJson(IEnumerable<Prirenor.Metadata.Entities.Actions.EntityAction> actions, List<Guid> stakeholderId)
        {
            var jarray = new JArray();
            jarray.Add(actions.Select(a => ActionToJson(a, stakeholderId)));
            return jarray;
        }

        public JObject ActionToJson(Prirenor.Metadata.Entities.Actions.EntityAction action, List<Guid> stakeholderId)
        {
            // The action's referenced process supplies both the start form id used for the forms
            // list and the workflow class id emitted as entityId.
            var startFormId = _processEngineManager.GetStartFormId(action.Action.Reference);
            var result = new
            {
                id = action.Id.Value,
                name = action.CatalogName,
                displayName = action.DisplayName,
                contextId = GetContextId(stakeholderId, action.Id.Value),
                entityId = _processEngineManager.GetIdWfClass(action.Action.Reference),
                forms = _formServices.GetFormData(startFormId, true)
            };

            return JObject.FromObject(result);
        }

        /// <summary>
        /// Elements arrive as object and are cast to CProcessDefinition. An element of another type
        /// throws InvalidCastException while Add enumerates the sequence.
        /// </summary>
        public JArray ProcessesToJson(IEnumerable<object> processes)
        {
            var jarray = new JArray();
            jarray.Add(processes.ToArray().Select(p => ProcessToJson((CProcessDefinition)p)));
            return jarray;
        }

        public JObject ProcessToJson(CProcessDefinition process)
        {
            // Templates are only filled when the process has an entity id above zero (see
            // GetProcessEntity). Otherwise an empty array is sent, so the key is always present.
            var startFormId = _processEngineManager.GetStartFormId(process.GuidWfClass);
            var entity = GetProcessEntity(process);

            var result = new
            {
                id = process.GuidWfClass,
                name = process.Name,
                displayName = process.DisplayName,
                forms = _formServices.GetFormData(startFormId),
                templates = entity != null ? GetTemplates(entity.GuidEnt) : new JArray(),
                entityId = process.WorkflowClassId,
                versionType = process.ProcessType.ToString()
            };
            return JObject.FromObject(result);
        }

        /// <summary>
        /// Lighter variant with only identity fields, so it makes no process engine or form service
        /// calls.
        /// </summary>
        public JObject ProcessWorkportalToJson(CProcessDefinition process)
        {
            var result = new
            {
                id = process.GuidWfClass,
                name = process.Name,
                displayName = process.DisplayName,
                entityId = process.WorkflowClassId
            };
            return JObject.FromObject(result);
        }
        #endregion

        #region Json from userInfo

        /// <summary>
        /// Email falls back to the first user property whose key contains "mail" (case-sensitive),
        /// or null when there is none. Initials hold at most two letters (see GetUserInitials), and
        /// the picture is base64 from the image service.
        /// </summary>
        public JToken userToJson(UserVO userInfo)
        {
            var response = new
            {
                userName = userInfo.UserName,
                domain = userInfo.Domain,
                fullName = userInfo.UserFullName,
                email = !String.IsNullOrEmpty(userInfo.Email) ? userInfo.Email : userInfo.UserProperties.FirstOrDefault(p => p.Key.Contains("mail"))?.Value,
                pictureContent = _imageServices.EncodeUserPictureToBase64(userInfo),
                initials = GetUserInitials(userInfo.UserFullName)
            };
            return JObject.FromObject(response);
        }

        #endregion

        #region json from cases - CaseHandler

        public JToken CasesToJson(IEnumerable<object> processes, CProcessDefinition processDefinition)
        {
            JArray jarray = new JArray();
            // Entity metadata and template xpaths are resolved once per call and shared by every
            // case. Each element must be a CProcess, or the cast throws during enumeration.
            var entityMD = CEntityManagerMD.GetEntityMD(processDefinition.GetProcessEntityId());
            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(new Guid(entityMD.Guid));
            jarray.Add(processes.Select(p => CaseToJson((CProcess)p, entityMD, templateXPaths)));
            return jarray;
        }

        /// <summary>
        /// The properties are read from the case scope relative to the attribute of the application
        /// entity that points at the process entity (see GetProcessEntityData).
        /// </summary>
        public JToken CaseToJson(CProcess process, CEntityMD entityMD, ProcessEntityTemplateXPath templateXPaths)
        {
            var result = new
            {
                id = process.Id,
                radNumber = process.RadicationNumber,
                endDate = process.SolutionDate,
                properties = GetProcessEntityData(entityMD, process, templateXPaths)
            };
            return JObject.FromObject(result);

        }

        #endregion

        #region json from adhoc Processes - AdhocProcessRestHandler
        /// <summary>
        /// Each ad hoc process is serialized by AdhocProcessToJson.
        /// </summary>
        public JArray AdhocProcessesToJson(List<AdhocProcess> processes)
        {
            var jarray = new JArray();
            jarray.Add(processes.ToArray().Select(p => AdhocProcessToJson(p)));
            return jarray;
        }

        /// <summary>
        /// Both name and displayName take the process DisplayName. The creation date goes through
        /// CDateFormatter's short form, and state is the enum name.
        /// </summary>
        public JObject AdhocProcessToJson(AdhocProcess process)
        {

            var date = process.CreationDate;
            var result = new
            {
                id = process.Id,
                name = process.DisplayName,
                displayName = process.DisplayName,
                creationDate = CDateFormatter.ToShortDateString(date, true),
                description = process.Description,
                state = process.State.ToString()
            };
            return JObject.FromObject(result);
        }

        #endregion

        #region json from cases to adhoc processes - AdhocProcessRestHandler
        /// <summary>
        /// The global form's JSON is parsed again for every case, inside
        /// GetAdhocProcessInstanceData, because FillAdHocProcessFormData is called per case.
        /// </summary>
        public JToken AdhocCasesToJson(IEnumerable<object> processes, Form globalForm)
        {
            JArray jarray = new JArray();
            jarray.Add(processes.Select(p => AdhocCaseToJson((CProcess)p, globalForm)));
            return jarray;
        }

        /// <summary>
        /// The case's properties are the ad hoc form values read from its case scope.
        /// </summary>
        public JToken AdhocCaseToJson(CProcess p, Form globalForm)
        {
            var result = new
            {
                id = p.Id,
                radNumber = p.RadicationNumber,
                endDate = p.SolutionDate,
                properties = GetAdhocProcessInstanceData(p, globalForm)
            };
            return JObject.FromObject(result);
        }

        #endregion

        #region Json from entities

        /// <summary>
        /// Describes only the link template xpaths of the entity. The id of each link comes from
        /// the first segment of its xpath, so several links can share one id until the loop below
        /// renames them.
        /// </summary>
        public JArray EntitiesToJson(CEntity entity, IEnumerable<TemplateXPath> templateXPaths)
        {
            var jArray = new JArray();
            jArray.Add(templateXPaths
                .Where(tx => tx.ElementType == EElementType.Link)
                .Select(tx => GetRelatedEntityMetaData(entity, tx)));

            // Works on a parsed copy of the array. GroupBy compares the "id" values, and First
            // keeps the earliest item for each distinct id.
            var jToken = JToken.Parse(jArray.ToString());
            var distinctValues = jToken
                .GroupBy(x => x["id"])
                .Select(x => x.First())
                .ToList();

            // Every item that is not the first of its id group gets a new id hashed from its name,
            // which is its xpath. For example, "Customer.Address" and "Customer.Country" both
            // start with Customer's attribute guid; the first keeps it and the second gets the
            // hash of "Customer.Country".
            for (int i = jToken.Count() - 1; i >= 0; i--)
            {
                JToken item = jToken[i];
                if (!distinctValues.Contains(item))
                {
                    item["id"] = GenerateGuidFromXPath(item["name"].ToString()).ToString();
                }
            }

            return jToken as JArray; 
        }

        /// <summary>
        /// Deterministic: the same xpath always yields the same guid. It hashes the text with SHA-1
        /// and uses the first 16 of the 20 hash bytes as guid bytes. Encoding.Default is the
        /// platform default encoding, so non-ASCII xpaths hash those bytes.
        /// </summary>
        public Guid GenerateGuidFromXPath(string xpath)
        {
            SHA1 md5 = SHA1.Create();
            byte[] inputBytes = System.Text.Encoding.Default.GetBytes(xpath);
            byte[] hash = md5.ComputeHash(inputBytes);

            byte[] guidBytes = new byte[16];
            Array.Copy(hash, guidBytes, guidBytes.Length);

            Guid guid = new Guid(guidBytes);
            md5.Dispose();
            return guid;
        }

        /// <summary>
        /// The caller chooses the JSON id. The templates are those of the target entity given by
        /// entityId, and type is the LinkTargetType name (Entity or Collection).
        /// </summary>
        public JToken EntityToJson(Guid id, Guid entityId, string name, string displayName, LinkTargetType targetType)
        {
            var result = new
            {
                id = id,
                name = name,
                displayName = displayName,
                type = targetType.ToString(),
                templates = GetTemplates(entityId)
            };

            return JObject.FromObject(result);
        }

        #endregion

        #region json from EntityActionVO

        /// <summary>
        /// Unwraps each value object to its base action and serializes it exactly as ActionsToJson
        /// does.
        /// </summary>
        public JArray ActionsToJsonFromJsonVO(IEnumerable<EntityActionVO> entityActions, List<Guid> stakeholderId)
        {
            var jarray = new JArray();
            jarray.Add(entityActions.Select(a => ActionToJson(a.EntityActionBase, stakeholderId)));
            return jarray;
        }

        #endregion

        #region Json from Entity Instances Data (Following ODATA format)

        /// <summary>
        /// Returns the instances reached from one left record by following xpathInit. An empty
        /// xpathInit or a path that selects nothing gives an empty array rather than an error.
        /// </summary>
        public JArray GetEntityInstancesDataJson(CEntity entity, ProcessEntityTemplateXPath templateXPaths, Guid leftEntityGuid, long leftEntitySurrogateKey, string xpathInit)
        {
            var jSonCases = new JArray();
            object propertyValue = null;
            if (string.IsNullOrEmpty(xpathInit))
            {
                return jSonCases;
            }

            var allBaseEntities = GetPrirenorEntityObjectList(leftEntityGuid, leftEntitySurrogateKey, xpathInit);
            if (allBaseEntities.Count == 0)
            {
                return jSonCases;
            }

            // GetPrirenorEntityObjectList returns at most one value, so only the first element
            // matters.
            propertyValue = allBaseEntities[0];
            // Cleared because each record passed below is already the target of the path. Its
            // template xpaths are then read directly on it, without a prefix.
            xpathInit = string.Empty;

            // A collection yields one JSON object per record. A single related record yields one
            // object, and any other value type yields none.
            var arrayValue = propertyValue as PrirenorArrayList;
            if (arrayValue != null)
            {
                foreach (IBaseEntity baseEntity in arrayValue)
                {
                    var jsonEntity = GetEntityInstanceDataJson(entity, templateXPaths, baseEntity, xpathInit);
                    jSonCases.Add(jsonEntity);
                }
            }
            else
            {
                var baseEntity = propertyValue as IBaseEntity;
                if (baseEntity != null)
                {
                    var jsonEntity = GetEntityInstanceDataJson(entity, templateXPaths, baseEntity, xpathInit);
                    jSonCases.Add(jsonEntity);
                }
            }

            return jSonCases;
        }

        #endregion

        /// <summary>
        /// Each element must be a TreeCategory. Forms, templates and version type are resolved per
        /// category, so every item costs several process engine calls.
        /// </summary>
        public JArray ProcessesTreeCategoryToJson(IEnumerable<object> pagedProcesses)
        {
            var jarray = new JArray();
            jarray.Add(pagedProcesses.ToArray().Select(p => ProcessToJsonTreeCategory((PrireNor.Defs.WFES.TreeCategory)p)));
            return jarray;
        }
      
        /// <summary>
        /// Identity-only variant of the tree category list, with no forms or templates.
        /// </summary>
        public JArray ProcessesWorkportalTreeCategoryToJson(IEnumerable<object> pagedProcesses)
        {
            var jarray = new JArray();
            jarray.Add(pagedProcesses.ToArray().Select(p => ProcessWorkportalToJsonTreeCategory((PrireNor.Defs.WFES.TreeCategory)p)));
            return jarray;
        }
        
        private object ProcessToJsonTreeCategory(PrireNor.Defs.WFES.TreeCategory p)
        {
            // Looking up the start form and version type reads GuidCategory.Value, which throws
            // when the category has no guid. The entity is only loaded when its id is above zero,
            // so templates fall back to an empty array.
            var startFormId = _processEngineManager.GetStartFormId(p.CategoryInfo.GuidCategory.Value);
            var entityId = _processEngineManager.GetProcessEntityId(p.CategoryInfo.IdCategory, null);
            var entity = entityId > 0 ? CEntityManager.GetEntity(entityId) : null;
            var versionType = _processEngineManager.GetWfAccessType(p.CategoryInfo.GuidCategory.Value);
            var result = new
            {
                id = p.CategoryInfo.GuidCategory,
                name = p.CategoryInfo.Name,
                displayName = p.CategoryInfo.DisplayName,
                forms = _formServices.GetFormData(startFormId, true),
                templates = entity != null ? GetTemplates(entity.GuidEnt) : new JArray(),
                entityId = p.CategoryInfo.IdWorkflow,
                versionType = versionType.ToString()
            };

            return JObject.FromObject(result);
        }
        
        private object ProcessWorkportalToJsonTreeCategory(PrireNor.Defs.WFES.TreeCategory p)
        {
            // Both name and displayName come from the category DisplayName.
            var result = new
            {
                id = p.CategoryInfo.GuidCategory,
                name = p.CategoryInfo.DisplayName,
                displayName = p.CategoryInfo.DisplayName,
                entityId = p.CategoryInfo.IdWorkflow
            };
            return JObject.FromObject(result);
        }

        /// <summary>
        /// Get a specific entity instance
        /// </summary>
        public JObject GetEntityInstanceDataJson(CEntity entity, Prirenor.Interfaces.Templates.Model.ProcessEntityTemplateXPath templateXPaths, IBaseEntity baseEntity, string xpathInit, bool includeDisabled = false)
        {
            // The id combines the record's entity guid and numeric id. includeDisabled adds a
            // "dsbl" item taken from the record's Disabled flag.
            return JObject.FromObject(new
            {
                id = PrireNor.EntityManager.Util.PrirenorIdUtil.GetGuidById(baseEntity.getGuidEnt(), baseEntity.getId()),
                Properties = GetEntityTemplateDataJson(entity, templateXPaths, baseEntity, xpathInit, includeDisabled)
            });
        }
        #region private functions

        /*Builds the entity data which is used internally
         * 
         * The array has the following format:
         * 
         * [{id: "xpath", value: "value"}]
         */
        public JArray GetEntityParametersDataFromTemplate(EntityTemplateData templateData, Guid entityGuid)
        {
            // Returns [{id: xpath, value}] for each non-link template of the record's entity.
            JArray jarray = new JArray();
            // A record's own GuidEntity wins over the passed guid, so its templates and disabled
            // field belong to the entity the record really holds.
            var guidEntity = templateData.GuidEntity != null ? new Guid(templateData.GuidEntity) : entityGuid;
            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(guidEntity);
            // Link templates are skipped here; they are described separately by EntitiesToJson.
            jarray.Add(templateXPaths.TemplateXPaths.Where(tx => tx.ElementType != EElementType.Link)
                .Select(tx => GetEntityItem(templateData, tx, guidEntity)));
            // Appended after the template items, and only when the data holds the entity's
            // disabled column.
            AddDisabledIndicatorField(guidEntity, jarray, templateData.Data);
            return jarray;
        }

        private void AddDisabledIndicatorField(Guid entityId, JArray array, Dictionary<string, string> data)
        {
            // For an entity named "Customer" the column looked up is "dsblCustomer". The emitted
            // id is always the plain "dsbl", whatever the entity, and its value is converted to
            // bool.
            var disabledFieldName = "dsbl" + _entityManagerUtil.GetEntityName(entityId);
            if (data.ContainsKey(disabledFieldName))
            {
                array.Add(JObject.FromObject(new
                {
                    id = "dsbl",
                    value = _typeFieldUtil.GetValue(data[disabledFieldName], EDataType.TypeBool)
                }));
            }
        }

        /// <summary>
        /// Same item shape as the flat-data path, but values are read through xpaths on the scope.
        /// When the disabled field is requested, the scope is cast to IBaseEntity, which throws if
        /// it is not one.
        /// </summary>
        private JArray GetEntityTemplateDataJson(CEntity entity, ProcessEntityTemplateXPath templateXPaths, IXPathable scope, string xpathInit, bool includeDisabledField = false)
        {
            JArray jarray = new JArray();
            jarray.Add(templateXPaths.TemplateXPaths.Where(tx => tx.ElementType != EElementType.Link).Select(tx => GetEntityItem(entity, scope, xpathInit, tx)));
            if (includeDisabledField)
            {
                jarray.Add(JObject.FromObject(new
                {
                    id = "dsbl",
                    value = ((IBaseEntity)scope).Disabled
                }));
            }

            return jarray;
        }

        /// <summary>
        /// Scope-based value: the template xpath is resolved under xpathInit and converted by
        /// attribute type in ConvertValue.
        /// </summary>
        private JObject GetEntityItem(CEntity entity, IXPathable scope, string xpathInit, TemplateXPath tx)
        {
            object value = GetXPath(scope, entity, xpathInit, tx.XPath);
            return BuildEntityItemForFileOrPrimitiveValue(tx, value);
        }

        /// <summary>
        /// Flat-data value, chosen by element type in GetTemplateData.
        /// </summary>
        private JObject GetEntityItem(EntityTemplateData templateData, TemplateXPath tx, Guid guidEntity)
        {
            object value = GetTemplateData(templateData, tx, guidEntity);
            return BuildEntityItemForFileOrPrimitiveValue(tx, value);
        }

        /// <summary>
        /// File URL lists (List&lt;object&gt;) go under "data" and every other value under "value",
        /// so consumers tell files apart by the key.
        /// </summary>
        private static JObject BuildEntityItemForFileOrPrimitiveValue(TemplateXPath tx, object value)
        {
            if (!(value is List<object>))
            {
                return JObject.FromObject(new
                {
                    id = tx.XPath,
                    value = value
                });
            }
            else
            {
                List<object> values = value as List<object>;
                return JObject.FromObject(new
                {
                    id = tx.XPath,
                    data = values
                });
            }
        }

        private JObject RelevantItemToJson(ProcessShortcut relevant, List<Guid> stakeholderId)
        {
            // The shortcut's Process guid drives the start form, the access type sent as
            // versionType, and the workflow class id.
            var startFormId = _processEngineManager.GetStartFormId(relevant.Process);
            var versionType = _processEngineManager.GetWfAccessType(relevant.Process);

            var obj = new
            {
                id = relevant.Id,
                name = relevant.CatalogName,
                displayName = relevant.DisplayName,
                descAux = relevant.Classification != null ? relevant.Classification.DisplayName : string.Empty,
                contextId = GetContextId(stakeholderId, relevant.Id.Value),
                forms = _formServices.GetFormData(startFormId, true),
                entityId = _processEngineManager.GetIdWfClass(relevant.Process),
                versionType = versionType.ToString(),
            };

            return JObject.FromObject(obj);
        }

        private JObject SearchItemToJson(Prirenor.Metadata.Entities.Searches.MySearch search, List<Guid> stakeholderId)
        {
            // contextId reads search.Id.Value, so a search without an id throws
            // InvalidOperationException.
            var result = new
            {
                id = search.Id,
                name = search.CatalogName,
                displayName = search.DisplayName,
                contextId = GetContextId(stakeholderId, search.Id.Value),
                forms = _formServices.GetFormData(search.Form, true),
                templates = GetTemplates(search.Entity)
            };

            return JObject.FromObject(result);
        }

        private JObject CollectionItemToJson(EntityFact fact, List<Guid> stakeholderId)
        {
            // The collection guid is both the id and the object looked up in contexts. Templates
            // describe the collection's right-hand entity.
            var result = new
            {
                id = fact.GuidCollection,
                name = fact.Name,
                displayName = fact.DisplayName,
                contextId = GetContextId(stakeholderId, fact.GuidCollection),
                templates = GetTemplates(fact.GuidRightEntity)
            };

            return JObject.FromObject(result);
        }

        private JObject StakeholderToJson(Guid stakeholderId, string name, string displayName, ICredential credential = null)
        {
            // Fully loads the icon metadata attached to the stakeholder. The first icon's Font is
            // sent, or an empty string when there is none.
            var iconInfo = _metadataManager.GetByParentId<Prirenor.Metadata.Workportal.Icon>(stakeholderId, Prirenor.Metadata.LoadType.Full).ToList();

            var result = new
            {
                id = stakeholderId,
                name = name,
                displayName = displayName,
                icon = iconInfo != null && iconInfo.Count > 0 ? iconInfo[0].Font : string.Empty,
                contexts = ContextsToJson(stakeholderId, credential)
            };

            return JObject.FromObject(result);
        }

        private JArray ContextsToJson(Guid stakeholderId, ICredential credential)
        {
            var jarray = new JArray();
            // Without a credential, every context the metadata links to the stakeholder is used.
            // With one, only the user's own contexts whose ParentId is this stakeholder are used.
            var stakeholderContexts = credential == null ?
                _metadataManager.GetContexByStakeholder(stakeholderId, _cacheManager) :
                _stakeholderContext.GetUserContexts(credential).Where(c => c.ParentId == stakeholderId);
            jarray.Add(stakeholderContexts.Select(c => ContextToJson(c)));

            return jarray;
        }

        /// <summary>
        /// A context is reduced to its id and name.
        /// </summary>
        private JObject ContextToJson(Prirenor.Metadata.Entities.Contexts.Context c)
        {
            var result = new
            {
                id = c.Id,
                name = c.Name
            };

            return JObject.FromObject(result);
        }

        private JObject TemplateToJson(Guid entityId, TemplateXPath t)
        {
            var result = new
            {
                displayName = string.IsNullOrEmpty(t.Name) ? t.XPath.Replace(".", " - ") : t.Name,
                value = t.XPath,
                type = nameType(entityId, t)
            };

            return JObject.FromObject(result);
        }
        /// <summary>
        /// Links report "Link". Unknown types, files and images ask the entity manager util for the
        /// attribute's type by xpath. Every other template reports its AttribType enum name.
        /// </summary>
        private string nameType(Guid entityId, TemplateXPath t)
        {
            string returnValue = "";
            if (t.ElementType == EElementType.Link)
            {
                returnValue = t.ElementType.ToString();
            }
            else if (t.AttribType == EDataType.Unknown ||
                             t.ElementType == EElementType.File ||
                             t.ElementType == EElementType.Image)
            {
                returnValue = _entityManagerUtil.GetAttribTypeAsString(entityId, t.XPath);
            }
            else
            {
                returnValue = t.AttribType.ToString();
            }
            return returnValue;
        }

        /// <summary>
        /// Turns one form element into {displayName, xpath, type, displayAttrib}, which
        /// ConvertValue(IScopeable, JToken) reads later. Each JSON indexer in the chain returns
        /// null for a missing key, so the next index step throws and the required properties must
        /// be present.
        /// </summary>
        private JObject ToAdhocParameter(JToken t)
        {
            string attribName = null;

            if (t["properties"]["data"] != null)
            {
                // "prirenor" sources display the attribute at the nested baxpath xpath, "adhoc"
                // sources the display name of the chosen ad hoc attribute, and "predefined"
                // sources the literal "value". An unmatched type leaves displayAttrib null.
                switch (t["properties"]["data"]["datasource"]["type"].ToString())
                {
                    case "prirenor":
                        attribName = t["properties"]["data"]["displayattrib"]["xpath"]["baxpath"]["xpath"].ToString();
                        break;
                    case "adhoc":
                        var entityGuid = Guid.Parse(t["properties"]["data"]["datasource"]["guid"].ToString());
                        var adhocEntity = _metadataManager.GetById<AdhocEntity>(entityGuid);
                        var attribGuid = Guid.Parse(t["properties"]["data"]["adhocdisplayattrib"].ToString());
                        // Find returns null when no attribute has that guid, so reading
                        // DisplayName then throws. The attribute must exist on the ad hoc entity.
                        attribName = adhocEntity.Attributes.Find(obj => obj.AttribGuid.Equals(attribGuid)).DisplayName;
                        break;
                    case "predefined":
                        attribName = "value";
                        break;
                }
            }

            var result = new
            {
                displayName = t["properties"]["displayName"].ToString(),
                xpath = t["properties"]["xpathAdhoc"]["xpath"].ToString(),
                type = t["type"].ToString(),
                displayAttrib = attribName
            };

            return JObject.FromObject(result);
        }

        #endregion

        #region Context

        /// <summary>
        /// Scans the stakeholders in list order and, for each, its metadata contexts. It returns
        /// the first context whose related objects reference objectId, or Guid.Empty when none
        /// does, including for an empty list.
        /// </summary>
        public Guid GetContextId(List<Guid> stakeholderIds, Guid objectId)
        {
            foreach (var stakeholderId in stakeholderIds)
            {
                foreach (var context in _metadataManager.GetContexByStakeholder(stakeholderId, _cacheManager))
                {
                    if (context.RelatedObjects.FirstOrDefault(ro => ro.Reference == objectId) != null)
                        return context.Id.Value;
                }
            }

            return Guid.Empty;
        }
        #endregion

        #region Process Entity Helpers

        /// <summary>
        /// The id comes from the first xpath segment ("Customer" in "Customer.Orders"), as an
        /// attribute guid or else a fact guid. The target comes from the full xpath: an attribute
        /// gives an Entity link to its related entity, otherwise the fact gives a Collection link
        /// to its right entity.
        /// </summary>
        private JToken GetRelatedEntityMetaData(CEntity entity, TemplateXPath tx)
        {
            CAttribute attribute;
            CEntity relatedEntity;
            var attributeXPath = tx.XPath.Contains(".") ? tx.XPath.Substring(0, tx.XPath.IndexOf(".")) : tx.XPath;
            Guid guid;
            if (entity.TryGetEMAttXPath(attributeXPath, out attribute))
            {
                guid = attribute.GuidAttrib;
            }
            else
            {
                var fact = entity.GetEMFactXPath(attributeXPath);
                guid = fact.GuidFact;
            }
            if (entity.TryGetEMAttXPath(tx.XPath, out attribute))
            {
                relatedEntity = attribute.RelatedEntity;
                var linkTargetType = LinkTargetType.Entity;
                return EntityToJson(guid, relatedEntity.GuidEnt, tx.XPath, attribute.RelatedEntity.DisplayName, linkTargetType);
            }
            else
            {
                var fact = entity.GetEMFactXPath(tx.XPath);
                var linkTargetType = LinkTargetType.Collection;
                return EntityToJson(guid, fact.RightEntity.GuidEnt, tx.XPath, fact.RightEntity.DisplayName, linkTargetType);
            }
        }

        private object GetProcessEntityData(CEntityMD entity, CProcess process, ProcessEntityTemplateXPath templateXPaths)
        {
            // xpathInit is the name of the application entity attribute that relates to the
            // process entity. Template values are then read from the case scope under that prefix.
            string xpathInit = GetXPathInit(entity, process.ApplicationEntity);
            return GetEntityTemplateDataJson(process.ApplicationEntity, templateXPaths, process.caseScope, xpathInit);
        }

        /// <summary>
        /// Each form parameter becomes {id: its xpath, value}, with the value read from the case
        /// scope by ConvertValue(IScopeable, JToken).
        /// </summary>
        private object GetAdhocProcessInstanceData(CProcess process, Form globalForm)
        {
            var data = new JArray();
            var scope = process.caseScope;
            var adhocFormParams = FillAdHocProcessFormData(globalForm);
            data.Add(adhocFormParams.Select(tx => JObject.FromObject(new
            {
                id = tx["xpath"].Value<string>(),
                value = ConvertValue(scope, tx)
            })));

            return data;
        }

        /// <summary>
        /// Reads and converts one template value from a scope.
        /// </summary>
        private object GetXPath(IXPathable scope, CEntity appEntity, string xpathInit, string xpath)
        {
            return ConvertValue(scope, appEntity, xpathInit, xpath);
        }

        private object ConvertValue(IXPathable scope, CEntity entity, string xpathInit, string xpath)
        {
            CAttribute attribute;
            // With xpathInit "Request" and xpath "Amount" the attribute is looked up as
            // "Request.Amount". An empty xpathInit uses the xpath alone.
            string fullXPath = BuildFullXPathFromAppEntity(xpathInit, xpath);
            
            // When the full xpath is not an attribute of the entity, the result is an empty
            // string, not null.
            if (entity.TryGetEMAttXPath(fullXPath, out attribute))
            {
                // For file uploads, a resolvable owning record yields the {name, url} list of its
                // files. Without one, the single record at the path is sent as base64.
                if (attribute.AttributeType.IsFileUpload)
                {
                    IBaseEntity globalBaseEntity = GetBaseEntity(scope, xpathInit);
                    if (globalBaseEntity != null)
                    {
                        return GetFilesUrlsList(globalBaseEntity, xpath);
                    }
                    IFileUploadRecord file = scope.getXPath(fullXPath) as IFileUploadRecord;
                    return GetBase64(file);
                }
                // For images, the owning record gives a file URL (its numeric id is cast to int).
                // Without one, the image content is sent as base64.
                if (attribute.DisplayType == RenderType.Image)
                {

                    IBaseEntity globalBaseEntity = GetBaseEntity(scope, xpathInit);
                    if (globalBaseEntity != null)
                    {
                        return _imageServices.GetFileURL(globalBaseEntity.getGuidEnt(), (int)globalBaseEntity.getId(), xpath);
                    }
                    IFileUploadRecord file = scope.getXPath(fullXPath) as IFileUploadRecord;
                    return GetBase64(file);
                }
                // Bool values are parsed from their text, so "True" or "false" become booleans and
                // anything else becomes null.
                if (attribute.Type == EDataType.TypeBool)
                {
                    var value = scope.getXPath(fullXPath);
                    Boolean boolValue;
                    if (value != null && Boolean.TryParse(value.ToString(), out boolValue))
                    {
                        return boolValue;
                    }
                    else
                    {
                        return null;
                    }
                }
                // Dates use the same "yyyy-MM-ddTHH:mm:ss" shape as process creation dates. Null
                // stays null.
                if (attribute.Type == EDataType.DateTime)
                {
                    var value = scope.getXPath(fullXPath);
                    if (value != null)
                    {
                        return XmlConvert.ToString(Convert.ToDateTime(value), "yyyy-MM-ddTHH:mm:ss");
                    }
                    else
                    {
                        return null;
                    }
                }
                // Integers are also parsed as double and rounded. With the default setting "2",
                // the value 7.125 becomes 7.13 because midpoints round away from zero. An
                // unparsable setting returns the raw value, and double.Parse uses the current
                // culture.
                if (attribute.Type == EDataType.Float || attribute.Type == EDataType.Integer)
                {
                    var value = scope.getXPath(fullXPath);
                    if (value != null)
                    {
                        int digits;
                        var settings = ReadAppSettings("CurrencyCultureCurrencyDecimalDigits", "2");
                        if (!string.IsNullOrEmpty(settings) && int.TryParse(settings, out digits))
                        {
                            return Math.Round(double.Parse(value.ToString()), digits, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            return value;
                        }                        
                    }
                    else
                    {
                        return null;
                    }
                    
                }
                
                // Any other attribute type is returned exactly as the scope yields it.
                return scope.getXPath(fullXPath);


            }

            return string.Empty;
        }
        /// <summary>
        /// A missing or empty setting gives the default. For example, an absent
        /// "CurrencyCultureCurrencyDecimalDigits" gives "2".
        /// </summary>
        private static string ReadAppSettings(string sKey, string defaultValue)
        {
            string sRet;
            sRet = CSettingsFactory.Settings[sKey];
            if (sRet == null || sRet.Length == 0)
                sRet = defaultValue;
            return sRet;
        }
        /// <summary>
        /// With a prefix, the record at that path is used; otherwise the scope itself is used.
        /// Either cast throws when the object is not an IBaseEntity.
        /// </summary>
        private static IBaseEntity GetBaseEntity(IXPathable scope, string xpathInit)
        {
            IBaseEntity globalBaseEntity;
            if (!string.IsNullOrEmpty(xpathInit))
            {
                globalBaseEntity = (IBaseEntity)scope.getXPath(xpathInit);
            }
            else
            {
                globalBaseEntity = (IBaseEntity)scope;
            }
            return globalBaseEntity;
        }

        /// <summary>
        /// The second argument is the field xpath of the file collection on the record. Each file
        /// gets a URL built from the record's entity guid, its id cast to int, that xpath and the
        /// file id. A value that is not an ArrayList gives an empty list.
        /// </summary>
        private List<object> GetFilesUrlsList(IBaseEntity baseEntity, string xpathInit)
        {
            var filesList = new List<object>();

            ArrayList lastEntityInCaseScope;
            if (!string.IsNullOrEmpty(xpathInit))
            {
                lastEntityInCaseScope = baseEntity.getXPath(xpathInit) as ArrayList;
            }
            else
            {
                lastEntityInCaseScope = baseEntity as ArrayList;
            }

            if (lastEntityInCaseScope != null)
            {
                foreach (IFileUploadRecord file in lastEntityInCaseScope)
                {
                    filesList.Add(new
                    {
                        name = file.getFileName(),
                        url = _imageServices.GetFileURL(baseEntity.getGuidEnt(), (int)baseEntity.getId(), xpathInit, file.getId()),
                    });
                }
            }

            return filesList;
        }
        /// <summary>
        /// Converts one ad hoc parameter produced by ToAdhocParameter, switching on its "type".
        /// </summary>
        private object ConvertValue(IScopeable scope, JToken property)
        {
            object obj = null;
            switch (property["type"].Value<string>())
            {
                // Combo fields hold a related record, whose displayAttrib path supplies the shown
                // value.
                case "adhoccombo":
                    obj = scope.getXPath(property["xpath"].Value<string>());
                    var entity = (IBaseEntity)obj;
                    return entity.getXPath(property["displayAttrib"].Value<string>());
                case "adhocupload":
                    obj = scope.getXPath(property["xpath"].Value<string>());
                    ArrayList filesObject = (ArrayList)obj;
                    if (filesObject != null && filesObject.Count > 0)
                    {
                        // Only the last uploaded file is sent. A missing or empty list gives an
                        // empty string.
                        var file = filesObject[filesObject.Count - 1] as GenericFileUploadRecord;
                        return GetBase64(file);
                    }

                    return string.Empty;
                // Image fields hold a single record, and a null or non-matching record yields an
                // empty string.
                case "adhocimage":
                    obj = scope.getXPath(property["xpath"].Value<string>());
                    return GetBase64(obj as GenericFileUploadRecord);
                // Grid fields return the Data of each row record, in row order.
                case "adhocgrid":
                    obj = scope.getXPath(property["xpath"].Value<string>());
                    ArrayList arrayListAdhocgrid = (ArrayList)obj;
                    ArrayList dataGridList = new ArrayList();
                    foreach (var item in arrayListAdhocgrid)
                    {
                        GenericBaseEntity gbe = item as GenericBaseEntity;
                        dataGridList.Add(gbe.Data);
                    }
                    return dataGridList;
                default:
                    break;
            }

            // Other types return the raw value at the parameter's xpath.
            return scope.getXPath(property["xpath"].Value<string>());
        }

        /// <summary>
        /// Joins the prefix and the path with a dot, or returns the path unchanged when there is no
        /// prefix.
        /// </summary>
        private static string BuildFullXPathFromAppEntity(string xpathInit, string xpath)
        {
            if (!string.IsNullOrEmpty(xpathInit))
            {
                return string.Format("{0}.{1}", xpathInit, xpath);
            }
            else
            {
                return xpath;
            }
        }

        /// <summary>
        /// A null record or a record without data yields an empty string, never null.
        /// </summary>
        private string GetBase64(IFileUploadRecord file)
        {
            if (file != null)
            {
                var theBytes = file.getData();
                if (theBytes != null)
                {
                    return SBytesToBase64(theBytes);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Generic records keep their content at the "data" path as sbyte[]. A missing record or
        /// missing content yields an empty string.
        /// </summary>
        private string GetBase64(GenericFileUploadRecord file)
        {
            if (file != null)
            {
                var theBytes = (sbyte[])file.getXPath("data");
                if (theBytes != null)
                {
                    return SBytesToBase64(theBytes);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// The signed bytes are converted to byte[] through the common util before base64 encoding.
        /// </summary>
        private string SBytesToBase64(sbyte[] sbytes)
        {
            if (sbytes != null)
            {
                return Convert.ToBase64String((byte[])Prirenor.UtilCommon.UtilCommons.ArrayConvertToByte(sbytes));
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the name of the first application entity attribute whose related entity guid, as
        /// text, equals the entity's guid, or an empty string when there is none. Errors are logged
        /// and rethrown as ApplicationException with the entity's display name.
        /// </summary>
        private string GetXPathInit(CEntityMD entity, CEntity applicationEntity)
        {
            try
            {
                foreach (CAttribute attribute in applicationEntity.Attributes.Values)
                {
                    if (attribute.RelatedEntity != null)
                    {
                        if (attribute.RelatedEntity.GuidEnt.ToString() == entity.Guid)
                        {
                            return attribute.Name;
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                _eventLogService.WriteErrorInEventLog("PrireNor", e.Message + "\r\n" + e.StackTrace);
                throw new ApplicationException(
                    string.Format("Could not resolve XPath for process entity {0}", entity.DisplayName), e);
            }
        }

        /// <summary>
        /// Picks a value by element type. Any exception, such as a data key missing from the
        /// dictionary, yields null for that field instead of failing the whole record.
        /// </summary>
        private object GetTemplateData(EntityTemplateData templateData, TemplateXPath tx, Guid guidEntity)
        {
            try
            {
                switch (tx.ElementType)
                {
                    case EElementType.Image:
                        // Images use the record's own GuidEntity and surrogate key (cast to int)
                        // to build the URL.
                        return _imageServices.GetFileURL(new Guid(templateData.GuidEntity), (int)templateData.SurrogateKey, tx.XPath);
                    case EElementType.File:
                        // Files and the combo and link cases below use the first base entity the
                        // util builds for the record.
                        return GetFilesUrlsList(GetBaseEntity(templateData)[0], tx.XPath);
                    case EElementType.Text:
                        var value = templateData.Data[tx.XPath];
                        return !string.IsNullOrEmpty(value) ? (object)Convert.ToDateTime(value) : value;
                    case EElementType.Combo:
                    case EElementType.Link:
                        return GetDisplayAttribValue(GetBaseEntity(templateData)[0], tx.XPath);
                    default:
                        // Default fields are typed by the attribute's type, looked up by entity
                        // and xpath.
                        return _typeFieldUtil.GetValue(templateData.Data[tx.XPath], _entityManagerUtil.GetAttribType(guidEntity, tx.XPath));
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the platform records for a flat template data record through the entity manager
        /// util.
        /// </summary>
        private List<IBaseEntity> GetBaseEntity(EntityTemplateData templateData)
        {
            return _entityManagerUtil.GetBaseEntity(templateData);
        }

        /// <summary>
        /// Returns the display attribute value of the record at the xpath. It yields an empty
        /// string when the value is not a record, when its entity has no display attribute, or when
        /// anything throws.
        /// </summary>
        private object GetDisplayAttribValue(IBaseEntity globalBaseEntity, string xpath)
        {
            try
            {
                var valueBaseEntity = globalBaseEntity.getXPath(xpath) as IBaseEntity;
                if (valueBaseEntity != null)
                {
                    var entityMD = CEntityManagerMD.GetEntityMD(valueBaseEntity.getGuidEnt());
                    if (entityMD.DisplayAttrib != null)
                    {
                        return valueBaseEntity.getXPath(entityMD.DisplayAttrib);
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Base64 of the last record in the collection at the xpath, or an empty string when the
        /// collection is null or empty.
        /// </summary>
        private string GetBase64FromLastFileInCollection(IXPathable scope, string xpath)
        {
            ArrayList last = (ArrayList)scope.getXPath(xpath);
            if (last != null && last.Count > 0)
            {
                IFileUploadRecord record = last[last.Count - 1] as IFileUploadRecord;
                return GetBase64(record);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null when the process has no entity id above zero, so callers can skip
        /// templates.
        /// </summary>
        private CEntity GetProcessEntity(CProcessDefinition process)
        {
            var entityId = process.GetProcessEntityId();
            if (entityId > 0)
            {
                return CEntityManager.GetEntity(entityId);
            }

            return null;
        }

        /// <summary>
        /// Takes the first letter of each non-empty space-separated word and stops at two, so "Ana
        /// Maria Lopez" gives "AM". The name must not be null because Split is called on it.
        /// </summary>
        private string GetUserInitials(string userFullName)
        {
            string initials = string.Empty;
            string[] userNames = userFullName.Split(new char[] { ' ' });
            for (int i = 0; i < userNames.Length; i++)
            {
                if (userNames[i].Length > 0)
                {
                    initials += userNames[i][0];
                }
                if (initials.Length == 2)
                {
                    break;
                }
            }
            return initials;
        }

        /// <summary>
        /// Parses the form JSON and maps each element of its "elements" array through
        /// ToAdhocParameter. A null form gives an empty array.
        /// </summary>
        private JArray FillAdHocProcessFormData(Form form)
        {
            var formParams = new JArray();
            if (form != null)
            {
                var elements = JObject.Parse(form.Json)["elements"] as JArray;
                formParams.Add(elements.Select(t => ToAdhocParameter(t)));
            }

            return formParams;
        }

        #endregion

        // The value the start xpath selects from the left instance: the records of a collection (a
        // PrirenorArrayList) or the related record of a relation attribute. Empty when the instance does not
        // exist or the xpath selects nothing.
        private List<object> GetPrirenorEntityObjectList(Guid leftEntityGuid, long leftEntitySurrogateKey, string xpathInit)
        {
            var result = new List<object>();
            // The instance is found by the class name "PrireNor.EntityManager.Entities." plus the
            // entity name and the surrogate key.
            var leftEntity = CEntityManager.GetEntity(leftEntityGuid);
            var persistenceManager = PrireNor.EntityManager.Persistence.PersistenceManagerFactory.getDefaultPersistenceManager();
            var instance = persistenceManager.find("PrireNor.EntityManager.Entities." + leftEntity.Name, leftEntitySurrogateKey) as IXPathable;
            if (instance == null)
            {
                return result;
            }

            var value = instance.getXPath(xpathInit);
            // A collection or a related record is returned as is.
            if (value is PrirenorArrayList || value is IBaseEntity)
            {
                result.Add(value);
            }
            else if (value != null && leftEntity.TryGetEMAttXPath(xpathInit, out CAttribute attribute) && attribute.RelatedEntity != null)
            {
                // Any other non-null value on a relation attribute is converted to long and
                // wrapped as a BaseEntity of the related entity.
                result.Add(new BaseEntity(attribute.RelatedEntity.GuidEnt, Convert.ToInt64(value)));
            }

            return result;
        }
    }
}
