// Stand-in for the missing product library PrireNor.Render.JQuery.Model.ActionProcessors: the storers
// that write posted form values into a scope.
using System;

namespace PrireNor.Render.JQuery.Model.ActionProcessors
{
    /// <summary>Writes a value at its xpath.</summary>
    public partial class XPathValueDataStorer
    {
    }

    /// <summary>Writes an entity's disabled flag.</summary>
    public partial class EntityDisabledDataStorer
    {
    }
}
