// Stand-in for the missing product library PrireNor.WFES.LiveProcess.Repository: the client of the
// live-process engine's caches (process definitions and forms). The stand-in engine keeps no copies
// of its own, so the client records what it was told to drop; reads always go to the metadata.
namespace PrireNor.WFES.LiveProcess.Repository
{
    using System;
    using System.Collections.Concurrent;
    using Prirenor.Injection.Attributes;

    public partial interface ILiveProcessEngineClient
    {
        /// <summary>Drops everything the engine caches.</summary>
        void PurgeAll();

        /// <summary>Drops the cached process definition of a live process.</summary>
        void RemoveProcDefClassFromCache(Guid processId);

        /// <summary>Drops a cached form (by form id or by the process it belongs to).</summary>
        void RemoveFormFromCache(Guid formId);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class LiveProcessEngineClient : ILiveProcessEngineClient
    {
        /// <summary>When each id was last evicted (for diagnostics).</summary>
        public static readonly ConcurrentDictionary<Guid, DateTime> Evicted = new ConcurrentDictionary<Guid, DateTime>();

        public static DateTime? LastPurge { get; private set; }

        public void PurgeAll()
        {
            Evicted.Clear();
            LastPurge = DateTime.Now;
        }

        public void RemoveProcDefClassFromCache(Guid processId)
        {
            Evicted[processId] = DateTime.Now;
        }

        public void RemoveFormFromCache(Guid formId)
        {
            Evicted[formId] = DateTime.Now;
        }
    }
}
