// Stand-in for the missing product library Prirenor.Metadata.Cache: the metadata cache manager (a
// plain in-memory key/value cache for the life of the process).
using System.Collections.Concurrent;
using Prirenor.Injection.Attributes;

namespace Prirenor.Metadata.Cache
{
    public partial interface ICacheManager
    {
        void Add(string key, object value);

        object GetData(string key);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CacheManager : ICacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        public void Add(string key, object value)
        {
            _items[key] = value;
        }

        public object GetData(string key)
        {
            return key != null && _items.TryGetValue(key, out var value) ? value : null;
        }
    }
}
