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

namespace PrireNor.Render.JQuery.Model.ActionProcessors
{
    using PrireNor.PAL;
    using PrireNor.Render.JQuery.Model.Data;

    public partial class XPathValueDataStorer
    {
        /// <summary>Writes the value at its xpath of the scope.</summary>
        public void SaveData(IXPathable scope, ValueTO value)
        {
            scope.setXPath(value.Xpath, value.Value);
        }
    }

    public partial class EntityDisabledDataStorer
    {
        /// <summary>Writes the instance's disabled flag (the "dsbl" xpath) into the scope.</summary>
        public void SaveData(IXPathable scope, DisabledEntityTO value)
        {
            var disabled = value.Value is bool b ? b : value.Value != null && (value.Value.ToString() == "1" || string.Equals(value.Value.ToString(), "true", StringComparison.OrdinalIgnoreCase));
            scope.setXPath("dsbl", disabled);
        }
    }
}
