/*
 * Serves REST requests that administer entities: it lists parameter and stakeholder entities with
 * their templates, reads entity instances as JSON, and creates or edits instances from JSON
 * parameters. Reads either load instances through the default persistence manager and page them in
 * memory, or take paged data from the handler facade or the entity data manager. Writes follow a
 * fixed order. First the add or edit form is found from the entity's metadata. Next the JSON is
 * turned into ValueTO items, which are checked against the form's controls, and related-entity
 * values are rewritten to numeric ids. Last, the items are stored inside an admin scope that is
 * committed or rolled back as a whole.
 */
using PrireNor.Authentication.Service;
using PrireNor.BL.EntityTemplates;
using PrireNor.Defs;
using PrireNor.Defs.Validations;
using PrireNor.EntityManager.Entities;
using PrireNor.PAL;
using PrireNor.Render.JQuery.Model.Controls;
using PrireNor.Render.JQuery.Model.Data;
using PrireNor.Web.Interfaces.Entities;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Web.Interfaces.Facts.Model;
using PrireNor.Web.Interfaces.Forms.Model;
using PrireNor.Web.Interfaces.PAL;
using PrireNor.Web.Interfaces.Rest;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.EntityHandler.Facade;
using PrivaTo.Rest.oData.Utils.DataStorer;
using PrivaTo.Rest.oData.Utils.Filters;
using Prirenor.Catalog.Interfaces;
using Prirenor.Interfaces.Entities;
using Prirenor.Interfaces.Templates.Model;
using Prirenor.Metadata;
using Prirenor.Metadata.Entities;
using Prirenor.Metadata.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Attrib = Prirenor.Metadata.Entities.Attrib;
using CEntityManager = PrireNor.EntityManager.CEntityManager;
using Entity = Prirenor.Metadata.Entities.Entity;
using EntityType = Prirenor.Interfaces.Entities.EntityType;
using Fact = Prirenor.Metadata.Entities.Fact;
using HeaderAttributes = PrireNor.Web.Interfaces.Entities.Model.HeaderAttribute;
using Template = Prirenor.Metadata.Entities.Template;

