/*
 * Turns form metadata into flat JSON parameter descriptions for a REST layer, and offers helpers
 * to walk forms and check requested fields. GetFormData calls GetOrGenerateForm, which loads a
 * form scoped to an entity or loads one by its guid. A failed guid load comes back as a
 * placeholder whose error message GetParameters returns as a one-item array. Otherwise
 * BrowseElements walks the control tree, building XPath context as it goes. For each editable
 * leaf, ToParameter emits id, name, xpath and type, plus optional required and searchType entries;
 * grids nest their columns. BrowseFormElements is a separate callback-driven walk, and
 * GetFormGuidByParent caches the first form found for a parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using PrireNor.Defs.AppDomains.Interfaces;
using PrireNor.Render.JQuery.Metadata;
using PrireNor.Render.JQuery.Model.Controls;
using PrireNor.Util.Attributes;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Forms;
using Prirenor.Metadata;
using Newtonsoft.Json.Linq;
using PrireNor.Defs.Validations;
using PrireNor.Defs.Validations.Runtime;
using Prirenor.Metadata.Cache;
using System.Web;
using PrireNor.Render.JQuery.Model.Request.Context.ScopeContext;
using PrireNor.Web.Interfaces.Render;
using PrireNor.EntityManager;
using PrireNor.Defs.Entities;
using Prirenor.DA.Defs;
using Prirenor.BusinessEntities.Forms;
using Prirenor.BusinessEntities.Query;
using Prirenor.Metadata.Process.AdHoc;
using Prirenor.Injection.Attributes;

namespace PrivaTo.Rest.oData.Utils
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Instance)]
    internal class FormServices : IFormServices
    {
        readonly IResourceCatalog _resourceCatalog;
        private PrireNor.Web.Interfaces.PAL.IBACEntityManagerUtilServices _BACEntityManagerUtilServices;
        private readonly IMetadataManager _metadataManager;
        private readonly ICacheManager _cacheManager;
        /// <summary>
        /// Key that tags a form-load failure inside a placeholder form's validations, so that
        /// ValidateIfFormHasErrorsParameters can find the message again.
        /// </summary>
        private const string VALIDATION_FORM_EXCEPTION = "validationFormException";

        public FormServices(IResourceCatalog resourceCatalog, PrireNor.Web.Interfaces.PAL.IBACEntityManagerUtilServices BACEntityManagerUtilServices, IMetadataManager metadataManager, ICacheManager cacheManager)
        {
            _resourceCatalog = resourceCatalog;
            _BACEntityManagerUtilServices = BACEntityManagerUtilServices;
            _metadataManager = metadataManager;
            _cacheManager = cacheManager;
        }

        /// <summary>
        /// Checks the "ADHOCTASK" cache first, keyed "parent_" plus the parent guid. On a miss it
        /// takes the first form the metadata manager returns and caches it. Returns Guid.Empty when
        /// no form exists or the form has no Id. A parent with no forms is not cached, so every
        /// later call for it queries the metadata manager again.
        /// </summary>
        public Guid GetFormGuidByParent(Guid parentId)
        {
            var formGuid = Guid.Empty;
            var form = _cacheManager.GetData<Form>("ADHOCTASK", "parent_" + parentId);

            if (form is null)
            {
                var forms = _metadataManager.GetByParentId<Form>(parentId);
                if (forms != null && forms.Count > 0)
                {
                    form = forms[0];
                    _cacheManager.Add("ADHOCTASK", "parent_" + parentId, form);
                }
            }

            if (form != null)
            {
                if (form.Id.HasValue) formGuid = form.Id.Value;
            }

            return formGuid;
        }

        public JArray GetFormData(Guid formGuid, bool displayCollections = true, Guid? guidEntity = null)
        {
            return GetParameters(formGuid, displayCollections, guidEntity);
        }

        /// <summary>
        /// A "typeSearch" property wins over "rangeQuery", and "Approx" is returned when neither
        /// exists. The explicit cast to BasicControl throws InvalidCastException if render is not
        /// one.
        /// </summary>
        public string GetSearchTypeForQueryForms(RenderControl render)
        {
            ControlProperty property = ((BasicControl)render).Properties.FirstOrDefault((ControlProperty p) => p.Name == "typeSearch");
            if (property != null)
            {
                return property.Definition;
            }

            property = ((BasicControl)render).Properties.FirstOrDefault((ControlProperty p) => p.Name == "rangeQuery");
            if (property != null)
            {
                return property.Definition;
            }


            return "Approx";
        }

        /// <summary>
        /// Walks controls depth-first and hands work to callbacks. A leaf with more than one
        /// property goes to applyFinalAction, and a grid goes to joinGridAction without being
        /// descended. Nested forms that carry a "nestedForm" definition extend the XPath context;
        /// every other container is entered with the context unchanged. The same parameters array
        /// is shared by all levels of the recursion.
        /// </summary>
        public void BrowseFormElements(List<BasicControl> form, string contextXPath, object[] parameters, Func<object[], BasicControl, string, Guid?, bool> applyFinalAction, Action<object[], ContainerControl, BasicControl> joinGridAction, Guid? entityGuid = null)
        {
            foreach (var childControl in form)
            {
                ContainerControl container = childControl as ContainerControl;

                if (container is null)
                {
                    if (childControl.Properties.Count > 1)
                    {
                        //Apply final action
                        if (applyFinalAction(parameters, childControl, contextXPath, entityGuid)) continue;
                    }
                }
                else if (container.RenderType == RenderType.Grid)
                {
                    //Grid

                    if (joinGridAction != null)
                    {
                        // Concat builds a new array with contextXPath as its last element, so the
                        // caller's array keeps its length.
                        joinGridAction(parameters.Concat(new object[] { contextXPath }).ToArray(),
                                container, childControl);
                    }
                }
                else if (container.RenderType == RenderType.NestedForm)
                {
                    if (container.Properties.Any(p => p.Definition == "nestedForm"))
                    {
                        // The container's MetaValue is parsed as JSON, and its "xpath" member
                        // supplies the nested form's path relative to the current context.
                        var definition = JObject.Parse(container.XmlDefinition.MetaValue);
                        var nestedFormXPath = definition["xpath"].ToString();
                        var xpath = GetContextWithNestedXPath(contextXPath, nestedFormXPath);

                        // When the array has exactly five items, slot 4 carries the current XPath
                        // for the callbacks. It is restored after the recursion so that later
                        // siblings see the parent context again.
                        if (parameters.Length == 5) parameters[4] = xpath;
                        BrowseFormElements(container.ChildControls, xpath, parameters, applyFinalAction, joinGridAction, entityGuid);
                        if (parameters.Length == 5) parameters[4] = contextXPath;
                    }
                    else
                    {
                        BrowseFormElements(container.ChildControls, contextXPath, parameters, applyFinalAction, joinGridAction, entityGuid);
                    }
                }
                else
                {
                    BrowseFormElements(container.ChildControls, contextXPath, parameters, applyFinalAction, joinGridAction, entityGuid);
                }
            }
        }

        /// <summary>
        /// Joins two paths with a dot and trims one stray dot at either end. For example, "" and
        /// "address" give ".address", which becomes "address"; "order" and "" give "order.", which
        /// becomes "order". Only the first matching end is trimmed, and "" with "" gives ".", which
        /// becomes "".
        /// </summary>
        private string GetContextWithNestedXPath(string contextXPath, string nestedFormXPath)
        {
            var xpath = contextXPath + "." + nestedFormXPath;
            if (xpath.EndsWith(".")) return xpath.Remove(xpath.Length - 1);
            if (xpath.StartsWith(".")) return xpath.Remove(0, 1);

            return xpath;
        }

        /// <summary>
        /// Builds one message covering both lists and throws HttpException with status 400 when
        /// either list is non-empty. For example, forbidden ["a"] and required ["b","c"] give
        /// "Field 'a' is not available for edition. Fields 'b, c' are required." The method returns
        /// normally when both lists are empty.
        /// </summary>
        public void ValidateRequiredAndForbiddenFields(List<string> forbiddenXpaths, List<string> requiredXPaths)
        {
            var messageError = string.Empty;

            if (forbiddenXpaths.Count > 0)
            {
                if (forbiddenXpaths.Count == 1)
                    messageError = messageError + "Field '" + string.Join(", ", forbiddenXpaths) + "' is not available for edition. ";
                else
                    messageError = messageError + "Fields '" + string.Join(", ", forbiddenXpaths) + "' are not available for edition. ";
            }

            if (requiredXPaths.Count > 0)
            {
                if (requiredXPaths.Count == 1)
                    messageError = messageError + "Field '" + string.Join(", ", requiredXPaths) + "' is required.";
                else
                    messageError = messageError + "Fields '" + string.Join(", ", requiredXPaths) + "' are required.";
            }

            if (forbiddenXpaths.Count > 0 || requiredXPaths.Count > 0)
                throw new HttpException(((int)HttpStatusCode.BadRequest), messageError);
        }

        /// <summary>
        /// The checks run in order and the first failure returns false with xpath left empty. A
        /// control is rejected when editable is "false", when visible is "false", when it has no
        /// "dataxpath" property (the lowercased enum name), or when its type is "actionLauncher".
        /// Only the literal string "false" disables a control; a missing property counts as
        /// allowed.
        /// </summary>
        public bool GetEditableRenderXPath(BasicControl render, out string xpath)
        {
            xpath = string.Empty;

            //Editable check
            ControlProperty editableProp = render.Properties.FirstOrDefault((ControlProperty p) => p.Name == "editable");
            if (editableProp != null && editableProp.Definition == "false") return false;

            //Visible check
            ControlProperty visibleProp = render.Properties.FirstOrDefault((ControlProperty p) => p.Name == "visible");
            if (visibleProp != null && visibleProp.Definition == "false") return false;

            //Dataxpath check
            ControlProperty dataXpathProp = render.Properties.FirstOrDefault((ControlProperty p) => p.Name == MetadataPropertyType.DataXPath.ToString().ToLower());
            if (dataXpathProp is null) return false;

            //ActionLauncher Check
            if (render.Properties.Any((ControlProperty p) => p.Name == "type" && p.Definition == "actionLauncher")) return false;

            xpath = dataXpathProp.Definition;

            return true;
        }

        /// <summary>
        /// With an entity guid, the form is built through an entity strategy in the entity's scope.
        /// Without one but with a non-empty form guid, it is loaded by guid. Null is returned when
        /// both are missing. Exceptions raised in the entity branch propagate to the caller; only
        /// the guid branch catches them.
        /// </summary>
        public ContainerControl GetOrGenerateForm(Guid guidForm, Guid? guidEntity)
        {
            MetadataService service = null;
            ContainerControl form = null;


            if (guidEntity.HasValue)
            {
                var context = new EntityScopeContext
                {
                    IdEntity = _BACEntityManagerUtilServices.GetEntityID(guidEntity.Value),
                    GuidEntity = guidEntity.Value

                };

                // The adhoc flag selects the strategy's two mutually exclusive boolean options and
                // also becomes part of the page key.
                var isAdhoc = _BACEntityManagerUtilServices.GetEntityType(guidEntity.Value) == Prirenor.Interfaces.Entities.EntityType.Adhoc;

                service = new MetadataService(new MetadataStrategyEntityForm(
                    guidForm, context, isAdhoc, !isAdhoc, false));

                // The key combines the entity guid, the form guid and both flags, using
                // bool.ToString(). For a non-adhoc entity this gives "<entity>-<form>-True-False",
                // so adhoc and regular renderings of the same pair are kept apart.
                var pageGuid =
                    (context.GuidEntity + "-" + guidForm
                    + "-" + (!isAdhoc) + "-" + isAdhoc);

                form = service.GetForm("RAE", pageGuid, false);
            }
            else if (guidForm != Guid.Empty)
            {
                try
                {
                    service = new MetadataService();
                    form = service.GetFormByGuid(guidForm.ToString());
                }
                catch (Exception exception)
                {
                    // Instead of rethrowing, the exception text is stored as a runtime validation
                    // under VALIDATION_FORM_EXCEPTION. GetParameters then turns it into an
                    // {"error": message} item.
                    form = new ContainerControl(null, RenderType.NotSupported, null);

                    MessagesDictionary messages = new MessagesDictionary();
                    messages.Add(VALIDATION_FORM_EXCEPTION, exception.Message);
                    form.Validations.Add(new RuntimeValidation { Messages = messages });
                    return form;
                }
            }

            return form;
        }

        //Gets the list of parameters with their metadata 
        private JArray GetParameters(Guid guidForm, bool displayCollections, Guid? guidEntity = null)
        {

            // A form carrying the load-failure marker short-circuits to the error array before any
            // parsing.
            var form = GetOrGenerateForm(guidForm, guidEntity);

            if (ValidateIfFormHasErrorsParameters(form, out JArray parameters))
                return parameters;

            if (form != null)
            {
                // A form counts as a query form when any property's Definition, not its Name,
                // equals "queryForm". This switches on searchType output for every parameter.
                bool isQueryForm = form.Properties.FirstOrDefault(p => p.Definition == "queryForm") != null;
                return FillFormData(form, isQueryForm, displayCollections, guidEntity);
            }

            return new JArray();
        }

        /// <summary>
        /// Returns true with a one-element array holding an "error" object when any validation
        /// carries the load-failure key. In all other cases, including a null form, it returns
        /// false with an empty array.
        /// </summary>
        private bool ValidateIfFormHasErrorsParameters(ContainerControl form, out JArray parameters)
        {
            if (form != null && form.Validations.Count > 0 &&
                form.Validations.Any(runTimeValidations => runTimeValidations.Messages.Any(error => error.Key == VALIDATION_FORM_EXCEPTION)))
            {
                // This takes one entry per validation, the first message that has the marker key;
                // the value reported comes from the first entry of that sequence.
                var errors = form.Validations.Select(x => x.Messages.FirstOrDefault(message => message.Key == VALIDATION_FORM_EXCEPTION));

                JArray Errorparameters = new JArray
                {
                    new JObject { { "error", errors.ToList().FirstOrDefault().Value } }
                };

                {
                    parameters = Errorparameters;
                    return true;
                }

            }

            {
                parameters = new JArray();
                return false;
            }

        }

        #region Parameters

        //Build Parameter
        private JArray FillFormData(ContainerControl form, bool isQueryForm, bool displayCollections, Guid? guidEntity = null)
        {
            var parameters = new JArray();


            if (form != null)
            {
                // The walk starts with an empty context and full XPaths shown; only grid columns
                // later switch to relative paths.
                BrowseElements(form, parameters, form.ChildControls, string.Empty, true, isQueryForm, guidEntity, displayCollections);
            }


            return parameters;
        }

        /// <summary>
        /// Combines the context and the control's xpath into fullXPath, which is used for name and
        /// type lookup. The displayed xpath is either the full path or the relative one. For
        /// example, a grid column "amount" under context "order.lines" has fullXPath
        /// "order.lines.amount" but displays "amount", because columns are walked with
        /// showfullXPath false.
        /// </summary>
        private JToken ToParameter(ContainerControl form, RenderControl render, string contextXPath,
            string xpath, bool showfullXPath, bool isQueryForm, Guid? contextEntityGuid)
        {

            var fullXPath = string.Format(contextXPath.IsNullOrEmpty() ? xpath : contextXPath + "." + xpath);
            var displayXPath = showfullXPath ? fullXPath : xpath;

            // Runs before the object is built so that both the displayed xpath and the lookup path
            // may collapse to "dsbl".
            RebuildXPathForDisabled(contextEntityGuid, ref displayXPath, ref fullXPath);

            var param = JObject.FromObject(new
            {
                id = render.GuidRender.ToString(),
                name = GetParamName(form, render, fullXPath, contextEntityGuid),
                xpath = displayXPath,
                type = GetParamType(form, render, fullXPath, contextEntityGuid)
            });

            // Only the presence of a "required" property matters; its value is not read.
            if (render.GetControlProperty("required") != null) param.Add("required", true);

            if (isQueryForm)
            {
                // XPaths starting with "@" get searchType "none". All others use the control's
                // typeSearch or rangeQuery definition, or "Approx".
                var searchType = !displayXPath.StartsWith("@") ? this.GetSearchTypeForQueryForms(render) : "none";
                param.Add("searchType", searchType);
            }
            return param;
        }



        /// <summary>
        /// Collapses the entity-specific disabled flag into a plain "dsbl" when both paths equal
        /// "dsbl" followed by the entity name. For an entity named Invoice, "dsblInvoice" becomes
        /// "dsbl", which GetParamType reports as "Boolean". Nothing changes without a context
        /// entity or when the paths differ, for example when a context prefix is present.
        /// </summary>
        private void RebuildXPathForDisabled(Guid? contextEntityGuid, ref string displayXPath, ref string fullXPath)
        {
            if (displayXPath.StartsWith("dsbl") && contextEntityGuid.HasValue)
            {
                var entity = PrireNor.EntityManager.CEntityManager.GetEntity(contextEntityGuid.Value);

                if (displayXPath.Equals("dsbl" + entity.Name) && fullXPath.Equals("dsbl" + entity.Name))
                    displayXPath = fullXPath = "dsbl";
            }
        }

        /// <summary>
        /// Used for forms with no entity. It maps the "type" definition by case-insensitive suffix,
        /// and the first match wins: "queryDate" gives ADate and "textGrid" gives "Collection". An
        /// unmatched definition is returned as it stands, and a missing type property gives
        /// "Entity".
        /// </summary>
        private string GetTypeFromAdhocForm(RenderControl render, string xpath, Guid contextEntityGuid)
        {
            var xpathProp = render.Properties.FirstOrDefault((ControlProperty p) => p.Name == "type");

            if (xpathProp != null)
            {
                if (xpathProp.Definition.ToLower().EndsWith("date")) return EDataType.ADate.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("money")) return EDataType.Currency.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("text")) return EDataType.Text.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("number")) return EDataType.Int.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("boolean")) return EDataType.Boolean.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("grid")) return "Collection";
                if (xpathProp.Definition.ToLower().EndsWith("combo") || xpathProp.Definition.ToLower().EndsWith("search")) return "Entity";
                return xpathProp.Definition;
            }
            return "Entity";
        }

        /// <summary>
        /// Suffix mapping similar to GetTypeFromAdhocForm, except that "upload" matches anywhere
        /// and "image" is added. "text" and "number" are not mapped here. Those and any other
        /// unmatched type fall through to resolving the xpath as an attribute of the entity, whose
        /// kind decides the result. Without a type property, or when no attribute is found, the
        /// result is "Entity".
        /// </summary>
        private string GetControlType(RenderControl render, string xpath, Guid contextEntityGuid)
        {
            var xpathProp = render.Properties.FirstOrDefault((ControlProperty p) => p.Name == "type");

            if (xpathProp != null)
            {
                if (xpathProp.Definition.ToLower().EndsWith("date")) return EDataType.ADate.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("money")) return EDataType.Currency.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("boolean")) return EDataType.Boolean.ToString();
                if (xpathProp.Definition.ToLower().Contains("upload")) return "Upload";
                if (xpathProp.Definition.ToLower().EndsWith("image")) return EDataType.Image.ToString();
                if (xpathProp.Definition.ToLower().EndsWith("grid")) return "Collection";
                if (xpathProp.Definition.ToLower().EndsWith("combo") || xpathProp.Definition.ToLower().EndsWith("search")) return "Entity";

                if (PrireNor.PAL.Util.BACEntityManagerUtil.TryGetEMAttXPath(PrireNor.EntityManager.CEntityManager.GetEntity(contextEntityGuid), xpath, out CAttribute attribute))
                {
                    return GetRenderTypeForEntityRender(attribute);
                }
            }
            return "Entity";
        }


        /// <summary>
        /// Exact matches only: queryDate gives DateTime, queryNumber gives Int, queryText gives
        /// VarChar, and any other definition gives "Entity". An empty string is returned when there
        /// is no type property.
        /// </summary>
        private string GetTypeFormMetadataXPath(RenderControl render)
        {
            var xpathProp = render.Properties.FirstOrDefault((ControlProperty p) => p.Name == "type");

            if (xpathProp != null)
            {
                switch (xpathProp.Definition)
                {
                    case "queryDate": return "DateTime";
                    case "queryNumber": return "Int";
                    case "queryText": return "VarChar";
                    default:
                        return "Entity";
                }
            }

            return string.Empty;
        }


        /// <summary>
        /// The order of checks decides the type: "dsbl" is Boolean, then a form with neither its
        /// own entity nor a context entity is treated as adhoc. Otherwise the context guid is
        /// preferred over the form's entity; ordinary paths are resolved against that entity, while
        /// "@" paths use the query-type mapping. Any exception, such as an entity string that does
        /// not parse as a guid, yields "Entity".
        /// </summary>
        private string GetParamType(ContainerControl form, RenderControl render, string xpath, Guid? contextEntityGuid)
        {
            try
            {
                if (xpath.Equals("dsbl")) return "Boolean";

                if (((BasicControl)form).XmlDefinition.Entity is null && contextEntityGuid is null)
                    return GetTypeFromAdhocForm(render, xpath, Guid.Empty);

                Guid entityGuid = contextEntityGuid ?? Guid.Parse(((BasicControl)form).XmlDefinition.Entity);

                if (!xpath.StartsWith("@"))
                {
                    return GetControlType(render, xpath, entityGuid);
                }

                return GetTypeFormMetadataXPath(render);
            }
            catch { return "Entity"; }

        }



        /// <summary>
        /// The name is taken from the first source that applies. An "associatedUser" control of
        /// type getUser keeps its xpath as the name. Next come a String or SerializedObject
        /// displayName, then a Reference displayName, both localized. After that it uses the entity
        /// attribute's display name or plain name, and finally the entity fact's. Any exception
        /// yields an empty string.
        /// </summary>
        private string GetParamName(ContainerControl form, RenderControl render, string xpath, Guid? contextEntityGuid)
        {
            try
            {
                if (xpath == "associatedUser")
                {
                    ControlProperty typeProp = render.Properties.FirstOrDefault((ControlProperty p) => p.Name == "type" && p.Definition == "getUser");
                    if (typeProp != null)
                    {
                        return xpath;
                    }
                }

                var displayNameProperty = render.Properties.FirstOrDefault((ControlProperty p)
                        => p.Name == "displayName"
                            && (p.Type == MetadataPropertyType.String || p.Type == MetadataPropertyType.SerializedObject));

                if (displayNameProperty != null)
                {
                    return GetLocalizedFormResult(displayNameProperty);
                }

                var referenceProperty = render.Properties.FirstOrDefault((ControlProperty p) =>
                    p.Name == "displayName"
                        && p.Type == MetadataPropertyType.Reference);

                if (referenceProperty != null)
                {
                    return GetLocalizedFormResult(referenceProperty);
                }

                // The entity is looked up before the "dsbl" check, so "Disabled" is returned only
                // when this lookup succeeds; otherwise the catch returns an empty string.
                var entity = PrireNor.EntityManager.CEntityManager.GetEntity(
                                contextEntityGuid ?? Guid.Parse(((BasicControl)form).XmlDefinition.Entity));

                if (xpath.Equals("dsbl"))  return "Disabled";

                var attribute = PrireNor.PAL.Util.BACEntityManagerUtil.GetEMAttXPath(entity, xpath);

                if (attribute != null)
                    return (attribute.DisplayName.IsNullOrEmpty()) ? attribute.Name : attribute.DisplayName;


                var fact = PrireNor.PAL.Util.BACEntityManagerUtil.GetEMFactXPath(entity, xpath);

                return (fact.DisplayName.IsNullOrEmpty()) ? fact.Name : fact.DisplayName;

            }
            catch { return string.Empty; }
        }


        /// <summary>
        /// Treats the property definition as a resource key. When the catalog returns an empty
        /// value, the raw definition itself is used as the display text.
        /// </summary>
        private string GetLocalizedFormResult(ControlProperty property)
        {
            var resourceResult = _resourceCatalog.GetResourceOrEmpty(property.Definition);
            if (string.IsNullOrEmpty(resourceResult))
            {
                resourceResult = property.Definition;
            }

            return resourceResult;
        }

        /// <summary>
        /// Appends parameter objects to the given array while tracking the XPath context. Leaves
        /// need more than one property, must not be history logs, and must pass
        /// GetEditableRenderXPath. Grids are emitted only when displayCollections is set. Nested
        /// forms and plain containers flatten into the same array, and showFullXPath is reset to
        /// true for them.
        /// </summary>
        private void BrowseElements(ContainerControl form, JArray parameters, List<BasicControl> childControls, string contextXPath,
           bool showFullXPath, bool isQueryForm, Guid? contextEntityGuid, bool displayCollections)
        {
            foreach (var childControl in childControls)
            {
                ContainerControl container = childControl as ContainerControl;
                if (container is null)
                {
                    // The cast to RenderControl throws if a non-container child is not a
                    // RenderControl.
                    if (childControl.Properties.Count > 1 && ((RenderControl)childControl).RenderType != RenderType.HistoryLog)
                    {
                        //Is Editable and exists in dataxpath
                        if (GetEditableRenderXPath(childControl, out string xpath))
                            parameters.Add(ToParameter(form, childControl as RenderControl, contextXPath, xpath, showFullXPath, isQueryForm, contextEntityGuid));
                    }
                }
                else if (container.RenderType == RenderType.Grid)
                {
                    //Grid

                    if (displayCollections)
                    {
                        // The grid's own dataxpath becomes the collection parameter's xpath and
                        // also the prefix for its columns.
                        var columnXPath = container.Properties.FirstOrDefault(p => p.Name == MetadataPropertyType.DataXPath.ToString().ToLower()).Definition;
                        JToken collection = ToParameter(form, childControl as RenderControl, contextXPath, columnXPath, showFullXPath, isQueryForm, contextEntityGuid);
                        var columns = new JArray();
                        ((JObject)collection).Add("columns", columns);
                        parameters.Add(collection);
                        BrowseElements(form, columns, container.ChildControls,
                            contextXPath.IsNullOrEmpty() ? columnXPath : string.Format(contextXPath + "." + columnXPath), false, isQueryForm, contextEntityGuid, displayCollections);
                    }
                }
                else if (container.RenderType == RenderType.NestedForm)
                {
                    if (container.Properties.Any(p => p.Definition == "nestedForm"))
                    {
                        var definition = JObject.Parse(container.XmlDefinition.MetaValue);
                        var nestedFormXPath = definition["xpath"].ToString();
                        // With an empty context the nested xpath is used alone; with an empty
                        // nested xpath the context is kept; otherwise the two are joined. For
                        // example, context "customer" and nested "address" give
                        // "customer.address".
                        var xpath = contextXPath.IsNullOrEmpty() ? definition["xpath"].ToString()
                                       : nestedFormXPath.IsNullOrEmpty() ? contextXPath : string.Format(contextXPath + "." + definition["xpath"].ToString());

                        BrowseElements(form, parameters, container.ChildControls, xpath, true, isQueryForm, contextEntityGuid, displayCollections);

                    }
                    else
                    {
                        BrowseElements(form, parameters, container.ChildControls, contextXPath, true,
                            isQueryForm, contextEntityGuid, displayCollections);
                    }
                }
                else
                {
                    BrowseElements(form, parameters, container.ChildControls, contextXPath, true, isQueryForm, contextEntityGuid, displayCollections);
                }
            }
        }

        /// <summary>
        /// An attribute with a related entity is "Entity" first, then a file upload is "Upload",
        /// then the Image and Letters display types. Anything else falls back to the name of the
        /// attribute's Type.
        /// </summary>
        private string GetRenderTypeForEntityRender(CAttribute attribute)
        {
            //Type
            if (attribute.RelatedEntity != null) return "Entity";
            if (attribute.AttributeType.IsFileUpload) return "Upload";
            if (attribute.DisplayType == RenderType.Image) return "Image";
            if (attribute.DisplayType == RenderType.Letters) return "Letter";

            return attribute.Type.ToString();
        }

        #endregion

    }
}
