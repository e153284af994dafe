/*
 * Exposes case operations over HTTP under rest/Cases: summaries, tasks, events, assignees,
 * workitems, the several case logs, form render versions, admin-console abort, cancel and
 * reassign, and the asynchronous-execution and RPA job screens. Most actions follow one path. They
 * resolve the caller's credential from HttpContext.Current through the authentication service, may
 * run a guard, call the case handler facade, and hand the result to the serializer, which produces
 * a JsonContent. The guards are ValidateAccess on the case id, ValidatePageAuthorization for admin
 * pages, or ValidateUserEnumeration on the obsolete id-based endpoints. The "...Guid" twins of
 * those obsolete endpoints swap the enumeration guard for ValidateAccess and pass true instead of
 * false to the serializer. Batch admin actions receive a JSON text holding a "cases" array, which
 * GetCaseJsonObjects splits into objects before GetCaseWorkitemList or GetCaseWorkitems pull out
 * the ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Prirenor.Interfaces.Jobs;
using Prirenor.Metadata;
using Prirenor.UtilCommon.JSON;
using PrireNor.Authentication;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Organization;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.Base.ValueObject;
using PrireNor.Web.Services.Rest.CaseHandler.Facade;
using PrireNor.Web.Services.Rest.CaseHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.Cases
{
    /// <summary>
    /// These authentication attributes sit on the class, so they cover the actions below.
    /// RoutePrefix puts each route under rest/Cases, and the bare [Route] on AddNewCase maps to
    /// rest/Cases itself.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Cases")]
    public class CasesRestController : ApiController
    {
        /// <summary>
        /// Facade that nearly every action delegates to. It takes the credential, ids and flags
        /// read from the request, and returns the models that the serializer or Web API turns into
        /// the response body.
        /// </summary>
        private readonly ICaseHandlerFacade _businessFacade;
        /// <summary>
        /// Resolves the caller from the current HTTP context. Most actions use
        /// GetCurrentCredential, while TransitionLogFromCase uses LoadCredential.
        /// </summary>
        private readonly PrireNor.Authentication.Service.IAuthenticationService _authentication;
        /// <summary>
        /// Turns facade results into JsonContent. Its overloads are used with a bool flag, with a
        /// string key ("reassigned", "deleted", "Supported"), with a result tuple's two items, and
        /// through the dedicated methods for cancelled cases, job logs and RPA retries.
        /// </summary>
        private readonly ICasesSerializer _serializer;
        /// <summary>
        /// Supplies the three guards used here: ValidateUserEnumeration, ValidatePageAuthorization
        /// and ValidatePageAuthorizationAny, which takes the method being called.
        /// </summary>
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        /// <summary>
        /// Maps numeric user ids to UserGuid when assignee lists are reshaped into their Guid form.
        /// </summary>
        private readonly IUserManager _userManager;
        /// <summary>
        /// Read only by IsProductionEnvironment, which decides whether the bulk cancel in
        /// cancelCases may run.
        /// </summary>
        private readonly PrireNor.Defs.BAEnvironment.IBusinessEnvironmentService _businessEnvironmentService;
        /// <summary>
        /// Has the same interface type as _businessFacade but is a separate injected instance. In
        /// this controller it is only used by ValidateAccess for HasAccessToCase.
        /// </summary>
        private readonly ICaseHandlerFacade _caseHandlerFacade;
        private readonly PrireNor.Web.Interfaces.BL.ICaseStateManager _caseStateManager;

        /// <summary>
        /// Receives every collaborator by constructor injection and stores each one as given. The
        /// constructor does not check for null, so a missing dependency only shows up when an
        /// action first uses that field.
        /// </summary>
        public CasesRestController(
            ICaseHandlerFacade businessFacade,
            PrireNor.Authentication.Service.IAuthenticationService authentication,
            ICasesSerializer serializer,
            IAuthorizationHandlerFacade authorizationFacade,
            IUserManager userManager,
            PrireNor.Defs.BAEnvironment.IBusinessEnvironmentService businessEnvironmentService,
            ICaseHandlerFacade caseHandlerFacade,
            PrireNor.Web.Interfaces.BL.ICaseStateManager caseStateManager)
        {
            _businessFacade = businessFacade;
            _authentication = authentication;
            _serializer = serializer;
            _authorizationFacade = authorizationFacade;
            _userManager = userManager;
            _businessEnvironmentService = businessEnvironmentService;
            _caseHandlerFacade = caseHandlerFacade;
            _caseStateManager = caseStateManager;
        }

        /// <summary>
        /// Gets the summary of a case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Obsolete("GetCaseSummary by ids is deprecated, please use GetCaseSummaryGuid instead.")]
        [Route("{idCase}/Summary")]
        public JsonContent GetCaseSummary(int idCase, bool onlyUserWorkItems = true, bool eventAsTasks = false, bool mobileDevice = false, bool isAutoTesting = false)
        {
            // The enumeration guard runs before the credential is even read, so a rejected call
            // never reaches the facade. The obsolete id-based actions (case assignees, task
            // assignees, workitems and trail users) start the same way.
            _authorizationFacade.ValidateUserEnumeration();
            // The "as" cast gives null, not an exception, when the returned credential is some
            // other ICredential type, and the facade then receives null.
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            var summary = _businessFacade.GetCaseSummary(credential, idCase, onlyUserWorkItems, eventAsTasks, mobileDevice, isAutoTesting);
            // False is passed here, while GetCaseSummaryGuid serializes the same summary type with
            // true. That flag is the only output difference between the two summary endpoints.
            return _serializer.Serialize(summary, false);
        }

        /// <summary>
        /// Gets the summary of a case with guid
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{idCase}/SummaryGuid")]
        public JsonContent GetCaseSummaryGuid(int idCase, bool onlyUserWorkItems = true, bool eventAsTasks = false, bool mobileDevice = false, bool isAutoTesting = false)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The access check runs before any case data is loaded. A caller without access to
            // idCase gets 403 Forbidden, and the facade's GetCaseSummary is never called.
            ValidateAccess(idCase, credential);
            var summary = _businessFacade.GetCaseSummary(credential, idCase, onlyUserWorkItems, eventAsTasks, mobileDevice, isAutoTesting);
            return _serializer.Serialize(summary, true);
        }

        /// <summary>
        /// Gets the summary of a case with nomatter of process..
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{guid:guid}/SummaryByGuid")]
        public JsonContent GetCaseSummaryByGuid(Guid guid, bool onlyUserWorkItems = true, bool eventAsTasks = false, bool mobileDevice = false, bool isAutoTesting = false)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // This uses the facade's Guid overload, so the case is found by its Guid. The
            // {guid:guid} route constraint means a non-Guid path segment does not match this route
            // at all.
            var summary = _businessFacade.GetCaseSummary(credential, guid, onlyUserWorkItems, eventAsTasks, mobileDevice, isAutoTesting);
            return _serializer.Serialize(summary, false);
        }

        /// <summary>
        /// Gets the tasks of a case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{idCase}/Tasks")]
        public JsonContent GetCaseTasks(int idCase)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The variable is named summary but holds whatever GetCaseTasks returns for the case.
            // It is serialized with the single-argument overload.
            var summary = _businessFacade.GetCaseTasks(credential, idCase);

            return _serializer.Serialize(summary);
        }

        /// <summary>
        /// Gets the events of a case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{idCase}/Events")]
        public JsonContent GetCaseEvents(int idCase, bool isAutoTesting = false)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Same access gate as the summary endpoint: a 403 is thrown before events are fetched.
            // isAutoTesting is passed through unchanged.
            ValidateAccess(idCase, credential);
            var events = _businessFacade.GetCaseEvents(credential, idCase, isAutoTesting);
            return _serializer.Serialize(events);
        }

        /// <summary>
        /// Gets the subprocesses of a case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{idCase}/Subprocesses")]
        public JsonContent GetCaseSubprocesses(int idCase)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Subprocesses are only loaded after HasAccessToCase succeeds for this credential and
            // case.
            ValidateAccess(idCase, credential);
            var subprocs = _businessFacade.GetCaseSubprocesses(credential, idCase);

            return _serializer.Serialize(subprocs);
        }

        /// <summary>
        /// Gets the assignees of a task
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Task is not found</response>
        [HttpGet]
        [Obsolete("GetTaskAssignees by ids is deprecated, please use GetTaskAssigneesGuid instead.")]
        [Route("{idCase}/Tasks/{idTask}/Assignees")]
        public JsonContent GetTaskAssignees(int idCase, int idTask)
        {
            _authorizationFacade.ValidateUserEnumeration();
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;

            // The two nulls and the false are fixed arguments, and the Guid variant at the next
            // endpoint passes the same ones. The two endpoints differ only in the guard and in the
            // serializer flag.
            var assignees = _businessFacade.GetTaskAssignees(credential, idCase, idTask, null, null, false);
            return _serializer.Serialize(assignees, false);
        }

        /// <summary>
        /// Gets the assignees of a task with guid
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Task is not found</response>
        [HttpGet]
        [Route("{idCase}/Tasks/{idTask}/AssigneesGuid")]
        public JsonContent GetTaskAssigneesGuid(int idCase, int idTask)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Replaces the enumeration guard of the obsolete endpoint with the per-case access
            // check.
            ValidateAccess(idCase, credential);

            var assigneesGuid = _businessFacade.GetTaskAssignees(credential, idCase, idTask, null, null, false);
            return _serializer.Serialize(assigneesGuid, true);
        }

        /// <summary>
        /// Gets the assignees of a case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Task is not found</response>
        [HttpGet]
        [Obsolete("GetCaseAssignees by ids is deprecated, please use GetCaseAssigneesGuid instead.")]
        [Route("{idCase}/Assignees")]
        public JsonContent GetCaseAssignees(int idCase)
        {
            _authorizationFacade.ValidateUserEnumeration();
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The third argument is false here and in GetCaseAssigneesGuid. The preview endpoint
            // is the only caller that passes true.
            var assignees = _businessFacade.GetCaseAssignees(credential, idCase, false);
            return _serializer.Serialize(assignees, false);
        }

        /// <summary>
        /// Gets the assignees of a case with guid
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Task is not found</response>
        [HttpGet]
        [Route("{idCase}/AssigneesGuid")]
        public JsonContent GetCaseAssigneesGuid(int idCase)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            ValidateAccess(idCase, credential);
            var assignees = _businessFacade.GetCaseAssignees(credential, idCase, false);
            return _serializer.Serialize(assignees, true);
        }


        /// <summary>
        /// Preview variant of case assignees. It sets the facade's third flag to true and
        /// serializes with false, with no guard before the facade call.
        /// </summary>
        [HttpGet]
        [Route("{idCase}/AssigneesPreview")]
        public JsonContent GetCaseAssigneesPreview(int idCase)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            var assignees = _businessFacade.GetCaseAssignees(credential, idCase, true);
            return _serializer.Serialize(assignees, false);
        }

        /// <summary>
        /// Gets the current workitems of a case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{idCase:int}/WorkItems")]
        public JsonContent GetWorkItems(int idCase, bool onlyUserWorkItems = true, bool onlyRunningAsyncWorkItems = true, bool mobileDevice = false, int? fromTask = -1, long? fromWorkItemId = -1, bool eventAsTasks = false, bool loadCompleteSubprocessesInfo = false, bool isAutoTesting = false)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Access is checked before the potentially large workitem query runs.
            ValidateAccess(idCase, credential);
            // fromTask and fromWorkItemId are nullable. If binding leaves either null, "?? -1"
            // gives back the -1 default, so the facade always gets a number; a null fromTask
            // becomes -1. Note the argument order: onlyRunningAsyncWorkItems comes before
            // onlyUserWorkItems, the reverse of the parameter list, so keep the positions when
            // editing.
            var currentWorkItems = _businessFacade.GetCurrentWorkItems(credential, idCase, onlyRunningAsyncWorkItems, onlyUserWorkItems, eventAsTasks, mobileDevice, fromTask ?? -1, fromWorkItemId ?? -1, loadCompleteSubprocessesInfo, isAutoTesting);
            // Attaches the resolved credential to the returned workitems object, so it goes along
            // with the data into Serialize.
            currentWorkItems.Credential = credential;
            return _serializer.Serialize(currentWorkItems);
        }

        /// <summary>
        /// Gets the current workitems of a case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{guid:guid}/WorkItemsByGuid")]
        public JsonContent GetWorkItemsByGuid(Guid guid, bool onlyUserWorkItems = true, bool onlyRunningAsyncWorkItems = true, bool mobileDevice = false, int fromTask = -1, long fromWorkItemId = -1, bool eventAsTasks = false)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The Guid overload takes only the first eight values. There is no subprocess-info or
            // auto-testing flag here, and fromTask and fromWorkItemId are plain non-nullable
            // parameters defaulting to -1.
            var currentWorkItems = _businessFacade.GetCurrentWorkItems(
                credential,
                guid,
                onlyRunningAsyncWorkItems,
                onlyUserWorkItems,
                eventAsTasks,
                mobileDevice,
                fromTask,
                fromWorkItemId);
            return _serializer.Serialize(currentWorkItems);
        }

        [HttpGet]
        [Route("{idCase}/AsynchExecutionState")]
        public JsonContent GetAsynchExecutionState(int idCase = -1, long idAsynchWorkitem = -1)
        {
            // No credential is read; the case id and asynchronous workitem id go straight to the
            // facade.
            var asynchExecution = _businessFacade.GetAsynchExecutionState(idCase, idAsynchWorkitem);
            return _serializer.Serialize(asynchExecution);
        }

        /// <summary>
        /// Adds a new case
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [Route]
        public JsonContent AddNewCase([FromBody]FormDataCollection formData)
        {
            // idWFClass is read without the false flag and default argument that the other reads
            // on this form pass. For priority the default is 10, and for idOrganization it is -1.
            var process = formData.GetFormValue<int>("idWFClass");
            var caseData = formData.GetFormValue<string>("caseData", false);
            var priority = formData.GetFormValue("defaultWeight", false, 10);
            var idOrganization = formData.GetFormValue("idOrganization", false, -1);

            // The credential is resolved only after the form values are read. A form read that
            // throws ends the request before authentication data is touched.
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;

            // The facade expects the order process, priority, caseData, idOrganization, which
            // differs from the order the fields are read in.
            var newWorkitem = _businessFacade.AddNewCase(credential, process, priority, caseData, idOrganization);
            return _serializer.Serialize(newWorkitem);
        }

        /// <summary>
        /// Reassign cases
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [Route("ReassignCases")]
        public JsonContent ReassignCases([FromBody]FormDataCollection formData)
        {
            // users is read without a default; roles, skills and locations pass false with an
            // empty-string default.
            var users = formData.GetFormValue<string>("users");
            var roles = formData.GetFormValue("roles", false, string.Empty);
            var skills = formData.GetFormValue("skills", false, string.Empty);
            var locations = formData.GetFormValue("locations", false, string.Empty);

            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            var responses = _businessFacade.ReassignCases(credential, users, roles, skills, locations);

            // The responses are wrapped under the key "reassigned". The admin Reassign and
            // ReassignCurrent actions use the same key.
            return _serializer.Serialize("reassigned", responses);
        }

        /// <summary>
        /// Returns the facade's ActivityResponse directly instead of JsonContent, so Web API
        /// content negotiation writes the body, not _serializer.
        /// </summary>
        [HttpPost]
        [Route("TakeOwnership")]
        public ActivityResponse TakeOwnership([FromBody]FormDataCollection formData)
        {
            // The workitem id is read as long and the case id as int. The facade receives case
            // first, then workitem.
            var idWorkitem = formData.GetFormValue<long>("idWorkitem");
            var idCase = formData.GetFormValue<int>("idCase");

            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;

            return _businessFacade.TakeOwnership(credential, idCase, idWorkitem);
        }

        /// <summary>
        /// Legacy route without idCase in the path. idCase is nullable so a request that omits it
        /// still binds and reaches the explicit check below.
        /// </summary>
        [HttpGet]
        [Route("WorkItems/{idWorkitem:long}/TaskOptions")]
        [Obsolete("It only exists for compatibility with mobiles, Use the TaskOptionsWithIdCase method instead. ", false)]
        public object TaskOptions(long idWorkitem, int? idCase)
        {
            if (idCase == null)
            {
                // A plain Exception carrying the parameter name is thrown when the query value is
                // absent, so TaskOptionsWithIdCase is never called.
                throw new Exception("The idCase query parameter is required");
            }

            // Delegates to the route that has the case id in its path, so both URLs share one
            // implementation.
            return TaskOptionsWithIdCase(idCase.Value, idWorkitem);
        }

        [HttpGet]
        [Route("{idCase:int}/WorkItems/{idWorkitem:long}/TaskOptions")]
        public object TaskOptionsWithIdCase(int idCase, long idWorkitem)
        {
            // Here the credential is passed to the facade without the CCredential cast the read
            // endpoints use.
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);

            return _businessFacade.TaskOptions(credential, idCase, idWorkitem);
        }

        [HttpPost]
        [Route("{idCase:int}/ReleaseActivity")]
        public ActivityResponse ReleaseActivity(int idCase, [FromBody]FormDataCollection formData)
        {
            // idCase comes from the route and idWorkitem from the posted form. Both must be
            // supplied for the facade call.
            var idWorkitem = formData.GetFormValue<long>("idWorkitem");
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);

            return _businessFacade.ReleaseActivity(credential, idCase, idWorkitem);
        }

        #region Logs

        /// <summary>
        /// Get the Activity log
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Log is not found</response>
        [HttpGet]
        [Route("{idCase}/ActivityLog")]
        public JsonContent GetActivityLog(int idCase, int idActualPage = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Paging values go through unchanged; with no query values the first page of 10
            // entries is asked for (idActualPage 1, pageSize 10). The other log endpoints use the
            // same defaults.
            var caseActivityLogPageInfo = _businessFacade.GetCaseActivityLog(credential, idCase, idActualPage, pageSize);

            return _serializer.Serialize(caseActivityLogPageInfo);
        }

        /// <summary>
        /// Get the Activity Detail Log
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Log is not found</response>
        [HttpGet]
        [Route("{idCase}/Workitem/{idWorkItemFrom}/ActivityDetailLog")]
        public JsonContent GetActivityDetailLog(int idCase, long idWorkItemFrom, int idActualPage = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The detail log is keyed by the workitem the activity started from (idWorkItemFrom),
            // taken from the route as a long.
            var caseActivityLogDetailPageInfo = _businessFacade.GetCaseActivityDetailLog(credential, idCase, idWorkItemFrom, idActualPage, pageSize);

            return _serializer.Serialize(caseActivityLogDetailPageInfo);
        }

        /// <summary>
        /// Get the Entity log
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Log is not found</response>
        [HttpGet]
        [Route("{idCase}/EntityLog")]
        public JsonContent GetEntityLog(int idCase, int idActualPage = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            var caseEntityLogPageInfo = _businessFacade.GetCaseEntityLog(credential, idCase, idActualPage, pageSize);

            return _serializer.Serialize(caseEntityLogPageInfo);
        }

        /// <summary>
        /// Get the Entity Detail Log
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Log is not found</response>
        [HttpGet]
        [Route("{idCase:int}/EntityDetailLog")]
        public JsonContent GetEntityDetailLog(int idCase, int idEntity = -1, string userFullName = "", string attribDisplayName = "", int idActualPage = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Replaces null filter strings with empty strings before the call, so the facade never
            // receives null. This happens, for example, when the query string gives the key with
            // no value. idEntity defaults to -1 when not supplied.
            var caseEntityDetailLogPageInfo = _businessFacade.GetCaseEntityDetailLog(credential, idCase, idEntity, userFullName ?? string.Empty, attribDisplayName ?? string.Empty, idActualPage, pageSize);

            return _serializer.Serialize(caseEntityDetailLogPageInfo);
        }

        /// <summary>
        /// Get the User Log
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Log is not found</response>
        [HttpGet]
        [Route("{idCase}/UserLog")]
        public JsonContent GetUserLog(int idCase, int idActualPage = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            var caseUserLogPageInfo = _businessFacade.GetCaseUserLog(credential, idCase, idActualPage, pageSize);

            return _serializer.Serialize(caseUserLogPageInfo);
        }

        /// <summary>
        /// Get the User Detail Log
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Log is not found</response>
        [HttpGet]
        [Route("{idCase:int}/{idUser:int}/UserDetailLog")]
        public JsonContent GetUserDetailLog(int idCase, int idUser, string entDisplayName = "", string attribDisplayName = "", int idActualPage = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Same null-to-empty handling as the entity detail log, here for the entity and
            // attribute display-name filters. idUser comes from the route.
            var caseUserDetailLogPageInfo = _businessFacade.GetCaseUserDetailLog(credential, idCase, idUser, entDisplayName ?? string.Empty, attribDisplayName ?? string.Empty, idActualPage, pageSize);

            return _serializer.Serialize(caseUserDetailLogPageInfo);
        }

        /// <summary>
        /// Get the Admin Log
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Log is not found</response>
        [HttpGet]
        [Route("{idCase}/AdminLog")]
        public JsonContent GetAdminLog(int idCase, int idActualPage = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Admin log uses the same page defaults and pass-through as the other case logs.
            var caseAdminLogPageInfo = _businessFacade.GetCaseAdminLog(credential, idCase, idActualPage, pageSize);

            return _serializer.Serialize(caseAdminLogPageInfo);
        }

        #endregion

        /// <summary>
        /// Gets the render version of the forms
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{idCase}/FormsRenderVersion")]
        public FormsRenderVersion GetCaseFormsRenderVersionById(int idCase)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;

            // Returns the FormsRenderVersion model directly, leaving serialization to Web API.
            return _businessFacade.GetCaseFormsRenderVersion(credential, idCase);
        }

        /// <summary>
        /// Gets the render version of the forms
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("{guid:guid}/FormsRenderVersionByGuid")]
        public FormsRenderVersion GetCaseFormsRenderVersionByGuid(Guid guid)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;

            // Guid twin of the previous action, using the facade's Guid overload.
            return _businessFacade.GetCaseFormsRenderVersion(credential, guid);
        }

        #region Admin Console
        /// <summary>
        /// Cancel Cases
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.AdminConsole)]
        [Route("Invalidate")]
        public async Task<JsonContent> cancelCases([FromBody] FormDataCollection formData)
        {
            // The environment check comes before the credential, the form and the authorization.
            // In Production or PreProduction the request ends with an ApplicationException and
            // nothing else runs.
            if (IsProductionEnvironment())
                throw new ApplicationException("Service only available for Test and Development environments");

            // The credential is resolved here, on the request thread, and captured by the lambda
            // below. HttpContext.Current belongs to the request and is not set on the thread-pool
            // thread that Task.Run uses.
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);

            // idProcess is taken as text with no default; reason passes false and may be absent.
            var idProcess = formData.GetFormValue<string>("idProcess");
            var reason = formData.GetFormValue<string>("reason", false);

            // Looks up the public cancelCases method on the controller by name. This lets page
            // authorization receive the declared action method, as the synchronous actions do with
            // MethodBase.GetCurrentMethod.
            MethodInfo realCurrentMethod = GetRealCurrentMethod(nameof(cancelCases));
            // Authorization happens after the form is read but before any cancellation starts. A
            // rejected caller never reaches Task.Run.
            _authorizationFacade.ValidatePageAuthorization(credential, realCurrentMethod);

            var response = new Dictionary<string, object>();

            // The task is started and not awaited. The response below is built at once, so status
            // true and message "success" mean the bulk cancellation was started, not that it
            // finished, and an exception inside CancelCasesByBlocks does not change this response.
            Task.Run(() =>
            {
                this._businessFacade.CancelCasesByBlocks(credential, idProcess, reason);
            });

            response.Add("status", true);
            response.Add("message", "success");

            // Uses the serializer method reserved for this response dictionary.
            return this._serializer.SerializeCancelledCases(response);
        }

        /// <summary>
        /// typeof(...).GetMethod(name) returns the public method with exactly that name. It gives
        /// null if none exists and throws AmbiguousMatchException if several overloads share the
        /// name, so cancelCases must stay a single public method and the nameof argument must keep
        /// matching it.
        /// </summary>
        MethodInfo GetRealCurrentMethod(string methodName)
        {
            //Se hace esto porque si llamo directamente a este método, a mitad del camino
            //asynchronous lo convierte a un método asincrono perdiendo la clase que lo contiene.
            return typeof(CasesRestController).GetMethod(methodName);
        }

        /// <summary>
        /// Abort Cases
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.AdminConsole)]
        [Route("Abort")]
        public JsonContent abortCases([FromBody] FormDataCollection formData)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // This action is synchronous, so MethodBase.GetCurrentMethod returns abortCases itself
            // and can go straight to page authorization.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Both abort routes end in the same helper once their own check has passed.
            return abortCasesGeneric(formData, credential);
        }

        /// <summary>
        /// Abort Cases from activity
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.AdminConsole)]
        [Route("AbortFromActivity")]
        public JsonContent abortFromActivity([FromBody] FormDataCollection formData)
        {
            // The workitem id is read as text so ValidateUserCanCancelCase can reject a
            // non-numeric value with 400 before any facade call.
            var idWorkitem = formData.GetFormValue<string>("idWorkitem");
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // This action checks that the caller may cancel the case behind this workitem instead
            // of calling ValidatePageAuthorization. Parse failure gives 400 and refusal gives 401,
            // both before abortCasesGeneric runs.
            ValidateUserCanCancelCase(idWorkitem, credential);
            return abortCasesGeneric(formData, credential);
        }

        /// <summary>
        /// Reassign cases
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.AdminConsole)]
        [Route("Reassign")]
        public JsonContent ReassignCasesw([FromBody]FormDataCollection formData)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // cases passes false, so it may be absent. An empty value yields an empty
            // workitem-to-case dictionary, which is still passed to the facade. idNewUser is given
            // -1 as its default.
            var cases = formData.GetFormValue<string>("cases", false);
            var idNewUser = formData.GetFormValue("idNewUser", false, -1);

            var caseWorkitems = GetCaseWorkitemList(cases);
            // The last argument is false here and true in ReassignCurrent; otherwise the two
            // actions build identical input.
            var responses = _businessFacade.ReassignCases(credential, caseWorkitems, idNewUser, false);

            return _serializer.Serialize("reassigned", responses);
        }

        /// <summary>
        /// Reassign current
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [Route("ReassignCurrent")]
        public JsonContent ReassignCurrent([FromBody]FormDataCollection formData)
        {
            // Unlike the admin Reassign route, this route has no page-authorization call before
            // the reassignment.
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            var cases = formData.GetFormValue<string>("cases", false);
            var idNewUser = formData.GetFormValue("idNewUser", false, -1);

            var caseWorkitems = GetCaseWorkitemList(cases);
            var responses = _businessFacade.ReassignCases(credential, caseWorkitems, idNewUser, true);

            return _serializer.Serialize("reassigned", responses);
        }


        /// <summary>
        /// Get case-workitem collection
        /// </summary>
        /// <param name="cases"></param>
        /// <returns>Formatted dictionary</returns>
        Dictionary<long, int> GetCaseWorkitemList(string cases)
        {
            // Builds a map from workitem id to case id; for example
            // {"cases":[{"idWorkItem":5,"idCase":2}]} gives {5: 2}.
            var caseWorkitems = new Dictionary<long, int>();
            foreach (var jsonObject in GetCaseJsonObjects(cases))
            {
                // Dictionary.Add throws ArgumentException if the same idWorkItem appears twice, so
                // the whole request fails on a duplicate workitem. Convert.ToInt64 and
                // Convert.ToInt32 throw on values that are not numeric.
                caseWorkitems.Add(Convert.ToInt64(jsonObject.get("idWorkItem")), Convert.ToInt32(jsonObject.get("idCase")));
            }

            return caseWorkitems;
        }
        #endregion

        #region Asynchronous Enable Service
        /// <summary>
        /// Get asynchronous activities
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.AsyncronousExecution)]
        [Route("Asynchronous/Activities")]
        public JsonContent AsynchExecutionStateGetAsynchronousActivities(int page = 1, int pageSize = 20)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The page check comes before the paged fetch; the defaults ask for page 1 of 20.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var result = _businessFacade.GetAsyncActivities(credential, page, pageSize);
            // Serialized with true, while the by-task listing of the same screen uses false.
            return _serializer.Serialize(result, true);

        }

        [HttpGet]
        [Route("{idCase}/Workitem/{idWorkitem}/AsynchExecution")]
        public JsonContent GetAsynchExecution(int idCase, long idWorkitem)
        {
            // Reads no credential; the facade gets the case and workitem ids from the route.
            var asynchExecution = _businessFacade.getAsynchExecution(idCase, idWorkitem);
            return _serializer.Serialize(asynchExecution);
        }

        /// <summary>
        /// Gets the log of an asynch execution
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpGet]
        [Route("{idCase}/Workitem/{idWorkitem}/{idAsynchWorkitem}/AsynchExecutionLog")]
        public JsonContent GetAsynchExecutionLog(int idCase = -1, long idWorkitem = -1, long idAsynchWorkitem = -1, int page = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The third PaginationInfo argument is -1 here, whereas the RPA job logs action fills
            // it with a fetched row count.
            var paginationInfo = new PaginationInfo(page, pageSize, -1);
            var result = _businessFacade.getAsynchExecutionLog(credential, idCase, idWorkitem, idAsynchWorkitem, paginationInfo);
            // The facade returns a pair, and both items go to the serializer as separate
            // arguments.
            return _serializer.Serialize(result.Item1, result.Item2);
        }

        /// <summary>
        /// Forces immediate execution of a notification
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpPost]
        [Route("{idCase}/Workitem/{idWorkitem}/{idAsynchWorkitem}/RetryNow")]
        public JsonContent GetRetryNow(int idCase = -1, long idWorkitem = -1, long idAsynchWorkitem = -1)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current);
            // The facade's true or false outcome is serialized as the whole response.
            bool result = _businessFacade.RetryNow(credential, idCase, idWorkitem, idAsynchWorkitem);
            return _serializer.Serialize(result);
        }

        [HttpPost]
        [Route("Asynchronous/Enable")]
        public JsonContent enableAsynchExecutions([FromBody]FormDataCollection formData)
        {
            var idWFClass = formData.GetFormValue<int>("idWFClass");
            var idTask = formData.GetFormValue<int>("idTask");
            // Reads no credential; the workflow class and task ids go straight to the facade.
            var response = _businessFacade.EnableAsynchExecutions(idWFClass, idTask);

            return _serializer.Serialize(response);
        }

        /// <summary>
        /// Get asynchronous activities by tasks
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.AsyncronousExecution)]
        [Route("Asynchronous/Activities/Task")]
        public JsonContent GetAsynchronousActivitiesByTask(int page = 1, int pageSize = 20)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Same page-authorization pattern as the activities listing, using this method's own
            // MethodInfo.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var result = _businessFacade.GetAsyncActivitiesByTask(credential, page, pageSize);
            return _serializer.Serialize(result, false);
        }

        /// <summary>
        /// Get asynchronous RPA jobs
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        [HttpGet]
        [Route("Asynchronous/Rpa/Jobs")]
        public JsonContent GetAsynchronousRpaJobs(int page = 1, int pageSize = 20)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Page authorization runs before the paged RPA job list is fetched and is serialized
            // with true.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var result = _businessFacade.GetAsyncRpaJobs(credential, page, pageSize);
            return _serializer.Serialize(result, true);
        }

        /// <summary>
        /// Gets Rpa job schedulers
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns>Job schedulers</returns>
        [HttpGet]
        [Route("Asynchronous/Rpa/Job/{jobId}/Scheduler")]
        public JsonContent GetAsynchronousRpaJobScheduler(int jobId)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The job scheduler list for jobId is fetched only after the page check passes.
            var result = _businessFacade.GetAsyncRpaJobScheduler(credential, jobId);
            return _serializer.Serialize(result);
        }

        /// <summary>
        /// Gets Rpa job steps
        /// </summary>
        /// <param name="jobId"></param>
        /// <returns>Job steps</returns>
        [HttpGet]
        [Route("Asynchronous/Rpa/Job/{jobId}/Steps")]
        public JsonContent GetAsynchronousRpaJobSteps(int jobId)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Same guard and pass-through as the scheduler action, here returning the job's steps.
            var result = _businessFacade.GetAsyncRpaJobSteps(credential, jobId);
            return _serializer.Serialize(result);
        }

        [HttpGet]
        [Route("Asynchronous/Rpa/Job/{jobId}/Logs")]
        public JsonContent GetAsynchronousRpaJobLogs(int jobId, int page = 1, int pageSize = 10)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // All logs for the job are fetched with no paging arguments, and the row count becomes
            // the third PaginationInfo value. For example, page 2, size 10 and 35 rows give
            // PaginationInfo(2, 10, 35).
            var jobLogs = _businessFacade.GetAsyncRpaJobLogs(credential, jobId);
            var pageInfo = new PaginationInfo(page, pageSize, jobLogs.Rows.Count);
            // The table and its paging data go to the job-log serializer method together.
            return _serializer.SerializeJobLogs(jobLogs, pageInfo);
        }

        [HttpPost]
        [Route("Asynchronous/Rpa/Job/Update")]
        public JsonContent UpdateAsynchronousRpaJob([FromBody]FormDataCollection formData)
        {
            // Only id, enabled and nextRunTime come from the form. Guid is always set to
            // Guid.Empty, and nextRunTime is read as a DateTime.
            var jobInfo = new JobInfo()
            {
                Id = formData.GetFormValue<int>("id"),
                Guid = Guid.Empty,
                Enabled = formData.GetFormValue<bool>("enabled"),
                NextRunTime = formData.GetFormValue<DateTime>("nextRunTime")
            };
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            var response = _businessFacade.UpdateAsyncRpaJob(credential, jobInfo);

            return _serializer.Serialize(response);
        }

        [HttpPost]
        [Route("Asynchronous/Rpa/Job/Enable")]
        public JsonContent EnableAsynchronousRpaJob([FromBody]FormDataCollection formData)
        {
            var idWFClass = formData.GetFormValue<int>("idWFClass");
            var idTask = formData.GetFormValue<int>("idTask");
            // The run time is the server's local DateTime.Now at the moment of the request, not a
            // value from the client.
            var runTime = DateTime.Now;
            var response = _businessFacade.EnableAsyncRpaJobsByTask(idWFClass, idTask, runTime);
            return _serializer.Serialize(response);
        }

        [HttpPost]
        [Route("Asynchronous/Rpa/Job/EnableMultiple")]
        public JsonContent EnableMultipleAsynchronousRpaJob([FromBody]FormDataCollection formData)
        {
            // The jobs field is passed to the facade as raw text without being parsed here.
            var jobs = formData.GetFormValue<string>("jobs");
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            var response = _businessFacade.EnableMultipleAsyncRpaJob(credential, jobs);
            return _serializer.Serialize(response);
        }

        [HttpGet]
        [AuthorizedPages(AuthorizationPages.AsyncronousExecution)]
        [Route("Asynchronous/Rpa/Job/Task")]
        public JsonContent GetAsynchronousRPAJobByTask(int page = 1, int pageSize = 20)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Paged by-task RPA listing, serialized with false like the by-task asynchronous
            // activities.
            var result = _businessFacade.GetAsyncRpaJobsByTask(credential, page, pageSize);
            return _serializer.Serialize(result, false);
        }

        [HttpPost]
        [Route("Asynchronous/Rpa/Job/{idJob}/RetryRPAJob")]
        public JsonContent RetryRPAJob(long idJob = -1)
        {
            // No credential is read; idJob comes from the route and goes straight to the facade.
            var result = _businessFacade.RetryRPAJob(idJob);
            return _serializer.SerializeRpaRetry(result);
        }
        #endregion

        #region JobFilters
        [HttpGet]
        [Route("SupportedLogsTypes")]
        public JsonContent SupportedLogsTypes()
        {
            var result = _businessFacade.SupportedLogsTypes();
            // The supported log types are serialized under the key "Supported".
            return _serializer.Serialize(result, "Supported");
        }
        #endregion

        #region Asynchronous Execution
        [HttpPost]
        [Route("Asynchronous/EnableMultiple")]
        public JsonContent enableAsyncExecutions([FromBody]FormDataCollection formData)
        {
            var cases = formData.GetFormValue<string>("cases");
            // Unlike the admin abort and reassign actions, the cases text is not split with
            // GetCaseJsonObjects here; the facade receives it whole.
            var result = _businessFacade.EnableMultipleAsynchExecution(cases);
            return _serializer.Serialize(result);
        }
        #endregion

        #region SaveAsynchWorkItemOffLine
        [HttpPost]
        [Route("SaveAsynchWorkItemOffLine")]
        public JsonContent SaveAsynchWorkItemOffLine([FromBody]FormDataCollection formData)
        {
            var idWFClass = formData.GetFormValue<int>("idWFClass");
            var idWorkflow = formData.GetFormValue<int>("idWorkflow");
            var CaseCreationContext = formData.GetFormValue<string>("awCaseCreationContext");
            // The facade's order is idWFClass, context, idWorkflow, which differs from the read
            // order above.
            var response = _businessFacade.SaveAsynchWorkItemOffLine(idWFClass, CaseCreationContext, idWorkflow);
            return _serializer.Serialize(response);
        }
        #endregion

        #region Transition Log
        /// <summary>
        /// Get the transition log from case number
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("TransitionLog")]
        [AuthorizedPages(AuthorizationPages.CompleteProcess, AuthorizationPages.CompleteProcessSimple)]
        public List<transitionLog> TransitionLogFromCase(int idCase, int idWorkFlow)
        {

            // This action uses LoadCredential, not GetCurrentCredential, and the Any variant of
            // page authorization, matching the two pages listed in AuthorizedPages.
            var credential = _authentication.LoadCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());
            // The facade gets only the case and workflow ids; the credential is used for the page
            // check alone.
            return _businessFacade.TransitionLogByCase(idCase, idWorkFlow);
        }

        #endregion Transition Log

        /// <summary>
        /// Gets all the workitems from a case in JSON format
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Obsolete("WorkitemsFromCase by ids is deprecated, please use WorkitemsFromCaseGuid instead.")]
        [Route("Workitems")]
        public process WorkitemsFromCase(int idCase, int idWorkFlow, long idParentWorkItem = 0)
        {
            // Obsolete id-based form: the enumeration guard replaces the per-case access check
            // used by WorkitemsFromCaseGuid.
            _authorizationFacade.ValidateUserEnumeration();
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;

            return _businessFacade.Workitems(credential, idCase, idWorkFlow, idParentWorkItem);
        }

        /// <summary>
        /// Gets all the workitems from a case in JSON format
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("WorkitemsGuid")]
        public object WorkitemsFromCaseGuid(int idCase, int idWorkFlow, long idParentWorkItem = 0)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // The access check runs before the workitem tree is loaded.
            ValidateAccess(idCase, credential);

            var process = _businessFacade.Workitems(credential, idCase, idWorkFlow, idParentWorkItem);

            // The process is reshaped into an anonymous object whose assignees carry a UserGuid
            // instead of a numeric id. The ToList calls run the projection, and every getUser
            // lookup, before the action returns.
            return new
            {
                idProcess = process.idProcess,
                idWorkFlow = process.idWorkFlow,
                subProcessType = process.subProcessType,
                radicationNumber = process.radicationNumber,
                currentCase = process.currentCase,
                nameProcess = process.nameProcess,
                parentCase = process.parentCase,
                pathWorkItems = process.pathWorkItems.Select(item => new
                {
                    idWorkitem = item.idWorkitem,
                    idTask = item.idTask,
                    idTaskType = item.idTaskType,
                    nameTask = item.nameTask,
                    guidTask = item.guidTask,
                    wiClosed = item.wiClosed,
                    wiState = item.wiState,
                    wiEntryDate = item.wiEntryDate,
                    wiEstimatedSolutionDate = !string.IsNullOrEmpty(item.wiEstimatedSolutionDate) && Convert.ToDateTime(item.wiEstimatedSolutionDate).Date != DateTime.MaxValue.Date ? item.wiEstimatedSolutionDate : null,
                    usersAssignees = item.usersAssignees.Select(user => new
                    {
                        idUser = user.idUser == -1 ? Guid.Empty : _userManager.getUser(user.idUser).UserGuid,
                        userName = user.userName,
                        userDomain = user.userDomain,
                        fullName = user.fullName,
                        posDisplayName = user.posDisplayName,
                        areaDisplayName = user.areaDisplayName,
                        locDisplayName = user.locDisplayName,
                    }).ToList(),
                    subProcess = item.subProcess
                }).ToList()
            };
        }

        /// <summary>
        /// Gets the workitems of a case with info of task and assignees
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("WorkitemsByGuid")]
        public process WorkitemsByGuid(Guid guid, int idWorkFlow, long idParentWorkItem = 0)
        {
            var credential = _authentication.GetCurrentCredential(HttpContext.Current) as PrireNor.Authentication.CCredential;
            // Returns the process model unchanged, with numeric user ids, through content
            // negotiation.
            return _businessFacade.Workitems(credential, guid, idWorkFlow, idParentWorkItem);
        }

        /// <summary>
        /// Gets all the users assignees of a sub process as a list
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("TrailUsers")]
        [Obsolete("GetComments by ids is deprecated, please use GetCommentsGuid instead.")]
        public List<usersAssignees> TrailUsers(int idCase, Guid guidTask)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // Returns the facade's assignee list with numeric ids, unlike the Guid variant below.
            return _businessFacade.GetTrailUsers(idCase, guidTask);
        }

        /// <summary>
        /// Gets all the users assignees of a sub process as a list
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpGet]
        [Route("TrailUsersGuid")]        
        public List<usersAssigneesGuid> TrailUsersGuid(int idCase, Guid guidTask)
        {            
            // Each assignee is converted through FromIdToGuidWithIdUser, one user lookup per entry
            // whose id is not -1.
            return _businessFacade.GetTrailUsers(idCase, guidTask).Select(x => FromIdToGuidWithIdUser(x)).ToList();
        }

        /// <summary>
        /// Enable or disable the share option for an activity
        /// </summary>
        /// <response code="200">Successful Operation</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Authentication failed</response>
        /// <response code="404">Case is not found</response>
        [HttpPut]
        [Route("Workitems/ShareActivity")]
        public KeyValuePair<string, bool> ShareActivty([FromBody] JObject jsonObject)
        {
            // The body must contain idWorkItem convertible to long. JObject's indexer yields null
            // for a missing key, so the call fails before ShareActivty is reached.
            long idWorkItem = jsonObject["idWorkItem"].ToObject<long>();
            // The facade's key/value result is returned as is, through content negotiation.
            var result = _businessFacade.ShareActivty(idWorkItem);
            return result;
        }

        private bool IsProductionEnvironment()
        {
            // True for Production and PreProduction and false for any other environment type;
            // GetCurrentEnvironment is called once for each comparison.
            return _businessEnvironmentService.GetCurrentEnvironment().EnvType == EnvironmentType.Production ||
                   _businessEnvironmentService.GetCurrentEnvironment().EnvType == EnvironmentType.PreProduction;
        }

        private usersAssigneesGuid FromIdToGuidWithIdUser(usersAssignees x)
        {
            // Uses the same rule as the inline projection in WorkitemsFromCaseGuid: -1 becomes
            // Guid.Empty and any other id is looked up. Keep the two in step when changing either.
            return new usersAssigneesGuid
            {
                idUser = x.idUser == -1 ? Guid.Empty : _userManager.getUser(x.idUser).UserGuid,
                userName = x.userName,
                userDomain = x.userDomain,
                fullName = x.fullName,
                posDisplayName = x.posDisplayName,
                areaDisplayName = x.areaDisplayName,
                locDisplayName = x.locDisplayName,
            };
        }

        private void ValidateAccess(int idCase, ICredential credential)
        {
            // HttpResponseException makes Web API answer with that status (403 Forbidden) instead
            // of treating it as a server error, and the calling action stops here.
            if (!_caseHandlerFacade.HasAccessToCase(credential, idCase))
                throw new HttpResponseException(System.Net.HttpStatusCode.Forbidden);
        }

        private void ValidateUserCanCancelCase(string idWorkitem, ICredential credential)
        {
            long idWorkItem;
            // "abc" fails TryParse and gives 400. "42" parses and is checked with
            // UserCanCancelCase, giving 401 if the user may not cancel that case.
            if (long.TryParse(idWorkitem, out idWorkItem))
            {
                if (!_businessFacade.UserCanCancelCase(credential, idWorkItem))
                    throw new HttpResponseException(System.Net.HttpStatusCode.Unauthorized);
            }
            else
                throw new HttpResponseException(System.Net.HttpStatusCode.BadRequest);
        }

        private JsonContent abortCasesGeneric(FormDataCollection formData, ICredential credential)
        {
            // Here cases has no false flag and no default, unlike the admin reassign actions.
            // reason passes false and may be absent.
            var cases = formData.GetFormValue<string>("cases");
            var reason = formData.GetFormValue<string>("reason", false);

            var caseWorkitems = GetCaseWorkitems(cases);
            var responses = _businessFacade.AbortCases(credential, caseWorkitems, reason);

            // The abort results are serialized under the key "deleted".
            return _serializer.Serialize("deleted", responses);
        }

        private List<int> GetCaseWorkitems(string cases)
        {
            // Keeps only idCase from each element, in array order and with duplicates kept. Two
            // entries with idCase 7 give [7, 7], and the workitem ids are dropped.
            var caseWorkitems = new List<int>();
            foreach (var jsonObject in GetCaseJsonObjects(cases))
            {
                caseWorkitems.Add(Convert.ToInt32(jsonObject.get("idCase")));
            }

            return caseWorkitems;
        }

        /// <summary>
        /// Expects a JSON object whose "cases" member is an array of objects; null or empty input
        /// returns an empty list. Each element is cast to JSONObject, so an element that is not an
        /// object throws InvalidCastException.
        /// </summary>
        private IEnumerable<JSONObject> GetCaseJsonObjects(string cases)
        {
            JSONArray jsCaseArray = null;
            var jsCaseObjects = new List<JSONObject>();
            if (!String.IsNullOrEmpty(cases))
            {
                var jsCase = new JSONObject(cases);
                // The array is read only from the top-level "cases" key; other members of the
                // posted object are ignored.
                jsCaseArray = jsCase.getJSONArray("cases");

                for (int i = 0; i < jsCaseArray.length(); i++)
                {
                    var jsContentElement = (JSONObject)jsCaseArray.get(i);
                    jsCaseObjects.Add(jsContentElement);
                }
            }

            return jsCaseObjects;
        }
    }
}
