// Stand-in for the missing product library Prirenor.Trace.Audit.Logs: the audit log, kept in memory
// and written to the process's trace listeners.
using System.Collections.Generic;
using System.Diagnostics;
using Prirenor.Injection.Attributes;
using Prirenor.Trace.Audit.Logs.Model.Business;

namespace Prirenor.Trace.Audit.Logs
{
    public partial interface IAuditLogger
    {
        void Log(AuditEvent auditEvent);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class AuditLogger : IAuditLogger
    {
        private readonly List<AuditEvent> _events = new List<AuditEvent>();

        public IReadOnlyList<AuditEvent> Events
        {
            get { lock (_events) { return _events.ToArray(); } }
        }

        public void Log(AuditEvent auditEvent)
        {
            lock (_events)
            {
                _events.Add(auditEvent);
            }
            System.Diagnostics.Trace.TraceInformation("AUDIT {0} {1} {2} {3}", auditEvent.Date.ToString("o"), auditEvent.GetType().Name, auditEvent.SubType, auditEvent.UserName);
        }
    }
}
