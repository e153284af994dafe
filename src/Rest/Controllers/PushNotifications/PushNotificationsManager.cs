/*
 * Links device push registration to the user's messenger-notification setting. RegisterDevice
 * takes the device token and provider from the JSON body, builds register parameters with the
 * caller's credential and passes them to the facade's RegistrationManager. Only a successful
 * response turns messenger notifications on for that user. UnRegisterDevice does the same in
 * reverse and turns them off on success. DeleteRegistration removes a registration without
 * touching the user setting. Each method returns the facade's response unchanged.
 */
using PrireNor.Interop.PushNotifications.Contracts;
using PrireNor.Interop.PushNotifications.Implementations;
using PrireNor.Core.OAuth2.Models;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Organization;
using PrireNor.Web.Interfaces.Interop.Interfaces.PushNotification;
using Prirenor.Injection.Attributes;

namespace PrivaTo.Rest.Controllers.PushNotifications
{
    [DefaultInterfaceImplementation]
    public class PushNotificationsManager : IPushNotificationsManager
    {
        private readonly IPushNotificationFacade _pushNotificationFacade;
        private readonly IUserManager _userManager;

        public PushNotificationsManager(IPushNotificationFacade pushNotificationFacade, IUserManager userManager)
        {
            _pushNotificationFacade = pushNotificationFacade;
            _userManager = userManager;
        }

        public IRegisterResponse RegisterDevice(JObject registerParams, ICredential credential)
        {
            // Newtonsoft's Value<string> yields null for a missing key, and that null is passed on
            // to CreateRegisterParams.
            string deviceToken = registerParams.Value<string>("deviceToken");
            string provider = registerParams.Value<string>("provider");

            var iregisterParams = RegisterParams.CreateRegisterParams(credential, deviceToken, provider);
            var response = _pushNotificationFacade.RegistrationManager.RegisterDevice(iregisterParams);
            // A failed registration leaves the user's notification flag unchanged, and the
            // response is still returned to the caller.
            if (response.IsSuccessful)
            {
                _userManager.ActivateNotifByMessenger(credential.UserId);
            }

            return response;
        }

        public IRegisterResponse UnRegisterDevice(string registrationId, ICredential credential)
        {
            var iregisterParams = RegisterParams.CreateUnRegisterParams(registrationId);
            var response = _pushNotificationFacade.RegistrationManager.UnRegisterDevice(iregisterParams);
            if (response.IsSuccessful)
            {
                _userManager.DeactivateNotifByMessenger(credential.UserId);
            }

            return response;

        }

        public IRegisterResponse DeleteRegistration(string registrationId)
        {
            var iregisterParams = RegisterParams.CreateUnRegisterParams(registrationId);
            return _pushNotificationFacade.RegistrationManager.DeleteRegistration(iregisterParams);
        }
    }
}
