// Stand-in for the missing product library PrireNor.Web.Services.Rest.CaseSecurity.Model: requests to
// revoke a user's case access or transfer it to another user.
namespace PrireNor.Web.Services.Rest.CaseSecurity.Model
{
    public partial class RevokeRequest
    {
        public int IdUserSource { get; set; }
        public int IdProcess { get; set; }
    }

    public partial class TransferRequest
    {
        public int IdUserSource { get; set; }
        public int IdUserTarget { get; set; }
        public int IdProcess { get; set; }
    }
}
