// Stand-in for the missing product library PrireNor.WorkPortal.Core: the work portal's addresses
// (the application's own address, from the request).
using System.Web;
using PrireNor.Defs.Authentication;

namespace PrireNor.WorkPortal.Core
{
    public static partial class WorkPortalUrls
    {
        /// <summary>The work portal's address: the application's address of the request.</summary>
        public static string GetWorkPortalUrl(HttpContext context)
        {
            return AuthenticationTools.GetFullApplicationUrl(context);
        }
    }
}
