using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Interop.Interfaces.PushNotification;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.PushNotifications
{
    /// <summary>
    /// Controller que maneja la logica de negocio de las peticiones REST
    /// relacionadas a notificaciones Push
    /// </summary>
    [RoutePrefix("api/PushNotifications")]
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class PushNotificationsController : ApiController
    {
        /// <summary>
        /// Push Notification Manager
        /// </summary>
        private readonly IPushNotificationsManager _pushNotificationsManager;

        /// <summary>
        /// Authentication service
        /// </summary>
        private readonly IAuthenticationService _authenticationService;

        public PushNotificationsController(IAuthenticationService authenticationService, IPushNotificationsManager pushNotificationsManager)
        {
            this._authenticationService = authenticationService;
            this._pushNotificationsManager = pushNotificationsManager;
        }

        /// <summary>
        /// This POST function implements the register device service.
        /// </summary>
        /// <param name="registerParams">Device info.</param>
        /// <returns>operation result.</returns>
        [HttpPost]
        [Route("RegisterDevice")]
        public async Task<IHttpActionResult> RegisterDevice([FromBody]JObject registerParams)
        {
            // The credential is read here on the request thread, because HttpContext.Current is
            // tied to the request and is not available inside the Task.Run work item.
            var credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);

            // The manager call is synchronous, so it runs on the thread pool. The credential was
            // captured above for that reason.
            var registerResponse = await Task.Run(() => this._pushNotificationsManager.RegisterDevice(registerParams, credential));

            // This is always 200 unless the manager throws, so any failure has to be carried
            // inside registerResponse.
            return this.Ok(registerResponse);
        }

        /// <summary>
        /// This DELETE function implements the UnRegister device service.
        /// </summary>
        /// <param name="registrationId">Registration ID of the device.</param>
        /// <returns>operation result.</returns>
        [HttpDelete]
        [Route("UnRegisterDevice/{RegistrationId:length(0,50)}")]
        public async Task<IHttpActionResult> UnRegisterDevice(string registrationId)
        {
            // The route constraint only matches ids of up to 50 characters; longer ones never
            // reach this action. The credential is read before Task.Run for the same reason as in
            // RegisterDevice.
            var credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            var unRegisterResponse = await Task.Run(() => this._pushNotificationsManager.UnRegisterDevice(registrationId, credential));

            return this.Ok(unRegisterResponse);
        }

        /// <summary>
        /// This DELETE function implements the delete registration service.
        /// </summary>
        /// <param name="registrationId">Registration ID of the device.</param>
        /// <returns>operation result.</returns>
        [AllowAnonymous]
        [HttpDelete]
        [Route("DeleteRegistration/{RegistrationId:length(0,50)}")]
        public async Task<IHttpActionResult> DeleteDevice(string registrationId)
        {
            // This route allows anonymous callers, so no credential is read and the deletion is
            // keyed only by the registration id.
            var unRegisterResponse = await Task.Run(() => this._pushNotificationsManager.DeleteRegistration(registrationId));

            return this.Ok(unRegisterResponse);
        }
    }
}
