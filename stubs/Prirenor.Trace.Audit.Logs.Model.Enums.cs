// Stand-in for the missing product library Prirenor.Trace.Audit.Logs.Model.Enums: the kinds of audit
// events.
namespace Prirenor.Trace.Audit.Logs.Model.Enums
{
    public partial class EventSubType
    {
        public enum SystemChanges
        {
            SystemStarted,
            SystemStopped
        }
    }
}

namespace Prirenor.Trace.Audit.Logs.Model.Enums
{
    public partial class EventSubType
    {
        /// <summary>The sub-type of an administrator's activity (e.g. running health checks).</summary>
        public const string AdministratorActivity = "AdministratorActivity";
    }
}
