// Stand-in for the missing product library Prirenor.Trace.Model: the trace configuration tree (a trace level
// for each traced object: processes, entities...).
using System.Collections.Generic;

namespace Prirenor.Trace.Model
{
    public partial class TraceNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>None, Error, Warning, Information or Verbose.</summary>
        public string Level { get; set; } = "None";

        public List<TraceNode> Children { get; set; } = new List<TraceNode>();
    }

    public partial class TreeTrace
    {
        public List<TraceNode> Nodes { get; set; } = new List<TraceNode>();
    }
}
