// Stand-in for the missing product library PrireNor.Web.Interfaces.Interop.Interfaces.PushNotification: the
// push notification manager of the REST layer: registers a signed-in user's device (through the push
// notification facade) and switches the user's notification by messenger on or off accordingly.
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Interop.PushNotifications.Contracts;
using PrireNor.Interop.PushNotifications.Implementations;
using PrireNor.Organization;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Interop.Interfaces.PushNotification
{
    public partial interface IPushNotificationsManager
    {
        IRegisterResponse RegisterDevice(JObject registerParams, ICredential credential);

        IRegisterResponse UnRegisterDevice(string registrationId, ICredential credential);

        IRegisterResponse DeleteRegistration(string registrationId);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class PushNotificationsManager : IPushNotificationsManager
    {
        private readonly IPushNotificationFacade _facade;
        private readonly IUserManager _userManager;

        public PushNotificationsManager(IPushNotificationFacade facade, IUserManager userManager)
        {
            _facade = facade;
            _userManager = userManager;
        }

        public IRegisterResponse RegisterDevice(JObject registerParams, ICredential credential)
        {
            var response = _facade.RegistrationManager.RegisterDevice(
                RegisterParams.CreateRegisterParams(credential, registerParams?.Value<string>("deviceToken"), registerParams?.Value<string>("provider")));
            if (response.IsSuccessful)
            {
                _userManager.ActivateNotifByMessenger(credential.UserId);
            }
            return response;
        }

        public IRegisterResponse UnRegisterDevice(string registrationId, ICredential credential)
        {
            var response = _facade.RegistrationManager.UnRegisterDevice(RegisterParams.CreateUnRegisterParams(registrationId));
            if (response.IsSuccessful)
            {
                _userManager.DeactivateNotifByMessenger(credential.UserId);
            }
            return response;
        }

        public IRegisterResponse DeleteRegistration(string registrationId)
        {
            return _facade.RegistrationManager.DeleteRegistration(RegisterParams.CreateUnRegisterParams(registrationId));
        }
    }
}
