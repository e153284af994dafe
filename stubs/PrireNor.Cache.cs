// Stand-in for the missing product library PrireNor.Cache: the global (process-wide) cache and the
// per-operation cache, kept in memory as regions of keyed values; "*" as a key or region means all.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace PrireNor.Cache
{
    /// <summary>One cached value with its region and key.</summary>
    public partial class CCacheManagerElement
    {
        public CCacheManagerElement(string name, string key, object value)
        {
            Name = name;
            Key = key;
            Value = value;
            Created = DateTime.Now;
        }

        public string Name { get; }

        public string Key { get; }

        public object Value { get; }

        public DateTime Created { get; }
    }

    /// <summary>A cache of values grouped in named regions.</summary>
    public partial class CCache
    {
        private readonly ConcurrentDictionary<string, CCacheManagerElement> _items =
            new ConcurrentDictionary<string, CCacheManagerElement>(StringComparer.OrdinalIgnoreCase);

        public bool Enabled { get; set; } = true;

        public int Count => _items.Count;

        private static string Id(string name, string key) => (name ?? string.Empty) + "\u0001" + (key ?? string.Empty);

        public void Add(string pName, string pKey, object pValue)
        {
            if (!Enabled)
            {
                return;
            }
            _items[Id(pName, pKey)] = new CCacheManagerElement(pName, pKey, pValue);
        }

        public object GetData(string pName, string pKey)
        {
            CCacheManagerElement element;
            return Enabled && _items.TryGetValue(Id(pName, pKey), out element) ? element.Value : null;
        }

        /// <summary>Removes one value; "*" as key removes the whole region, "*" as region every region.</summary>
        public int Remove(string pName, string pKey)
        {
            var removed = 0;
            foreach (var element in _items.Values.ToList())
            {
                var nameMatches = pName == "*" || string.Equals(element.Name, pName, StringComparison.OrdinalIgnoreCase);
                var keyMatches = pKey == "*" || string.Equals(element.Key, pKey, StringComparison.OrdinalIgnoreCase);
                CCacheManagerElement ignored;
                if (nameMatches && keyMatches && _items.TryRemove(Id(element.Name, element.Key), out ignored))
                {
                    removed++;
                }
            }
            return removed;
        }

        public CCacheManagerElement[] GetAllData()
        {
            return _items.Values.OrderBy(e => e.Name).ThenBy(e => e.Key).ToArray();
        }

        public void Clear()
        {
            _items.Clear();
        }
    }

    public static partial class CCacheManager
    {
        private static readonly CCache _globalCache = new CCache();

        [ThreadStatic]
        private static CCache _operationCache;

        [ThreadStatic]
        private static int _operationCacheDepth;

        /// <summary>The process-wide cache.</summary>
        public static CCache GlobalCache => _globalCache;

        /// <summary>The cache of the current operation (thread); a fresh one when none is registered.</summary>
        public static CCache OperationCache => _operationCache ?? (_operationCache = new CCache());

        public static void RegisterOperationCache()
        {
            if (_operationCacheDepth++ == 0)
            {
                _operationCache = new CCache();
            }
        }

        public static void UnregisterOperationCache()
        {
            if (_operationCacheDepth > 0 && --_operationCacheDepth == 0)
            {
                _operationCache = null;
            }
        }

        /// <summary>Only one node runs in this stand-in, so the global cache is always in step.</summary>
        public static void CheckCacheSynchronization()
        {
        }
    }

    /// <summary>The answer of a cache operation: its result value.</summary>
    public partial class ao<T>
    {
        public ao(T result)
        {
            Result = result;
        }

        public T Result { get; }
    }
}
