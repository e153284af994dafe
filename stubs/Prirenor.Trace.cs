// Stand-in for the missing product library Prirenor.Trace: the trace configuration manager. The tree lists
// the seed data's processes and entities, each with its trace level; saving replaces the tree (kept in
// memory) after checking its levels.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Prirenor.Injection.Attributes;
using Prirenor.Trace.Model;

namespace Prirenor.Trace
{
    public partial interface ITraceConfigurationManager
    {
        TreeTrace GetTraceConfiguration();

        /// <summary>Replaces the tree with the one given as JSON; throws when it is not a valid tree.</summary>
        void SaveTraceConfiguration(string tree);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class TraceConfigurationManager : ITraceConfigurationManager
    {
        public static readonly string[] Levels = { "None", "Error", "Warning", "Information", "Verbose" };

        private readonly object _lock = new object();
        private string _saved;

        private static TreeTrace DefaultTree()
        {
            return new TreeTrace
            {
                Nodes = new List<TraceNode>
                {
                    new TraceNode
                    {
                        Id = "Processes",
                        Name = "Processes",
                        Children = Stubs.SeedData.Array("processes").Select(p => new TraceNode { Id = (string)p["guid"], Name = (string)p["name"] }).ToList()
                    },
                    new TraceNode
                    {
                        Id = "Entities",
                        Name = "Entities",
                        Children = Stubs.SeedData.Array("entities").Select(e => new TraceNode { Id = (string)e["guid"], Name = (string)e["name"] }).ToList()
                    }
                }
            };
        }

        public TreeTrace GetTraceConfiguration()
        {
            lock (_lock)
            {
                return _saved == null ? DefaultTree() : JsonConvert.DeserializeObject<TreeTrace>(_saved);
            }
        }

        public void SaveTraceConfiguration(string tree)
        {
            var parsed = JsonConvert.DeserializeObject<TreeTrace>(tree ?? string.Empty);
            if (parsed?.Nodes == null)
            {
                throw new ArgumentException("The trace configuration has no nodes.");
            }
            Check(parsed.Nodes);
            lock (_lock)
            {
                _saved = JsonConvert.SerializeObject(parsed);
            }
        }

        private static void Check(IEnumerable<TraceNode> nodes)
        {
            foreach (var node in nodes)
            {
                if (node == null || string.IsNullOrEmpty(node.Id))
                {
                    throw new ArgumentException("A trace node has no id.");
                }
                if (!Levels.Contains(node.Level ?? "None", StringComparer.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Unknown trace level '" + node.Level + "'.");
                }
                Check(node.Children ?? new List<TraceNode>());
            }
        }
    }
}
