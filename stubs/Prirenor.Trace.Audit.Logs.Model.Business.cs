// Stand-in for the missing product library Prirenor.Trace.Audit.Logs.Model.Business: the audit events.
using System;
using Prirenor.Trace.Audit.Logs.Model.Enums;

namespace Prirenor.Trace.Audit.Logs.Model.Business
{
    public abstract partial class AuditEvent
    {
        protected AuditEvent(string subType, string detail, string userName, string domain)
        {
            Date = DateTime.UtcNow;
            SubType = subType;
            Detail = detail;
            UserName = userName;
            Domain = domain;
        }

        public DateTime Date { get; }

        public string SubType { get; }

        public string Detail { get; }

        public string UserName { get; }

        public string Domain { get; }
    }

    public partial class SystemChangesEvent : AuditEvent
    {
        public SystemChangesEvent(EventSubType.SystemChanges subType)
            : base(subType.ToString(), Environment.MachineName, null, null)
        {
        }
    }
}

namespace Prirenor.Trace.Audit.Logs.Model.Business
{
    /// <summary>An administrator's activity: what was done (detail, JSON), by whom.</summary>
    public partial class AdministratorActivityEvent : AuditEvent
    {
        public AdministratorActivityEvent(string subType, string detail, string userName, string domain)
            : base(subType, detail, userName, domain)
        {
        }
    }
}
