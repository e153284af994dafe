/*
 * A reusable handler whose every request only runs the cache manager's synchronization check; the
 * handler writes no output itself.
 */
using System.Web;
using System.Web.Services;
using PrireNor.Cache;

namespace PrivaTo
{
    public class CacheHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            CCacheManager.CheckCacheSynchronization();
        }
    }
}
