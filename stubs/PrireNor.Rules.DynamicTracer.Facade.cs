// Stand-in for the missing product library PrireNor.Rules.DynamicTracer.Facade: the configuration of the
// dynamic rules tracer (DRT): whether its OAuth2 client keys are configured (appSettings
// DRT.OAuth2ClientId and DRT.OAuth2ClientSecret, the client being one of the OAuth2 server's
// applications).
using System.Linq;
using PrireNor.Web.Interfaces.Authentication.OAuth2;
using Prirenor.Injection.Attributes;

namespace PrireNor.Rules.DynamicTracer.Facade
{
    public partial interface IDRTConfigurationHandler
    {
        bool HasOAuthKeys();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class DRTConfigurationHandler : IDRTConfigurationHandler
    {
        private readonly IOAuth2AuthorizationServer _server;

        public DRTConfigurationHandler(IOAuth2AuthorizationServer server)
        {
            _server = server;
        }

        /// <summary>True when both keys are set and name a registered client application.</summary>
        public bool HasOAuthKeys()
        {
            var settings = Prirenor.Settings.CSettingsFactory.Settings;
            var clientId = settings["DRT.OAuth2ClientId"];
            var clientSecret = settings["DRT.OAuth2ClientSecret"];
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientSecret))
            {
                return false;
            }
            var server = _server as OAuth2AuthorizationServer ?? new OAuth2AuthorizationServer();
            return server.HasClient(clientId, clientSecret);
        }
    }
}
