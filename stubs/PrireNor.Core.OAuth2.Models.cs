// Stand-in for the missing product library PrireNor.Core.OAuth2.Models: the client of an OAuth2 request
// (a device application registering for notifications, for one).
namespace PrireNor.Core.OAuth2.Models
{
    public partial class OAuth2ClientInfo
    {
        public string ClientId { get; set; }

        public string Name { get; set; }
    }
}
