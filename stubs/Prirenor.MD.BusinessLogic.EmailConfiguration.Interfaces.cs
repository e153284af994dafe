// Stand-in for the missing product library Prirenor.MD.BusinessLogic.EmailConfiguration.Interfaces: the
// email configuration facade (reads the SMTP settings; sends nothing).
using Prirenor.Injection.Attributes;
using Prirenor.Settings;

namespace Prirenor.MD.BusinessLogic.EmailConfiguration.Interfaces
{
    public partial interface IEmailConfigurationFacade
    {
        EmailConfiguration GetEmailConfiguration();

        /// <summary>Checks the configuration: a server name and a port in range.</summary>
        Prirenor.MD.Metadata.Implementation.EmailConfiguration.Validators.Elements.EmailConfigurationValidationResult ValidateEmailConfiguration();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class EmailConfigurationFacade : IEmailConfigurationFacade
    {
        public EmailConfiguration GetEmailConfiguration()
        {
            return new EmailConfiguration
            {
                SmtpServer = CSettingsFactory.GetValue("SmtpServer", string.Empty),
                SmtpPort = CSettingsFactory.GetValue("SmtpPort", 25),
                Sender = CSettingsFactory.GetValue("SmtpSender", string.Empty),
                EnableSsl = CSettingsFactory.GetValue("SmtpEnableSSL", false)
            };
        }

        public Prirenor.MD.Metadata.Implementation.EmailConfiguration.Validators.Elements.EmailConfigurationValidationResult ValidateEmailConfiguration()
        {
            var configuration = GetEmailConfiguration();
            var result = new Prirenor.MD.Metadata.Implementation.EmailConfiguration.Validators.Elements.EmailConfigurationValidationResult();
            if (System.Uri.CheckHostName(configuration.SmtpServer ?? string.Empty) == System.UriHostNameType.Unknown)
            {
                result.Errors.Add("SmtpServer is not a valid host name.");
            }
            if (configuration.SmtpPort <= 0 || configuration.SmtpPort > 65535)
            {
                result.Errors.Add("SmtpPort is not a valid port.");
            }
            return result;
        }
    }
}
