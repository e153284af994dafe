// Stand-in for the missing product library PrireNor.Web.Services.Rest.UtilHandler.Model.ValueObject:
// value objects of the util handler (a mail to send).
using System;

namespace PrireNor.Web.Services.Rest.UtilHandler.Model.ValueObject
{
    /// <summary>A mail to a user with its authentication data.</summary>
    public partial class EmailAuthenticationData
    {
        public EmailAuthenticationData()
        {
        }

        public EmailAuthenticationData(string subject, string body, string emailTo)
        {
            Subject = subject;
            Body = body;
            EmailTo = emailTo;
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public string EmailTo { get; set; }
        public DateTime? Sent { get; set; }
    }
}
