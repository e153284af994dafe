using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web;
using System.Web.Http;
using Prirenor.BusinessEntities.Processes;
using PrireNor.Authentication;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model;
using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Authentication.Service;
using PrireNor.Web.Interfaces.AdhocProcesses;
using PrireNor.Web.Interfaces.AdhocProcesses.Model;
using PrireNor.Web.Services.Rest.ProcessesHandler.Facade;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata;
using PrireNor.Web.Interfaces.Entities.Model;

namespace PrivaTo.Rest.Controllers.Processes
{
    /// <summary>
    /// Controller for the processes api methods
    /// </summary>

    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Processes")]        
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Request)]
    public class ProcessesRestController : ApiController, IProcessesRestController
    {
        #region Fields
        /// <summary>
        /// Every field is set once in the constructor and never reassigned. All actions reach the
        /// business layer only through these services.
        /// </summary>
        private readonly IProcessesHandlerFacade _businessFacade;
        private readonly IProcessesMapHandlerFacade _processesMapHandlerFacade;
        private readonly IProcessesDataHandlerFacade _processesDataHandlerFacade;
        private readonly IProcessSerializer _processSerializer;
        private readonly IStartLiveProcessService _startLiveProcessService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        #endregion

        #region Constructors
        /// <summary>
        /// <see cref="ProcessesRestController" /> Inizializes the ProcessesController with given Facade instances
        /// </summary>
        /// <param name="processesHandlerFacade">IProcessesFacade instance</param>
        /// <param name="processesMapHandlerFacade">IProcessesMapFacade instance</param>
        /// <param name="processesDataHandlerFacade">IProcessesDataFacade instance</param>
        /// <param name="processSerializer">ProcessSerializer instance</param>
        /// <param name="startLiveProcessService">IStartLiveProcessService instance</param>
        /// <param name="authenticationService">IAuthenticationService instance</param>
        /// <param name="authorizationFacade">IAuthorizationFacade instance</param>
        public ProcessesRestController(
            IProcessesHandlerFacade processesHandlerFacade,
            IProcessesMapHandlerFacade processesMapHandlerFacade,
            IProcessesDataHandlerFacade processesDataHandlerFacade,
            IProcessSerializer processSerializer,
            IAuthenticationService authenticationService,
            IStartLiveProcessService startLiveProcessService,
            IAuthorizationHandlerFacade authorizationFacade)
        {
            _businessFacade = processesHandlerFacade;
            _processesMapHandlerFacade = processesMapHandlerFacade;
            _processesDataHandlerFacade = processesDataHandlerFacade;
            _processSerializer = processSerializer;
            _startLiveProcessService = startLiveProcessService;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }


        #endregion

        #region GET
        /// <summary>
        /// Get all the processes tree
        /// </summary>
        /// <param name="taskState">Status to filter task in the process</param>
        /// <param name="onlyFavorites">Specify if the list must show only show the favourites</param>
        /// <param name="myActivities">Specify if the list must show only show the my activities</param>
        /// <param name="idCustomFolder">Id of the Custom Folder, -1 to get all cases</param>
        /// <param name="idSimpleSmartFolder">Id of the Simple Smart Folder, -1 to get all cases</param>
        /// <param name="idWorkflow">Id of the workflow, -1 to get all cases</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route]
        public JsonContent GetAllProcesses(
            string taskState = null,
            bool onlyFavorites = false,
            bool myActivities = false,
            int idCustomFolder = -1,
            int idSimpleSmartFolder = -1,
            int idWorkflow = -1,
            bool mobileDevice = false)
        {
            // The facades are handed HttpContext.Current, which is null on any thread outside an
            // ASP.NET request, so these calls must stay on the request thread. The facade takes
            // myActivities after idWorkflow, not in the action's parameter order. Keep the
            // argument order as it stands: swapping two bools or two ints still compiles.
            var processesList = _businessFacade.GetAllProcesses(HttpContext.Current, taskState, onlyFavorites, idCustomFolder, idSimpleSmartFolder, idWorkflow, myActivities, mobileDevice);

            return _processSerializer.Serialize(processesList);
        }

        /// <summary>
        /// Get inboxdata information to be displayed of
        /// </summary>
        /// <param name="idWFClass">Id of the process, -1 for all</param>
        /// <param name="idWorkflow">Id of the workflow (fired task) instance</param>
        /// <param name="taskState">Status to filter task in the process</param>
        /// <param name="page">Number of the page to get</param>
        /// <param name="pageSize">Number of rows per page</param>
        /// <param name="orderFieldName">Property to order</param>
        /// <param name="order">Ascent or descen order</param>
        /// <param name="group">Grouping parameter</param>
        /// <param name="orderType">Number or character type - for ordering columns</param>
        /// <param name="onlyFavorites">Specify if the list must show only show the favourites</param>
        /// <param name="idCase">Looks up cases with idCase like this value</param>
        /// <param name="radNumber">Looks up cases with radNumber like this value</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [AuthorizedPages(new AuthorizationPages[] { AuthorizationPages.MyPendingsGrid, 
                                                    AuthorizationPages.SearchCases })]
        [Route("CustomizedColumnsData")]
        public JsonContent GetCustomizedColumnsData(
            int idWFClass = -1,
            int idWorkflow = -1,
            string taskState = null,
            int page = 1,
            int pageSize = 10,
            string orderFieldName = "",
            string order = "",
            string group = "",
            string orderType = "",
            bool onlyFavorites = false,
            int idCase = -1,
            string radNumber = "",
            bool mobileDevice = false)
        {
            var serviceCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // MethodInfo.GetCurrentMethod() returns the method that is running, so it must be
            // called here in the action. Called from GetCasesData, it would pass the helper, which
            // has no [AuthorizedPages] attribute. This action lists two pages and uses the Any
            // variant, unlike InboxSearchCases. The check runs before any case data is read.
            _authorizationFacade.ValidatePageAuthorizationAny(serviceCredential, MethodInfo.GetCurrentMethod());
            return GetCasesData(idWFClass, idWorkflow, taskState,
                                page, pageSize,
                                orderFieldName, order, group,
                                orderType, onlyFavorites, idCase,
                                radNumber, mobileDevice);
        }

        /// <summary>
        /// Get data of the inbox information to be displayed of
        /// </summary>
        /// <param name="idWFClass">Id of the process, -1 for all</param>
        /// <param name="idWorkflow">Id of the workflow (fired task) instance</param>
        /// <param name="taskState">Status to filter task in the process</param>
        /// <param name="page">Number of the page to get</param>
        /// <param name="pageSize">Number of rows per page</param>
        /// <param name="orderFieldName">Property to order</param>
        /// <param name="order">Ascent or descen order</param>
        /// <param name="group">Grouping parameter</param>
        /// <param name="orderType">Number or character type - for ordering columns</param>
        /// <param name="onlyFavorites">Specify if the list must show only show the favourites</param>
        /// <param name="idCase">Looks up cases with idCase like this value</param>
        /// <param name="radNumber">Looks up cases with radNumber like this value</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.SearchCases)]
        [Route("InboxSearchCases")]
        public JsonContent InboxSearchCases(
            int idWFClass = -1,
            int idWorkflow = -1,
            string taskState = null,
            int page = 1,
            int pageSize = 10,
            string orderFieldName = "",
            string order = "",
            string group = "",
            string orderType = "",
            bool onlyFavorites = false,
            int idCase = -1,
            string radNumber = "",
            bool mobileDevice = false)
        {
            var serviceCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Same check as GetCustomizedColumnsData, but this action lists only SearchCases and
            // uses the single-page validation. Both actions then share GetCasesData, so only the
            // authorization differs between them.
            _authorizationFacade.ValidatePageAuthorization(serviceCredential, MethodInfo.GetCurrentMethod());
            return GetCasesData(idWFClass, idWorkflow, taskState,
                                page, pageSize,
                                orderFieldName, order, group,
                                orderType, onlyFavorites, idCase,
                                radNumber, mobileDevice);
        }

        /// <summary>
        /// Gets a list of processes for the specified Category 
        /// </summary>
        /// <param name="idApp">Id of the specified Application</param>
        /// <param name="idCategory">Id of the specified Category</param>
        /// <param name="onlyProcess">Flag to fill application with only process</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route("Categories")]        
        public JsonContent GetCategory(int idApp = -1, int idCategory = -1, bool onlyProcess = false, bool mobileDevice = false)
        {
            // Same facade call as GetCategories_, but the result is serialized without a wrapping
            // key. Clients of the two routes expect different shapes, so one cannot be folded into
            // the other.
            var categoriesFacate = _businessFacade.GetProcessesTree(HttpContext.Current, idApp, idCategory, onlyProcess, mobileDevice);
            return _processSerializer.Serialize(categoriesFacate);
        }

        /// <summary>
        /// Gets the list of recent processes viewed for the current user 
        /// </summary>
        /// <param name="decreasePercent">Lapsus of download</param>
        /// <param name="numberOfProcesses">Size of the list</param>
        /// <param name="onlyLastProcesses">indicates if it is only for the userworkitem. false if gets categoryClass and processuser info, true if not</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route("RecentProcesses")]
        public JsonContent GetRecentProcesses(int decreasePercent = 10, int numberOfProcesses = 5, bool onlyLastProcesses = true, bool mobileDevice = false)
        {
            var recentProcesses = _businessFacade.GetRecentProcesses(HttpContext.Current, decreasePercent, numberOfProcesses, onlyLastProcesses, mobileDevice);
            return _processSerializer.Serialize(recentProcesses);
        }

        /// <summary>
        /// Get metadata and data of the inbox information to be displayed of
        /// </summary>
        /// <param name="idWFClass">Id of the process, -1 for all</param>
        /// <param name="idWorkflow">Id of the workflow (fired task) instance</param>
        /// <param name="taskState">Status to filter task in the process</param>
        /// <param name="page">Number of the page to get</param>
        /// <param name="pageSize">Number of rows per page</param>
        /// <param name="orderFieldName">Property to order</param>
        /// <param name="order">Ascent or descen order</param>
        /// <param name="group">Grouping parameter</param>
        /// <param name="orderType">Number or character type - for ordering columns</param>
        /// <param name="onlyFavorites">Specify if the list must show only show the favourites</param>
        /// <param name="idCase">Looks up cases with idCase like this value</param>
        /// <param name="radNumber">Looks up cases with radNumber like this value</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>requested information</returns>
        [HttpGet]
        [Route("CustomizedColumnsDataInfo")]
        public JsonContent GetCustomizedColumnsDataInfo(
            int idWFClass = -1,
            int idWorkflow = -1,
            string taskState = null,
            int page = 1,
            int pageSize = 10,
            string orderFieldName = "",
            string order = "",
            string group = "",
            string orderType = "",
            bool onlyFavorites = false,
            int idCase = -1,
            string radNumber = "",
            bool mobileDevice = false)
        {
            // The facade takes idWorkflow after onlyFavorites, not next to idWFClass. Several
            // neighbouring arguments are ints or strings, so a wrong order still compiles. The ??
            // coalescing keeps null away from the facade for the string filters. taskState is
            // passed as is and defaults to null.
            var casesData = _businessFacade.GetCustomizedColumnsDataInfo(
                HttpContext.Current, 
                idWFClass, 
                taskState, 
                page, 
                pageSize, 
                orderFieldName ?? string.Empty, 
                order ?? string.Empty, 
                group ?? string.Empty, 
                orderType ?? string.Empty, 
                onlyFavorites, 
                idWorkflow, 
                idCase, 
                radNumber ?? string.Empty, 
                mobileDevice);
            return _processSerializer.Serialize(casesData);
        }

        /// <summary>
        /// Get the cases associated to the current user case list
        /// </summary>
        /// <param name="page">Number of page to get</param>
        /// <param name="pageSize">Number of rows per page</param>
        /// <param name="numberOfFields">Number of fields to show in the case list</param>
        /// <param name="idWfClass">Process where you want to look the cases</param>
        /// <returns>CasesList with the list of cases to display</returns>
        [HttpGet]
        [Route("SearchCases")]
        public JsonContent GetCases(int page = 1, int pageSize = 10, int numberOfFields = -1, int idWfClass = -1)
        {
            var casesList = _businessFacade.GetCases(HttpContext.Current, page, pageSize, numberOfFields, idWfClass);
            return _processSerializer.Serialize(casesList);
        }

        /// <summary>
        /// Gets the applications
        /// </summary>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route("Applications")]
        public JsonContent GetApplications()
        {
            var applicationList = _businessFacade.GetApplications(HttpContext.Current);

            return _processSerializer.Serialize(applicationList);
        }

        /// <summary>
        /// Gets a list of categories for the current user
        /// </summary>
        /// <param name="idApp">Id of the Application to filter</param>
        /// <param name="idCategory">Id of the Category to filter</param>
        /// <param name="onlyProcess">Flag to load only the processes</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route("getCategories")]
        public JsonContent GetCategories_(int idApp = -1, int idCategory = -1, bool onlyProcess = false, bool mobileDevice = false)
        {
            var categories = _businessFacade.GetProcessesTree(HttpContext.Current, idApp, idCategory, onlyProcess, mobileDevice);
            // The "categories" key wraps the tree under that name, which the Categories route does
            // not do.
            return _processSerializer.Serialize("categories", categories);
        }

        /// <summary>
        /// Gets the list of processes of an application
        /// </summary>
        /// <param name="idApp">Id of the Application</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route("getApplicationProcesses")]
        public JsonContent GetApplicationProcesses(int idApp = -1)
        {
            var workflowList = _businessFacade.GetApplicationProcesses(HttpContext.Current, idApp);
            return _processSerializer.Serialize(workflowList);
        }

        /// <summary>
        /// Gets a list of versions for the current user
        /// </summary>
        /// <param name="idWFClass">Id of the WorkFlowClass</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route("Version")]
        [AuthorizedPages(AuthorizationPages.ProcessesManager)]
        public JsonContent GetProcessVersion(int idWFClass = -1)
        {
            var serviceCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Authorization is checked before the version lookup, so an unauthorized caller gets
            // no data.
            _authorizationFacade.ValidatePageAuthorization(serviceCredential, MethodInfo.GetCurrentMethod());

            var version = this._businessFacade.GetProcessVersion(HttpContext.Current, idWFClass);
            return _processSerializer.Serialize(version);
        }

        /// <summary>
        /// Gets the list of tasks of a process version
        /// </summary>
        /// <param name="idWfClass">Id of the workflowClass</param>
        /// <param name="version">Selected version to filter</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>JsonContent with the information</returns>
        [HttpGet]
        [Route("Version/{version:length(0,100)}/Tasks")]
        [AuthorizedPages(AuthorizationPages.ProcessesManager)]
        public JsonContent GetProcessTasks(int idWfClass = -1, string version = "", bool mobileDevice = false)
        {
            var serviceCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(serviceCredential, MethodInfo.GetCurrentMethod());

            // The route template limits version to at most 100 characters. The ?? keeps null out
            // when the value is not bound.
            var tasks = _businessFacade.GetProcessTasks(HttpContext.Current, idWfClass, version ?? string.Empty, mobileDevice);
            return _processSerializer.Serialize(tasks);
        }

        /// <summary>
        /// Gets the workflow classes
        /// </summary>
        /// <returns>Workflow class list</returns>
        [HttpGet]
        [Route("WorkflowClasses")]
        public JsonContent WorkflowClasses()
        {
            // Unlike most reads here, this facade call takes no HttpContext.
            var workflowClasses = this._businessFacade.WorkflowClasses();
            return _processSerializer.Serialize(workflowClasses);
        }

        /// <summary>
        /// Gets list of tasks by workflow
        /// </summary>
        /// <param name="idWorkflow">Workflow identificator</param>
        /// <returns>List of tasks</returns>
        [HttpGet]
        [Route("TasksByWorkflow")]
        public JsonContent TasksByWorkflow(int idWorkflow)
        {
            // idWorkflow has no default, so a request without it in the query string does not
            // match this action.
            var tasks = this._businessFacade.GetTasksByWorkflow(idWorkflow);
            return _processSerializer.Serialize(tasks);
        }
        #endregion

        #region POST

        /// <summary>
        /// Modifies the duration limit of the workflow
        /// </summary>
        /// <param name="idWorkflow">Identificator of the workflow</param>
        /// <param name="formData">Form data with duration parameter</param>
        /// <returns>JsonContent information</returns>
        [HttpPost]
        [Route("{idWorkflow:int}/Duration")]
        [AuthorizedPages(AuthorizationPages.ProcessesManager)]
        public JsonContent ModifyProcessDuration(int idWorkflow, [FromBody] FormDataCollection formData)
        {
            var serviceCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(serviceCredential, MethodInfo.GetCurrentMethod());

            // duration is read with the flag set to true and a fallback of 0. The optional fields
            // in StartProcess pass false with their own defaults.
            var duration = WebApiUtil.GetFormValue<int>(formData, "duration", true, 0);
            var workflow = _businessFacade.ModifyProcessDuration(idWorkflow, duration);
            return _processSerializer.Serialize(workflow);
        }

        /// <summary>
        /// Modifies the duration limit of the task
        /// </summary>
        /// <param name="idTask">Identificator of the task</param>
        /// <param name="formData">Form data with duration parameter</param>
        /// <returns>JsonContent information</returns>
        [HttpPost]
        [Route("Task/{idTask:int}/Duration")]
        [AuthorizedPages(AuthorizationPages.ProcessesManager)]
        public JsonContent ModifyTaskDuration(int idTask, [FromBody] FormDataCollection formData)
        {
            var serviceCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(serviceCredential, MethodInfo.GetCurrentMethod());

            var duration = WebApiUtil.GetFormValue<int>(formData, "duration", true, 0);
            var task = _businessFacade.ModifyTaskDuration(idTask, duration);
            return _processSerializer.Serialize(task);
        }

        /// <summary>
        /// Gets the information about the offline processes tree
        /// </summary>
        /// <param name="removeOnlineItems">Checks if must be removed the items that can't be taken offline</param>
        /// <returns>All the information related to the processes that can be taken offline</returns>
        [HttpGet]
        [Route("OfflineProcessTree")]
        public JsonContent OfflineProcessTree(bool removeOnlineItems = false)
        {
            var tree = this._businessFacade.OfflineProcessTree(HttpContext.Current, removeOnlineItems);
            return _processSerializer.Serialize(tree);
        }

        /// <summary>
        /// Start a new Process given its identifier
        /// </summary>
        /// <param name="idProcess">The process identifier</param>
        /// <param name="formData">Form data with generic metadata parameters</param>
        /// <returns>>Started process information</returns>
        [HttpPost]
        [Route("StartProcess/{idProcess:int}")]
        public JsonContent StartProcess(int idProcess, [FromBody] FormDataCollection formData)
        {
            var entityMapping = WebApiUtil.GetFormValue<string>(formData, "entityMapping", false, string.Empty);
            // idParentCase falls back to 0 when absent, while idOrganization below falls back to
            // -1.
            var idParentCase = WebApiUtil.GetFormValue<int>(formData, "idParentCase", false, 0);
            var idOrganization = WebApiUtil.GetFormValue<int>(formData, "idOrganization", false, -1);
            // -1 marks "no organization given" and picks the overload without an organization. A
            // caller who sends idOrganization=-1 explicitly gets the same result as one who omits
            // it. The two StartProcess actions share a route template and differ only by the int
            // and Guid constraints, which decide which one a request reaches.
            var startProcessInformation = idOrganization == -1 ? 
                _businessFacade.StartProcess(HttpContext.Current, idProcess, entityMapping, idParentCase) :  
                _businessFacade.StartProcess(HttpContext.Current, idProcess, entityMapping, idParentCase, idOrganization);
            return _processSerializer.Serialize(startProcessInformation);
        }

        /// <summary>
        /// Start a new Process given its identifier
        /// </summary>
        /// <param name="processId">The process identifier</param>
        /// <param name="formData">Form data with generic metadata parameters</param>
        /// <returns>>Started process information</returns>
        [HttpPost]
        [Route("StartProcess/{processId:Guid}")]
        public AdhocProcessInfo StartProcess(Guid processId, [FromBody] FormDataCollection formData)
        {
            // The fallback here is 0, not -1 as in the int overload. The value is always written
            // to the credential, so an absent field sets idOrganizationForNewCase to 0.
            var idOrganization = WebApiUtil.GetFormValue<int>(formData, "idOrganization", false, 0);
            // The direct cast throws InvalidCastException if LoadCredential returns anything other
            // than a CCredential.
            var credential = (CCredential)_authenticationService.LoadCredential(HttpContext.Current);
            credential.idOrganizationForNewCase = idOrganization;
            // The AdhocProcessInfo is returned as a model, not as JsonContent, so Web API's
            // content negotiation formats it rather than _processSerializer.
            return _startLiveProcessService.Start(processId, credential);
        }

        /// <summary>
        /// Checks if the specified Workflow has a start event form
        /// </summary>
        /// <param name="guidWFClass">GUID of the Workflow</param>
        /// <returns>JsonContent containing boolean key hasStartForm informing if the Workflow has a start event form</returns>
        /// <exception cref="ArgumentNullException">If WorkFlow is Null</exception>
        [HttpGet]
        [Route("HasStartForm")]
        public JsonContent HasStartForm(Guid guidWFClass)
        {
            // guidWFClass has no default, so a request without it does not match this action.
            var hasStartForm = this._businessFacade.HasStartForm(guidWFClass);
            // The response carries a single value under the key hasStartForm, and clients read
            // that exact name.
            return new JsonContent(Serializer.SerializeValue("hasStartForm", hasStartForm));
        }
        #endregion

        #region Map Actions
        /// <summary>
        /// Gets the information to construct the map
        /// </summary>
        /// <param name="radNumber">The rad number</param>
        /// <returns>ActivityMapVO model</returns>
        [HttpGet]
        [Route("ActivityMap")]
        public ActivityMapVO ActivityMap(string radNumber)
        {
            // radNumber is a required query value. The ActivityMapVO is returned directly and goes
            // through Web API's own formatting, not _processSerializer.
            var map = _processesMapHandlerFacade.GetProcessMap(HttpContext.Current, radNumber);
            return map;
        }

        /// <summary>
        /// Gets a activity summary.
        /// </summary>
        /// <param name="guidWorkItem">Work Item guid</param>
        /// <returns> Json sumary</returns>
        [HttpGet]
        [Route("ActivitySummary")]
        public JsonContent ActivitySummary(Guid guidWorkItem)
        {
            // guidWorkItem has no default, so the action is only matched when it is supplied.
            var facadeResult = _processesMapHandlerFacade.GetActivitySumary(HttpContext.Current, guidWorkItem);
            return new JsonContent(Serializer.SerializeObject(facadeResult, true));
        }
        #endregion

        #region InBox Data Actions
        /// <summary>
        /// Get the cases associated to the current user case list
        /// </summary>
        /// <param name="page">Number of page to get</param>
        /// <param name="pageSize">Number of rows per page</param>
        /// <param name="orderFieldName">Property to order</param>
        /// <param name="order">Ascent or descen order</param>
        /// <param name="orderType">Number or character type - for ordering columns</param>
        /// <param name="idWorkflow">Workflow identificator</param>
        /// <param name="idCase">Case identificator</param>
        /// <param name="taskState">Filter the states of the task</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>CasesList with the list of cases to display</returns>
        [HttpGet]
        [Route("CasesData/MyActivities")]
        public JsonContent MyActivities(
            int page = 1,
            int pageSize = 10,
            string orderFieldName = "",
            string order = "",
            string orderType = "",
            int idWorkflow = -1,
            int idCase = -1,
            string taskState = "all", 
            bool mobileDevice = false)
        {
            // The state type is parsed from a constant string, ignoring case, at every call.
            // Renaming the enum member still compiles but makes Enum.Parse throw ArgumentException
            // here. The string filters are coalesced to their defaults, so the facade never sees
            // null; taskState falls back to "all", matching its parameter default.
            var facadeResult =
                _processesDataHandlerFacade.GetCaseData(
                    HttpContext.Current,
                    (EnumCaseStateType)Enum.Parse(typeof(EnumCaseStateType), "MyActivities", true),
                    new PaginationInf(page, pageSize, -1),
                    orderFieldName ?? string.Empty, order ?? string.Empty, orderType ?? string.Empty,
                    idWorkflow, idCase,
                    taskState ?? "all", mobileDevice);
            return new JsonContent(Serializer.SerializeObject(facadeResult, true));
        }

        /// <summary>
        /// Get the pendings cases associated to the user login
        /// </summary>
        /// <param name="page">Number of page to get</param>
        /// <param name="pageSize">Number of rows per page</param>
        /// <param name="orderFieldName">Property to order</param>
        /// <param name="order">Ascent or descen order</param>
        /// <param name="orderType">Number or character type - for ordering columns</param>
        /// <param name="idWorkflow">Workflow identificator</param>
        /// <param name="idCase">Case identificator</param>
        /// <param name="taskState">Filter the states of the task</param>
        /// <param name="mobileDevice">Indicate whether the clients that call this method are mobile or not</param>
        /// <returns>CasesList with the list of cases to display</returns>
        [HttpGet]
        [Route("CasesData/MyPendings")]
        public JsonContent MyPendings(
            int page = 1,
            int pageSize = 10,
            string orderFieldName = "",
            string order = "",
            string orderType = "",
            int idWorkflow = -1,
            int idCase = -1,
            string taskState = "all",
            bool mobileDevice = false)
        {
            // Same call shape as MyActivities; only the parsed state name differs. Keep both in
            // step when the facade signature changes.
            var facadeResult =
                _processesDataHandlerFacade.GetCaseData(
                    HttpContext.Current,
                    (EnumCaseStateType)Enum.Parse(typeof(EnumCaseStateType), "MyPendings", true),
                    new PaginationInf(page, pageSize, -1),
                    orderFieldName ?? string.Empty, order ?? string.Empty, orderType ?? string.Empty,
                    idWorkflow, idCase,
                    taskState ?? "all", mobileDevice);
            return new JsonContent(Serializer.SerializeObject(facadeResult, true));
        }
        
        /// <summary>
        /// Gets a workitem sub-process map
        /// </summary>
        /// <param name="radNumber">Rad number</param>
        /// <returns>Dictionary with the information</returns>
        [HttpGet]
        [Route("SubProcessMap")]
        public JsonContent SubProcessMap(string radNumber)
        {
            // Checks for sub-process
            var facadeResult = _processesMapHandlerFacade.GetSubProcessMap(HttpContext.Current, radNumber);
            // The result is written as an array, unlike the object serialization used by
            // ActivitySummary.
            return new JsonContent(Serializer.SerializeArray(facadeResult, true));
        }

        /// <summary>
        /// Gets workitems Users and Events
        /// </summary>
        /// <param name="idCases">List Of Cases</param>
        /// <returns>Dictionary with the information</returns>
        [HttpGet]
        [Route("CasesData/UsersAndEvents")]
        public JsonContent AssigneesAndEvents(string idCases)
        {
            // The route exposes this action as UsersAndEvents, so renaming the method does not
            // change the URL clients call. idCases reaches the facade as the raw query string, and
            // its format is up to the facade.
            var facadeResult = _processesDataHandlerFacade.AssigneesAndEvents(HttpContext.Current, idCases);
            return new JsonContent(Serializer.SerializeArray(facadeResult, true));
        }

        #endregion

        #region private methods
        
        /// <summary>
        /// This helper is shared by GetCustomizedColumnsData and InboxSearchCases. It must stay
        /// free of authorization logic, because each caller checks its own pages first.
        /// </summary>
        private JsonContent GetCasesData(int idWFClass, int idWorkflow, string taskState, int page, int pageSize, string orderFieldName, string order, string group, string orderType, bool onlyFavorites, int idCase, string radNumber, bool mobileDevice)
        {            
            // Only order, group and orderType are escaped here. order is then coalesced to empty
            // below. group and orderType are passed on as they come out of SanitizeValue, which is
            // null when they were null.
            order = SanitizeValue(order);
            group = SanitizeValue(group);
            orderType = SanitizeValue(orderType);
            
            var casesData = _businessFacade.GetInboxData(
                    HttpContext.Current,
                    idWFClass,
                    taskState,
                    page,
                    pageSize,
                    orderFieldName ?? string.Empty,
                    order ?? string.Empty,
                    group,
                    orderType,
                    onlyFavorites,
                    idWorkflow,
                    idCase,
                    radNumber,
                    mobileDevice);
            return _processSerializer.Serialize(casesData);
        }

        /// <summary>
        /// Returns null for null input, because of the ?. operator. "&lt;" is replaced before
        /// "&gt;", and neither replacement adds the other character, so nothing is escaped twice.
        /// For example, "a&lt;b&gt;" becomes "a&amp;lt;b&amp;gt;".
        /// </summary>
        private string SanitizeValue(string controlValue)
        {
            return controlValue?.Replace("<", "&lt;").Replace(">", "&gt;") ;
        }
        #endregion
    }
}