namespace PrivaTo.Rest.oData.Utils
{    
    [Prirenor.Injection.Attributes.DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.Hierarchy)]
    public partial class EntitiesService : IEntitiesService
    {
        /// <summary>
        /// Collaborators come only from the constructor and are never reassigned, so every method
        /// here works through these shared instances.
        /// </summary>
        private readonly IEntityDataManager _entityDataManager;
        private readonly IJsonServices _jsonServices;
        private readonly IEntityHandlerFacade _handlerFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly IFormServices _formServices;
        private readonly IScopeManager _scopeManager;
        private readonly IValueTOGenerator _valueTOGenerator;
        private readonly IBACEntityManagerUtilServices _entityManagerUtil;
        private readonly IDataStorerUtilServices _dataStorerUtilServices;
        private readonly IMetadataManager _metadataManager;
        private readonly ICatalogQLClientServices _catalogService;
        private readonly IEntityFilterGenerator _entityFilter;
        private readonly ITemplates _templates;
        private readonly IStaticInterface _staticInterface;

        public EntitiesService(IEntityDataManager entityDataManager, IJsonServices jsonServices,
            IAuthenticationService authenticationService, IEntityHandlerFacade handlerFacade,
            IFormServices formServices, IScopeManager scopeManager, IValueTOGenerator valueTOGenerator,
            IBACEntityManagerUtilServices entityManagerUtil, IDataStorerUtilServices dataStorerUtilServices, 
            IMetadataManager metadataManager, ICatalogQLClientServices catalogService, 
            IEntityFilterGenerator entityFilter, ITemplates templates,
            IStaticInterface staticInterface)
        {
            _entityDataManager = entityDataManager;
            _jsonServices = jsonServices;
            _handlerFacade = handlerFacade;
            _authenticationService = authenticationService;
            _formServices = formServices;
            _scopeManager = scopeManager;
            _valueTOGenerator = valueTOGenerator;
            _entityManagerUtil = entityManagerUtil;
            _dataStorerUtilServices = dataStorerUtilServices;
            _metadataManager = metadataManager;
            _catalogService = catalogService;
            _entityFilter = entityFilter;
            _templates = templates;
            _staticInterface = staticInterface;
        }

        /// <summary>
        /// LoadType.DescendantsAndSelf loads the attribute together with its descendant metadata,
        /// not just the single node.
        /// </summary>
        public Attrib GetAttribMetadata(Guid id)
        {
            return _metadataManager.GetById<Attrib>(id, LoadType.DescendantsAndSelf);
        }

        public Fact GetFactMetadata(Guid id)
        {
            return _metadataManager.GetById<Fact>(id, LoadType.DescendantsAndSelf);
        }

        /// <summary>
        /// Json.NET's Add enumerates a sequence and appends each token, so the result is one flat
        /// array: all parameter entities first, then all stakeholders. Only parameter entities get
        /// the extra Disabled template field.
        /// </summary>
        public JArray GetParametricAndStakeholderEntities(ICredential credential)
        {
            var result = new JArray();
            var parameterEntities = _entityDataManager.GetAdministrableEntities(credential);
            var stakeholderEntities = _entityDataManager.GetAllStakeHolderEntitiesInfo(credential);

            result.Add(parameterEntities.Select(e => GetEntityJToken(e, EntityType.Parameter, true)));
            result.Add(stakeholderEntities.Select(e => GetEntityJToken(e, EntityType.Stakeholder, false)));
            return result;
        }

        /// <summary>
        /// When letTheFrameworkDoTheJob comes back true, this method neither counts nor pages: it
        /// returns every instance the SQL filter allows, and count stays -1 so the caller knows
        /// paging and filtering are left to it.
        /// </summary>
        public JArray GetEntities(Guid entityId, out int count, out bool letTheFrameworkDoTheJob, int skip, int top,
            string filter)
        {
            letTheFrameworkDoTheJob = false;
            count = -1;

            var entities = new JArray();

            var entity = _staticInterface.GetEntity(entityId);
            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(entityId);

            var persistenceManager = PrireNor.EntityManager.Persistence.PersistenceManagerFactory.getDefaultPersistenceManager();

            string odataFilterToSqlFilter;
            // filter must not be null, since StartsWith is called on it. An "id ne" filter cannot
            // be expressed as a surrogate-key equality, so all instances are loaded with an empty
            // SQL filter and the framework filters them.
            if (filter.StartsWith("id ne"))
            {
                odataFilterToSqlFilter = "";
                letTheFrameworkDoTheJob = true;
            }
            else
            {
                // The generic disabled marker is tied to this entity's column: for an entity named
                // Country, "'dsbl'" becomes "'dsblCountry'", the same naming
                // CheckDisableEntityFilter uses.
                filter = filter.Replace("'dsbl'", $"'dsbl{entity.Name}'");
                odataFilterToSqlFilter = GetEntityFilter(entityId, filter);
                // A filter that gives no entity query (one not in the "any" form) is applied by the framework.
                letTheFrameworkDoTheJob = filter != string.Empty && odataFilterToSqlFilter == string.Empty;
            }

            var instanceVos = persistenceManager.getEntitiesShowDisabledInstances(entity.Id, odataFilterToSqlFilter);

            IEnumerable<BaseEntity> baseEntityList = GetBaseEntityList(instanceVos);
            
            // Paging happens in memory after the full load, and count is the total before Skip.
            // With 25 matches, skip 10 and top 10, count is 25 and items 11 to 20 are returned.
            if (!letTheFrameworkDoTheJob)
            {
                count = baseEntityList.Count();
                baseEntityList = baseEntityList.Skip(skip).Take(top);
            }
            // ToList materializes the deferred Skip/Take before each instance is serialized with
            // its primary key info and appended to the output array.
            baseEntityList.ToList().ForEach(be => { PutEntityDataInArray(entity, be, templateXPaths, entities); });
            return entities;
        }

        /// <summary>
        /// The filter goes to the persistence manager as given, without the OData translation
        /// GetEntities applies. Exactly one matching instance is required, and zero or several
        /// matches both end in a 404 HttpException.
        /// </summary>
        public JToken GetEntity(Guid entityId, string filter)
        {
            var entity = CEntityManager.GetEntity(entityId);

            var persistenceManager =
                (PrireNor.EntityManager.Persistence.PersistenceManager)PrireNor.EntityManager.Persistence.PersistenceManagerFactory.getDefaultPersistenceManager();
            var entityInstances = persistenceManager.getEntities(entity.Name, filter, 0, true);

            var templateXPaths = _templates.GetProcessEntityOdataTemplateXPaths(entityId);

            if (entityInstances.Count == 1)
            {
                const bool includePrimaryKeyInfo = true;
                var entityInstanceData = entityInstances[0] as BaseEntity;
                return _jsonServices.GetEntityInstanceDataJson(entity, templateXPaths, entityInstanceData, string.Empty, includePrimaryKeyInfo);
            }
            throw new HttpException(404, "Bad request");
        }

        /// <summary>
        /// Filters beginning with "id " are read as a lookup by instance GUID. Any other filter
        /// goes to the OData filter generator, which may return an empty string when it cannot
        /// translate.
        /// </summary>
        private string GetEntityFilter(Guid entityId, string filter)
        {
            if (filter.StartsWith("id "))
            {
                return GetFilterBySurrogateKey(entityId, filter);
            }
            return _entityFilter.GenerateFromODataFilter(filter);
        }

        private string GetFilterBySurrogateKey(Guid entityId, string filter)
        {
            // Takes the 36 characters after the first single quote, the length of a hyphenated
            // GUID. Without a quote, IndexOf gives -1 and the slice starts at position 0.
            // Guid.Parse throws if the slice is not a GUID.
            var guidString = filter.Substring(filter.IndexOf("'") + 1, 36);

            var id = PrireNor.EntityManager.Util.PrirenorIdUtil.GetIdByGuid(entityId, Guid.Parse(guidString));

            // The public GUID is mapped to the entity's numeric surrogate key, so for example a
            // GUID whose id is 42 yields the SQL filter "id = 42".
            return $"id = {id.Value}";
        }

        private void PutEntityDataInArray(PrireNor.EntityManager.CEntity entity, BaseEntity baseEntity, ProcessEntityTemplateXPath templateXPaths, JArray entities)
        {
            const bool includePrimaryKeyInfo = true;
            var entityInstanceData = _jsonServices.GetEntityInstanceDataJson(entity, templateXPaths, baseEntity, string.Empty, includePrimaryKeyInfo);
            entities.Add(entityInstanceData);
        }

        /// <summary>
        /// The orderby text is split on spaces: "Name desc" gives field Name and descending, "Name"
        /// alone keeps ascending, and an unparseable direction word also keeps ascending.
        /// Enum.TryParse ignores case here. HttpContext.Current must be set to load the credential.
        /// </summary>
        public JArray GetEntitiesValues(Guid entityId, out int count, int page,
            int pageSize, string filter, string orderby)
        {
            count = -1;
            var parameters = new ParameterDataCollectionsVO
            {
                EntityGuid = entityId,
                Credential = _authenticationService.LoadCredential(HttpContext.Current),
                CalculateFilters = true
            };

            var orderType = OrderDirection.asc;
            var orderField = "";
            if (!string.IsNullOrWhiteSpace(orderby))
            {
                var orderParts = orderby.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                orderField = orderParts[0];
                OrderDirection parsedOrderType;
                if (orderParts.Length > 1 && Enum.TryParse(orderParts[1], true, out parsedOrderType))
                {
                    orderType = parsedOrderType;
                }
            }

            var entitiesValues = GetEntityData(parameters, filter, entityId, page, pageSize, orderType, orderField);
            count = entitiesValues.TotalRecords;
            return _jsonServices.CollectionDataToJson(entityId, entitiesValues.CollectionsData);
        }

        /// <summary>
        /// filters is a JSON array of Filter. The JSON text "null" deserializes to null and is
        /// replaced by an empty list, but a null or malformed string makes DeserializeObject throw.
        /// </summary>
        public CollectionsDataFiltered GetEntityData(ParameterDataCollectionsVO parameters,
            string filters, Guid context, int pag, int pagSize, OrderDirection orderType,
            string orderField)
        {
            CollectionsDataFiltered entityData;

            var customFilter = JsonConvert.DeserializeObject<List<Filter>>(filters) ?? new List<Filter>();

            // Parameter entities go through the handler facade with pagination whose total is
            // passed as -1 and an upper-case direction such as "DESC". All other entity types use
            // the entity data manager.
            if (_entityManagerUtil.GetEntityType(context) == Prirenor.Interfaces.Entities.EntityType.Parameter)
            {
                // Runs before the facade call because the facade needs the concrete disabled
                // column name, not the generic "dsbl" marker.
                CheckDisableEntityFilter(_entityManagerUtil.GetEntitySource(context), ref customFilter, ref orderField);
                var paginationInfo = new PaginationInfo(Convert.ToInt32(pag), Convert.ToInt32(pagSize), -1);
                var credential = _authenticationService.LoadCredential(HttpContext.Current);
                var collectionsData = _handlerFacade.EntityInstances(credential,
                    _entityManagerUtil.GetEntityID(context), paginationInfo,
                    orderType.ToString().ToUpper(), orderField, customFilter);

                entityData = ConvertCollectionsDataFilter(collectionsData);
            }
            else
            {
                ParameterVo order = null;

                // Only null skips ordering, so the empty field that GetEntitiesValues passes for a
                // blank orderby still produces an order object with an empty Xpath.
                if (orderField != null)
                {
                    order = new ParameterVo
                    {
                        OrderType = orderType,
                        Xpath = orderField
                    };
                }

                entityData = _entityDataManager.GetDataCollection(parameters, order, customFilter, context, pag, pagSize);
            }
            return entityData;
        }

        /// <summary>
        /// The typed foreach casts each ArrayList element to BaseEntity, so any element of another
        /// type throws InvalidCastException instead of being skipped.
        /// </summary>
        private List<BaseEntity> GetBaseEntityList(ArrayList baseEntities)
        {
            var list = new List<BaseEntity>();
            foreach (BaseEntity baseEntity in baseEntities)
            {
                list.Add(baseEntity);
            }
            return list;
        }

        /// <summary>
        /// Every Boolean-typed filter is retargeted to the disabled column, whatever field it
        /// named. With source "Country", such a filter's field and an order field of "dsbl" both
        /// become "dsblCountry"; other order fields pass through unchanged.
        /// </summary>
        private void CheckDisableEntityFilter(string disabledColumnName, ref List<Filter> filter, ref string orderField)
        {
            foreach (var customFilter in filter)
            {
                if (customFilter.DataType == Prirenor.DA.Defs.EDataType.Boolean)
                {
                    customFilter.Field = $"dsbl{disabledColumnName}";
                }
            }
            orderField = orderField != "dsbl"
                ? orderField
                : $"dsbl{disabledColumnName}";
        }

        public JArray GetEntityCreationParameters(Guid guidEntity, ICredential credential)
        {
            return GetEntityFormParameters(guidEntity, credential, FormPurpose.IsAdd);
        }

        public JArray GetEntityEditionParameters(Guid guidEntity, ICredential credential)
        {
            return GetEntityFormParameters(guidEntity, credential, FormPurpose.IsEdit);
        }

        /// <summary>
        /// creationParameterId picks the one parameter of the add form whose related-entity values
        /// are returned.
        /// </summary>
        public JArray GetEntityCreationParametersValues(Guid guidEntity, Guid creationParameterId, ICredential credential)
        {
            return GetEntityParametersValues(guidEntity, creationParameterId, FormPurpose.IsAdd, credential);
        }

        public JArray GetEntityEditionParametersValues(Guid guidEntity, Guid editionParameterId, ICredential credential)
        {
            return GetEntityParametersValues(guidEntity, editionParameterId, FormPurpose.IsEdit, credential);
        }

        /// <summary>
        /// Order matters. The scope is opened with no surrogate key, so it addresses a new
        /// instance. Validation then rewrites related-entity values to ids in place before they are
        /// stored. formGuid.Value throws InvalidOperationException when the entity is neither an
        /// administrable nor a stakeholder entity for this credential.
        /// </summary>
        public string CreateEntityInstance(Guid entityGuid, JArray parameters, ICredential credential)
        {
            var scope = GetEntityScope(entityGuid);
            var formGuid = GetEntityFormGuid(entityGuid, FormPurpose.IsAdd, credential);
            var values = _valueTOGenerator.Generate(entityGuid, parameters);
            ValidateParameters(entityGuid, formGuid.Value, values);

            return ExecuteTransaction(entityGuid, scope, values);
        }

        /// <summary>
        /// The instance GUID is first turned into its surrogate key so the scope opens on the
        /// stored row. The scope is also passed to validation, so required fields absent from the
        /// request can be met by stored values.
        /// </summary>
        public string EditEntityInstance(Guid entityGuid, Guid entityInstanceGuid, JArray parameters, ICredential credential)
        {
            var surrogateKeyValue = _entityManagerUtil.GetEntityIdByGuid(entityGuid, entityInstanceGuid).Value;
            var scope = GetEntityScope(entityGuid, surrogateKeyValue);
            var formGuid = GetEntityFormGuid(entityGuid, FormPurpose.IsEdit, credential);
            var values = _valueTOGenerator.Generate(entityGuid, parameters);
            ValidateParameters(entityGuid, formGuid.Value, values, scope);
            return ExecuteTransaction(entityGuid, scope, values);
        }

        /// <summary>
        /// A checkpoint is taken before any write so that RollBackAll can undo every value stored
        /// here. The new or edited instance's id is read back from the scope after commit and
        /// mapped to its public GUID.
        /// </summary>
        private string ExecuteTransaction(Guid entityGuid, IScopeable scope, List<ValueTO> values)
        {
            try
            {
                scope.checkPoint();
                PersistDataOnEntityInstanceScope(scope, values);
                scope.commitData();
                var instanceId = scope.getXPath("id");
                var entityGuidResult = _entityManagerUtil.GetGuidById(entityGuid, (long)instanceId);

                return entityGuidResult.ToString();
            }
            catch (Exception e)
            {
                // Any failure, including HttpExceptions raised while storing, is rolled back and
                // rethrown as a 500 carrying only the original message.
                scope.RollBackAll();
                throw new HttpException(500, e.Message);
            }
        }

        private void PersistDataOnEntityInstanceScope(IXPathable scope, List<ValueTO> values)
        {
            if (values != null)
            {
                values.ForEach(v => { ProcessData(scope, v); });
            }
        }

        private void ProcessData(IXPathable scope, ValueTO value)
        {
            // A value holding rows (a list of ValueTO lists) comes from a grid or collection
            // control, and storing it is refused for all entity administration.
            if (value.Value is List<List<ValueTO>>)
            {
                throw new NotImplementedException("Collections are not supported on entity administration");
            }
            SaveData(scope, value);
        }

        private void SaveData(IXPathable scope, ValueTO value)
        {
            // The disabled flag is not an ordinary attribute xpath, so it is wrapped in
            // DisabledEntityTO and stored through its own path.
            if (value.Xpath == "dsbl")
            {
                var disabledValueTO = new DisabledEntityTO {Value = value.Value};
                _dataStorerUtilServices.SaveDataEntityDisabled(scope, disabledValueTO);
            }
            else
            {
                _dataStorerUtilServices.SaveDataXPathValue(scope, value);
            }
        }

        /// <summary>
        /// The object array is a positional contract shared by both browse callbacks: entity GUID,
        /// values, submitted xpaths, the missing-required list and the scope, which is null on
        /// create. Browsing removes each submitted xpath that matches an editable control or grid,
        /// so allXPathParameters ends with only the unmatched ones. The list named forbiddenXpaths
        /// collects required xpaths that got no value. Both lists then go to
        /// ValidateRequiredAndForbiddenFields.
        /// </summary>
        private void ValidateParameters(Guid entityGuid, Guid formId, List<ValueTO> values, IScopeable scope = null)
        {
            var form = _formServices.GetOrGenerateForm(formId, entityGuid);
            var allXPathParameters = values.Select(p => p.Xpath).Where(x => x != "dsbl").ToList();
            var forbiddenXpaths = new List<string>();

            _formServices.BrowseFormElements(form.ChildControls,
                "",
                new Object[] { entityGuid, values, allXPathParameters, forbiddenXpaths, scope },
                CorrectSearchTypeAndValues,
                ForbiddenAndMissingFieldJoinGridAction,
                entityGuid);

            _formServices.ValidateRequiredAndForbiddenFields(allXPathParameters, forbiddenXpaths);
        }

        /// <summary>
        /// Called for container controls. The container's relationship property gives the xpath of
        /// its rows.
        /// </summary>
        private void ForbiddenAndMissingFieldJoinGridAction(object[] parameters, ContainerControl container, BasicControl render)
        {
            var contextEntityGuid = Guid.Parse(parameters[0].ToString());
            var valuesTO = parameters[1] as List<ValueTO>;
            var allXPathParameters = parameters[2] as List<string>;
            // Property names are stored in lower case, so the enum name is lowered to
            // "relationship" before comparing.
            var relationshipPropertie = render.Properties.FirstOrDefault(p => p.Name == MetadataPropertyType.Relationship.ToString().ToLower());
            var xpath = relationshipPropertie.Definition;
            var valueTO = valuesTO.FirstOrDefault(p => p.Xpath == xpath);

            // A submitted grid value counts as matched. If it holds rows, the container's child
            // controls are browsed again once per row with that row's values, while the submitted
            // and missing-required lists and the scope are shared, so results from all rows
            // collect in the same lists.
            if (valueTO != null)
            {
                allXPathParameters.Remove(xpath);

                var auxiliaryValuesTO = valueTO.Value as List<List<ValueTO>>;

                if (auxiliaryValuesTO != null)
                {
                    foreach (var auxiliaryValues in auxiliaryValuesTO)
                    {
                        var auxiliaryParam = new object[] { parameters[0], auxiliaryValues, parameters[2], parameters[3], parameters[4] };
                        _formServices.BrowseFormElements(container.ChildControls,
                            string.Empty,
                            auxiliaryParam,
                            CorrectSearchTypeAndValues,
                            ForbiddenAndMissingFieldJoinGridAction,
                            contextEntityGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Returning false for a non-editable control stops the browser from descending into it.
        /// </summary>
        private bool CorrectSearchTypeAndValues(object[] parameters, BasicControl render, string contextXPath, Guid? entityGuid = null)
        {
            var contextEntityGuid = Guid.Parse(parameters[0].ToString());
            var valuesTO = parameters[1] as List<ValueTO>;
            var allXPathParameters = parameters[2] as List<string>;
            var forbiddenXpaths = parameters[3] as List<string>;
            var scope = parameters[4] as IScopeable;

            string xpath;
            var isEditableRender = _formServices.GetEditableRenderXPath(render, out xpath);
            if (!isEditableRender)
            {
                return false; //Don't enter recursion is assumed to not have child controls
            }
            // Both checks run before the value is corrected, so requiredness looks at the value as
            // submitted.
            HandleRequiredXPaths(render, valuesTO, forbiddenXpaths, xpath, scope);
            HandleForbiddenXPaths(allXPathParameters, xpath);

            if (valuesTO != null)
            {
                var valueTO = valuesTO.FirstOrDefault(p => p.Xpath == xpath);
                CorrectGuidOrBKValue(contextEntityGuid, valueTO);
            }

            return true;
        }

        /// <summary>
        /// The list passed here is the submitted-xpath list. List.Remove drops only the first
        /// match, so an xpath submitted twice leaves one copy behind.
        /// </summary>
        private static void HandleForbiddenXPaths(List<string> forbiddenXpaths, string xpath)
        {
            if (forbiddenXpaths.Contains(xpath))
            {
                forbiddenXpaths.Remove(xpath);
            }
        }

        /// <summary>
        /// The "required" property text goes through bool.Parse, which accepts "true" or "False" in
        /// any case and throws FormatException on other text. A control without the property is not
        /// required.
        /// </summary>
        private void HandleRequiredXPaths(BasicControl render, List<ValueTO> parameters, List<string> requiredXPaths, string xpath, IScopeable scope)
        {
            var requiredProperty = render.Properties.FirstOrDefault(p => p.Name == "required");

            var isRequiredControl = requiredProperty != null ? bool.Parse(requiredProperty.Definition) : false;
            var valueTO = parameters.FirstOrDefault(p => p.Xpath == xpath);

            if (isRequiredControl)
            {
                // On edit, an omitted field falls back to the stored value: if Name is absent but
                // stored, it is not flagged. A value sent explicitly as null is flagged even on
                // edit, because the scope is consulted only when no ValueTO exists.
                if (valueTO == null || valueTO.Value == null)
                {
                    object value = null;
                    if (scope != null && valueTO == null)
                    {
                        value = scope.getXPath(xpath);
                    }
                    if (value == null)
                    {
                        requiredXPaths.Add(xpath);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the value in place, but only for attributes that point to a related entity.
        /// With exactly one business-key attribute, the submitted value is read as that key; for
        /// example, a related Country keyed by Code turns "ES" into its id. Otherwise the value
        /// must be the related instance's GUID text, and Guid.Parse throws if it is not.
        /// </summary>
        private void CorrectGuidOrBKValue(Guid contextEntityGuid, ValueTO valueTO)
        {
            if (valueTO != null && valueTO.Value != null && _entityManagerUtil.HasAttribRelatedEntity(contextEntityGuid, valueTO.Xpath))
            {
                var relatedEntityGuid = _entityManagerUtil.GetEntityGuid(contextEntityGuid, valueTO.Xpath);
                var bizKeys = _entityManagerUtil.GetBizKeyAttributesNames(relatedEntityGuid);

                if (bizKeys.Count == 1)
                {
                    valueTO.Value = _entityManagerUtil.GetEntityInstanceIdFromBusinessKeyValue(relatedEntityGuid, bizKeys[0], valueTO.Value);
                }
                else
                {
                    valueTO.Value = _entityManagerUtil.GetEntityIdByGuid(relatedEntityGuid, Guid.Parse(valueTO.Value.ToString()));
                }

                // The value is cast to long, so a lookup that gives zero or a negative id is
                // rejected as an invalid reference with a 500.
                if ((long)valueTO.Value <= 0)
                {
                    throw new HttpException(500, $"Invalid related entity value: {valueTO.Value}");
                }
            }
        }

        /// <summary>
        /// Passing no surrogate key opens the scope for a new instance, while a key opens it on
        /// that existing instance.
        /// </summary>
        private IScopeable GetEntityScope(Guid entityGuid, long? surrogateKeyValue = null)
        {
            return _scopeManager.createAdminScope(entityGuid, surrogateKeyValue);
        }

        private enum FormPurpose
        {
            IsAdd,
            IsEdit
        }

        /// <summary>
        /// A form id missing from the metadata becomes Guid.Empty rather than null, so callers of
        /// GetEntityFormGuid see null only when the entity itself was not found.
        /// </summary>
        private Guid GetFormGuid(EntityInfoVo entity, FormPurpose formPurpose)
        {
            Guid? result;
            switch (formPurpose)
            {
                case FormPurpose.IsAdd:
                    result = entity.IdAddForm;
                    break;
                case FormPurpose.IsEdit:
                    result = entity.IdEditForm;
                    break;
                default:
                    result = Guid.Empty;
                    break;
            }

            return result == null ? Guid.Empty : result.GetValueOrDefault();
        }

        /// <summary>
        /// The delegate fetches the whole entity list for the credential on each call; the first
        /// entry with a matching GUID is returned, or null.
        /// </summary>
        private EntityInfoVo GetEntityMetadata(Guid entityId, ICredential credential, Func<ICredential, List<EntityInfoVo>> GetMethodEntities)
        {
            return GetMethodEntities.Invoke(credential).FirstOrDefault(e => e.Guid == entityId);
        }

        /// <summary>
        /// A null form id is sent to GetFormData as Guid.Empty together with the entity GUID, with
        /// keepXPathFormat false.
        /// </summary>
        private JArray GetParameters(Guid entityGuid, Guid? formGuid = null)
        {
            var form = formGuid != null ? formGuid.Value : Guid.Empty;
            const bool keepXPathFormat = false;
            var parameters = _formServices.GetFormData(form, keepXPathFormat, entityGuid);
            return parameters;
        }

        /// <summary>
        /// Produces an object with Id, Name, DisplayName, Type (the enum name, such as "Parameter")
        /// and Template. The Disabled field is appended to the template list only when asked.
        /// </summary>
        private JToken GetEntityJToken(EntityInfoVo entityInfo, Prirenor.Interfaces.Entities.EntityType entityType, bool includeDisabledIndicatorField)
        {
            var parameters = _jsonServices.GetTemplates(entityInfo.Guid);
            if (includeDisabledIndicatorField)
            {
                parameters.Add(JObject.FromObject(new
                {
                    Name = "Disabled",
                    DisplayName = "Disabled",
                    type = "Boolean"
                }));
            }

            return JObject.FromObject(new
            {
                Id = entityInfo.Guid,
                Name = entityInfo.Name,
                DisplayName = entityInfo.DisplayName,
                Type = entityType.ToString(),
                Template = parameters
            });
        }

        /// <summary>
        /// Each facade header is copied field by field into the interface HeaderAttribute. The
        /// facade's pagination is passed on, and the list given as entityList is empty.
        /// </summary>
        private CollectionsDataFiltered ConvertCollectionsDataFilter(PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject.EntityMetadata entityMetadata)
        {
            var entityList = new List<PrireNor.Web.Interfaces.Entities.Model.EntityTemplateData>();
            var listHeaderAtt = entityMetadata.EntityHeaderList.Select(header => new HeaderAttributes()
            {
                displayName = header.DisplayName,
                fieldValue = header.FieldValue,
                dataType = header.DataType,
                attributeType = header.AttributeType,
                RelatedEntity = header.RelatedEntity,
                GuidAttribute = header.GuidAttribute,
                MasterEntity = header.MasterEntity,
                isSurrogateKey = header.isSurrogateKey
            }).ToList();

            return _entityDataManager.GetdataCollection(entityMetadata.EntityDataList, entityList, listHeaderAtt, entityMetadata.PagInfo.ActualPage,
                entityMetadata.PagInfo.PageSize, entityMetadata.PagInfo.TotalRecords);
        }

        private JArray GetEntityParametersValues(Guid guidEntity, Guid parameterId, FormPurpose formPurpose, ICredential credential)
        {
            var formId = GetEntityFormGuid(guidEntity, formPurpose, credential);
            return GetParameterValuesFromForm(guidEntity, parameterId, formId);
        }

        /// <summary>
        /// Only a null form id, meaning an unknown entity, is rejected. Guid.Empty, for a known
        /// entity without that form, is forwarded as is.
        /// </summary>
        private JArray GetParameterValuesFromForm(Guid guidEntity, Guid parameterId, Guid? formGuid)
        {
            if (formGuid != null)
            {
                return _jsonServices.RelatedEntityValuesToJsonGivenFormGuid(formGuid.Value, Guid.Empty, parameterId, guidEntity);
            }

            throw new HttpException("Form not found");
        }

        // The add and edit forms of an entity, by the entity's metadata (administrable parameter entities, then
        // stakeholders); null when the entity is neither.
        private Guid? GetEntityFormGuid(Guid entityGuid, FormPurpose formPurpose, ICredential credential)
        {
            // The ?? operator makes the stakeholder list load only when no administrable entity
            // matches.
            var entity = GetEntityMetadata(entityGuid, credential, _entityDataManager.GetAdministrableEntities)
                         ?? GetEntityMetadata(entityGuid, credential, _entityDataManager.GetAllStakeHolderEntitiesInfo);
            return entity == null ? (Guid?)null : GetFormGuid(entity, formPurpose);
        }

        /// <summary>
        /// Unlike the values path, an unknown entity does not throw here: its null form id reaches
        /// GetParameters and becomes Guid.Empty.
        /// </summary>
        private JArray GetEntityFormParameters(Guid guidEntity, ICredential credential, FormPurpose formPurpose)
        {
            return GetParameters(guidEntity, GetEntityFormGuid(guidEntity, formPurpose, credential));
        }
    }
}
