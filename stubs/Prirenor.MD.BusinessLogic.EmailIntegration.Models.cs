// Stand-in for the missing product library Prirenor.MD.BusinessLogic.EmailIntegration.Models: an inbox
// connection to test and the outcome of the test.
namespace Prirenor.MD.BusinessLogic.EmailIntegration.Models
{
    public partial class EmailIntegrationConnectionModel
    {
        /// <summary>"1" when SSL is on, "0" when off, null when not given.</summary>
        public string EmailIntegrationEnableSSL { get; set; }

        public string EmailIntegrationHost { get; set; }

        public string EmailIntegrationPassword { get; set; }

        public string EmailIntegrationPort { get; set; }

        public string EmailIntegrationUsername { get; set; }

        public EmailProtocol Protocol { get; set; }
    }

    public partial class EmailIntegrationConnectionResult
    {
        public bool Successful { get; set; }

        public string MessageError { get; set; }
    }
}
