/*
 * Exposes smart inbox operations over HTTP under api/SmartInbox. Each action turns a request into
 * one call on ISmartInboxHandlerFacade and maps the outcome to a status code. Most actions first
 * read the caller's credential from the current HttpContext. Actions marked with AuthorizedPages
 * then pass that credential and their own MethodBase to
 * IAuthorizationHandlerFacade.ValidatePageAuthorization before they touch the facade. Id-based
 * actions answer Guid.Empty with 400, and a false result from the facade becomes 404, or 409 for
 * the two create actions.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.SmartInboxHandler;
using Prirenor.Metadata;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.SmartInbox
{
    /// <summary>
    /// Both authentication attributes apply to every action below, and every route is relative to
    /// api/SmartInbox.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/SmartInbox")]
    public class SmartInboxController : ApiController
    {
        #region Variables
        /// <summary>
        /// Supplies every smart inbox read and write; the actions only validate input and translate
        /// its results into HTTP responses.
        /// </summary>
        private readonly ISmartInboxHandlerFacade _smartInboxService;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Used only by the page-restricted actions, always with the credential read just before
        /// it.
        /// </summary>
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        #endregion

        #region Constructor
        /// <summary>
        /// The three collaborators arrive through this constructor and there is no parameterless
        /// one, so the Web API host's dependency resolver must build the controller.
        /// </summary>
        public SmartInboxController(ISmartInboxHandlerFacade smartInboxService, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _smartInboxService = smartInboxService;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }
        #endregion

        #region Smart inbox methods

        /// <summary>
        /// The optional owner query value is forwarded unchanged, and it is null when absent. A
        /// request for api/SmartInbox/All reaches GetAllSmartInbox instead, because attribute
        /// routing ranks a literal segment above a parameter segment.
        /// </summary>
        [HttpGet]
        [Route("{smartInboxId}")]
        public IHttpActionResult GetSmartInbox(Guid smartInboxId, [FromUri] Guid? owner = null)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // An id that binds to Guid.Empty gets 400 before the facade is asked.
            if (smartInboxId.Equals(Guid.Empty))
            {
                return BadRequest("The request is invalid. The 'smartInboxId' parameter is empty.");
            }

            // TryGetSmartInbox reports a miss through its return value: false becomes 404, and
            // smartInbox is read only on success.
            if (!_smartInboxService.TryGetSmartInbox(smartInboxId, owner, out var smartInbox))
            {
                return NotFound();
            }

            return Ok(smartInbox);
        }

        [HttpGet]
        [Route("All")]
        public IHttpActionResult GetAllSmartInbox()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Returns the facade's whole list; no id or owner is passed.
            var smartInbox = _smartInboxService.GetAllSmartInbox();
            return Ok(smartInbox);
        }

        /// <summary>
        /// Readable from either smart inbox profile page listed in the attribute.
        /// </summary>
        [HttpGet]
        [Route("Detail/Processes")]
        [AuthorizedPages(AuthorizationPages.smartInboxProfileView, AuthorizationPages.smartInboxProfileManage)]
        public IHttpActionResult GetAuthorizedProcesses()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // GetCurrentMethod yields this action's MethodBase, the member that carries the
            // AuthorizedPages attribute. The check must therefore stay in the action body; moved
            // into a helper, it would report the helper instead.
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            var result = _smartInboxService.GetProcesses();
            return Ok(result);
        }

        [HttpGet]
        [AuthorizedPages(AuthorizationPages.smartInboxProfileView, AuthorizationPages.smartInboxProfileManage)]
        [Route("Detail/Profiles")]
        public IHttpActionResult GetProfiles(string wildCard)
        {
            //Credentials
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            var result = _smartInboxService.GetProfiles(wildCard);
            return Ok(result);
        }

        /// <summary>
        /// POST lets the process id list travel in the body. A missing body binds to null, and that
        /// null is passed on to GetCustomizedColumns as is.
        /// </summary>
        [HttpPost]
        [Route("Detail/CustomizedColumns")]
        [AuthorizedPages(AuthorizationPages.smartInboxProfileView, AuthorizationPages.smartInboxProfileManage)]
        public IHttpActionResult GetCustomizedColumns([FromBody] List<Guid> processes)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            var columns = _smartInboxService.GetCustomizedColumns(processes);
            return Ok(columns);
        }

        [HttpPost]
        [Route("Share/{smartInboxId}")]
        public IHttpActionResult ShareSmartInbox(Guid smartInboxId, [FromBody] List<string> recipients)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // A false result becomes 404. The id is not compared with Guid.Empty here, unlike the
            // other id-based actions.
            if (!_smartInboxService.ShareSmartInbox(smartInboxId, recipients, out var errorDetail))
            {
                return NotFound();
            }

            // Entries in errorDetail are returned as a JSON object with 200, and an empty
            // errorDetail gives 204. The cast is needed because OkNegotiatedContentResult and
            // StatusCodeResult share no closer common type for the conditional.
            return errorDetail.Count > 0 ? Ok(JObject.FromObject(errorDetail)) : (IHttpActionResult)StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        /// <summary>
        /// wildcard and rows default to an empty string and 0 when the query omits them, and they
        /// go to GetEntityInstances as they are.
        /// </summary>
        [HttpGet]
        [Route("Detail/EntityValues/{entityGuid}")]
        public IHttpActionResult GetEntityValues(Guid entityGuid, string wildcard = "", int rows = 0)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            if (entityGuid.Equals(Guid.Empty))
            {
                return BadRequest("The request is invalid. The 'entityGuid' parameter is empty.");
            }

            var result = _smartInboxService.GetEntityInstances(entityGuid, wildcard, rows);
            return Ok(result);
        }

        [HttpPost]
        [Route("")]
        public IHttpActionResult CreateSmartInbox([FromBody] JObject data)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // Creates an inbox from the raw JSON body; a false result becomes 409 Conflict.
            if (!_smartInboxService.CreateUserSmartInbox(data, out var error))
            {
                return Conflict();
            }

            // On success, a non-empty error string is wrapped in ErrorModeler and returned with
            // 200. An empty string yields 201 Created with no body.
            return error.Length > 0 ? Ok(new ErrorModeler<string>(error)) : (IHttpActionResult)StatusCode(System.Net.HttpStatusCode.Created);
        }

        /// <summary>
        /// Follows the same flow as CreateSmartInbox, but only the manage page is allowed, and the
        /// page check runs before the body reaches CreateDefaultSmartInbox.
        /// </summary>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.smartInboxProfileManage)]
        [Route("Admin")]
        public IHttpActionResult CreateGlobalSmartInbox([FromBody] JObject data)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            if (!_smartInboxService.CreateDefaultSmartInbox(data, out var error))
            {
                return Conflict();
            }

            return error.Length > 0 ? Ok(new ErrorModeler<string>(error)) : (IHttpActionResult)StatusCode(System.Net.HttpStatusCode.Created);
        }

        /// <summary>
        /// Shares the Admin route with CreateGlobalSmartInbox; the HTTP verb alone selects between
        /// them, and either profile page permits this read.
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.smartInboxProfileView, AuthorizationPages.smartInboxProfileManage)]
        [Route("Admin")]
        public IHttpActionResult GetDefaultSmartInbox()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());
            var workgroupConfigs = _smartInboxService.GetDefaultSmartInbox();
            return Ok(workgroupConfigs);
        }

        [HttpPut]
        [Route("{smartInboxId}")]
        public IHttpActionResult UpdateSmartInbox([FromBody] JObject data, Guid smartInboxId)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            if (smartInboxId.Equals(Guid.Empty))
            {
                return BadRequest("The request is invalid. The 'smartInboxId' parameter is empty.");
            }

            // A false result is reported as 404, and success returns 204 with no body.
            if (!_smartInboxService.UpdateSmartInbox(smartInboxId, data, false))
            {
                return NotFound();
            }

            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Identical to UpdateSmartInbox except for the third argument: PUT passes false and this
        /// PATCH passes true.
        /// </summary>
        [HttpPatch]
        [Route("{smartInboxId}")]
        public IHttpActionResult UpdatePartialSmartInbox([FromBody] JObject data, Guid smartInboxId)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            if (smartInboxId.Equals(Guid.Empty))
            {
                return BadRequest("The request is invalid. The 'smartInboxId' parameter is empty.");
            }

            if (!_smartInboxService.UpdateSmartInbox(smartInboxId, data, true))
            {
                return NotFound();
            }

            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        [HttpDelete]
        [Route("{smartInboxId}")]
        public IHttpActionResult DeleteSmartInbox(Guid smartInboxId)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            if (smartInboxId.Equals(Guid.Empty))
            {
                return BadRequest("The request is invalid. The 'smartInboxId' parameter is empty.");
            }

            // Mirrors the update actions: an empty id gives 400, a false result gives 404 and
            // success gives 204.
            if (!_smartInboxService.DeleteSmartInbox(smartInboxId))
            {
                return NotFound();
            }

            return StatusCode(System.Net.HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Three GetUserTasks overloads are told apart only by route and verb. This one passes a
        /// single inbox id and null for the process list.
        /// </summary>
        [HttpGet]
        [Route("Detail/UserTasks/{smartInboxId}")]
        public IHttpActionResult GetUserTasks(Guid smartInboxId)
        {
            if (smartInboxId.Equals(Guid.Empty))
            {
                return BadRequest("The request is invalid. The 'smartInboxId' parameter is empty.");
            }

            var result = _smartInboxService.GetUserTasksForSmartInboxFilter(smartInboxId, null);
            return Ok(result);
        }

        /// <summary>
        /// wfClassId is an int, so this route goes to a separate facade method from the GUID-based
        /// overloads.
        /// </summary>
        [HttpGet]
        [Route("Detail/UserTasks/ByProcess/{wfClassId}")]
        public IHttpActionResult GetUserTasks(int wfClassId)
        {
            var result = _smartInboxService.GetUserTasksForProcessInboxFilter(wfClassId);
            return Ok(result);
        }

        [HttpPost]
        [Route("Detail/UserTasks")]
        public IHttpActionResult GetUserTasks([FromBody] List<Guid> wfClassList)
        {
            // Passes Guid.Empty as the inbox id together with the posted list, the reverse of the
            // route overload that passes a real id and a null list.
            var result = _smartInboxService.GetUserTasksForSmartInboxFilter(Guid.Empty, wfClassList);
            return Ok(result);
        }
        #endregion
    }
}
