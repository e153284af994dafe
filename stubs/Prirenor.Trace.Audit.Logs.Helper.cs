// Stand-in for the missing product library Prirenor.Trace.Audit.Logs.Helper: reading the audit log.
using System.Collections.Generic;
using System.Linq;
using Prirenor.Trace.Audit.Logs.Model.Business;

namespace Prirenor.Trace.Audit.Logs.Helper
{
    public static partial class AuditLogHelper
    {
        /// <summary>The events of the audit logger of the sub-type, oldest first.</summary>
        public static List<AuditEvent> EventsOf(AuditLogger logger, string subType)
        {
            return logger.Events.Where(e => e.SubType == subType).ToList();
        }
    }
}
