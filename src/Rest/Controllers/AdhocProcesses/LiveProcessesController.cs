using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Net;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Reflection;
using System.Net.Http.Headers;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Newtonsoft.Json;
using PrireNor.Authentication;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Prirenor.Metadata;
using PrireNor.Web.Interfaces.AdhocProcesses;
using PrireNor.Web.Interfaces.AdhocProcesses.Model;
using Prirenor.Metadata.ProcessEngine.Assignations;
using Prirenor.Metadata.Process.AdHoc;
using LanguageExt;
using Newtonsoft.Json.Linq;
using PrireNor.Organization;

namespace PrivaTo.Rest.Controllers.AdhocProcesses {
    /// <summary>
    /// Controller in charge of each service regarding Adhoc Processes management 
    /// with rest and OAuth2
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/LiveProcesses")]
    public class LiveProcessesController : ApiController
    {
        /// <summary>
        /// The authentication service
        /// </summary>
        private readonly PrireNor.Authentication.Service.IAuthenticationService authenticationService;

        /// <summary>
        /// The authorization handler service
        /// </summary>
        private readonly IAuthorizationHandlerFacade authorizationFacade;

        /// <summary>
        /// The ad hoc rest manager
        /// </summary>
        private readonly LiveProcessesRestManager adhocProcessRestManager;

        /// <summary>
        /// The user manager
        /// </summary>
        private readonly IUserManager userManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveProcessesController"/> class.
        /// </summary>
        /// <param name="authenticationService">The authentication service.</param>
        /// <param name="authorizationFacade">The authorization facade.</param>
        /// <param name="adhocProcessRestManager">The ad hoc process rest manager.</param>
        /// <param name="userManager">The user manager.</param>
        public LiveProcessesController(
            PrireNor.Authentication.Service.IAuthenticationService authenticationService,
            IAuthorizationHandlerFacade authorizationFacade,
            LiveProcessesRestManager adhocProcessRestManager,
            IUserManager userManager)
        {
            this.adhocProcessRestManager = adhocProcessRestManager;
            this.authorizationFacade = authorizationFacade;
            this.authenticationService = authenticationService;
            this.userManager = userManager;
        }

        /// <summary>
        /// Creates an adhoc process.
        /// </summary>
        /// <param name="process">The adhoc process.</param>
        /// <returns>An action result that represents the created adhoc process.</returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("")]
        public IHttpActionResult CreateAdhocProcess([FromBody] AdhocProcessVO process)
        {
            // Every action here loads the credential and validates page authorization before it
            // touches the manager. An unauthorized caller is therefore stopped before any read or
            // write happens.
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            // MethodBase.GetCurrentMethod() hands the facade this action method itself, along with
            // its AuthorizedPages attribute. The call has to stay directly in the action body.
            // Moved into a helper or a lambda, it would report that helper or the
            // compiler-generated lambda method instead.
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var createdProcess = this.adhocProcessRestManager.Create(credential, process);
            // The Location header is built from the request URI plus the created object's Value
            // member, read through dynamic binding. For example, a POST to ".../api/LiveProcesses"
            // that returns Value 42 gives ".../api/LiveProcesses/42". If the returned object has
            // no Value member, this throws at runtime, not at compile time.
            return Created(string.Format("{0}/{1}", Request.RequestUri, ((dynamic)createdProcess).Value), createdProcess);
        }

        /// <summary>
        /// Gets the attributes of the given process.
        /// </summary>
        /// <param name="guidProcess">The process id.</param>
        [HttpGet]
        [Route("Attributes/{guidProcess:Guid}/processAttributes")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public object GetAttributesByProcess(Guid guidProcess)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // This overload and the one below share a route. Web API chooses between them by
            // whether a filterWFUser query value is present, so requests without it land here and
            // always get the unfiltered attributes.
            return this.adhocProcessRestManager.GetAttributesByProcess(credential, guidProcess, filterWFUser: false);
        }

        /// <summary>
        /// Gets the attributes of the given process with a filter.
        /// </summary>
        /// <param name="guidProcess">The process id.</param>
        /// <param name="filterWFUser">The boolean param that indicate if the attributes need a filter.</param>
        [HttpGet]
        [Route("Attributes/{guidProcess:Guid}/processAttributes")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public object GetAttributesByProcess(Guid guidProcess, bool filterWFUser)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return this.adhocProcessRestManager.GetAttributesByProcess(credential, guidProcess, filterWFUser);
        }

