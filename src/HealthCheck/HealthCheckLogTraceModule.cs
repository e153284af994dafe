/*
 * Registers a LogTrace module with two tests. Each writes a fixed message, one through the event
 * log service resolved from the service locator and one through CHelper.trace, and then reports
 * OK. Neither test reads hcParams.
 */
using Prirenor.Injection;
using Prirenor.UtilCommon.Logger.EventLogCore;
using PrireNor.Defs.HealthCheck.Definitions;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Interfaces;
using PrireNor.Util;

namespace PrivaTo.HealthCheck
{
    public class HealthCheckLogTraceModule : IHealthCheckBaseModule
    {
        private bool _prepared;

        public string Id => "LogTrace";

        public string Name => "LogTrace";

        public string Description => "";

        public bool Prepared
        {
            get => _prepared;
            set => _prepared = value;
        }

        public void PrepareModule()
        {
            // Only flags the module as prepared; neither test depends on any setup.
            _prepared = true;
        }

        public void RegisterParameters(HealthCheckParamsDescriptorCollector paramsDescriptorCollector)
        {
        }

        [HealthCheckTestMethod(
            "7abe1d33-093e-4092-a036-eb615c92de00",
            "WriteMessageInEventViewer",
            Description = "",
            Architecture = HealthCheckArchitecture.Rest,
            Scope = HealthCheckScope.Node)]
        public HealthCheckResult WriteMessageInEventViewer(HealthCheckParams hcParams)
        {
            HealthCheckResult result = new HealthCheckResult();
            
            // Written as an error entry; the OK data below is added only if this call returns
            // without throwing.
            ServiceLocator.GlobalLazyComponentForLegacyCode<IEventLogService>.Service.WriteErrorInEventLog("Message from Contoso");
            
            result.AddData("eventViewer", "OK");

            return result;
        }
        
        [HealthCheckTestMethod(
            "475f4462-58a4-44ea-a44d-0b8a11966c73",
            "CHelperTrace",
            Description = "",
            Architecture = HealthCheckArchitecture.Rest,
            Scope = HealthCheckScope.Node)]
        public HealthCheckResult CHelperTrace(HealthCheckParams hcParams)
        {
            HealthCheckResult result = new HealthCheckResult();
            
            // Passes healthCheck as the first argument; as above, OK is recorded only after the
            // call returns.
            CHelper.trace("healthCheck", "Message from Contoso");
            
            result.AddData("chelper", "OK");

            return result;
        }        
    }
}
