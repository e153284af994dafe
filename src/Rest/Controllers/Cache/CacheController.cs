/*
 * Lets an authenticated caller evict entries from the global cache. The POST body is read as a
 * string-to-string map, and each pair is passed to CCacheManager.GlobalCache.Remove as key and
 * value. The action answers 200 on success and 500 on any exception.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Cache;
using PrireNor.OAuth2.CustomAttributes;
using PrivaTo.Rest.Controllers.Cache.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.Cache
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Cache")]
    public class CacheController : ApiController
    {
        [HttpPost]
        [Route("CleanUpCache")]
        public async Task<IHttpActionResult> CleanUpCache([FromBody] JObject prefix)
        {
            try
            {
                // A null body makes this call throw, which the catch below turns into a 500 with
                // no detail.
                var prefixString = prefix.ToObject<System.Collections.Generic.Dictionary<string, string>>();

                foreach (var i in prefixString)
                {
                    CCacheManager.GlobalCache.Remove(i.Key, i.Value);
                }

                return await Task.Run(() => Ok(new ao<bool>(true)));
            }
            catch (Exception)
            {
                return await Task.Run(() => InternalServerError());
            }
        }
    }
}
