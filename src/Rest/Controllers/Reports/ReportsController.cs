/*
 * Serves the rest/Reports endpoints for BAM analysis, dimension lists, process definitions,
 * sensors, analysis queries, Excel exports, case access, case summaries and the BPU report. Most
 * actions take the same path: read the credential from the current HttpContext, run an
 * authorization check that receives the running action's MethodBase, call one injected facade or
 * service, and wrap the result in JsonContent, ExcelContent or BinaryContent. Form-posted
 * dimension requests go through the Execute helpers, which pull one named form field and pass it
 * with the credential to a lambda. Process endpoints keyed by a workflow id go through
 * ValidateAccessToPage, which also checks access to the application that owns that workflow.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Prirenor.Metadata;
using PrireNor.Analysis.ClientFacade.Reports;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.EntityManager.Util;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.CaseSummary;
using PrireNor.Web.Interfaces.CaseSummary.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.ReportsHandler;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Newtonsoft.Json;

namespace PrivaTo.Rest.Controllers.Reports
{
    /// <summary>
    /// Reports controllers
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Reports")]
    public class ReportsController : ApiController
    {
        /// <summary>
        /// Signature for a report call that takes the credential and one form value and returns a
        /// raw JSON string; the non-generic Execute overload accepts it.
        /// </summary>
        private delegate string ReportsStringDelegate(ICredential credential, string parameter);

        /// <summary>
        /// Typed counterpart of ReportsStringDelegate; the generic Execute returns whatever T the
        /// lambda yields, for example DimensionModel or DimensionItemModel.
        /// </summary>
        private delegate T ReportsFunction<T>(ICredential credential, string parameter);

        /// <summary>
        /// Main report business logic; most actions end in a call to this facade.
        /// </summary>
        private readonly IReportsHandlerFacade _reportsFacade;
        /// <summary>
        /// Builds the PDF case summary returned by GetCaseSummary.
        /// </summary>
        private readonly ICaseSummaryFacade _caseSummaryService;
        /// <summary>
        /// Gives each action its ICredential from HttpContext.Current, through either
        /// GetCurrentCredential or LoadCredential.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Runs the page authorization checks that are handed the calling action's MethodBase.
        /// </summary>
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        /// <summary>
        /// Resolves a process list service by key; ProcessesVersionWithEmbedded requests the
        /// variant keyed ReportsGetIncludeEmbedded.
        /// </summary>
        private readonly PrireNor.Analysis.ClientFacade.ReportsKeyFacade.IProcessListServiceFactory _processListServiceFactory;
        /// <summary>
        /// Supplies the BPU report file for GetBPUReport.
        /// </summary>
        private readonly Prirenor.CaseResources.BPU.IBPUProvider _bpuProvider;
        /// <summary>
        /// Answers the page and application access questions asked in ValidateAccessToPage.
        /// </summary>
        private readonly IBLAuthorization _blAuthorization;
        /// <summary>
        /// Decides whether a credential may open a given case, for the caseAccess endpoint.
        /// </summary>
        private readonly PrireNor.WFES.ICaseAccessServices _caseAccessServices;
        /// <summary>
        /// Constructor with reports handler
        /// </summary>
        /// <param name="reportsFacade">Reports business logic</param>
        /// <param name="authenticationService">Authentication service</param>
        /// <param name="caseSummryService">Case Summmary services</param>
        /// <param name="authorizationFacade">Authorization services</param>
        // ReSharper disable once TooManyDependencies
        public ReportsController(
            IReportsHandlerFacade reportsFacade,
            IAuthenticationService authenticationService,
            ICaseSummaryFacade caseSummryService,
            IAuthorizationHandlerFacade authorizationFacade,
            PrireNor.Analysis.ClientFacade.ReportsKeyFacade.IProcessListServiceFactory processListServiceFactory,
            Prirenor.CaseResources.BPU.IBPUProvider bpuProvider,
            IBLAuthorization blAuthorization,
            PrireNor.WFES.ICaseAccessServices caseAccessServices)
        {
            // Each dependency is only stored here; no call is made until an action runs.
            _reportsFacade = reportsFacade;
            _caseAccessServices = caseAccessServices;
            _authenticationService = authenticationService;
            _caseSummaryService = caseSummryService;
            _authorizationFacade = authorizationFacade;
            _processListServiceFactory = processListServiceFactory;
            _bpuProvider = bpuProvider;
            _blAuthorization = blAuthorization;
        }

        /// <summary>
        /// Gets the process load analysis
        /// </summary>
        /// <returns>
        /// Process load analysis
        /// </returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMonitoring)]
        [Route("BAM/Process/LoadAnalysis")]
        public JsonContent GetBAMProcessLoadAnalysis()
        {
            // The credential is read before the authorization check because that check needs it.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // MethodBase.GetCurrentMethod returns this action's method, so the check is tied to
            // GetBAMProcessLoadAnalysis itself rather than to a page passed by hand.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // The facade result is sent back inside a JsonContent.
            return new JsonContent(_reportsFacade.GetBAMProcessLoadAnalysis(credential));
        }

        /// <summary>
        /// Gets the resources
        /// </summary>
        /// <returns>
        /// List of resources
        /// </returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMyReports)]
        [Route("BAM/Resources/MyTeam")]
        public JsonContent GetResourceTask()
        {
            // Same credential and page check sequence as GetBAMProcessLoadAnalysis, here for the
            // team resource list.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // The facade is given only the credential; the team it reports on comes from that
            // credential.
            return new JsonContent(_reportsFacade.GetResourceMyTeam(credential));
        }

        /// <summary>
        /// Gets the dimensions
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>
        /// List of dimension
        /// </returns>
        [HttpPost]
        [Route("Components/DimensionsList")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMyReports, AuthorizationPages.Oem_BpmAdminQueries, AuthorizationPages.Oem_BpmMonitoring)]
        public DimensionModel GetDimensionsList([FromBody] FormDataCollection formData)
        {
            // This action loads the credential with LoadCredential and then checks it with
            // ValidatePageAuthorizationAny against the three pages named in its attribute.
            ICredential credential = _authenticationService.LoadCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());

            // The result type is DimensionModel, so the call goes to the generic Execute: a
            // missing or empty "filters" field throws ArgumentException with the message
            // {'error':'no process selected'} before the facade runs.
            return Execute(formData, "filters", (c, p) => _reportsFacade.GetDimensionList(c, p));
        }

        /// <summary>
        /// Gets the sensor dimensions
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>
        /// List of dimension
        /// </returns>
        [HttpPost]
        [Route("Components/SensorDimensionsList")]
        public DimensionModel GetSensorDimensionsList([FromBody] FormDataCollection formData)
        {
            // The body calls no authorization method; the sensor dimensions are fetched by the
            // same Execute path, reading the "filters" form field and rejecting it when empty.
            return Execute(formData, "filters", (c, p) => _reportsFacade.GetSensorDimensionsList(c, p));
        }

        /// <summary>
        /// Gets the system dimensions
        /// </summary>
        /// <returns>
        /// List of dimension
        /// </returns>
        [HttpGet]
        [Route("Components/SystemDimensionsList")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMyReports)]
        public DimensionModel GetSystemDimensionsList()
        {
            // GET action with no form input, so the credential is passed to the facade directly
            // without Execute.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());

            // The facade returns a DimensionModel, which Web API serializes itself; no JsonContent
            // wrapper is used here.
            return _reportsFacade.GetSystemDimensionList(credential);
        }

        /// <summary>
        /// Gets the dimension items
        /// </summary>
        /// <param name="formData">Form data</param>
        /// <returns>
        /// List of dimension items
        /// </returns>
        [HttpPost]
        [Route("Components/DimensionItems")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMyReports, AuthorizationPages.Oem_BpmAdminQueries, AuthorizationPages.Oem_BpmMonitoring)]
        public DimensionItemModel GetDimensionItems([FromBody] FormDataCollection formData)
        {
            // The credential is read and checked here, then read again inside Execute; both reads
            // come from the same HttpContext.Current.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());

            // The fourth argument is a string, so the generic Execute is used with a custom
            // message: an empty "dimension" field throws ArgumentException with the message
            // {'error':'no dimension selected'}.
            return Execute(formData, "dimension", (c, p) => _reportsFacade.GetDimensionItems(c, p), "no dimension selected");
        }

        /// <summary>
        /// Gets the deploy process
        /// </summary>
        /// <returns>
        /// List of process
        /// </returns>
        [HttpGet]
        [Route("Components/Processes")]
        public JsonContent GetAnalyticsTasks()
        {
            // The credential is read and passed to the facade, and the body runs no page check
            // before returning the process list.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // The credential decides which processes the facade lists.
            return new JsonContent(_reportsFacade.GetProcesses(credential));
        }

        /// <summary>
        /// Gets the deploy process with version and process loaded
        /// </summary>
        /// <returns>
        /// List of process loaded
        /// </returns>
        [HttpGet]
        [Route("Components/ProcessesVersion")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMonitoring, AuthorizationPages.Oem_BpmMyCaseList, AuthorizationPages.Oem_BpmMyReports, AuthorizationPages.Oem_BpmAnalytics, AuthorizationPages.Oem_BpmAdminQueries)]
        public JsonContent ProcessesVersion()
        {
            // Five pages are listed on this action and checked with the Any form of the
            // validation.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());

            // Returns processes with version information, serialized into a JsonContent.
            return new JsonContent(_reportsFacade.GetProcessesVersion(credential));
        }

        /// <summary>
        /// Gets the deploy process with version and process loaded
        /// </summary>
        /// <returns>
        /// List of process loaded
        /// </returns>
        [HttpGet]
        [Route("Components/ProcessesVersion/IncludeEmbedded")]
        public JsonContent ProcessesVersionWithEmbedded()
        {
            // The credential is passed to the service resolved below.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            {
                // The factory key chooses the process list implementation that includes embedded
                // processes; other keys would return a different list.
                var service = _processListServiceFactory.GetInstance(PrireNor.Analysis.ClientFacade.ReportsKeyFacade.EReportsEmbeddedProcessKeyType.ReportsGetIncludeEmbedded);
                // The selected service builds the versioned list for this credential.
                return new JsonContent(service.GetProcessListVersion(credential));
            }
        }

        /// <summary>
        /// Gets the process definition
        /// </summary>
        /// <param name="processId">process ID</param>
        /// <returns>
        /// process definition
        /// </returns>
        [HttpGet]
        [Route("Components/ProcessDefinition")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmProcessViewer)]
        public JsonContent ProcessDefinition(int processId)
        {
            // The attribute names Oem_BpmProcessViewer, but the body passes Undefined below.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Passing Undefined skips the page test in ValidateAccessToPage, so only access to the
            // application owning workflow processId is checked; a failure throws before the
            // definition is loaded.
            ValidateAccessToPage(credential, AuthorizationPages.Undefined, processId);
            // The facade call takes only processId; access was already settled above.
            return new JsonContent(_reportsFacade.GetProcessDefinition(processId));
        }

        /// <summary>
        /// Gets the process graphic info
        /// </summary>
        /// <param name="processId">process id</param>
        /// <returns>the web graphic</returns>
        [HttpGet]
        [Route("Components/ProcessGraphicInfo")]
        public JsonContent ProcessGraphicInfo(int processId)
        {
            // The credential must be loaded before ValidateAccessToPage, which needs it for both
            // checks.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Unlike ProcessDefinition, this passes a real page, so the user needs both
            // Oem_BpmProcessViewer and access to the process's application.
            ValidateAccessToPage(credential, AuthorizationPages.Oem_BpmProcessViewer, processId);
            // Reached only when both access checks passed.
            return new JsonContent(_reportsFacade.GetProcessGraphicInfo(processId));
        }

        /// <summary>
        /// Gets all paths from one task to another
        /// </summary>
        /// <param name="processId">process ID</param>
        /// <param name="taskFrom">task from</param>
        /// <param name="taskTo">task to</param>
        /// <returns>
        /// all paths
        /// </returns>
        [HttpGet]
        [Route("Components/AllPathsFromTask")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmCaseDetails)]
        public JsonContent GetAllPathsFromTask(int processId, string taskFrom, string taskTo)
        {
            // Uses LoadCredential and the Any check, like GetDimensionsList.
            ICredential credential = _authenticationService.LoadCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());

            // The path search uses only the process and the two task names; the credential is not
            // passed on.
            return new JsonContent(_reportsFacade.GetAllPathsFromTask(processId, taskFrom, taskTo));
        }

        /// <summary>
        /// Gets the sensors
        /// </summary>
        /// <returns>
        /// List of sensors
        /// </returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.Oem_BpmCaseDetails)]
        [Route("Sensors")]
        public JsonContent SensorList()
        {
            // Sensor endpoints share the Oem_BpmCaseDetails page; each one repeats this credential
            // and page check.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // Returns the sensor list for the current credential as JSON.
            return new JsonContent(_reportsFacade.GetSensorList(credential));
        }

        /// <summary>
        /// Delete Counter
        /// </summary>
        /// <param name="id">id of counter</param>
        /// <returns>
        /// Response of success or not
        /// </returns>
        [HttpDelete]
        [AuthorizedPages(AuthorizationPages.Oem_BpmCaseDetails)]
        [Route("Sensors/Counter")]
        public JsonContent DeleteCounter(int id)
        {
            // The page check runs before the delete, so an unauthorized caller gets an exception
            // and no counter is removed.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // Wraps the facade's delete result in JsonContent.
            return new JsonContent(_reportsFacade.DeleteCounter(id));
        }

        /// <summary>
        /// Delete StopWatch
        /// </summary>
        /// <param name="id">id of StopWatch</param>
        /// <returns>
        /// Response of success or not
        /// </returns>
        [HttpDelete]
        [AuthorizedPages(AuthorizationPages.Oem_BpmCaseDetails)]
        [Route("Sensors/Stopwatch")]
        public JsonContent DeleteDeleteStopWatch(int id)
        {
            // Same check-then-delete order as DeleteCounter, applied to a stopwatch sensor.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // The facade result reports whether the stopwatch delete succeeded.
            return new JsonContent(_reportsFacade.DeleteStopWatch(id));
        }

        /// <summary>
        /// Deletes the analysis query.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>Response of success or not</returns>
        [HttpDelete]
        [Route("AnalysisQueries")]
        public JsonContent DeleteAnalysisQuery(int id)
        {
            // The body runs no page check; the credential is passed with the id to
            // DeleteAnalysisQuery.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // The facade receives the credential together with the query id.
            return new JsonContent(_reportsFacade.DeleteAnalysisQuery(id, credential));
        }

        /// <summary>
        /// Loads the analysis query.
        /// </summary>
        /// <returns>Query definition</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.Oem_BpmAnalysisQueries, AuthorizationPages.Oem_BpmMonitoring)]
        [Route("AnalysisQueries")]
        public JsonContent LoadAnalysisQuery()
        {
            // Both pages in the attribute apply to this check.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // Returns the analysis queries for this credential.
            return new JsonContent(_reportsFacade.LoadAnalysisQueries(credential));
        }

        /// <summary>
        /// Generate report to excel
        /// </summary>
        /// <param name="reportName">Name of report.</param>
        /// <param name="filters">Filters</param>
        /// <param name="idUser">The ID user.</param>
        /// <returns>
        /// Excel content
        /// </returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("reportToExcel")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMyReports, AuthorizationPages.Oem_BpmAdminQueries)]
        public ExcelContent ReportToExcel(string reportName, string filters, int idUser = -1)
        {
            // The credential and page check run before any report is built.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());

            //decode received parameter
            string filterDecoded = WebUtility.HtmlDecode(filters);

            // Filters arrive HTML-encoded, for example "&amp;" in the query string, and are
            // decoded before this call; idUser defaults to -1 when omitted, and the byte array
            // comes from the Content of the facade result.
            byte[] excel = _reportsFacade.ReportToExcel(credential, reportName, filterDecoded, idUser).Content;

            // The download is always named report.xlsx, whatever reportName was requested.
            return new ExcelContent(excel, "report.xlsx");
        }

        /// <summary>
        /// Generate report to excel based on a filter
        /// </summary>
        /// <param name="formData">form data</param>
        /// <returns>
        /// Excel content
        /// </returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("caseListToExcel")]
        [AuthorizedPages(AuthorizationPages.Oem_BpmMonitoring, AuthorizationPages.Oem_BpmMyCaseList, AuthorizationPages.Oem_BpmMyReports, AuthorizationPages.Oem_BpmAnalytics, AuthorizationPages.Oem_BpmAdminQueries)]
        public ExcelContent DetailsToExcel([FromBody] FormDataCollection formData)
        {
            // Reads "filters" and "user" from the posted form before any credential check.
            string filter = formData.Get("filters");
            // The "user" field must be a GUID string for the parse further down.
            string userGuid = formData.Get("user");

            // The page check covers the five pages listed on this action.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Checked with the Any form of page validation.
            _authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());

            // Guid.Parse throws ArgumentNullException when "user" is absent and FormatException
            // when it is not a GUID, so either case ends the request before the export.
            int? idUser = PrirenorIdUtil.GetUser(Guid.Parse(userGuid));

            // A null user id from the lookup is sent to the facade as -1.
            byte[] excel = _reportsFacade.DetailListToExcel(credential, filter, idUser ?? -1).Content;

            // Returned under the fixed file name report.xlsx.
            return new ExcelContent(excel, "report.xlsx");
        }

        /// <summary>
        /// Check if have access to view the case
        /// </summary>
        /// <param name="idCase">Case Id</param>
        /// <param name="idUser">user Id</param>
        /// <returns>
        /// yes or no
        /// </returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("caseAccess")]
        public JsonContent CaseAccess(int idCase, int idUser = -1)
        {
            // The answer depends only on idCase and this credential; no page check runs first.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // Asks the case access service whether this credential may open the case.
            var result = _caseAccessServices.IsAccessGranted(idCase, credential);
            // Formatting.None yields compact JSON, for example {"canAccess":true}.
            var response = JsonConvert.SerializeObject(new { canAccess = result }, Formatting.None);
            // The serialized string is returned as JsonContent.
            return new JsonContent(response);
        }

        /// <summary>
        /// Get Case Summary File
        /// </summary>
        /// <param name="radNumber">The RadNumber with which you want to search the case summary</param>
        /// <returns>
        /// Binary Content
        /// </returns>
        [HttpGet]
        [Route("CaseSummary/{radNumber:length(0,50)}")]
        public BinaryContent GetCaseSummary(string radNumber)
        {
            // The route constraint limits radNumber to at most 50 characters; a longer value does
            // not match the route, so this action never sees it.
            CaseSummaryResponse response = _caseSummaryService.CreateCaseReport(_authenticationService.LoadCredential(HttpContext.Current), radNumber);
            // The summary is always sent as application/pdf under the file name the service
            // returns.
            return new BinaryContent(response.CaseSummaryFile, "application/pdf", response.FileName);
        }

        /// <summary>
        /// Returns the BPU report as a PDF after a page check against Oem_ViewCorporateKnowledge.
        /// </summary>
        [HttpGet]
        [Route("BPU")]
        [AuthorizedPages(AuthorizationPages.Oem_ViewCorporateKnowledge)]
        public async Task<BinaryContent> GetBPUReport()
        {
            // Walks the current call stack for the first frame whose method is declared on this
            // controller's type, so the check below gets GetBPUReport with its attributes; it runs
            // before the first await, while that frame is still on the stack.
            MethodBase method = new StackTrace().GetFrames().Select(frame => frame.GetMethod()).FirstOrDefault(item => item.DeclaringType == GetType());
            // The credential is read before the await as well, while HttpContext.Current is still
            // set for this request.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // The check uses the method found on the stack instead of GetCurrentMethod.
            _authorizationFacade.ValidatePageAuthorization(credential, method);

            // The report is built asynchronously by the BPU provider.
            var report = await _bpuProvider.GetReport();
            // The BPU file is returned as application/pdf with the provider's file name.
            return new BinaryContent(report.BPUFile, "application/pdf", report.FileName);

        }

        /// <summary>
        /// String-returning helper: reads one form field, and only when validateParameter is true
        /// does an empty value give a fixed error JSON instead of calling the action.
        /// </summary>
        private JsonContent Execute(FormDataCollection formData, string parameterName, ReportsStringDelegate action, bool validateParameter = false)
        {
            // The field value is read as a string; the final argument to GetFormValue is passed as
            // true.
            string parameter = WebApiUtil.GetFormValue<string>(formData, parameterName, true);
            // The credential comes from the current request, not from the caller, so this helper
            // must run inside a request.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            string result;
            // With the default validateParameter false, an empty or missing field still reaches
            // the action.
            if (validateParameter && string.IsNullOrEmpty(parameter))
            {
                // The error text is returned as a normal JsonContent body, not as an exception.
                result = "{'error':'no process selected'}";
            }
            else
            {
                // On success the action's string is sent back unchanged.
                result = action(credential, parameter);
            }

            return new JsonContent(result);
        }

        /// <summary>
        /// Typed helper: unlike the string version it always rejects an empty field, by throwing
        /// instead of returning an error body.
        /// </summary>
        private T Execute<T>(FormDataCollection formData, string parameterName, ReportsFunction<T> action, string voidParameterMessage = "no process selected")
        {
            // Same form read as the string overload.
            string parameter = WebApiUtil.GetFormValue<string>(formData, parameterName, true);
            // The credential is read before the empty check, so it is loaded even when the call is
            // then rejected.
            ICredential credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Both null and "" count as missing.
            if (string.IsNullOrEmpty(parameter))
            {
                // The doubled braces are format escapes; with "no dimension selected" the message
                // becomes {'error':'no dimension selected'}.
                throw new ArgumentException(string.Format("{{'error':'{0}'}}", voidParameterMessage));
            }

            // Only a non-empty parameter reaches the typed action.
            return action(credential, parameter);
        }

        /// <summary>
        /// Validate Access to Page
        /// </summary>
        /// <param name="credential">User credential</param>
        /// <param name="authorizationPages">page context</param>
        /// <param name="idWorkflow">id workflow</param>
        private void ValidateAccessToPage(ICredential credential, AuthorizationPages authorizationPages, int idWorkflow)
        {
            // Finds the application owning workflow idWorkflow, whose Guid is needed for the
            // application check.
            var application = Prirenor.DataServices.DataContext.Processes.GetApplicationByWorkflow(idWorkflow);
            // Undefined means no page check at all; any other page must pass HasAccessToPage.
            bool hasAccessToPage = authorizationPages == AuthorizationPages.Undefined || _blAuthorization.HasAccessToPage(credential, authorizationPages);
            // The application check runs in every case, including when the page check is skipped
            // or has already failed.
            bool hasAccessToApplication = _blAuthorization.HasAccessToApplication(credential, application.Guid);

            // Access is granted only when both checks pass.
            ValidateResponseAuthoriozation(hasAccessToPage && hasAccessToApplication);
        }

        /// <summary>
        /// Turns a denied access decision into an HttpException that ends the request.
        /// </summary>
        private static void ValidateResponseAuthoriozation(bool isAccessGranted)
        {
            // Returns without effect when access is granted.
            if (!isAccessGranted)
            {
                // The exception carries status 503 (ServiceUnavailable) with the message
                // "Unauthorized access".
                throw new HttpException((int)HttpStatusCode.ServiceUnavailable, "Unauthorized access");
            }
        }
    }
}
