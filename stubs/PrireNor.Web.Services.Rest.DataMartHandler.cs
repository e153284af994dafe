// Stand-in for the missing product library PrireNor.Web.Services.Rest.DataMartHandler: a process's
// definition (its tasks and transitions) and the graphic information of its diagram, as JSON,
// computed from stubs/seed.json ("processes").
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.DataMartHandler
{
    public partial interface IDataMartHandlerFacade
    {
        string ProcessDefinition(int processId);

        string GetProcessGraphicInfo(int processId);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class DataMartHandlerFacade : IDataMartHandlerFacade
    {
        private const int ShapeWidth = 160;
        private const int ShapeHeight = 60;
        private const int Gap = 80;

        private static JObject Process(int processId)
        {
            var process = Stubs.SeedData.Array("processes").OfType<JObject>().FirstOrDefault(p => (int?)p["id"] == processId);
            if (process == null)
            {
                throw new ArgumentException("There is no process with id " + processId, nameof(processId));
            }
            return process;
        }

        public string ProcessDefinition(int processId)
        {
            var process = Process(processId);
            var tasks = (process["tasks"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            var definition = new JObject
            {
                ["processId"] = processId,
                ["guid"] = process["guid"],
                ["name"] = process["name"],
                ["displayName"] = process["displayName"],
                ["version"] = process["version"],
                ["idApplication"] = process["application"],
                ["tasks"] = new JArray(tasks.Select(t => new JObject
                {
                    ["idTask"] = t["id"],
                    ["name"] = t["name"],
                    ["displayName"] = t["displayName"],
                    ["role"] = t["role"],
                    ["isStart"] = !tasks.Any(other => (int?)other["next"] == (int?)t["id"]),
                    ["isEnd"] = t["next"] == null || t["next"].Type == JTokenType.Null
                })),
                ["transitions"] = new JArray(tasks.Where(t => t["next"] != null && t["next"].Type != JTokenType.Null)
                    .Select(t => new JObject { ["from"] = t["id"], ["to"] = t["next"] }))
            };
            return definition.ToString(Formatting.None);
        }

        /// <summary>The tasks laid out left to right in their order, with the connectors between them.</summary>
        public string GetProcessGraphicInfo(int processId)
        {
            var process = Process(processId);
            var tasks = (process["tasks"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            var shapes = new JArray();
            for (int i = 0; i < tasks.Count; i++)
            {
                shapes.Add(new JObject
                {
                    ["idTask"] = tasks[i]["id"],
                    ["name"] = tasks[i]["name"],
                    ["x"] = Gap + i * (ShapeWidth + Gap),
                    ["y"] = Gap,
                    ["width"] = ShapeWidth,
                    ["height"] = ShapeHeight
                });
            }
            var connectors = new JArray();
            foreach (var task in tasks.Where(t => t["next"] != null && t["next"].Type != JTokenType.Null))
            {
                int from = tasks.IndexOf(task);
                int to = tasks.FindIndex(t => (int?)t["id"] == (int?)task["next"]);
                if (to < 0) continue;
                connectors.Add(new JObject
                {
                    ["from"] = task["id"],
                    ["to"] = task["next"],
                    ["points"] = new JArray(
                        new JObject { ["x"] = Gap + from * (ShapeWidth + Gap) + ShapeWidth, ["y"] = Gap + ShapeHeight / 2 },
                        new JObject { ["x"] = Gap + to * (ShapeWidth + Gap), ["y"] = Gap + ShapeHeight / 2 })
                });
            }
            var info = new JObject
            {
                ["processId"] = processId,
                ["width"] = Gap + tasks.Count * (ShapeWidth + Gap),
                ["height"] = 2 * Gap + ShapeHeight,
                ["shapes"] = shapes,
                ["connectors"] = connectors
            };
            return info.ToString(Formatting.None);
        }
    }
}
