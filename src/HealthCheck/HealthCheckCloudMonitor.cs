using PrireNor.Defs.Extensions;
using PrireNor.Defs.HealthCheck.Util;
using PrireNor.EntityManager.MaintenanceWindow;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaTo.HealthCheck
{
    /// <summary>
    /// Aggregates the cloud ping check into one result whose overall status is derived from the
    /// individual checks.
    /// </summary>
    public class HealthCheckCloudMonitor : IHealthCheckCloudMonitor
    {
        private IMaintenanceWindowOperations _maintenanceWindowOperations;
        private bool _pingFailed;
        
        public HealthCheckCloudMonitor()
        {
            // The operations object is created here rather than injected, so every monitor
            // instance talks to the default maintenance window implementation.
            _maintenanceWindowOperations = new MaintenanceWindowOperations();
        }
        
        /// <summary>
        /// Each call builds a fresh result, so checks never accumulate across runs.
        /// </summary>
        public HealthCheckCloudMonitorResult RunHealth()
        {
            HealthCheckCloudMonitorResult result = new HealthCheckCloudMonitorResult();

            result.AddCheck(HealthPingService());

            return result;
        }
        
        private HealthCheckCloudMonitorCheckResult HealthPingService()
        {
            // MonitorStatus is DOWN when the ping call threw, otherwise UP; ResponseTime is
            // measured either way.
            return new HealthCheckCloudMonitorCheckResult()
            {
                Critical = true,
                Detail = "ping service",
                Name = "ping",
                ResponseTime = (int)HealthCheckUtilities.ExecutionTimeBlockCode(ExecutePingService),
                MonitorStatus = _pingFailed ? HealthCheckCloudMonitorStatus.DOWN : HealthCheckCloudMonitorStatus.UP
            };
        }
        
        /// <summary>
        /// Request Maintenance Window in order to determine if the service is up and the underlying BPM engine is working
        /// We can use any available service of that or a custom one in order to confirm whether the service is or not healthy.
        /// Current evidence is using the GetMaintenanceWindowState from the OOB framenwork
        /// </summary>
        private void ExecutePingService()
        {
            // Exceptions are caught so the timing still completes and the check still reports;
            // a failing call is recorded so the check reports DOWN.
            _pingFailed = false;
            try
            {
                _maintenanceWindowOperations.GetMaintenanceWindowState();
            }
            catch (Exception)
            {
                _pingFailed = true;
            }
        }
    }
    
    public class HealthCheckCloudMonitorCheckResult
    {
        /// <summary>
        /// Indicates if a failure in this check should flag the whole result as down
        /// </summary>
        public bool Critical { get; set; }

        /// <summary>
        /// Any other info relevant to the particular check
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// Name of the check
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// response time in milliseconds
        /// </summary>
        public int ResponseTime { get; set; }

        /// <summary>
        /// Current health status
        /// </summary>
        [JsonIgnore]
        public HealthCheckCloudMonitorStatus MonitorStatus { get; set; }
        
        /// <summary>
        /// Serialized as "status" in place of the ignored enum, so JSON carries the enum name, for
        /// example "UP".
        /// </summary>
        [JsonProperty("status")]
        public string Status { get { return MonitorStatus.ToString(); }}
    }
    
    public class HealthCheckCloudMonitorResult
    {
        /// <summary>
        /// results for individual checks
        /// </summary>
        [JsonProperty("checks")]
        public IList<HealthCheckCloudMonitorCheckResult> Checks { get; internal set; }

        /// <summary>
        /// overall service health status
        /// </summary>
        [JsonProperty("status")]
        public string Status
        {
            // Recomputed on every read, so checks added after construction are reflected at
            // serialization time.
            get
            {
                return CalculateHealthStatus().ToString();
            }
        }

        public HealthCheckCloudMonitorResult()
        {
            Checks = new List<HealthCheckCloudMonitorCheckResult>();
        }

        /// <summary>
        /// Calculate monitor global status
        /// </summary>
        /// <returns>Global HealthCheckCloudMonitorStatus</returns>
        private HealthCheckCloudMonitorStatus CalculateHealthStatus()
        {
            // An empty Checks list yields UP.
            var globalStatus = HealthCheckCloudMonitorStatus.UP;
            
            // Precedence is ERROR, then MAINTENANCE (reported as DEGRADED), then DOWN; a list
            // holding one DOWN and one MAINTENANCE check reports DEGRADED. The Critical flag is
            // not consulted.
            if (Checks.Any(c => c.MonitorStatus == HealthCheckCloudMonitorStatus.ERROR)) globalStatus = HealthCheckCloudMonitorStatus.ERROR;
            else if (Checks.Any(c => c.MonitorStatus == HealthCheckCloudMonitorStatus.MAINTENANCE)) globalStatus = HealthCheckCloudMonitorStatus.DEGRADED;
            else if (Checks.Any(c => c.MonitorStatus == HealthCheckCloudMonitorStatus.DOWN)) globalStatus = HealthCheckCloudMonitorStatus.DOWN;

            return globalStatus;
        }
        
        public void AddCheck(HealthCheckCloudMonitorCheckResult checkResult)
        {
            // Null entries are accepted here but would throw when CalculateHealthStatus reads
            // MonitorStatus.
            Checks.Add(checkResult);
        }
    }
}
