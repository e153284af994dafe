// Stand-in for the missing product library PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Model: the
// results of a database benchmark.
using System.Collections.Generic;

namespace PrireNor.Web.Services.Rest.SystemUtilitiesHandler.Model
{
    public partial class DatabaseBenchmarkTestResult
    {
        public string Name { get; set; }

        public int Iterations { get; set; }

        public double TotalMs { get; set; }

        public double AverageMs { get; set; }

        public double MinMs { get; set; }

        public double MaxMs { get; set; }

        public string Error { get; set; }
    }

    public partial class DatabaseBenchmarkDiagnosticsResult
    {
        public bool Success { get; set; }

        public double ElapsedMs { get; set; }

        public List<DatabaseBenchmarkTestResult> Tests { get; set; } = new List<DatabaseBenchmarkTestResult>();
    }
}
