// Stand-in for the missing product library PrireNor.Interop.PushNotifications.Implementations: the parameters
// of a device registration.
using PrireNor.Defs;
using PrireNor.Interop.PushNotifications.Contracts;

namespace PrireNor.Interop.PushNotifications.Implementations
{
    public partial class RegisterParams : IRegisterParams
    {
        public int UserId { get; private set; }

        public string DeviceToken { get; private set; }

        public string Provider { get; private set; }

        public string RegistrationId { get; private set; }

        public static IRegisterParams CreateRegisterParams(ICredential credential, string deviceToken, string provider)
        {
            return new RegisterParams { UserId = credential?.UserId ?? 0, DeviceToken = deviceToken, Provider = provider };
        }

        public static IRegisterParams CreateUnRegisterParams(string registrationId)
        {
            return new RegisterParams { RegistrationId = registrationId };
        }
    }
}
