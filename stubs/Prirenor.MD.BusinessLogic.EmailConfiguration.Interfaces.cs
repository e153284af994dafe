// Stand-in for the missing product library Prirenor.MD.BusinessLogic.EmailConfiguration.Interfaces: the
// email configuration facade (reads the SMTP settings; sends nothing).
using Prirenor.Injection.Attributes;
using Prirenor.Settings;

namespace Prirenor.MD.BusinessLogic.EmailConfiguration.Interfaces
{
    public partial interface IEmailConfigurationFacade
    {
        EmailConfiguration GetEmailConfiguration();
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
    }
}
