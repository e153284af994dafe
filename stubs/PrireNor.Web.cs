// Stand-in for the missing product library PrireNor.Web: the web layer's health-check collector (the
// application settings and the host).
using System.Collections.Generic;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;

namespace PrireNor.Web
{
    public partial class PrireNorWebHealthCheckCollector : IHealthCheckCollector
    {
        public IEnumerable<IHealthCheckBaseModule> RegisterModules()
        {
            return new List<IHealthCheckBaseModule> { new WebHealthCheckModule() };
        }
    }

    /// <summary>Reports the number of settings and whether a web host serves the request.</summary>
    public partial class WebHealthCheckModule : IHealthCheckBaseModule
    {
        public string Id => "Web";

        public string Name => "Web";

        public string Description => "Web layer";

        public bool Prepared { get; set; }

        public void PrepareModule()
        {
            Prepared = true;
        }

        public void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector)
        {
        }

        [HealthCheckTestMethod("3f0c2d4e-5a61-4b7c-8d9e-0a1b2c3d4e02", "WebSettings", Description = "Application settings", Architecture = HealthCheckArchitecture.Web, Scope = HealthCheckScope.Node)]
        public HealthCheckResult WebSettings(HealthCheckParams hcParams)
        {
            var result = new HealthCheckResult();
            result.AddData("settingsCount", Prirenor.Settings.CSettingsFactory.Settings.Count);
            result.AddData("hosted", System.Web.Hosting.HostingEnvironment.IsHosted);
            return result;
        }
    }
}
