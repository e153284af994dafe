/*
 * Exposes the current user's Smart Folders over REST under rest/SmartFolders, for listing and
 * deleting them. Each action first gets the caller's credential from the current HTTP context
 * through the authentication service. It then hands that credential to the business facade, which
 * does the work. Listing results go through the injected JSON serializer, while removal results
 * are turned into JSON by the static serializer of the work-portal AJAX remove action, so both
 * call paths emit the same removal payload shape.
 */
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.UI.AJAX.Action.WorkPortal;
using PrireNor.Web.Services.Rest.SmartFoldersHandler.Facade;
using PrireNor.Web.Services.Rest.SmartFoldersHandler.Serializer;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.SmartFolder
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/SmartFolders")]
    public class SmartFolderController : ApiController
    {
        /// <summary>
        /// Facade that performs the listing and removal; all three dependencies arrive through
        /// constructor injection and are never reassigned.
        /// </summary>
        private readonly ISmartFoldersHandlerFacade _businessFacade;
        private readonly PrireNor.Authentication.Service.IAuthenticationService _authenticationService;

        private readonly IJsonSmartFoldersHandlerSerializer _serializer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="businessFacade">Business facade</param>
        /// <param name="authenticationService">Rest Authentication Service</param>
        /// <param name="serializer">SmartFolder Serializer</param>
        public SmartFolderController(ISmartFoldersHandlerFacade businessFacade, PrireNor.Authentication.Service.IAuthenticationService authenticationService, IJsonSmartFoldersHandlerSerializer serializer)
        {
            this._businessFacade = businessFacade;
            this._authenticationService = authenticationService;
            this._serializer = serializer;
        }

        /// <summary>
        /// Get all user's Smart Folders
        /// </summary>
        /// <returns>A list of serialized Smart Folders</returns>
        [HttpGet]
        [Route("")]
        public JsonContent GetUserSmartFolders()
        {
            // HttpContext.Current is only set on threads serving an ASP.NET request, so this
            // action depends on running inside the request pipeline rather than being called
            // directly.
            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);

            var results = this._businessFacade.GetUserSmartFolders(credential);

            // Facade results are passed unchanged to the injected serializer and wrapped as JSON
            // content.
            return new JsonContent(this._serializer.Serialize(results));
        }

        /// <summary>
        /// Remove a Smart Folder
        /// </summary>
        /// <param name="idSmartFolder">Smart Folder ID</param>
        /// <param name="formData">Form data</param>
        /// <returns>A JSON object with the results</returns>
        [HttpDelete]
        [Route("{idSmartFolder:int}")]
        public JsonContent RemoveSmartFolder(int idSmartFolder, [FromBody] FormDataCollection formData)
        {
            // Only the folder id comes from the route; idUser is read from the form body, passing
            // false and -1 to GetFormValue, and goes to the facade together with the caller's
            // credential.
            var idUser = WebApiUtil.GetFormValue(formData, "idUser", false, -1);

            ICredential credential = this._authenticationService.GetCurrentCredential(HttpContext.Current);

            var results = this._businessFacade.RemoveSmartFolder(credential, idSmartFolder, idUser);

            return this.Serialize(results);
        }

        /// <summary>
        /// Serialize a resut
        /// </summary>
        /// <param name="result">A result to serialize</param>
        /// <returns>Serialized result</returns>
        private JsonContent Serialize(PrireNor.Web.Services.Rest.SmartFoldersHandler.Model.ValueObject.SmartFoldersRemoveResult result)
        {
            // Only the id, done flag and message of the result reach the response;
            // RemoveSmartFolderAction.Serialize builds the JSON from these three values alone.
            return new JsonContent(RemoveSmartFolderAction.Serialize(result.IdSmartFolder, result.Done, result.Message));
        }
    }
}
