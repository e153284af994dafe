// Stand-in for the missing product library Prirenor.UtilCommon.Logger.EventLogCore: the event log,
// written to the process's trace listeners (stderr under the host) and kept in memory.
using System.Collections.Generic;
using System.Diagnostics;
using Prirenor.Injection.Attributes;

namespace Prirenor.UtilCommon.Logger.EventLogCore
{
    public partial interface IEventLogService
    {
        void WriteErrorInEventLog(string message);

        /// <summary>Writes an error with its source.</summary>
        void WriteErrorInEventLog(string source, string message);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EventLogService : IEventLogService
    {
        private readonly List<string> _entries = new List<string>();

        public IReadOnlyList<string> Entries
        {
            get { lock (_entries) { return _entries.ToArray(); } }
        }

        public void WriteErrorInEventLog(string message)
        {
            lock (_entries)
            {
                _entries.Add(message);
            }
            System.Diagnostics.Trace.TraceError(message);
        }

        public void WriteErrorInEventLog(string source, string message) => WriteErrorInEventLog(source + ": " + message);
    }
}
