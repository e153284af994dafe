// Stand-in for the missing product library Prirenor.MD.Services.Rendering: the render definitions of the
// form controls and layouts (stubs/seed.json "renderDefinitions", each a JSON object with a "type"),
// the layouts and the render-test form built from them.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.MD.BusinessEntities.Rendering;

namespace Prirenor.MD.Services.Rendering
{
    public partial interface IRenderingFacade
    {
        List<RenderDefinition> GetAllRenderDefinition();

        /// <summary>The layout definitions (type "layout"), as a JSON array.</summary>
        string GetLayouts();

        /// <summary>A test form holding one control of each definition, as JSON.</summary>
        string GetRenderTestDefinition();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class RenderingFacade : IRenderingFacade
    {
        public List<RenderDefinition> GetAllRenderDefinition()
        {
            return Stubs.SeedData.Array("renderDefinitions").OfType<JObject>().Select(d => new RenderDefinition
            {
                Name = (string)d["name"] ?? (string)d["type"],
                Definition = d.ToString(Formatting.None)
            }).ToList();
        }

        public string GetLayouts()
        {
            return new JArray(Stubs.SeedData.Array("renderDefinitions").OfType<JObject>()
                .Where(d => (string)d["type"] == "layout")).ToString(Formatting.None);
        }

        public string GetRenderTestDefinition()
        {
            var elements = new JArray(GetAllRenderDefinition().Select((d, i) =>
            {
                var definition = JObject.Parse(d.Definition);
                return new JObject
                {
                    ["id"] = "control" + (i + 1),
                    ["type"] = definition["type"],
                    ["displayName"] = definition["displayName"] ?? definition["name"] ?? definition["type"],
                    ["properties"] = definition["properties"] ?? new JObject()
                };
            }));
            return new JObject
            {
                ["form"] = new JObject
                {
                    ["id"] = "renderTest",
                    ["displayName"] = "Render test",
                    ["elements"] = elements
                }
            }.ToString(Formatting.None);
        }
    }
}
