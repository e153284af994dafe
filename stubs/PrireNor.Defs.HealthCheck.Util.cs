// Stand-in for the missing product library PrireNor.Defs.HealthCheck.Util: timing helpers for health checks.
using System;
using System.Diagnostics;

namespace PrireNor.Defs.HealthCheck.Util
{
    public static partial class HealthCheckUtilities
    {
        /// <summary>Runs the block and gives the milliseconds it took (exceptions pass through).</summary>
        public static long ExecutionTimeBlockCode(Action block)
        {
            var watch = Stopwatch.StartNew();
            block();
            watch.Stop();
            return watch.ElapsedMilliseconds;
        }
    }
}
