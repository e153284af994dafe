using PrireNor.Defs.HealthCheck.Interfaces;
using Prirenor.Metadata.Configuration;
using System.Collections.Generic;

namespace PrivaTo.HealthCheck {

    public class PrivaToHealthCheckCollector : IHealthCheckCollector
    {
        private readonly IPrirenorInfoManager _infoManager;

        public PrivaToHealthCheckCollector(IPrirenorInfoManager infoManager)
        {
            _infoManager = infoManager;
        }

        /// <summary>
        /// Return the list of modules (with its own unique identifier and public name).
        /// </summary>
        /// <returns>The list of modules for current collector.</returns>
        public IEnumerable<IHealthCheckBaseModule> RegisterModules() {
            // A new module list is built on every call, so each caller gets fresh, unprepared
            // module instances.
            return new List<IHealthCheckBaseModule> {
                new HealthCheckServerEnvironmentModule(_infoManager),
                new HealthCheckCacheModule(),
                new HealthCheckHealthModule(),
                new HealthCheckLogTraceModule()
            };
        }
    }
}
