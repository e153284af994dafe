// Stand-in for the missing product library Prirenor.MD.BusinessLogic.EmailConfiguration: the server's
// outgoing mail (SMTP) configuration, from the appSettings SmtpServer, SmtpPort, SmtpSender, SmtpEnableSSL.
namespace Prirenor.MD.BusinessLogic.EmailConfiguration
{
    public partial class EmailConfiguration
    {
        public string SmtpServer { get; set; }

        public int SmtpPort { get; set; }

        public string Sender { get; set; }

        public bool EnableSsl { get; set; }
    }
}