        /// <summary>
        /// Gets the data schema attributes.
        /// </summary>
        /// <param name="guidProcess">The process id.</param>
        /// <returns>An action result that represents the data schema.</returns>
        [HttpGet]
        [Route("{guidProcess:Guid}/DataSchema/Attributes")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public object GetDataSchemaAttributes(Guid guidProcess)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            var attributeResponseVO = this.adhocProcessRestManager.GetAttributesByProcessGuid(guidProcess);
            // A data schema with no rows is answered with 204 No Content instead of an empty
            // payload.
            if (attributeResponseVO.Rows.Count > 0)
            {
                return attributeResponseVO;
            }
            else
            {
                return this.StatusCode(HttpStatusCode.NoContent);
            }
            
        }

        /// <summary>
        /// Gets a process according to the given filters.
        /// </summary>
        /// <param name="paginationInfo">The pagination information.</param>
        /// <param name="state">The state filter.</param>
        /// <param name="category">The category filter.</param>
        /// <returns>An action result that represents the paginated processes.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("")]
        public object SearchAdhocProcesses([FromUri] AdhocPaginationInfo paginationInfo, string state = null, Guid? category = null)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            return this.adhocProcessRestManager.SearchAdhocProcesses(credential, paginationInfo, state, category);
        }

        /// <summary>
        /// Gets an Adhoc process by the given id.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result that represents the Adhoc process.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}")]
        public IHttpActionResult GetAdhocProcess(Guid processId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var process = this.adhocProcessRestManager.Get(processId);

            return Ok(process);
        }

