// Stand-in for the missing product library PrireNor.Defs.HealthCheck.Interfaces: health-check modules, the
// collectors that list them and the handler that discovers and runs their tests.
using System.Collections.Generic;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;

namespace PrireNor.Defs.HealthCheck.Interfaces
{
    public partial interface IHealthCheckBaseModule
    {
        string Id { get; }

        string Name { get; }

        string Description { get; }

        bool Prepared { get; set; }

        void PrepareModule();

        void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector);
    }

    public partial interface IHealthCheckCollector
    {
        IEnumerable<IHealthCheckBaseModule> RegisterModules();
    }

    public partial interface IHealthCheckManagerHandler
    {
        /// <summary>Adds collectors; a collector of a type already added replaces it.</summary>
        void AddCollectors(IHealthCheckCollector[] collectors);

        List<HealthCheckTestDescriptor> DiscoverTests();

        List<HealthCheckTestOutcome> RunTest(HealthCheckTestPayload payload);

        List<HealthCheckTestOutcome> RunAll();

        List<HealthCheckTestOutcome> RunModules(List<string> modules);
    }
}
