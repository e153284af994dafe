// Stand-in for the missing product library PrireNor.Commons.Security: transport security settings.
using System.Net;

namespace PrireNor.Commons.Security
{
    public static partial class ProtocolUtilities
    {
        /// <summary>Lets outgoing connections use TLS 1.1 and 1.2 beside what is already allowed.</summary>
        public static void EnableTLSSupport()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
