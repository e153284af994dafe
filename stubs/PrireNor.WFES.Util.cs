// Stand-in for the missing product library PrireNor.WFES.Util: the namespace the project's files import; the types it
// holds join here as their callers are brought into the build.
namespace PrireNor.WFES.Util
{
    /// <summary>Names this namespace for the files that import it (no type of it is used yet).</summary>
    internal static partial class ODataNamespaceMarker
    {
    }
}

namespace PrireNor.WFES.Util
{
    using System;

    /// <summary>The state of a task by its expiration date.</summary>
    public enum ETaskState
    {
        ONTIME,
        TODAY,
        CRITICAL,
        OVERDUE,
        LATE
    }

    public static partial class TaskUtility
    {
        /// <summary>OVERDUE when the date has passed, TODAY when it is today, CRITICAL when it is tomorrow, ONTIME otherwise.</summary>
        public static ETaskState GetTaskState(DateTime expirationDate)
        {
            var now = DateTime.Now;
            if (expirationDate < now)
            {
                return ETaskState.OVERDUE;
            }

            if (expirationDate.Date == now.Date)
            {
                return ETaskState.TODAY;
            }

            return expirationDate.Date == now.Date.AddDays(1) ? ETaskState.CRITICAL : ETaskState.ONTIME;
        }
    }
}
