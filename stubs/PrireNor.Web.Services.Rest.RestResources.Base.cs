// Stand-in for the missing product library PrireNor.Web.Services.Rest.RestResources.Base: the REST
// resources that the generic REST handler serves: the login configuration
// (GET Authentication/PrirenorConfig[?domain=], open) and the interface texts of a category in a
// culture (GET Multilanguage/{category}/{culture}, open) and the signed-in caller (GET Session/User).
using System.Collections.Generic;
using System.Web;
using PrireNor.Authentication.Service;
using Prirenor.Injection;
using Prirenor.Web.RestServices.Framework.GenericRestHandler;

namespace PrireNor.Web.Services.Rest.RestResources.Base
{
    public static partial class RestResources
    {
        public static void RegisterDefaults()
        {
            RestServicesHandler.Register("GET", "Authentication/PrirenorConfig", true, PrirenorConfig);
            RestServicesHandler.Register("GET", "Multilanguage/{category}/{culture}", true, Multilanguage);
            RestServicesHandler.Register("GET", "Session/User", false, SessionUser);
        }

        /// <summary>The signed-in caller (GET Session/User, for a signed-in session only).</summary>
        public static object SessionUser(RestResourceCall call)
        {
            var credential = call.Credential;
            return new Dictionary<string, object>
            {
                ["userId"] = credential.UserId,
                ["userName"] = credential.UserName,
                ["domain"] = credential.Domain,
                ["fullName"] = credential.FullName,
                ["culture"] = credential.Culture
            };
        }

        public static object PrirenorConfig(RestResourceCall call)
        {
            var config = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>.Service
                .GetPrirenorConfig(call.Context ?? HttpContext.Current, call["domain"]);
            var result = new SortedDictionary<string, object>();
            foreach (var pair in config)
            {
                result[pair.Key] = pair.Value;
            }
            return result;
        }

        public static object Multilanguage(RestResourceCall call)
        {
            return Prirenor.Metadata.Multilanguage.LanguageCatalog.Texts(call["category"], call["culture"]);
        }
    }
}
