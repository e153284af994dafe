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

namespace Prirenor.Metadata.Cache
{
    public partial interface ICacheManager
    {
        /// <summary>Adds a value under a key of a region.</summary>
        void Add(string region, string key, object value);

        /// <summary>The value under a key of a region, as T; default when absent or of another type.</summary>
        T GetData<T>(string region, string key);
    }

    public partial class CacheManager
    {
        public void Add(string region, string key, object value) => Add(region + "|" + key, value);

        public T GetData<T>(string region, string key) => GetData(region + "|" + key) is T value ? value : default(T);
    }
}
