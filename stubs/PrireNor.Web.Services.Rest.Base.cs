// Stand-in for the missing product library PrireNor.Web.Services.Rest.Base: what the REST host
// passes with each request to the generic REST handler.
using System.Globalization;
using System.Web;
using PrireNor.Defs;

namespace PrireNor.Web.Services.Rest.Base
{
    public partial class BasicRequestInfo
    {
        /// <summary>The culture of the caller.</summary>
        public CultureInfo I18nLocale { get; set; }

        /// <summary>The caller's credential when the host already knows it.</summary>
        public ICredential Credential { get; set; }

        public HttpContext FullHttpContext { get; set; }
    }
}
