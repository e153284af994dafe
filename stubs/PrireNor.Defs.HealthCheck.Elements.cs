// Stand-in for the missing product library PrireNor.Defs.HealthCheck.Elements: what health-check tests take
// and give (parameters, results) and the payload that names the tests to run.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PrireNor.Defs.HealthCheck.Elements
{
    /// <summary>The parameters given to a test (name to value).</summary>
    public partial class HealthCheckParams
    {
        public HealthCheckParams()
        {
            Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public HealthCheckParams(IDictionary<string, string> values)
        {
            Values = new Dictionary<string, string>(values ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, string> Values { get; }

        public string GetValue(string name, string defaultValue)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : defaultValue;
        }
    }

    /// <summary>The data a test reports.</summary>
    public partial class HealthCheckResult
    {
        [JsonProperty("data")]
        public Dictionary<string, object> Data { get; } = new Dictionary<string, object>();

        public void AddData(string key, object value)
        {
            Data[key] = value;
        }
    }

    /// <summary>The tests to run, by module: each module's id and the ids or names of its tests (all when none).</summary>
    public partial class HealthCheckTestPayload
    {
        public List<HealthCheckModulePayload> Modules { get; set; }

        /// <summary>Parameters given to every test.</summary>
        public Dictionary<string, string> Params { get; set; }
    }

    public partial class HealthCheckModulePayload
    {
        public string Id { get; set; }

        public List<string> Tests { get; set; }
    }

    /// <summary>The outcome of one test.</summary>
    public partial class HealthCheckTestOutcome
    {
        public string ModuleId { get; set; }

        public string TestId { get; set; }

        public string TestName { get; set; }

        /// <summary>OK, ERROR or NOT_FOUND.</summary>
        public string Status { get; set; }

        public Dictionary<string, object> Data { get; set; }

        public string Error { get; set; }

        public long ElapsedMs { get; set; }
    }

    /// <summary>A test as discovered.</summary>
    public partial class HealthCheckTestDescriptor
    {
        public string ModuleId { get; set; }

        public string ModuleName { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Architecture { get; set; }

        public string Scope { get; set; }
    }
}
