// Stand-in for the missing product library PrireNor.Authentication.Authenticator.MFA.Model: the answer of
// sending a second-factor verification code.
namespace PrireNor.Authentication.Authenticator.MFA.Model
{
    public partial class SendMessageResponse
    {
        public bool Sent { get; set; }
        public string ProviderType { get; set; }
        /// <summary>The masked address the code went to.</summary>
        public string Destination { get; set; }
        public string Error { get; set; }
        public string Message { get; set; }
    }
}
