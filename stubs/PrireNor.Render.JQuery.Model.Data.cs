// Stand-in for the missing product library PrireNor.Render.JQuery.Model.Data: the values posted by a
// rendered form (a value for an xpath, an entity's disabled flag).
using System;

namespace PrireNor.Render.JQuery.Model.Data
{
    /// <summary>A value for an xpath.</summary>
    public partial class ValueTO
    {
    }

    /// <summary>The disabled flag of a parameter-entity instance.</summary>
    public partial class DisabledEntityTO : ValueTO
    {
    }
}

namespace PrireNor.Render.JQuery.Model.Data
{
    public partial class ValueTO
    {
        public string Xpath { get; set; }

        public object Value { get; set; }
    }
}
