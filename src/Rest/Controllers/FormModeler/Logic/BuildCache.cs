/*
 * Stores per-user objects in the process-wide default MemoryCache, scoping each entry by prefixing
 * the key with the user string.
 */
using System;
using Prirenor.Injection.Attributes;
using PrivaTo.Rest.Controllers.FormModeler.Logic;
using System.Runtime.Caching;

namespace PrivaTo.Rest.Controllers.FormModeler.Logic
{
    [DefaultInterfaceImplementation(LifetimeScope = Prirenor.Injection.Attributes.LifetimeScopeType.ControllerScope)]
    class BuildCache : IBuildCache
    {
        private readonly MemoryCache _memoryCache;

        public BuildCache()
        {
            _memoryCache = MemoryCache.Default;
        }

        public bool Add(string key, string user, object value)
        {
            // The entry is stored under user followed by key, so user "u1" with key "form" becomes
            // "u1form"; it expires 300 minutes (five hours) after adding, and Add returns false
            // without replacing an existing entry.
            return _memoryCache.Add(user+key, value, DateTimeOffset.UtcNow.AddMinutes(300));
        }
        public object GetValue(string key, string user)
        {
            return _memoryCache.Get(user+key);
        }
        public void Delete(string key, string user)
        {
            if (_memoryCache.Contains(user + key))
            {
                _memoryCache.Remove(user + key);
            }
        }
    }
}
