namespace PrivaTo.HealthCheck
{
    /// <summary>
    /// Status reported by the health check cloud monitor
    /// </summary>
    public enum HealthCheckCloudMonitorStatus
    {
        /// <summary>
        /// The UP Status.
        /// </summary>
        UP = 0,

        /// <summary>
        /// The DOWN Status.
        /// </summary>
        DOWN = 1,

        /// <summary>
        /// The MAINTENANCE Status.
        /// </summary>
        MAINTENANCE = 2,

        /// <summary>
        /// The ERROR Status.
        /// </summary>
        ERROR = 3,

        /// <summary>
        /// The DEGRADED Status.
        /// </summary>
        DEGRADED = 4
    }

    /// <summary>
    /// Interface to implement
    /// </summary>
    public interface IHealthCheckCloudMonitor
    {
        /// <summary>
        /// Run Process of check the server's health information
        /// </summary>
        /// <returns>The health check result.</returns>
        HealthCheckCloudMonitorResult RunHealth();
    }
}
