// Stand-in for the missing product library Prirenor.Interfaces.Templates.Model: entity templates (the
// xpaths shown for an entity or a process entity).
using System;
using System.Collections.Generic;

namespace Prirenor.Interfaces.Templates.Model
{
    /// <summary>One xpath of a template.</summary>
    public partial class TemplateXPath
    {
    }

    /// <summary>A template of a process entity: its xpaths.</summary>
    public partial class ProcessEntityTemplateXPath
    {
    }

}

namespace Prirenor.Interfaces.Templates.Model
{
    using Prirenor.DA.Defs;

    /// <summary>What an xpath of a template shows.</summary>
    public enum EElementType
    {
        /// <summary>A plain value of an attribute.</summary>
        Attribute,
        /// <summary>A date (shown as a date).</summary>
        Text,
        Combo,
        Link,
        Image,
        File,
        /// <summary>A relation to another entity (an attribute or a fact): shown as a link.</summary>
        Relation = Link,
        FactRelation
    }

    public partial class TemplateXPath
    {
        public string XPath { get; set; }

        /// <summary>The display name (empty: the xpath is shown).</summary>
        public string Name { get; set; }

        public EElementType ElementType { get; set; }

        public EDataType AttribType { get; set; }
    }

    public partial class ProcessEntityTemplateXPath
    {
        public Guid EntityGuid { get; set; }

        public List<TemplateXPath> TemplateXPaths { get; set; } = new List<TemplateXPath>();

        /// <summary>True when the entity has no template of its own and its attributes are shown.</summary>
        public bool IsDefaultTemplate { get; set; } = true;
    }
}
