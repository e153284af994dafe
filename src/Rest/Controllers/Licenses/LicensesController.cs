/*
 * Serves three license endpoints under rest/Licenses by passing each request to the license
 * facade: the license itself as a key-value map, the license status as a downloadable file, and
 * whether one more user can be added. Only the last of these checks page authorization itself. It
 * first resolves the caller's credential from the current HTTP context and validates it against
 * the running method, and only then asks the facade.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.LicenseHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.Metadata;
using Prirenor.Web.RestServices.Framework.ValueObjects;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.Licenses
{
    /// <summary>
    /// REST API for license management
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Licenses")]
    public class LicensesController : ApiController
    {
        /// <summary>
        /// Facade that produces every license result; the controller holds no license state of its
        /// own.
        /// </summary>
        private readonly ILicenseHandlerFacade _licenseFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicensesController" /> class.
        /// </summary>
        public LicensesController(ILicenseHandlerFacade licenseFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _licenseFacade = licenseFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// Return the license
        /// </summary>
        [HttpGet]
        [Route]
        public Dictionary<string, object> License()
        {
            return _licenseFacade.GetLicense();
        }

        /// <summary>
        /// Download the license status
        /// </summary>
        [HttpGet]
        [Route("auditLicense")]
        public BinaryContent GetResources()
        {
            var result = _licenseFacade.DownloadLicenseStatus();
            // The facade result is cast to AbstractBinaryStream to reach its raw bytes, which are
            // sent as plain text under a fixed download file name.
            return new BinaryContent(((AbstractBinaryStream)result).Content, "text/plain", "license.enc");
        }

        /// <summary>
        /// check can add new user
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.NewUser)]
        [Route("CanAddNewUser")]
        public Dictionary<string, object> CanAddNewUser()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Passing the running method gives the check access to the AuthorizedPages(NewUser)
            // attribute on this action, and the check runs before the facade is asked.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return _licenseFacade.CanAddNewUser();
        }
    }
}
