// Stand-in for the missing product library Prirenor.MD.BusinessLogic.EmailIntegration.Interfaces: the email
// integration facade. Its connection test opens no connection: it checks the parameters and then the
// host, port, user and password against the inboxes of the seed data ("mailInboxes").
using System;
using System.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.MD.BusinessLogic.EmailIntegration.Models;

namespace Prirenor.MD.BusinessLogic.EmailIntegration.Interfaces
{
    public partial interface IEmailIntegrationFacade
    {
        EmailIntegrationConnectionResult TestEmailConnection(EmailIntegrationConnectionModel connection, bool testOnly);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EmailIntegrationFacade : IEmailIntegrationFacade
    {
        /// <summary>The port a protocol uses by default, with and without SSL.</summary>
        public static int DefaultPort(EmailProtocol protocol, bool ssl)
        {
            switch (protocol)
            {
                case EmailProtocol.IMAP: return ssl ? 993 : 143;
                case EmailProtocol.POP3: return ssl ? 995 : 110;
                default: return ssl ? 443 : 80;
            }
        }

        public EmailIntegrationConnectionResult TestEmailConnection(EmailIntegrationConnectionModel connection, bool testOnly)
        {
            var ssl = connection.EmailIntegrationEnableSSL == "1";
            int port;
            if (string.IsNullOrEmpty(connection.EmailIntegrationPort))
            {
                port = DefaultPort(connection.Protocol, ssl);
            }
            else if (!int.TryParse(connection.EmailIntegrationPort, out port) || port <= 0 || port > 65535)
            {
                return Fail("The port '" + connection.EmailIntegrationPort + "' is not valid.");
            }
            if (Uri.CheckHostName(connection.EmailIntegrationHost ?? string.Empty) == UriHostNameType.Unknown)
            {
                return Fail("The host '" + connection.EmailIntegrationHost + "' is not valid.");
            }
            var inboxes = Stubs.SeedData.Array("mailInboxes");
            var inbox = inboxes.FirstOrDefault(i => string.Equals((string)i["host"], connection.EmailIntegrationHost, StringComparison.OrdinalIgnoreCase)
                                                  && string.Equals((string)i["protocol"], connection.Protocol.ToString(), StringComparison.OrdinalIgnoreCase));
            if (inbox == null)
            {
                return Fail("Could not connect to " + connection.Protocol + " server " + connection.EmailIntegrationHost + ":" + port + ".");
            }
            if ((int?)inbox["port"] != port || ((bool?)inbox["ssl"] ?? false) != ssl)
            {
                return Fail("The server " + connection.EmailIntegrationHost + " does not answer " + connection.Protocol + " on port " + port + (ssl ? " with SSL." : " without SSL."));
            }
            if (!string.Equals((string)inbox["username"], connection.EmailIntegrationUsername, StringComparison.OrdinalIgnoreCase)
                || (string)inbox["password"] != connection.EmailIntegrationPassword)
            {
                return Fail("Authentication failed for " + connection.EmailIntegrationUsername + ".");
            }
            return new EmailIntegrationConnectionResult { Successful = true, MessageError = string.Empty };
        }

        private static EmailIntegrationConnectionResult Fail(string message)
        {
            return new EmailIntegrationConnectionResult { Successful = false, MessageError = message };
        }
    }
}
