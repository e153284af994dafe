// Stand-in for the missing product library PrireNor.Render.JQuery.Cache.Replicator: replicates a cache
// removal to the application's nodes; the stand-in has one node, so it removes the entry from the
// global cache (PrireNor.Cache.CCacheManager) here.
using PrireNor.Cache;

namespace PrireNor.Render.JQuery.Cache.Replicator
{
    public static partial class CacheReplicator
    {
        /// <summary>Removes the entry from every node's cache; returns how many entries went.</summary>
        public static int Remove(string region, string key)
        {
            return CCacheManager.GlobalCache.Remove(region, key);
        }
    }
}
