// Stand-in for the missing product library PrireNor.Web.Interfaces.Interop.Interfaces.PushNotification: the
// interface of the push notification manager of the REST layer (src's PushNotificationsManager implements it).
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.Interop.PushNotifications.Contracts;

namespace PrireNor.Web.Interfaces.Interop.Interfaces.PushNotification
{
    public partial interface IPushNotificationsManager
    {
        IRegisterResponse RegisterDevice(JObject registerParams, ICredential credential);

        IRegisterResponse UnRegisterDevice(string registrationId, ICredential credential);

        IRegisterResponse DeleteRegistration(string registrationId);
    }
}
