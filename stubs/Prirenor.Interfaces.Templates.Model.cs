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

    /// <summary>A template of an entity.</summary>
    public partial class EntityTemplateData
    {
    }
}
