// Stand-in for the missing product library PrireNor.Render.JQuery.Metadata: metadata values of
// rendered controls (the items of a list control).
using System;

namespace PrireNor.Render.JQuery.Metadata
{
    /// <summary>One item of a list control: its id and text.</summary>
    public partial class ListItemData
    {
    }
}

namespace PrireNor.Render.JQuery.Metadata
{
    using System.Collections.Generic;

    public partial class ListItemData
    {
        public string Id { get; set; }

        public List<object> Values { get; set; } = new List<object>();
    }
}

namespace PrireNor.Render.JQuery.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using Prirenor.BusinessEntities.Forms;
    using PrireNor.EntityManager;
    using PrireNor.Render.JQuery.Model.Controls;
    using PrireNor.Render.JQuery.Model.Request.Context.ScopeContext;

    /// <summary>How a form is generated for an entity (the form, the entity, and the adhoc / standard flags).</summary>
    public partial class MetadataStrategyEntityForm
    {
        public MetadataStrategyEntityForm(Guid form, EntityScopeContext context, bool isAdhoc, bool isStandard, bool readOnly)
        {
            Form = form;
            Context = context;
            IsAdhoc = isAdhoc;
            IsStandard = isStandard;
            ReadOnly = readOnly;
        }

        public Guid Form { get; }
        public EntityScopeContext Context { get; }
        public bool IsAdhoc { get; }
        public bool IsStandard { get; }
        public bool ReadOnly { get; }
    }

    /// <summary>
    /// The forms of the seed data, generated from the entities: a task's form (its process entity's attributes), an
    /// entity's add and edit forms (its attributes) and a query form (seed "queryForms": the entity's "parameters").
    /// Each attribute is a control with the properties xpath, dataxpath, type, displayname, editable and visible (the seed
    /// data marks no field required).
    /// </summary>
    public partial class MetadataService
    {
        private readonly MetadataStrategyEntityForm _strategy;

        public MetadataService()
        {
        }

        public MetadataService(MetadataStrategyEntityForm strategy)
        {
            _strategy = strategy;
        }

        /// <summary>The form of the strategy, for its entity.</summary>
        public ContainerControl GetForm(string renderMode, string pageGuid, bool readOnly)
        {
            if (_strategy == null)
            {
                throw new InvalidOperationException("A form is generated from a strategy");
            }

            var entity = CEntityManager.GetEntity(_strategy.Context.GuidEntity);
            return Build(entity, entity.Attributes.Select(a => a.Name), false, readOnly || _strategy.ReadOnly);
        }

        /// <summary>The form with that guid; KeyNotFoundException when the seed data has none.</summary>
        public ContainerControl GetFormByGuid(string formGuid)
        {
            var guid = Guid.Parse(formGuid);
            foreach (var process in Stubs.ProcessEngine.Processes())
            {
                foreach (var task in process.Tasks)
                {
                    if (Stubs.ProcessEngineGuid.For("task-form", task.Id.ToString()) == guid)
                    {
                        // A task's form edits the case's row of the process entity: its xpaths start at the process's
                        // application entity, whose attribute named after the process entity leads to that row.
                        var entity = CEntityManager.GetEntity(process.EntityGuid);
                        return Build(entity, entity.Attributes.Select(a => a.Name), false, false, entity.Name + ".");
                    }
                }
            }

            foreach (var definition in Stubs.EntityData.Definitions())
            {
                var name = (string)definition["name"];
                if (Stubs.ProcessEngineGuid.For("entity-add-form", name) == guid || Stubs.ProcessEngineGuid.For("entity-edit-form", name) == guid)
                {
                    var entity = CEntityManager.GetEntity(name);
                    return Build(entity, entity.Attributes.Select(a => a.Name), false, false);
                }
            }

            var query = Stubs.SeedData.Array("queryForms").OfType<JObject>().FirstOrDefault(q => string.Equals((string)q["guid"], formGuid, StringComparison.OrdinalIgnoreCase));
            if (query != null)
            {
                var entity = CEntityManager.GetEntity((string)query["entity"]);
                var parameters = (query["parameters"] as JArray)?.Select(p => (string)p) ?? entity.Attributes.Select(a => a.Name);
                return Build(entity, parameters, true, false);
            }

            throw new KeyNotFoundException("The form " + formGuid + " does not exist");
        }

        private static ContainerControl Build(CEntity entity, IEnumerable<string> xpaths, bool queryForm, bool readOnly, string prefix = "")
        {
            var form = new ContainerControl(null, RenderType.Form, new ControlXmlDefinition { Entity = entity.GuidEnt.ToString(), MetaValue = new JObject { ["entity"] = entity.Name }.ToString() });
            if (queryForm)
            {
                form.Properties.Add(new ControlProperty(form, "type", MetadataPropertyType.String, "queryForm"));
            }

            foreach (var xpath in xpaths)
            {
                if (!entity.TryGetEMAttXPath(xpath, out var attribute))
                {
                    continue;
                }

                var control = new RenderControl
                {
                    GuidRender = Stubs.ProcessEngineGuid.For("render", entity.Name + "." + attribute.Name).ToString(),
                    RenderType = attribute.RelatedEntity != null ? RenderType.Combo : attribute.DisplayType,
                    XmlDefinition = new ControlXmlDefinition { Entity = entity.GuidEnt.ToString(), MetaValue = new JObject { ["xpath"] = attribute.Name }.ToString() }
                };
                control.Properties.Add(new ControlProperty(control, "xpath", MetadataPropertyType.Xpath, prefix + attribute.Name));
                control.Properties.Add(new ControlProperty(control, "dataxpath", MetadataPropertyType.DataXPath, prefix + attribute.Name));
                control.Properties.Add(new ControlProperty(control, "type", MetadataPropertyType.String, attribute.RelatedEntity != null ? "combo" : attribute.AttributeType.IsFileUpload ? "upload" : "text"));
                control.Properties.Add(new ControlProperty(control, "displayname", MetadataPropertyType.String, attribute.DisplayName));
                control.Properties.Add(new ControlProperty(control, "editable", MetadataPropertyType.String, readOnly ? "false" : "true"));
                control.Properties.Add(new ControlProperty(control, "visible", MetadataPropertyType.String, "true"));
                if (attribute.RelatedEntity != null)
                {
                    var display = attribute.RelatedEntity.DisplayAttrib?.Name ?? attribute.RelatedEntity.SurrogateKey;
                    control.Properties.Add(new ControlProperty(control, "data", MetadataPropertyType.Metavalue,
                        "search(xpath-metavalue(" + attribute.Name + ", 'relatedEntityName'), 'Id', '" + display + "')"));
                }

                form.ChildControls.Add(control);
            }

            return form;
        }
    }
}
