// Stand-in for the missing product library PrireNor.Render.JQuery.Model.Controls: the rendered form
// controls (a control, a container of controls, a control property) that form services read.
using System;
using System.Collections.Generic;

namespace PrireNor.Render.JQuery.Model.Controls
{
    /// <summary>A form control.</summary>
    public partial class BasicControl
    {
    }

    /// <summary>A control that holds other controls (a form, a group, a grid).</summary>
    public partial class ContainerControl
    {
    }

    /// <summary>A named property of a control.</summary>
    public partial class ControlProperty
    {
    }

    /// <summary>A control as rendered for one scope.</summary>
    public partial class RenderControl
    {
    }
}

namespace PrireNor.Render.JQuery.Model.Controls
{
    using System.Linq;
    using Prirenor.BusinessEntities.Forms;
    using PrireNor.Defs.Validations.Runtime;

    /// <summary>The kinds (and names) of control properties.</summary>
    public enum MetadataPropertyType
    {
        String,
        SerializedObject,
        Reference,
        Metavalue,
        Expression,
        Rule,
        Relationship,
        DataXPath,
        Xpath,
        xpath
    }

    /// <summary>The definition a control was built from: the entity it edits and its JSON meta value.</summary>
    public partial class ControlXmlDefinition
    {
        /// <summary>The guid of the entity the control edits (as text), or null.</summary>
        public string Entity { get; set; }

        /// <summary>The control's JSON definition.</summary>
        public string MetaValue { get; set; } = "{}";
    }

    public partial class BasicControl
    {
        public List<ControlProperty> Properties { get; set; } = new List<ControlProperty>();

        public ControlXmlDefinition XmlDefinition { get; set; } = new ControlXmlDefinition();
    }

    public partial class RenderControl : BasicControl
    {
        public string GuidRender { get; set; } = Guid.NewGuid().ToString();

        public RenderType RenderType { get; set; }

        /// <summary>The property with that name, or null.</summary>
        public ControlProperty GetControlProperty(string name)
        {
            return Properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public partial class ContainerControl : RenderControl
    {
        public ContainerControl()
        {
        }

        public ContainerControl(ContainerControl parent, RenderType renderType, ControlXmlDefinition definition)
        {
            Parent = parent;
            RenderType = renderType;
            XmlDefinition = definition ?? new ControlXmlDefinition();
        }

        public ContainerControl Parent { get; set; }

        public List<BasicControl> ChildControls { get; set; } = new List<BasicControl>();

        public List<RuntimeValidation> Validations { get; set; } = new List<RuntimeValidation>();
    }

    public partial class ControlProperty
    {
        public ControlProperty()
        {
        }

        public ControlProperty(RenderControl owner, string name, MetadataPropertyType type, object value)
        {
            Owner = owner;
            Name = name;
            Type = type;
            Value = value;
            Definition = value as string;
        }

        public RenderControl Owner { get; set; }

        public string Name { get; set; }

        /// <summary>The property's text definition.</summary>
        public string Definition { get; set; }

        public MetadataPropertyType Type { get; set; }

        /// <summary>The property's computed value.</summary>
        public object Value { get; set; }
    }
}
