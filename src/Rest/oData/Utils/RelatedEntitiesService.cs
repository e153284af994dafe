/*
 * Builds JSON arrays for a form's entity-bound controls: either one descriptor per related-entity
 * control, or the selectable values of a single control. Each public method resolves a form,
 * directly or through the start form of the process given by formParentGuid. It then passes the
 * form's child controls to BrowseFormElements with a callback, held in GetDataToJson, and an
 * object[] of shared arguments. JoinGridAction descends into grids and extends a dotted xpath
 * context. Values come from one of three sources: a "data" property evaluated by RenderProcessor
 * (given or synthesized), the WFUser entity, or the user facade for user-search controls.
 */
namespace PrivaTo.Rest.oData.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using PrireNor.EntityManager.Entities;
    using PrireNor.EntityManager.Persistence;
    using Prirenor.Injection.Attributes;
    using Prirenor.Metadata;
    using PrireNor.PAL;
    using PrireNor.Render.JQuery.Metadata;
    using PrireNor.Render.JQuery.Model.Controls;
    using PrireNor.Render.JQuery.Model.processor;
    using Prirenor.BusinessEntities.Forms;
    using Prirenor.Injection;
    using PrireNor.WFES.ProcessEngine;
    using Newtonsoft.Json.Linq;
    using PrireNor.Web.Services.Rest.UserHandler.Facade;
    using PrireNor.Web.Services.Rest.Base.ValueObject;
    using PrireNor.Defs.Authorization;
    using PrireNor.Defs.Validations;
    using PrireNor.Authorization.Services;
    using Prirenor.Metadata.Authorization;
    using PrireNor.Authentication.Service;
    using PrireNor.Web.Interfaces.PAL;

    /// <summary>
    /// With a transient lifetime, each resolution of the interface gets its own instance, so the
    /// per-walk fields GetDataToJson and _entityGuid are not shared between resolutions.
    /// </summary>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Transient)]
    internal class RelatedEntitiesService : IRelatedEntitiesService
    {
        /// <summary>
        /// Numeric entity id passed to the persistence manager when GetWFUserValues lists WFUser
        /// instances.
        /// </summary>
        private const int WFUSERENTITY_ID = 1;
        /// <summary>
        /// Callback that BrowseFormElements invokes for each control. Each entry point assigns it
        /// before walking, and JoinGridAction reads it again to walk the inside of a grid with the
        /// same callback.
        /// </summary>
        private Func<object[], BasicControl, string, Guid?, bool> GetDataToJson;
        /// <summary>
        /// Entity guid for the current walk, forwarded to nested grid walks; only
        /// RelatedEntityValuesGivenForm assigns it.
        /// </summary>
        private Guid? _entityGuid;

        private readonly IProcessEngineManager _processEngineManager;
        private readonly IBACEntityManagerUtilServices _entityManagerUtil;
        private readonly IScopeManager _scopeManager;
        private readonly IFormServices _formServices;
        private readonly IUserHandlerFacade _userFacade;
        private readonly IAuthenticationService _authenticationService;

        public RelatedEntitiesService(IProcessEngineManager processEngineManager, IBACEntityManagerUtilServices entityManagerUtil, IScopeManager scopeManager, IFormServices formServices, IUserHandlerFacade userFacade,  IAuthenticationService authenticationService)
        {
            this._processEngineManager = processEngineManager;
            this._entityManagerUtil = entityManagerUtil;
            this._scopeManager = scopeManager;
            this._formServices = formServices;
            this._userFacade = userFacade;
            this._authenticationService = authenticationService;
        }

        /// <summary>
        /// Returns one {Id, Name, Xpath} object per related-entity render that has a display name;
        /// a null form yields an empty array.
        /// </summary>
        public JArray RelatedEntitiesToJsonGivenFormGuid(Guid formGuid, Guid? entityGuid = null)
        {
            var entities = new JArray();
            var form = this._formServices.GetOrGenerateForm(formGuid, entityGuid);
            this.GetRelatedEntitiesData(form, entities);
            return entities;
        }

        /// <summary>
        /// When the process has no start form (Guid.Empty), an empty array is returned without
        /// asking the form service for a form.
        /// </summary>
        public JArray RelatedEntitiesToJsonGivenFormParentGuid(Guid formParentGuid, Guid? entityGuid = null)
        {
            var entities = new JArray();
            var formId = this._processEngineManager.GetStartFormId(formParentGuid);

            if (formId != Guid.Empty)
            {
                var form = this._formServices.GetOrGenerateForm(formId, entityGuid);
                this.GetRelatedEntitiesData(form, entities);
            }

            return entities;
        }

        /// <summary>
        /// formParentGuid is passed on twice: once resolved to the start form here, and once as the
        /// source of the process id that later selects the evaluation scope.
        /// </summary>
        public JArray RelatedEntityValues(Guid formParentGuid, Guid renderGuid, Guid? entityGuid = null)
        {
            var formGuid = this._processEngineManager.GetStartFormId(formParentGuid);
            return this.RelatedEntityValuesGivenForm(formGuid, formParentGuid, renderGuid, entityGuid);
        }

        /// <summary>
        /// Only the render whose GuidRender matches renderGuid contributes entries, each shaped
        /// {Id, Value, Code}; if no render matches or the form is null, the array stays empty.
        /// </summary>
        public JArray RelatedEntityValuesGivenForm(Guid formGuid, Guid formParentGuid, Guid renderGuid, Guid? entityGuid = null)
        {
            var entityValues = new JArray();

            var form = this._formServices.GetOrGenerateForm(formGuid, entityGuid);
            if (form != null)
            {
                // Both fields must be set before the walk, because JoinGridAction reads them
                // whenever the walk enters a grid.
                this.GetDataToJson = this.GetEntityData;
                this._entityGuid = entityGuid;
                // Positional argument layout shared by both callbacks and JoinGridAction: [0]
                // form, [1] output array, [2] render guid, [3] process parent guid, [4] grid xpath
                // context, which starts empty.
                this._formServices.BrowseFormElements(
                    form.ChildControls,
                    string.Empty,
                    new object[] { form, entityValues, renderGuid, formParentGuid, string.Empty },
                    this.GetDataToJson,
                    this.JoinGridAction,
                    entityGuid);
            }

            return entityValues;
        }

        /// <summary>
        /// Slots 2 and 3 hold Guid.Empty because GetEntitiyInformation reads only the form and the
        /// output array.
        /// </summary>
        private void GetRelatedEntitiesData(ContainerControl form, JArray entities)
        {
            if (form != null)
            {
                this.GetDataToJson = this.GetEntitiyInformation;
                this._formServices.BrowseFormElements(
                    form.ChildControls,
                    string.Empty,
                    new object[] { form, entities, Guid.Empty, Guid.Empty, string.Empty },
                    this.GetDataToJson,
                    this.JoinGridAction);
            }
        }

        /// <summary>
        /// Returns false only for a render that has no xpath property or is an action launcher;
        /// every other control returns true. Controls with one property or none are skipped, and
        /// grids add no entry of their own.
        /// </summary>
        private bool GetEntitiyInformation(object[] parameters, BasicControl render, string contextXPath, Guid? entityGuid)
        {
            var form = parameters[0] as ContainerControl;
            var entities = parameters[1] as JArray;

            if (render.Properties.Count > 1)
            {
                if (((RenderControl)render).RenderType == RenderType.Grid)
                {
                    return true;
                }

                string xpath;

                if (!this.TryToGetRenderXPath(render, out xpath))
                {
                    return false;
                }

                // A null result means the related entity has no display name, so nothing is added
                // for this render.
                var entityInfo = this.GetRelatedEntityJson(form, render as RenderControl, contextXPath, xpath);

                if (entityInfo != null)
                {
                    entities.Add(entityInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Slots 2 and 3 are unboxed as Guid, so they must hold Guid values. Any exception raised
        /// here, including one from the helpers called below, surfaces as a 400.
        /// </summary>
        private bool GetEntityData(object[] parameters, BasicControl control, string contextXPath, Guid? entityGuid)
        {
            try
            {
                ContainerControl form = parameters[0] as ContainerControl;
                JArray entityValues = parameters[1] as JArray;
                Guid renderGuid = (Guid)parameters[2];
                Guid formParentGuid = (Guid)parameters[3];

                RenderControl render = control as RenderControl;

                // GuidRender is a string, so the guid is compared through Guid.ToString(), which
                // gives the lowercase hyphenated form; the string comparison is ordinal, so
                // GuidRender must use the same form to match.
                if (render != null && render.GuidRender == renderGuid.ToString())
                {
                    string xpath;
                    if (!this.TryToGetRenderXPath(render, out xpath))
                    {
                        return false;
                    }

                    // User-search renders are filled from the user facade instead of from entity
                    // metadata.
                    if (render.RenderType == RenderType.SearchUser)
                    {
                        this.GetUserList(entityValues);
                    }
                    else
                    {
                        this.GetRelatedEntityValuesJson(form, render, contextXPath, xpath, formParentGuid, entityValues, entityGuid);
                    }
                }
            }
            catch (Exception) // Throw HttpException in every case to respond with a BadRequest
            {
                throw new HttpException(400, "Could not retrieve values for specified entity. Please check that parameter is 'Entity' type");
            }

            return true;
        }

        /// <summary>
        /// Requires View permission on the Users page and requests a single page of at most 10000
        /// users. Id and Code both carry the user id, and Value joins name and domain, e.g. "user1"
        /// and "DOM" give "user1@DOM".
        /// </summary>
        private void GetUserList(JArray entityValues)
        {
            if (!this.IsPermissionGranted(AuthorizationPages.Users, AuthorizationObjectType.Page))
            {
                throw new HttpException((int)System.Net.HttpStatusCode.Forbidden, "Unauthorized access to user list");
            }

            int totalRecords = 0;
            int limitRecords = 10000;
            var pagination = new PaginationInfo(totalRecords, limitRecords, -1);
            var listUsers = this._userFacade.SearchUsers(null, null, null, "", pagination, "", "", -1, false);

            foreach (var user in listUsers.UserVO)
            {
                entityValues.Add(JObject.FromObject(new
                {
                    Id = user.IdUser,
                    Value = user.UserName + "@" + user.Domain,
                    Code = user.IdUser,
                }));
            }
        }

        /// <summary>
        /// A fresh credential is loaded on every call, and only the Show status counts as granted;
        /// any other status is treated as denied.
        /// </summary>
        private bool IsPermissionGranted(AuthorizationPages authPages, AuthorizationObjectType authType)
        {
            var credential = this._authenticationService.LoadCredential();
            var guidPage = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthorizationPagesService>.Service.GetGuidPageBy(authPages);
            var permission = ServiceLocator.GlobalLazyComponentForLegacyCode<IWebAppAuthorizationManager>.Service.IsPermissionGranted(authType, guidPage, AuthorizationPermissionType.View, credential);
            return permission == AuthorizationJsonPermissionStatus.Show;
        }

        private void JoinGridAction(object[] parameters, ContainerControl container, BasicControl render)
        {
            // parameters[4] carries the xpath of the grids entered so far; it is overwritten here
            // in the copy that BrowseFormElements made for this grid, so sibling grids that are
            // walked later start from their own path.
            var contextXPath = parameters[4].ToString();
            var xpathProperty = render.Properties.FirstOrDefault(p => p.Name == MetadataPropertyType.Xpath.ToString().ToLower());
            // Example: an empty context with a grid xpath "lines" gives "lines"; a context "order"
            // gives "order.lines".
            var newContextXPath = string.IsNullOrEmpty(contextXPath) ? xpathProperty.Definition : (contextXPath + "." + xpathProperty.Definition);

            parameters[4] = newContextXPath;
            // The nested walk reuses the same callback held in GetDataToJson, so the field must
            // already be set by the caller before the grid is entered. The entity guid is
            // forwarded here.
            this._formServices.BrowseFormElements(container.ChildControls, newContextXPath, parameters, this.GetDataToJson, this.JoinGridAction, this._entityGuid);
        }

        /// <summary>
        /// On failure xpath stays empty. The property name is matched against the lowercased enum
        /// name, and an action launcher is rejected even when it has an xpath.
        /// </summary>
        private bool TryToGetRenderXPath(BasicControl render, out string xpath)
        {
            xpath = string.Empty;
            var xpathProperty = render.Properties.FirstOrDefault(p => p.Name == MetadataPropertyType.Xpath.ToString().ToLower());
            if (xpathProperty == null)
            {
                return false;
            }
            if (render.Properties.Any(p => p.Name == "type" && p.Definition == "actionLauncher"))
            {
                return false;
            }

            xpath = xpathProperty.Definition;
            return true;
        }

        /// <summary>
        /// idWfClass receives the process parent guid. The entity guid, when given, overrides the
        /// form's Entity definition as the metadata id, and an empty parent guid gives idProcess
        /// -1, which later selects the metadata scope.
        /// </summary>
        private void GetRelatedEntityValuesJson(
            ContainerControl form,
            RenderControl renderControl,
            string contextXPath,
            string xpath,
            Guid idWfClass,
            JArray entityValues,
            Guid? entityGuid = null)
        {
            Guid? entityId = null;

            var newContextXPath = string.IsNullOrEmpty(contextXPath) ? xpath : contextXPath + "." + xpath;

            var metaId = entityGuid ?? Guid.Parse(form.XmlDefinition.Entity);

            var idProcess = idWfClass != Guid.Empty ? this._processEngineManager.GetIdWfClass(idWfClass) : -1;

            var controlPropertyMetavalue = this.GetControlProperty(renderControl, xpath);

            // Paths beginning with "@" get no entity id, so GetIdAndValue returns the raw item id
            // and no business key.
            if (!newContextXPath.StartsWith("@"))
            {
                entityId = this._entityManagerUtil.GetEntityGuid(metaId, newContextXPath);
            }

            // GetControlProperty returns null only for a render with a querySearchUser property
            // and no "data" property; such renders list WFUser instances.
            if (controlPropertyMetavalue == null)
            {
                GetWFUserValues(entityValues);
            }
            else
            {
                this.GetRelatedEntityValuesFromControlProperty(metaId, contextXPath, entityValues, entityId, idProcess, controlPropertyMetavalue);
            }
        }

        /// <summary>
        /// An existing "data" property of type Metavalue or Expression is used as is; otherwise a
        /// search expression is built. Example: xpath "customer", filter "active = 1",
        /// displayAttrib "name" gives search(xpath-metavalue(customer, 'relatedEntityName'),
        /// 'active = 1', 'Id', 'name').
        /// </summary>
        private ControlProperty GetControlProperty(RenderControl renderControl, string xpath)
        {
            var controlPropertyMetavalue = renderControl.Properties.FirstOrDefault(p => (p.Type == MetadataPropertyType.Metavalue || p.Type == MetadataPropertyType.Expression) && p.Name == "data");
            if (controlPropertyMetavalue == null)
            {
                controlPropertyMetavalue = renderControl.Properties.FirstOrDefault(p => p.Definition == "querySearchUser");
                if (controlPropertyMetavalue != null)
                {
                    return null;
                }

                var filter = string.Empty;
                var displayAttrib = string.Empty;
                var fieldValue = string.Empty;

                var filterProperty = renderControl.Properties.FirstOrDefault(p => p.Name == "filter");
                if (filterProperty != null)
                {
                    filter = filterProperty.Definition;
                }

                var displayAttribProperty = renderControl.Properties.FirstOrDefault(p => p.Name == "displayAttrib");
                if (displayAttribProperty != null)
                {
                    displayAttrib = displayAttribProperty.Definition;
                }
                else
                {
                    var exceptXpathColumns = renderControl.Properties.FirstOrDefault(p => p.Name == "xpath-column");
                    if (exceptXpathColumns != null)
                    {
                        displayAttrib = exceptXpathColumns.Definition;
                        // Takes the text between the last '.' and the last space, so the value
                        // needs a space after its last dot. Example: "order.customer.name asc" has
                        // its last '.' at 14 and last space at 19, giving Substring(15, 4) =
                        // "name".
                        displayAttrib = displayAttrib.Substring(displayAttrib.LastIndexOf('.') + 1, (displayAttrib.LastIndexOf(' ') - displayAttrib.LastIndexOf('.')) - 1);
                    }
                }

                // A filter of type Rule is wrapped as rule('guid') by BuildRuleFilter; any other
                // filter is quoted as a literal expression by BuildExpressionFilter.
                if (filterProperty != null && filterProperty.Type == MetadataPropertyType.Rule)
                {
                    fieldValue = this.BuildRuleFilter(xpath, filter, displayAttrib);
                }
                else
                {
                    // associatedUser falls back to showing fullName when no display attribute was
                    // found in the properties.
                    if (string.IsNullOrEmpty(displayAttrib) && xpath.Equals("associatedUser"))
                    {
                        displayAttrib = "fullName";
                    }

                    fieldValue = this.BuildExpressionFilter(xpath, filter, displayAttrib);
                }

                return new ControlProperty(renderControl, "data", MetadataPropertyType.Metavalue, fieldValue);
            }

            return controlPropertyMetavalue;
        }

        private string BuildExpressionFilter(string xpath, string expression, string displayAttrib)
        {
            return "search(xpath-metavalue(" + xpath + ", 'relatedEntityName'), '" + expression + "', 'Id', '" + displayAttrib + "')";
        }

        private string BuildRuleFilter(string xpath, string ruleGuid, string displayAttrib)
        {
            return "search(xpath-metavalue(" + xpath + ", 'relatedEntityName'),  rule('" + ruleGuid + "'), 'Id', '" + displayAttrib + "')";
        }

        /// <summary>
        /// Lists the WFUser instances returned by the default persistence manager, each as its
        /// entity guid (Id), fullName (Value) and numeric id (Code).
        /// </summary>
        private void GetWFUserValues(JArray entityValues)
        {
            var persistenceManager = PersistenceManagerFactory.getDefaultPersistenceManager();
            var datosWFUser = persistenceManager.getEntitiesShowDisabledInstances(WFUSERENTITY_ID, string.Empty);

            foreach (BaseEntity entity in datosWFUser)
            {
                entityValues.Add(JObject.FromObject(new
                {
                    Id = entity.getGuidEnt(),
                    Value = entity.getXPath("fullName"),
                    Code = entity.id,
                }));
            }
        }

        /// <summary>
        /// RenderProcessor evaluates the property in the chosen scope and stores the result in its
        /// Value, which is read as a list of ListItemData. Items with no values are skipped, and
        /// the first value becomes the displayed text.
        /// </summary>
        private void GetRelatedEntityValuesFromControlProperty(
            Guid contextEntityId,
            string contextXPath,
            JArray entityValues,
            Guid? entityId,
            int idProcess,
            ControlProperty controlPropertyMetavalue)
        {
            var processor = new RenderProcessor(this.GetScope(contextEntityId, idProcess));

            processor.ProcessPropertyValue(controlPropertyMetavalue, string.Empty, contextXPath);

            var entitiesValues = controlPropertyMetavalue.Value as List<ListItemData>;

            foreach (var value in entitiesValues)
            {
                if (value.Values.Count > 0)
                {
                    dynamic id = null;
                    dynamic businessKey = null;
                    // businessKey stays null unless an entity id is known, so Code falls back to
                    // the id.
                    id = this.GetIdAndValue(entityId, value, ref businessKey);

                    entityValues.Add(JObject.FromObject(new
                    {
                        Id = id,
                        Value = value.Values[0],
                        Code = businessKey ?? id,
                    }));
                }
            }
        }

        /// <summary>
        /// With an entity id, the item's numeric id is converted to the instance guid and a
        /// business key is looked up. Without one, the raw item id is returned unchanged.
        /// </summary>
        private dynamic GetIdAndValue(Guid? entityId, ListItemData value, ref dynamic businessKeyValue)
        {
            dynamic id;
            if (entityId.HasValue)
            {
                id = this._entityManagerUtil.GetGuidById(entityId.Value, Convert.ToInt64(value.Id));
                businessKeyValue = this.GetId(entityId.Value, value.Id);
            }
            else
            {
                id = value.Id;
            }

            return id;
        }

        /// <summary>
        /// A positive process id gives an initial process scope; zero or the -1 default gives a
        /// metadata scope for the context entity, obtained through the service locator instead of
        /// the injected scope manager.
        /// </summary>
        private IXPathable GetScope(Guid contextEntityId, int idProcess)
        {
            if (idProcess > 0)
            {
                return this._scopeManager.createIntitialProcessScope(idProcess, 0L, 0);
            }
            else
            {
                return ServiceLocator.GlobalLazyComponentForLegacyCode<IScopeManager>.Service.createMetadataScope(contextEntityId);
            }
        }

        /// <summary>
        /// A business key is returned only when the entity has exactly one key attribute; with none
        /// or several, null is returned and Code then equals Id.
        /// </summary>
        private dynamic GetId(Guid entityId, dynamic id)
        {
            var bizKeyNames = this._entityManagerUtil.GetBizKeyAttributesNames(entityId);

            if (bizKeyNames.Count == 1)
            {
                object attribValue = this._entityManagerUtil.GetAttribValue(entityId, bizKeyNames[0], Convert.ToInt64(id));
                return attribValue.ToString();
            }

            return null;
        }

        /// <summary>
        /// The metadata id always comes from the form's Entity definition. Example: context "order"
        /// and xpath "customer" give Xpath "order.customer", with Name set to that path's
        /// related-entity display name.
        /// </summary>
        private JObject GetRelatedEntityJson(ContainerControl form, RenderControl render, string contextXPath, string xpath)
        {
            var newContextXPath = string.IsNullOrEmpty(contextXPath) ? xpath : contextXPath + "." + xpath;
            var metaId = Guid.Parse(form.XmlDefinition.Entity);

            var relatedEntityDisplayAttrib = this._entityManagerUtil.GetRelatedEntityDisplayName(metaId, newContextXPath);

            if (!string.IsNullOrEmpty(relatedEntityDisplayAttrib))
            {
                return JObject.FromObject(new
                {
                    Id = render.GuidRender,
                    Name = relatedEntityDisplayAttrib,
                    Xpath = newContextXPath,
                });
            }

            return null;
        }
    }
}
