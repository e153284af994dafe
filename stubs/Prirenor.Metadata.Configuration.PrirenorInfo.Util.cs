// Stand-in for the missing product library Prirenor.Metadata.Configuration.PrirenorInfo.Util: readings of the
// project's information (BIZAGIINFO).
using System;
using Prirenor.Metadata.Configuration;

namespace Prirenor.Metadata.Configuration.PrirenorInfo.Util
{
    public static partial class PrirenorInfoUtil
    {
        /// <summary>Whether the project's information marks it in maintenance mode ("1" or "true").</summary>
        public static bool IsMaintenanceMode(IPrirenorInfoManager infoManager)
        {
            var value = infoManager.GetValue(PrirenorInfoKeys.MaintenanceMode);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
