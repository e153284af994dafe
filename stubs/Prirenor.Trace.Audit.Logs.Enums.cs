// Stand-in for the missing product library Prirenor.Trace.Audit.Logs.Enums: the categories of audit events.
namespace Prirenor.Trace.Audit.Logs.Enums
{
    public enum AuditCategory
    {
        System,
        Security,
        Administration
    }
}