        /// <summary>
        /// Updates an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="process">The adhoc process.</param>
        /// <returns>An action result that represents the adhoc process updated.</returns>
        [HttpPut]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}")]
        public IHttpActionResult UpdateAdhocProcess(Guid processId, [FromBody] AdhocProcessVO process)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The id from the route overwrites any id in the body, so the URL alone decides which
            // process gets updated.
            process.Id = processId;
            this.adhocProcessRestManager.Update(credential, process);
            return Ok();
        }

        /// <summary>
        /// Deletes an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        [HttpDelete]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}")]
        public object DeleteProcess(Guid processId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var result = this.adhocProcessRestManager.DeleteProcess(credential, processId);
            return result;
        }

        /// <summary>
        /// Copy an adhoc process.
        /// </summary>
        /// <param name="processId">The source process id.</param>
        /// <returns>An action result that represents the created adhoc process.</returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Copy")]
        public IHttpActionResult CopyAdhocProcess(Guid processId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            dynamic createdProcess = adhocProcessRestManager.Copy(credential, processId);
            return Ok(createdProcess);
        }
        
        /// <summary>
        /// Gets the adhoc form in an user task.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("Tasks/{taskId:Guid}/Form")]
        public IHttpActionResult GetAdhocForm(Guid taskId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // An empty form option maps to 204 No Content, not 404. Callers can tell "task has no
            // form" apart from "not found".
            return Prelude.match<JObject, IHttpActionResult>(adhocProcessRestManager.GetFormContent(credential, taskId),
                       Some: (content) => Ok(content),
                       None: () => StatusCode(HttpStatusCode.NoContent));
        }

        /// <summary>
        /// Changes the state of an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="stateParam">The state param containing the desired state</param>
        /// <returns>An action result</returns>
        [HttpPut]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/State")]
        public IHttpActionResult ChangeAdhocProcessState(Guid processId, [FromBody] ChangeStateVO stateParam)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The route id and credential are copied into the body only after model validation
            // passes. An invalid body returns 400 and the manager is never called.
            return this.ValidateModelAndExecute(() => {
                stateParam.ProcessId = processId;
                stateParam.Credential = credential;
                // The credential travels inside the state VO rather than as a separate argument.
                this.adhocProcessRestManager.ChangeProcessState(stateParam);
                return Ok();
            });
        }

        /// <summary>
        /// Saves the diagram process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="diagram">The diagram.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Diagram")]
        public IHttpActionResult SaveAdhocProcessDiagram(Guid processId, [FromBody] AdhocProcessDiagramVO diagram)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return this.ValidateModelAndExecute(() =>
            {
                // The route id is authoritative and replaces any process id sent in the diagram
                // body.
                diagram.ProcessId = processId;
                this.adhocProcessRestManager.SaveDiagram(credential, diagram);
                return Ok();
            });
        }

        /// <summary>
        /// Gets the diagram of an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses, AuthorizationPages.Cases_Initiate_Cases)]
        [Route("{processId:Guid}/Diagram")]
        public IHttpActionResult GetAdhocProcessDiagram(Guid processId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            // This action lists two pages and uses the "Any" variant of the page check, unlike
            // most actions here.
            this.authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());
            var diagram = this.adhocProcessRestManager.GetAdhocDiagram(processId);
            // A null diagram becomes 404, not an empty 200.
            return (diagram != null) ? (IHttpActionResult)Ok(diagram) : NotFound();
        }

        /// <summary>
        /// Gets the data schema of an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result with the data schema or not found if the diagram doesn't exists</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/DataSchema")]
        public IHttpActionResult GetAdhocDataSchema(Guid processId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The manager already returns an option here, so no Prelude.Optional wrapping is
            // needed. None maps to 404.
            return Prelude.match<ExpandoObject, IHttpActionResult>(this.adhocProcessRestManager.GetAdhocDataSchema(processId),
                       Some: (expandoObject) => Ok(expandoObject),
                       None: () => NotFound());
        }
        

        /// <summary>
        /// Gets the authorization of an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result</returns>
        [HttpGet]
        [Obsolete("In the answer the user ID is being returned, used GetAuthorizationGuid")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Authorization")]
        public IHttpActionResult GetAuthorization(Guid processId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Endpoints that expose or accept integer user ids call ValidateUserEnumeration in
            // addition to the page check. Their Guid counterparts do not make this call.
            this.authorizationFacade.ValidateUserEnumeration();
            return Ok(this.adhocProcessRestManager.GetAuthorization(processId));
        }

        /// <summary>
        /// Gets the authorization of an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/AuthorizationGuid")]
        public IHttpActionResult GetAuthorizationGuid(Guid processId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return Ok(this.adhocProcessRestManager.GetAuthorizationGuid(processId));
        }

        /// <summary>
        /// Saves the authorization down values of the adhoc process.
        /// </summary>
        /// <returns>An action result</returns>
        [HttpPut]
        [Obsolete("In the answer the user ID is being returned")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Authorization")]
        public IHttpActionResult SaveAuthorizationInfo(Guid processId, [FromBody] AdhocAuthorization auth)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            this.adhocProcessRestManager.SaveAuthorization(credential, processId, auth);
            return Ok();
        }


         /// <summary>
         /// Saves the authorization down values of the adhoc process.
         /// </summary>
         /// <returns>An action result</returns>
        [HttpPut]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/AuthorizationGuid")]
        public IHttpActionResult SaveAuthorizationGuidInfo(Guid processId, [FromBody] AdhocAuthorizationGuid authGuid)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The Guid payload is converted to the integer-id form before saving, so both
            // endpoints store through the same SaveAuthorization path.
            var auth = FromAdhocAuthorizationGuidToInt(authGuid);
            this.adhocProcessRestManager.SaveAuthorization(credential, processId, auth);
            return Ok();
        }

        /// <summary>
        /// Converts Guid-based authorization items to the integer-id model. Only items of type User
        /// are resolved through the user manager to their integer Id. Every other type gets Value
        /// 0, with Type and Reference kept. For example, {User, g1} becomes {User, id of g1}, and a
        /// group item becomes {Group, 0}. An empty Values list yields an empty list.
        /// </summary>
        private AdhocAuthorization FromAdhocAuthorizationGuidToInt(AdhocAuthorizationGuid authGuid)
        {
            
            return new AdhocAuthorization()
            {
                Values = authGuid.Values
                .Select(x => new AuthorizationItem()
                {
                    Type = x.Type,
                    Value = (x.Type == AuthorizationType.User) ? this.userManager.getUser(x.Value).Id : 0,
                    Reference = x.Reference,
                })
                .ToList(),
            };
        }

        /// <summary>
        /// Updates the extended properties of an adhoc process.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <param name="properties">The extended properties.</param>
        /// <returns>An action result.</returns>
        [HttpPut]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/ExtendedProperties")]
        public IHttpActionResult UpdateExtendedProperties(Guid processId, [FromBody] LiveProcessExtendedPropertiesVO properties)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.adhocProcessRestManager.UpdateExtendedProperties(credential, processId, properties);
            return Ok();
        }


        /// <summary>
        /// Gets the assignation.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result with th assignaation</returns>
        [HttpGet]
        [Obsolete("In the answer the user ID is being returned")]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Assignation")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult GetAssignation(Guid processId, Guid taskId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            // Prelude.Optional turns a null assignation into None, which is answered with 404.
            return Prelude.match<Assignations, IHttpActionResult>(Prelude.Optional(this.adhocProcessRestManager.GetAssignationByIdTask(taskId)),
                    None: () => NotFound(),
                    Some: (Assignations a) =>
                    {
                        // Only the first precondition is read. Its users and groups come from its
                        // first rule alone, and later rules are left out of the response.
                        var precondition = a.Preconditions[0];
                        var users = new List<int>();
                        var groups = new List<Guid>();
                        // Without any rule, the response carries empty user and group lists. A
                        // rule whose Users or Groups is null also falls back to an empty list.
                        if (precondition?.Condition?.Rules?.Count > 0)
                        {
                            users = precondition.Condition.Rules[0].Users ?? new List<int>();
                            groups = precondition.Condition.Rules[0].Groups ?? new List<Guid>();
                        }
                        return Ok(new
                        {
                            Method = precondition.Method.ToString(),
                            Rule = users,
                            Group = groups,
                            ConditionType = a.SelectedPerformerType.GetValueOrDefault(Prirenor.Metadata.ProcessEngine.Assignations.PerformersType.User).ToString(),
                            PreDefinedAssignation = adhocProcessRestManager.SearchyPredefinedAssignation(a).ToString()
                        });
                    });
        }

        /// <summary>
        /// Gets the assignation.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result with th assignaation</returns>
        [HttpGet]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/AssignationGuid")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult GetAssignationGuid(Guid processId, Guid taskId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // This is the Guid twin of GetAssignation. The response additionally carries
            // SelectedProperty, and user ids are translated to Guids.
            return Prelude.match<Assignations, IHttpActionResult>(Prelude.Optional(this.adhocProcessRestManager.GetAssignationByIdTask(taskId)),
                    None: () => NotFound(),
                    Some: (assig) =>
                    {
                        var precondition = assig.Preconditions[0];
                        var users = new List<int>();
                        var groups = new List<Guid>();
                        if (precondition?.Condition?.Rules?.Count > 0)
                        {
                            users = precondition.Condition.Rules[0].Users ?? new List<int>();
                            groups = precondition.Condition.Rules[0].Groups ?? new List<Guid>();
                        }
                        return Ok(new
                        {
                            Method = precondition.Method.ToString(),
                            Rule = users == null ? null : users.Select(user => this.userManager.getUser(user).UserGuid).ToList(),
                            Group = groups,
                            ConditionType = assig.SelectedPerformerType.GetValueOrDefault(Prirenor.Metadata.ProcessEngine.Assignations.PerformersType.User).ToString(),
                            PreDefinedAssignation = adhocProcessRestManager.SearchyPredefinedAssignation(assig).ToString(),
                            SelectedProperty = adhocProcessRestManager.BuildSelectedProperty(assig, processId)
                        });
                    });
        }

        /// <summary>
        /// Creates or update an assignation.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="assignation">The assignation.</param>
        /// <returns>An action result.</returns>
        [HttpPut]
        [Obsolete("In the answer the user ID is being returned")]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Assignation")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult CreateorUpdateAssignation(Guid processId, Guid taskId, [FromBody] AssignationVO assignation)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            // Route ids replace whatever process and task ids the body carried.
            assignation.ProcessId = processId;
            assignation.TaskId = taskId;
            this.adhocProcessRestManager.UpdateAssignation(credential, assignation);
            return Ok();
        }

        /// <summary>
        /// Creates or update an assignation.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="assignationGuid">The assignation.</param>
        /// <returns>An action result.</returns>
        [HttpPut]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/AssignationGuid")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult CreateorUpdateAssignationGuid(Guid processId, Guid taskId, [FromBody] AssignationGuidVO assignationGuid)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The Guid payload is parsed into the integer-id VO. Each user Guid is resolved
            // through the user manager, so both assignation endpoints share UpdateAssignation.
            var assignation = AssignationVO.Parse(assignationGuid, id => this.userManager.getUser(id).Id);
            assignation.ProcessId = processId;
            assignation.TaskId = taskId;
            this.adhocProcessRestManager.UpdateAssignation(credential, assignation);
            return Ok();
        }

        /// <summary>
        /// Update a live process task info.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="task">The Task</param>
        /// <returns>An action result.</returns>
        [HttpPut]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult UpdateTask(Guid processId, Guid taskId, [FromBody] AdhocTaskVO task)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.adhocProcessRestManager.UpdateTask(credential, processId, taskId, task);
            return Ok();
        }

        /// <summary>
        /// Get a live process task info.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result.</returns>
        [HttpGet]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult GetTask(Guid processId, Guid taskId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Only AllowReassign is returned, not the whole task object. A null task gives 404.
            return Prelude.match<AdhocTask, IHttpActionResult>(Prelude.Optional(this.adhocProcessRestManager.GetTask(processId, taskId)),
                    Some: (a) => Ok(new
                    {
                        AllowReassign = a.AllowReassign
                    }),
                    None: () => NotFound());
        }

        /// <summary>
        /// Gets the tasks by process that contains form.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result.</returns>
        [HttpGet]
        [Route("{processId:Guid}/Forms/Tasks")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult GetTasksByProcessThatContainsForm(Guid processId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return Ok(this.adhocProcessRestManager.GetTasksByProcessThatContainsForm(processId));
        }

        /// <summary>
        /// Deletes an assignation.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [Obsolete("In the answer the user ID is being returned")]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Assignation")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult DeleteAssignation(Guid processId, Guid taskId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            this.adhocProcessRestManager.DeleteAssignation(credential, processId, taskId);
            return Ok();
        }


        /// <summary>
        /// Deletes an assignation.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/AssignationGuid")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult DeleteAssignationGuid(Guid processId, Guid taskId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.adhocProcessRestManager.DeleteAssignation(credential, processId, taskId);
            return Ok();
        }

        /// <summary>
        /// Gets an expression.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="successorId">The successor task id.</param>
        /// <returns>An action result containing the expression.</returns>
        [HttpGet]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Successors/{successorId:Guid}/Expressions")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult GetExpressionInAdhocTask(Guid processId, Guid taskId, Guid successorId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // A null expression becomes None and is answered with 404.
            return Prelude.match<Expression, IHttpActionResult>(Prelude.Optional(this.adhocProcessRestManager.GetExpressionInAdhocTask(processId, taskId, successorId)),
                       Some: (v) => Ok(v),
                       None: () => NotFound());
        }

        /// <summary>
        /// Saves the expression.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="successorId">The successor task id.</param>
        /// <param name="expression">The expressoin to be saved,</param>
        /// <returns>An action result</returns>
        [HttpPost]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Successors/{successorId:Guid}/Expressions")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult SaveExpressionInAdhocTask(Guid processId, Guid taskId, Guid successorId, [FromBody] Expression expression)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The route supplies all three ids. The body carries only the expression itself.
            var vo = new AdhocTaskExpressionVO()
            {
                ProcessId = processId,
                TaskId = taskId,
                SuccessorTaskId = successorId,
                Expression = expression,
            };
            this.adhocProcessRestManager.SaveExpressionInAdhocTask(credential, vo);
            return Ok();
        }

        /// <summary>
        /// Gets all user groups.
        /// </summary>
        /// <returns>An action result.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers, AuthorizationPages.LiveProcesses)]
        [Route("UserGroups")]
        public IHttpActionResult GetAllUserGroups([FromUri] UserGroupFilter filter)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return Ok(this.adhocProcessRestManager.GetAllUserGroups(filter));
        }

        /// <summary>
        /// Creates an adhoc group.
        /// </summary>
        /// <param name="userGroup">The user group.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [Route("UserGroups")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult CreateAdhocGroup([FromBody] AdhocUserGroupVO userGroup)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return this.ValidateModelAndExecute(() =>
            {
                var createdGroup = this.adhocProcessRestManager.CreateAdhocGroup(userGroup);
                // As with process creation, the Location header comes from the request URI plus
                // the group's Id, read through dynamic binding. The object returned by
                // CreateAdhocGroup must expose Id at runtime.
                return Created(string.Format("{0}/{1}", Request.RequestUri, ((dynamic)createdGroup).Id), createdGroup);
            });
        }

        /// <summary>
        /// Gets an user group.
        /// </summary>
        /// <param name="groupId">The user group id.</param>
        /// <returns>An action result.</returns>
        [HttpGet]
        [Route("UserGroups/{groupId:Guid}")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers, AuthorizationPages.LiveProcesses)]
        public IHttpActionResult GetAdhocUserGroup(Guid groupId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var userGroup = this.adhocProcessRestManager.GetAdhocUserGroup(groupId);
            return (userGroup != null) ? (IHttpActionResult)Ok(userGroup) : NotFound();
        }

        /// <summary>
        /// Updates an adhoc group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="userGroup">The group.</param>
        /// <returns>And action result.</returns>
        [HttpPut]
        [Route("UserGroups/{groupId:Guid}")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult UpdateAdhocGroup(Guid groupId, [FromBody] AdhocUserGroupVO userGroup)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return this.ValidateModelAndExecute(() => {
                // The route's group id overrides the body id. It is set only after model
                // validation passes.
                userGroup.Id = groupId;
                this.adhocProcessRestManager.UpdateAdhocGroup(userGroup);
                return Ok();
            });
        }

        /// <summary>
        /// Deletes an adhoc user group.
        /// </summary>
        /// <param name="groupId">The adhoc group id.</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [Route("UserGroups/{groupId:Guid}")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult DeleteAdhocGroup(Guid groupId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.adhocProcessRestManager.DeleteAdhocGroup(groupId);
            return Ok();
        }    
        
        /// <summary>
        /// Get the users in a user group
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="includeUserPicture">Indicates if it must be include the user picture in the response</param>
        /// <returns>An action result.</returns>
        [HttpGet]
        [Route("UserGroups/{groupId:Guid}/UsersGuid")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult GetAdhocUserGroupsGuid(Guid groupId, [FromUri] bool includeUserPicture = false, bool? includeDisabledUsers = null)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return Ok(this.adhocProcessRestManager.GetAdhocUsersInUserGroupGuid(groupId, includeUserPicture, includeDisabledUsers));
        }

        /// <summary>
        /// Adds an user to a group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="userId">The user id.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [Obsolete("In the answer the user ID is being returned, used GetAuthorizationGuid")]
        [Route("UserGroups/{groupId:Guid}/Users/{userId:int}")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult AddUserToGroup(Guid groupId, int userId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            this.adhocProcessRestManager.AddUserToGroup(groupId, userId, credential);
            return Ok();
        }

        /// <summary>
        /// Adds an user to a group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="userId">The user guid.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [Route("UserGroups/{groupId:Guid}/UsersGuid/{userId:Guid}")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult AddUserToGroup(Guid groupId, Guid userId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The user Guid is resolved to its integer Id, so this overload reaches the same
            // AddUserToGroup call as the integer-id route.
            this.adhocProcessRestManager.AddUserToGroup(groupId, this.userManager.getUser(userId).Id, credential);
            return Ok();
        }

        /// <summary>
        /// Removes an user from an user group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="userId">The user id.</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [Obsolete("In the answer the user ID is being returned, used GetAuthorizationGuid")]
        [Route("UserGroups/{groupId:Guid}/Users/{userId:int}")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult RemoveUserFromGroup(Guid groupId, int userId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            this.adhocProcessRestManager.RemoveUserFromGroup(groupId, userId, credential);
            return Ok();
        }

        /// <summary>
        /// Removes an user from an user group.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <param name="userId">The user guid.</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [Route("UserGroups/{groupId:Guid}/UsersGuid/{userId:Guid}")]
        [AuthorizedPages(AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult RemoveUserFromGroup(Guid groupId, Guid userId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The user Guid is resolved to its integer Id before removal, matching the integer-id
            // route.
            this.adhocProcessRestManager.RemoveUserFromGroup(groupId, this.userManager.getUser(userId).Id, credential);
            return Ok();
        }

        /// <summary>
        /// Gets the list of collaborators of an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result with the collaborators list.</returns>
        [HttpGet]
        [Obsolete("In the answer the user ID is being returned")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Collaborators")]
        public IHttpActionResult GetCollaborators(Guid processId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            return Ok(this.adhocProcessRestManager.GetCollaborators(credential, processId));
        }


        /// <summary>
        /// Gets the list of collaborators of an adhoc process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>An action result with the collaborators list.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/CollaboratorsGuid")]
        public IHttpActionResult GetCollaboratorsGuid(Guid processId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return Ok(this.adhocProcessRestManager.GetCollaboratorsGuid(credential, processId));
        }
        /// <summary>
        /// Delete an attribute and all the entity containerthat save the attributes. 
        /// If entity container is in use, the operation will fail and the error message will be returned.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="attribute">The attribute.</param>
        /// <returns>An action result with the code and detail of the operation.</returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/deleteAttribute/{attribute}/attribute")]
        public IHttpActionResult DeleteAttribute(Guid processId, string attribute)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            dynamic result = this.adhocProcessRestManager.DeleteAttributeFromProcess(credential, processId, attribute);
            // The result is read dynamically. Code is cast to HttpStatusCode and Data to object,
            // so Content is bound at compile time with T = object instead of being dispatched at
            // runtime. The manager's own code is passed through, so a failed delete can produce a
            // non-2xx status with its detail as the body.
            return Content((HttpStatusCode)result.Code, (object)result.Data);
        }
        /// <summary>
        /// Saves the collaborators.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="collaboration">The collaborators.</param>
        /// <returns>An action result.</returns>
        [HttpPut]
        [Obsolete("In the request the user ID is being used")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Collaborators")]
        public IHttpActionResult SaveCollaborators(Guid processId, [FromBody] AdhocCollaboration collaboration)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.authorizationFacade.ValidateUserEnumeration();
            this.adhocProcessRestManager.SaveCollaborators(credential, processId, collaboration);
            return Ok();
        }

        /// <summary>
        /// Saves the collaborators.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="collaborationGuid">The collaborators with the user ids in guid format.</param>
        /// <returns>An action result.</returns>
        [HttpPut]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/CollaboratorsGuid")]
        public IHttpActionResult SaveCollaboratorsGuid(Guid processId, [FromBody] AdhocCollaborationGuid collaborationGuid)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Collaborator Guids are resolved to integer ids so the same SaveCollaborators path as
            // the integer-id endpoint is used.
            var collaboration = AdhocCollaboration.Parse(collaborationGuid, id => this.userManager.getUser(id).Id);
            this.adhocProcessRestManager.SaveCollaborators(credential, processId, collaboration);
            return Ok();
        }

        /// <summary>
        /// Removes an user from the collaborators list of an adhoc process.
        /// </summary>
        /// <param name="processId">The adhoc process id.</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Collaborators/Me")]
        public IHttpActionResult DropCollaborator(Guid processId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The collaborator removed is the one named by the credential, so no user id is taken
            // from the request.
            this.adhocProcessRestManager.DropCollaborator(credential, processId);
            return Ok();
        }

        /// <summary>
        /// Adds o removes reports collaborator to/from an AHP.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="collaborationGuid">The collaborationGuid object.</param>
        /// <returns>An action result</returns>
        [HttpPut]
        [Route("{processId:Guid}/CollaboratorsGuid/Reports")]
        public IHttpActionResult SaveReportsGuid(Guid processId, [FromBody] AdhocCollaborationGuid collaborationGuid)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.adhocProcessRestManager.SaveReports(credential, processId, collaborationGuid);
            return Ok();
        }

        /// <summary>
        /// Gets the values of an entity.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="value">The value filter.</param>
        /// <param name="guidEntity">The guid entity.</param>
        /// <returns>An action result.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{guidProcess:Guid}/Entities/{guidEntity:Guid}/Data")]
        public IHttpActionResult GetEntityValuesForAttribute([FromUri] string attributeName, [FromUri] string value, Guid guidEntity)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The process id in the route is not bound to any parameter. Only the entity Guid, the
            // attribute name and the value filter reach the manager.
            var response = this.adhocProcessRestManager.GetDataCollection(
                attributeName,
                value,
                credential,
                guidEntity);
            return Ok(response);
        }


        /// <summary>
        /// Gets the list of users.
        /// </summary>
        /// <param name="list">The list of user guids.</param>
        /// <returns>The user ids</returns>
        private List<int> GetUserList(List<Guid> list)
        {
            var users = new List<int>();
            foreach (var user in list)
            {
                users.Add(this.userManager.getUser(user).Id);
            }
            return users;
        }

        /// <summary>
        /// Creates or updates an alarm to an adhoc process task.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="taskAlarm">The task alarm.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Alarm")]
        public IHttpActionResult UpdateOrCreateAlarm(Guid processId, Guid taskId, [FromBody] AdhocTaskAlarmVO taskAlarm)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return this.ValidateModelAndExecute(() =>
            {
                // Route ids are copied into the alarm only after model validation succeeds.
                taskAlarm.ProcessId = processId;
                taskAlarm.TaskId = taskId;
                this.adhocProcessRestManager.UpdateOrCreateAlarm(credential, taskAlarm);
                return Ok();
            });
        }

        /// <summary>
        /// Gets the alarm of an adhoc process task.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Alarm")]
        public IHttpActionResult GetAlarm(Guid processId, Guid taskId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // A null alarm is wrapped into None and answered with 404.
            return Prelude.match<TaskAlarm, IHttpActionResult>(Prelude.Optional(this.adhocProcessRestManager.GetAlarm(processId, taskId)),
                    Some: (a) => Ok(a),
                    None: () => NotFound());
        }

        /// <summary>
        /// Deletes the alarm of an adhoc process task.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result.</returns>
        [HttpDelete]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Alarm")]
        public IHttpActionResult DeleteAlarm(Guid processId, Guid taskId)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            this.adhocProcessRestManager.DeleteAlarm(credential, processId, taskId);
            return Ok();
        }

        /// <summary>
        /// Saves the email to notify in an adhoc process task.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <param name="emailDefinition">The email definition.</param>
        /// <returns>An action result.</returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Notification")]
        public IHttpActionResult UpdateOrCreateNotification(Guid processId, Guid taskId, [FromBody] AdhocEmailDefinitionVO emailDefinition)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            return this.ValidateModelAndExecute(() =>
            {
                // Route ids replace any ids in the email definition, and are set only once the
                // model is valid.
                emailDefinition.ProcessId = processId;
                emailDefinition.TaskId = taskId;

                this.adhocProcessRestManager.UpdateOrCreateNotification(credential, emailDefinition);
                return Ok();
            });
        }

        /// <summary>
        /// Gets the email notification of an adhoc process task.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <param name="taskId">The task id.</param>
        /// <returns>An action result.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("{processId:Guid}/Tasks/{taskId:Guid}/Notification")]
        public IHttpActionResult GetNotification(
            Guid processId,
            Guid taskId)
        {
            var credential = this.authenticationService.GetCurrentCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Only subject, content and the To, Cc and Bcc lists are returned. GetNotification
            // already returns an option, and None maps to 404.
            return Prelude.match<AdhocEmailDefinition, IHttpActionResult>(this.adhocProcessRestManager.GetNotification(processId, taskId),
                    Some: (n) => Ok(new
                    {
                        n.Subject,
                        n.Content,
                        n.To,
                        n.Cc,
                        n.Bcc
                    }),
                    None: () => NotFound());
        }

        /// <summary>
        /// Gets the tree user categories.
        /// </summary>
        /// <param name="includeLiveProcesses">indicate if the response includes LiveProcesses or not</param>
        /// <returns>
        /// An action result with all the categories.
        /// </returns>
        [HttpGet]
        [Route("Categories")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        public IHttpActionResult GetTreeUserCategories(bool includeLiveProcesses = false)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());
            return Ok(this.adhocProcessRestManager.GetTreeUserCategories(this.authenticationService.LoadCredential(HttpContext.Current), includeLiveProcesses));
        }

        /// <summary>
        /// Gets all users
        /// </summary>
        /// <returns>Ok with a list of UserInfoVO objects, Not found if there aren't users</returns>
        [HttpGet]
        [Route("UsersGuid")]
        [AuthorizedPages(AuthorizationPages.LiveProcesses, AuthorizationPages.LiveProcessUsers)]
        public IHttpActionResult SearchUsersByGuid(string guidids = null, string fullName = null, bool includePicture = false, bool? includeDisabledUsers = null)
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());
            // The guidids string is passed through unparsed. An omitted value or fullName arrives
            // as null.
            return Ok(this.adhocProcessRestManager.SearchUsersByGuid(guidids, fullName, includePicture, includeDisabledUsers));
        }

        /// <summary>
        /// Gets the process user permissions.
        /// </summary>
        /// <returns>A process user permisions.</returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.LiveProcesses)]
        [Route("User/Permissions")]
        public IHttpActionResult UserPermissions()
        {
            var credential = this.authenticationService.LoadCredential(HttpContext.Current);
            this.authorizationFacade.ValidatePageAuthorizationAny(credential, MethodBase.GetCurrentMethod());
            return Ok(this.adhocProcessRestManager.GetUserPermissions(this.authenticationService.LoadCredential(HttpContext.Current)));
        }

        /// <summary>
        /// Gets the process live cases by process.
        /// </summary>
        /// <returns>The live cases of the process.</returns>
        [HttpGet]
        [Route("{processGroupId:Guid}/Cases")]
        public IHttpActionResult SearchCases(Guid processGroupId, [FromUri]CasesRequest filters)
        {
            // The route's process group id overwrites any value given in the query string.
            filters.ProcessGroupId = processGroupId;
            return Ok(adhocProcessRestManager.SearchCases(authenticationService.LoadCredential(HttpContext.Current), filters));
        }

        /// <summary>
        /// Gets the process live cases by process.
        /// </summary>
        /// <returns>A cases details file.</returns>
        [HttpGet]
        [Route("{processGroupId:Guid}/CasesExcel")]
        public ExcelContent ExportCasesExcel(Guid processGroupId, [FromUri]CasesRequest filters)
        {
            filters.ProcessGroupId = processGroupId;
            var result = adhocProcessRestManager.ExportCasesReport(authenticationService.LoadCredential(HttpContext.Current), filters);
            // The report's bytes and file name are wrapped in ExcelContent, which is returned
            // instead of a serialized object.
            return new ExcelContent(result.File, result.FileName);
        }

        /// <summary>
        /// Gets the process closed cases.
        /// </summary>
        /// <returns>A closed cases details file.</returns>
        [HttpGet]
        [Route("{processGroupId:Guid}/ClosedCasesExcel")]
        public ExcelContent ExportClosedCasesExcel(Guid processGroupId, [FromUri]CasesRequest filters)
        {
            filters.ProcessGroupId = processGroupId;
            // Closed-case exports always turn AddAdditionalData off, whatever the query string
            // asked for.
            filters.AddAdditionalData = false;
            var result = adhocProcessRestManager.ExportClosedCasesReport(authenticationService.LoadCredential(HttpContext.Current), filters);
            return new ExcelContent(result.File, result.FileName);
        }
        
        /// <summary>
        /// Validates the model and execute the function
        /// </summary>
        /// <param name="function">The function to be executed if the model is valid</param>
        /// <returns>An action result</returns>
        private IHttpActionResult ValidateModelAndExecute(Func<IHttpActionResult> function) {
            // If model binding or validation failed, a 400 carrying the ModelState errors is
            // returned and the function is never run. Callers rely on this to keep route-id
            // assignment and manager calls from happening on bad input.
            if (!ModelState.IsValid) {
                var result = BadRequest(ModelState);
                return result;
            }
            return function();
        }

    }
}
