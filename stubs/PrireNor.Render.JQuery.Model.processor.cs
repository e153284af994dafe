// Stand-in for the missing product library PrireNor.Render.JQuery.Model.processor: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.Render.JQuery.Model.processor
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

namespace PrireNor.Render.JQuery.Model.processor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrireNor.EntityManager;
    using PrireNor.PAL;
    using PrireNor.Render.JQuery.Metadata;
    using PrireNor.Render.JQuery.Model.Controls;

    /// <summary>Computes the values of control properties in a scope.</summary>
    public partial class RenderProcessor
    {
        private readonly IXPathable _scope;

        public RenderProcessor(IXPathable scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Computes a property's value: for a control on a relation attribute, the rows of the related entity
        /// (List&lt;ListItemData&gt;: the surrogate key and the display attribute's value).
        /// </summary>
        public void ProcessPropertyValue(ControlProperty property, string prefix, string contextXPath)
        {
            var scope = _scope as Scope ?? throw new InvalidOperationException("The scope has no entity");
            var entity = CEntityManager.GetEntity(scope.EntityGuid);
            var xpath = property.Owner?.GetControlProperty("dataxpath")?.Definition ?? property.Owner?.GetControlProperty("xpath")?.Definition;
            if (!string.IsNullOrEmpty(contextXPath) && !string.IsNullOrEmpty(xpath))
            {
                xpath = contextXPath + "." + xpath;
            }

            var related = entity.TryGetEMAttXPath(xpath, out var attribute) ? attribute.RelatedEntity : null;
            if (related == null)
            {
                property.Value = new List<ListItemData>();
                return;
            }

            var display = related.DisplayAttrib?.Name;
            property.Value = (Stubs.EntityData.Rows(related.GuidEnt.ToString()) ?? new List<Newtonsoft.Json.Linq.JObject>())
                .Select(r => new ListItemData
                {
                    Id = (string)r["surrogateKey"],
                    Values = new List<object> { display == null ? (string)r["surrogateKey"] : (object)(string)r[display] }
                })
                .ToList();
        }
    }
}
