/*
 * Turns REST calls about ad hoc live processes into calls on injected services and shapes their
 * results into anonymous response objects or view objects. The calls cover processes, diagrams,
 * data schemas, tasks, alarms, notifications, assignations, user groups, authorizations,
 * collaborators and case reports. Most writes that edit a process's design first call
 * liveProcessService.ValidateAction with ModifyLiveProcessDiagram and only then call the task,
 * diagram or assignation service. The class has no mutable state of its own: every field is an
 * injected dependency or a static, read-only lookup, so each method works only from its arguments
 * and whatever the services return. Deleting a data schema attribute is the longest path:
 * dependencies are gathered, the call is refused on conflict, and otherwise the schema and any
 * affected assignations are rewritten.
 */
using Prirenor.Injection;
using Prirenor.Metadata;
using Prirenor.Metadata.Cache;
using Prirenor.Metadata.Interfaces;
using Prirenor.Metadata.Organization;
using Prirenor.Metadata.ProcessEngine.Applications;
using Prirenor.Metadata.ProcessEngine.Assignations;
using Prirenor.Metadata.ProcessEngine.CaseNumbering;
using Prirenor.Metadata.Process.AdHoc;
using PrireNor.PAL.Util;
using PrireNor.Web.Interfaces.AdhocProcesses;
using PrireNor.Web.Interfaces.AdhocProcesses.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using LanguageExt;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Prirenor.Interfaces.Entities;
using PrireNor.Commons;
using PrireNor.Defs;
using PrireNor.Defs.AppDomains.Interfaces;
using PrireNor.Defs.ValueObjects;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Model;
using LanguageExt.UnsafeValueAccess;

namespace PrivaTo.Rest.Controllers.AdhocProcesses
{    
    public class LiveProcessesRestManager
    {
        /// <summary>
        /// Fixed entity identifier that ValidateAttributesRelatedToWfUser compares a property's
        /// RelatedEntity against when deciding whether an attribute recipient may stay on a
        /// notification.
        /// </summary>
        private static readonly Guid GUIDWFUSER = new Guid("35e453a0-755d-4171-80ed-f2618b092ede");

        private readonly IMetadataManager metadataManager;
        private readonly ICacheManager cacheManager;
        private readonly ILiveProcessService liveProcessService;
        private readonly ILiveProcessDiagramService diagramService;
        private readonly ILiveProcessDataSchemaService dataSchemaService;
        private readonly ILiveProcessAssignationService assignationService;
        private readonly ILiveProcessUserGroupService userGroupService;
        private readonly ILiveProcessTaskService taskService;
        private readonly ILiveProcessCollaborationService collaborationService;
        private readonly PrireNor.Defs.IBLAuthorization authorizationFacade;
        private readonly IAdhocUserService adhocUserService;
        private readonly ILiveProcessCaseReportService adhocCaseReportService;
        private readonly IAuthorizationHandlerFacade businessFacade;
        private readonly PrireNor.Organization.IUserManager userManager;
        private readonly ILiveProcessAssignationRepository liveProcessAssignationRepository;
        private readonly ILiveProcessDefaultValueService _defaultValueService;
        private readonly ILiveProcessAttributeService _attributeService;

        /// <summary>
        /// Only stores the injected dependencies; no service is called during construction.
        /// </summary>
        public LiveProcessesRestManager(IMetadataManager metadataManager, ICacheManager cacheManager, 
            ILiveProcessService liveProcessService, ILiveProcessDiagramService diagramService, ILiveProcessDataSchemaService dataSchemaService,
            ILiveProcessAssignationService assignationService, ILiveProcessUserGroupService userGroupService,
            ILiveProcessTaskService taskService, ILiveProcessCollaborationService collaborationService, 
            PrireNor.Defs.IBLAuthorization authorizationFacade, IAdhocUserService adhocUserService, ILiveProcessCaseReportService adhocCaseReportService,
            IAuthorizationHandlerFacade businessFacade, PrireNor.Organization.IUserManager userManager, ILiveProcessAssignationRepository liveProcessAssignationRepository,
            ILiveProcessDefaultValueService defaultValueService, 
            ILiveProcessAttributeService attributeService)
        {
            _attributeService = attributeService;
            _defaultValueService = defaultValueService;
            this.metadataManager = metadataManager;
            this.cacheManager = cacheManager;
            this.liveProcessService = liveProcessService;
            this.diagramService = diagramService;
            this.dataSchemaService = dataSchemaService;
            this.assignationService = assignationService;
            this.userGroupService = userGroupService;
            this.taskService = taskService;
            this.collaborationService = collaborationService;
            this.authorizationFacade = authorizationFacade;
            this.adhocUserService = adhocUserService;
            this.adhocCaseReportService = adhocCaseReportService;
            this.businessFacade = businessFacade;
            this.userManager = userManager;
            this.liveProcessAssignationRepository = liveProcessAssignationRepository;
        }
        
        internal object Create(ICredential credential, AdhocProcessVO processVO)
        {
            // The service creates the process from the display name alone; other fields of
            // processVO are not read here.
            var process = liveProcessService.CreateProcess(credential, processVO.DisplayName);
            // Only the summary fields from BuildShallowResponse are returned, not the full
            // AdhocProcessVO that Get builds.
            return BuildShallowResponse(process);
        }

        internal object Copy(ICredential credential, Guid processId)
        {
            var process = liveProcessService.CopyProcess(credential, processId);
            return BuildShallowResponse(process);
        }
        internal Option<JObject> GetFormContent(ICredential credential, Guid taskId)
        {
            return liveProcessService.GetFormContent(credential, taskId);
        }

        internal AdhocProcessVO Get(Guid processId)
        {
            var process = liveProcessService.GetProcess(processId);
            // The case number is looked up separately through the metadata manager and cache;
            // BuildFullResponse accepts a null result and then leaves the prefix and suffix null.
            var caseNumber = metadataManager.GetAdhocCaseNumber(cacheManager, processId);
            return BuildFullResponse(process, caseNumber);
        }

        internal void Update(ICredential credential, AdhocProcessVO process)
        {
            liveProcessService.UpdateProcess(credential, process);
        }

        /// <summary>
        /// SearchProcesses runs when the response is built, but the Select projection is deferred
        /// until the Data sequence is enumerated. The same paginationInfo instance passed to the
        /// search is echoed back in the response.
        /// </summary>
        internal object SearchAdhocProcesses(ICredential credential, AdhocPaginationInfo paginationInfo, string state, Guid? category) =>
            new
            {
                Data = liveProcessService.SearchProcesses(credential, paginationInfo, state, category).Select(obj => BuildShallowResponse(obj)),
                PaginationInfo = paginationInfo
            };

        /// <summary>
        /// Maps each supported target state to the service call that performs the move. States not
        /// listed here are rejected by ChangeProcessState instead of being silently ignored.
        /// </summary>
        private static readonly Dictionary<ProcessState, Action<ILiveProcessService, ChangeStateVO>> ChangeStateCommands = new Dictionary<ProcessState, Action<ILiveProcessService, ChangeStateVO>>
        {
            [ProcessState.Draft] = (pr, vo) => pr.MoveToDraft(vo),
            [ProcessState.Pilot] = (pr, vo) => pr.MoveToPilot(vo),
            [ProcessState.Published] = (pr, vo) => pr.MoveToPublished(vo),
            [ProcessState.NewVersion] = (pr, vo) => pr.NewVersionOfProcess(vo)
        };
        
        internal void ChangeProcessState(ChangeStateVO stateParam)
        {
            // Any state outside the four mapped entries, for example one not present in this
            // dictionary, ends in an ArgumentException before the service is touched.
            if(!ChangeStateCommands.TryGetValue(stateParam.State, out var action))
            {
                throw new ArgumentException($"Invalid process state transition: {stateParam.State}");
            }

            action(liveProcessService, stateParam);
        }

        internal List<Tuple<string, bool>> DeleteProcess(ICredential credential, Guid processId)
        {
            return liveProcessService.DeleteProcess(credential, processId);
        }

        internal void SaveDiagram(ICredential credential, AdhocProcessDiagramVO diagramVO)
        {
            // Permission is checked before the diagram is written, so a rejected ValidateAction
            // leaves the stored diagram unchanged.
            liveProcessService.ValidateAction(credential, diagramVO.ProcessId, LiveProcessAction.ModifyLiveProcessDiagram);
            diagramService.CreateOrUpdateDiagram(credential, diagramVO);
        }

        internal object DeleteAttributeFromProcess(ICredential credential, Guid processId, string attribute)
        {
            // Validation and schema loading happen before the try block, so their exceptions reach
            // the caller instead of becoming the InternalServerError response below.
            liveProcessService.ValidateAction(credential, processId, LiveProcessAction.ModifyLiveProcessDiagram);
            var schemaLP = liveProcessService.GetAdhocDataSchema(processId);
            try
            {
                // An attribute name that is not in the schema yields BadRequest. A missing schema
                // or property list throws inside the try block and yields InternalServerError.
                if (schemaLP.Properties.Any(prop => prop.Name == attribute))
                {
                    var dependences = GetAttributeDependences(processId, attribute, schemaLP);
                    // Deletion goes ahead only when all four dependency lists exist and are empty.
                    // A null list makes its comparison false, because null == 0 is false, so the
                    // call falls through to Conflict.
                    if ((dependences.forms?.Count == 0) &&
                        (dependences.expressions?.Count == 0) &&
                        (dependences.allocations?.Count == 0) &&
                        (dependences.notifications?.Count == 0))
                    {
                        // The schema is saved before the unused allocations are cleaned up. An
                        // assignation only loses its formula precondition after the attribute is
                        // already gone from the schema.
                        UpdateDataSchema(processId, attribute, schemaLP);
                        if (dependences.allocationsUnused.Any()) 
                            DeleteAllocationsUnused(processId, attribute, dependences.allocationsUnused);

                        return new
                        {
                            Code = HttpStatusCode.OK,
                            Data = string.Empty
                        };
                    }

                    // The dependency details are returned so the caller can show which forms,
                    // expressions, allocations or notifications still use the attribute.
                    return new
                    {
                        Code = HttpStatusCode.Conflict,
                        Data = dependences
                    };
                }
                return new
                {
                    Code = HttpStatusCode.BadRequest,
                    Data = string.Empty
                };
            }
            catch (Exception)
            {
                return new
                {
                    Code = HttpStatusCode.InternalServerError,
                    Data = string.Empty
                };
            }
        }

        /// <summary>
        /// Removes the formula precondition from each assignation and saves that assignation under
        /// its parent id with the remaining preconditions and the same performer type. ParentId
        /// must be set, because .Value is read.
        /// </summary>
        private void DeleteAllocationsUnused(Guid processId, string attribute, List<DependencesDetailsVO> allocationsUnused)
        {
            foreach (var allocationUnused in allocationsUnused)
            {
                var assignation = allocationUnused.Assignation;
                var preconditionProperty = this.FindPreconditionProperty(assignation);
                // FindPreconditionProperty returns null when the assignation has no Formula
                // precondition. List.Remove(null) then returns false and the save below rewrites
                // the unchanged preconditions.
                assignation.Preconditions.Remove(preconditionProperty);

                liveProcessAssignationRepository.CreateOrUpdateAdhocAssignation(
                    assignation.ParentId.Value, assignation.Preconditions, assignation.SelectedPerformerType);
            }
        }

        /// <summary>
        /// Removes the attribute, and for relation attributes its dotted sub-attributes, from the
        /// in-memory schema, then saves the whole schema through the data schema service.
        /// </summary>
        private void UpdateDataSchema(Guid processId, string attribute, AdhocDataSchema schemaLP)
        {
            if (schemaLP.Properties.Any(prop => prop.Name == attribute && prop.Type == AdhocPropertyType.Relation))
            {
                // Delete attributes linked with another previous to delete, example: Request and Request.GuidRequest
                foreach (var item in schemaLP.Properties.Where(prop => prop.Name.StartsWith(attribute + ".", StringComparison.Ordinal)).ToList())
                {
                    // The matches were copied with ToList first, so removing from Properties here
                    // does not invalidate the sequence being looped over.
                    schemaLP.Properties.Remove(item);
                }
            }
            // Only the first property with this exact name is removed. The caller has already
            // checked that it exists.
            schemaLP.Properties.Remove(schemaLP.Properties.FirstOrDefault(prop => prop.Name == attribute));

            dataSchemaService.UpdateSchemaDataModel(processId, schemaLP);
        }

        /// <summary>
        /// Returns the display name of the first Entity or Color property that is fed from an
        /// entity attribute, points at an entity IsWfUserEntity accepts, and has exactly
        /// nameProperty as its name. Returns null when no property qualifies.
        /// </summary>
        public string GetDisplayNameByNameProperty(Guid processId, string nameProperty)
        {
            var schemaLP = liveProcessService.GetAdhocDataSchema(processId);
            string displayName = null;

            foreach (var property in schemaLP.Properties)
            {
                if (property.Type == AdhocPropertyType.Entity || property.Type == AdhocPropertyType.Color)
                {
                    if (property.Source == AdhocPropertySourceType.EntityAttribute &&
                        liveProcessService.IsWfUserEntity(property.RelatedEntity) &&
                        property.Name == nameProperty)
                    {
                        displayName = property.DisplayName;
                        break;
                    }
                }
            }
            return displayName;
        }

        /// <summary>
        /// Requires design permission on the process even though it only reads. Returns an empty
        /// list when the schema or its property list is null.
        /// </summary>
        public object GetAttributesByProcess(ICredential credential, Guid guidProcess, bool filterWFUser = false)
        {
            liveProcessService.ValidateAction(credential, guidProcess, LiveProcessAction.ModifyLiveProcessDiagram);

            var lpdataSchema = liveProcessService.GetAdhocDataSchema(guidProcess);

            var properties = new List<object>();

            if (lpdataSchema != null && lpdataSchema.Properties != null)
            {
                // The WF-user filter keeps only Entity or Color properties sourced from an entity
                // attribute whose related entity passes IsWfUserEntity. Every other property is
                // dropped.
                Func<AdhocDataSchemaProperty, bool> filterWfUsers = (AdhocDataSchemaProperty p) =>
                    (p.Type == AdhocPropertyType.Entity || p.Type == AdhocPropertyType.Color) &&
                    p.Source == AdhocPropertySourceType.EntityAttribute
                    ? liveProcessService.IsWfUserEntity(p.RelatedEntity)
                    : false;

                Func<AdhocDataSchemaProperty, bool> filterAllUsers = (p) => true;

                Func<AdhocDataSchemaProperty, bool> filter;

                if (filterWFUser) { filter = filterWfUsers; } else { filter = filterAllUsers; }

                properties.AddRange(lpdataSchema.Properties.Where(filter)
                    .Select(item => MapProperty(item)));
            }
            return properties;
        }

        public AttributeResponseVO GetAttributesByProcessGuid(Guid processGuid)
        {
            // The attribute service receives the schema's properties, or an empty list when there
            // are none, so it never gets null.
            return _attributeService.ProcessAttributes(
                GetDataSchemaPropertiesByProcessGuid(processGuid)
            );
        }

        /// <summary>
        /// Never returns null. A missing schema, a null property list or an empty one all give a
        /// new empty list; otherwise the schema's own list instance is returned, not a copy.
        /// </summary>
        private IList<AdhocDataSchemaProperty> GetDataSchemaPropertiesByProcessGuid(Guid processGuid)
        {
            IList<AdhocDataSchemaProperty> properties = new List<AdhocDataSchemaProperty>();
            var schema = liveProcessService.GetAdhocDataSchema(processGuid);

            if (schema?.Properties != null && schema.Properties.Count > 0)
            {
                properties = schema.Properties;
            }

            return properties;
        }

        /// <summary>
        /// Builds the label from the first name segment and the display name. "Request.Code" with
        /// display name "Code" gives "Request: Code", while "Amount" gives just its display name.
        /// </summary>
        private object MapProperty(AdhocDataSchemaProperty item)
        {
            return new
            {
                label = (item.Name.Split('.').Count() > 1 ? item.Name.Split('.')[0] + ": " : string.Empty) + item.DisplayName,
                name = item.Name,
                type = item.Type,
                xmlType = item.Type.ToString()
            };
        }

        /// <summary>
        /// Collects everything the service needs to find uses of the attribute. This includes the
        /// fully loaded diagram and process forms, and the tasks with their lightly loaded forms
        /// and assignations.
        /// </summary>
        private AdhocAttibutesDependencesVO GetAttributeDependences(Guid processId, string attribute, AdhocDataSchema schemaLP)
        {
            var diagram = metadataManager.GetByParentId<AdhocDiagram>(processId, LoadType.Full);
            var forms = metadataManager.GetByParentId<Form>(processId, LoadType.Full);

            var tasks = taskService.GetTasksByProcess(processId);
            var formsAdhocTasks = GetFormsByTasks(tasks);
            var assignationsAdhocTasks = GetAssignationsByTasks(tasks);

            return liveProcessService.GetAttributeDependences(
                                        processId,
                                        attribute,
                                        schemaLP,
                                        diagram?[0],
                                        forms,
                                        tasks,
                                        formsAdhocTasks,
                                        assignationsAdhocTasks);
        }

        /// <summary>
        /// Loads assignations only for the five task types listed. Any other task type contributes
        /// nothing, so an attribute used only there is not found through this list.
        /// </summary>
        private List<Assignations> GetAssignationsByTasks(IList<AdhocTask> adhocTasks)
        {
            List<Assignations> assignations = new List<Assignations>();
            foreach (var task in adhocTasks)
            {
                if (task.TaskType == AdhocTaskType.Middle ||
                    task.TaskType == AdhocTaskType.UserEnd ||
                    task.TaskType == AdhocTaskType.CheckPoint ||
                    task.TaskType == AdhocTaskType.Start ||
                    task.TaskType == AdhocTaskType.UserStart)
                {
                    assignations.AddRange(metadataManager.GetByParentId<Assignations>(task.Id,
                                                LoadType.Light));
                }
            }
            return assignations;
        }

        /// <summary>
        /// Uses the same five task types as GetAssignationsByTasks, so forms and assignations are
        /// collected for the same set of tasks.
        /// </summary>
        private List<Form> GetFormsByTasks(IList<AdhocTask> adhocTasks)
        {
            List<Form> forms = new List<Form>();
            foreach (var task in adhocTasks)
            {
                if (task.TaskType == AdhocTaskType.Middle ||
                    task.TaskType == AdhocTaskType.UserEnd ||
                    task.TaskType == AdhocTaskType.CheckPoint ||
                    task.TaskType == AdhocTaskType.Start ||
                    task.TaskType == AdhocTaskType.UserStart)
                {
                    forms.AddRange(metadataManager.GetByParentId<Form>(task.Id,
                                        LoadType.Light));
                }
            }
            return forms;
        }

        /// <summary>
        /// Returns null when the process has no diagram. The process itself is loaded either way,
        /// and its SummaryForm and State decide ShowGuidedTour.
        /// </summary>
        internal object GetAdhocDiagram(Guid processId)
        {
            var diagram = diagramService.GetProcessDiagram(processId);
            var process = liveProcessService.GetProcess(processId);
            if (diagram != null)
            {
                return new
                {
                    ProcessId = processId,
                    Elements = diagram.Elements.GroupBy(element => element.Id)
                                               .ToDictionary(x => x.Key,
                                                             x => x.FirstOrDefault()),
                    Canvas = diagram.Canvas,
                    ShowGuidedTour = process.SummaryForm.HasValue || process.State == ProcessState.Draft
                };
            }
            return null;
        }

        /// <summary>
        /// Wraps the schema in an ExpandoObject whose single Properties member holds the view
        /// objects. Returns None when the data schema service finds no schema.
        /// </summary>
        internal Option<System.Dynamic.ExpandoObject> GetAdhocDataSchema(Guid processId)
        {
            var dataSchema = dataSchemaService.FindBy(processId);
            if (dataSchema != null)
            {
                // Create wadl dynamic model
                dynamic lpDataSchemaModel = new System.Dynamic.ExpandoObject();
                // Properties stays null when the schema has none, and the projection is lazy, so
                // GetPrirenorEntityType runs when the result is enumerated, not here.
                lpDataSchemaModel.Properties = dataSchema.Properties?.Select(p => new AdhocDataSchemaPropertyVO()
                {
                    DisplayName = p.DisplayName,
                    IsColumn = p.IsColumn,
                    Name = p.Name,
                    ParentEntity = p.ParentEntity,
                    PredefinedValues = p.PredefinedValues,
                    RelatedEntity = p.RelatedEntity,
                    Source = p.Source,
                    Type = p.Type,
                    EntityType = GetPrirenorEntityType(p)
                });


                return Option<System.Dynamic.ExpandoObject>.Some((System.Dynamic.ExpandoObject)lpDataSchemaModel);
            }
            return Option<System.Dynamic.ExpandoObject>.None;
        }

        /// <summary>
        /// Only properties sourced from an entity attribute get an entity type, taken from the
        /// entity manager. Every other source yields null, and an EntityAttribute property without
        /// RelatedEntity throws on .Value.
        /// </summary>
        private static EntityType? GetPrirenorEntityType(AdhocDataSchemaProperty p)
        {
            EntityType? type = null;
            if (p.Source == AdhocPropertySourceType.EntityAttribute)
            {
                var entity = PrireNor.EntityManager.CEntityManager.GetEntity(p.RelatedEntity.Value);
                type = entity.Type;
            }
            return type;
        }

        internal void SaveExpressionInAdhocTask(ICredential credential, AdhocTaskExpressionVO expressionVO)
        {
            // The process id inside the expression view object is what gets authorized, so it must
            // match the task being changed.
            liveProcessService.ValidateAction(credential, expressionVO.ProcessId, LiveProcessAction.ModifyLiveProcessDiagram);
            taskService.SaveExpressionInAdhocTask(expressionVO);
        }

        internal Expression GetExpressionInAdhocTask(Guid processId, Guid taskId, Guid successorId)
        {
            return taskService.GetExpressionInSuccesorTask(processId, taskId, successorId);
        }

        internal void UpdateTask(ICredential credential, Guid processId, Guid taskId, AdhocTaskVO task)
        {
            // Permission is checked against processId, and the task service then updates the task
            // identified by taskId within that process.
            liveProcessService.ValidateAction(credential, processId, LiveProcessAction.ModifyLiveProcessDiagram);
            taskService.UpdateProcessTasks(processId, taskId, task);
        }

        internal AdhocTask GetTask(Guid processId, Guid taskId)
        {
            return taskService.GetTask(processId, taskId);
        }

        internal IEnumerable<object> GetTasksByProcessThatContainsForm(Guid processId)
        {
            // Projects to id and display name and sorts by display name. The query stays lazy
            // until the caller enumerates it, and a task without an Id throws on .Value at that
            // point.
            return taskService.GetTasksByProcessThatContainsForm(processId)
                .Select(task => new { Id = task.Id.Value, task.DisplayName })
                .OrderBy(task => task.DisplayName);
        }

        internal Assignations GetAssignationByIdTask(Guid taskId)
        {
            return assignationService.FindByIdTask(taskId);
        }

        internal object GetAdhocUserGroup(Guid groupId)
        {
            // Returns null when no group has this id, and the controller decides how to report
            // that.
            var userGroup = userGroupService.FindBy(u => u.Id == groupId);
            if (userGroup != null)
            {
                return CreateUserGroupResponse(userGroup);
            }
            return null;
        }

        internal void UpdateAdhocGroup(AdhocUserGroupVO userGroup)
        {
            userGroupService.Update(userGroup);
        }

        /// <summary>
        /// A null filter, a blank or whitespace name, or the literal "%%" all return every group.
        /// Any other name keeps groups whose normalised display name contains the normalised filter
        /// text.
        /// </summary>
        internal object GetAllUserGroups(UserGroupFilter filter)
        {
            // A null result from GetAll becomes an empty sequence so the filter and projection
            // below do not throw.
            IEnumerable<UserGroup> userGroups = userGroupService.GetAll() ?? Enumerable.Empty<UserGroup>();

            if (filter?.DisplayName?.Trim().Length > 0 && filter.DisplayName != "%%")
            {
                // Both sides go through ToLowerAndRemoveDiacritics, so the comparison ignores case
                // as well as whatever that utility strips. The filter text is normalised again for
                // each group because the query is lazy.
                userGroups = userGroups.Where(userGroup => ToLowerAndRemoveDiacritics(userGroup.DisplayName).IndexOf(ToLowerAndRemoveDiacritics(filter.DisplayName), StringComparison.InvariantCultureIgnoreCase) >= 0);
            }
            return userGroups.Select(userGroup => CreateUserGroupResponse(userGroup));
        }

        /// <summary>
        /// ToLower without arguments uses the current culture before the diacritics utility runs.
        /// </summary>
        private static string ToLowerAndRemoveDiacritics(string text)
        {
            return PrireNor.PAL.Util.Util.RemoveDiacritics(text.ToLower());
        }

        internal void DeleteAdhocGroup(Guid groupId)
        {
            userGroupService.Delete(groupId);
        }

        internal object GetAdhocUsersInUserGroupGuid(Guid groupId, bool includeUserPicture, bool? includeDisabledUsers)
        {
            return new
            {
                Data = userGroupService.GetLiveProcessUsersByUserGroup(groupId, includeUserPicture, includeDisabledUsers).OrderBy(u => u.FullName)
            };
        }

        internal void AddUserToGroup(Guid groupId, int userId, ICredential credential)
        {
            userGroupService.AddUserToGroup(groupId, userId, credential);
        }

        internal object CreateAdhocGroup(AdhocUserGroupVO userGroup)
        {
            // Only the new group's id is returned, not the whole group.
            return new { Id = userGroupService.Create(userGroup) };
        }

        internal void RemoveUserFromGroup(Guid groupId, int userId, ICredential credential)
        {
            userGroupService.RemoveUserFromGroup(groupId, userId, credential);
        }

        internal void UpdateAssignation(ICredential credential, AssignationVO assignation)
        {
            // An assignation with no users, no groups, no predefined type and no named selected
            // property is treated as a request to delete the task's assignation rather than to
            // store an empty one.
            liveProcessService.ValidateAction(credential, assignation.ProcessId, LiveProcessAction.ModifyLiveProcessDiagram);
            bool modelIsEmpty = assignation.Users == null || assignation.Users.Count == 0;
            bool noGroups = assignation.Groups == null || assignation.Groups.Count == 0;
            bool noPredefined = assignation.PredefinedAssignationType == null;
            bool noProperty = assignation.SelectedProperty == null || string.IsNullOrEmpty(assignation.SelectedProperty.Name);
            // For example, Users = [] with Groups = null, PredefinedAssignationType = null and
            // SelectedProperty.Name = "" deletes. Any one non-empty part updates instead.
            if (modelIsEmpty && noGroups && noPredefined && noProperty)
            {
                assignationService.DeleteByTask(assignation.TaskId);
            }
            else
            {
                assignationService.Update(assignation);
            }
        }

        internal void DeleteAssignation(ICredential credential, Guid processId, Guid taskId)
        {
            liveProcessService.ValidateAction(credential, processId, LiveProcessAction.ModifyLiveProcessDiagram);
            assignationService.DeleteByTask(taskId);
        }
        /// <summary>
        /// A process with no stored authorization answers with an empty Data list instead of null.
        /// </summary>
        internal object GetAuthorization(Guid idProcess)
        {
            var process = liveProcessService.GetAuthorization(idProcess);
            if (process == null)
            {
                process = new AdhocAuthorization() { Values = new List<AuthorizationItem>() };
            }
            return new { Data = process.Values };
        }

        internal object GetAuthorizationGuid(Guid idProcess)
        {
            var process = liveProcessService.GetAuthorization(idProcess);
            if (process == null)
            {
                process = new AdhocAuthorization() { Values = new List<AuthorizationItem>() };
            }
            // Person entries are converted to AuthorizationItemGuid carrying the user's GUID
            // instead of the numeric id. Every other type is returned unchanged, so Data can hold
            // both item types.
            return new { Data = process.Values?.Select(x => x.Type != AuthorizationType.Person ? FromIdToGuid2(x) : FromIdToGuid(x))?.ToList() };
        }

        private object FromIdToGuid(AuthorizationItem item)
        {
            // Value must be a user id that userManager.getUser resolves, because UserGuid is read
            // from the returned user directly.
            return new AuthorizationItemGuid() { Type = item.Type, Value = userManager.getUser(item.Value).UserGuid, Reference = item.Reference };
        }

        private AuthorizationItem FromIdToGuid2(AuthorizationItem item)
        {
            return item;
        }
        
        internal void SaveAuthorization(ICredential credential, Guid idProcess, AdhocAuthorization authorization)
        {
            liveProcessService.SaveAuthorization(credential, idProcess, authorization);
        }

        internal void UpdateExtendedProperties(ICredential credential, Guid idProcess, LiveProcessExtendedPropertiesVO properties)
        {
            // Disabled is the only extended property acted on here. A null Disabled leaves the
            // process's case creation setting as it is.
            if (properties.Disabled.HasValue)
                liveProcessService.DisableToCreateCases(credential, idProcess, properties.Disabled.Value);
        }

        /// <summary>
        /// Returns the category tree either with or without the live processes the user can see,
        /// chosen by includeLiveProcesses.
        /// </summary>
        internal IEnumerable<CategoryInfoVO> GetTreeUserCategories(ICredential credential, bool includeLiveProcesses)
        {
            if (includeLiveProcesses)
            {
                return AuthorizationFacade.GetTreeUserCategoriesWithLiveProcesses(credential);
            }
            else
            {
                return AuthorizationFacade.GetTreeUserCategories(credential);
            }
        }

        internal void UpdateOrCreateAlarm(ICredential credential, AdhocTaskAlarmVO taskAlarm)
        {
            liveProcessService.ValidateAction(credential, taskAlarm.ProcessId, LiveProcessAction.ModifyLiveProcessDiagram);
            taskService.UpdateOrCreateAlarm(taskAlarm);
        }

        /// <summary>
        /// Returns a default alarm when the task has none and the process has alarms enabled. That
        /// default is not saved; it is only suggested to the caller.
        /// </summary>
        internal TaskAlarm GetAlarm(Guid processId, Guid taskId)
        {
            var process = liveProcessService.GetProcess(processId);
            var adhocTask = taskService.GetTask(processId, taskId);

            // A default alarm is enabled, goes to the assignee and counts working days. With no
            // alarms and EnableAlarms off the result is null, and otherwise it is the task's first
            // alarm.
            return ((adhocTask.Alarms == null || adhocTask.Alarms.Count() == 0) && process.EnableAlarms) 
                    ? new TaskAlarm() { Enabled = true, Recipients = new List<RecipientsType>() { RecipientsType.AssignedTo }, LapseMode = LapseModeType.WorkingDays }
                    : adhocTask.Alarms?.FirstOrDefault(); 
        }

        internal void DeleteAlarm(ICredential credential, Guid processId, Guid taskId)
        {
            liveProcessService.ValidateAction(credential, processId, LiveProcessAction.ModifyLiveProcessDiagram);
            taskService.DeleteAlarm(processId, taskId);
        }

        internal void UpdateOrCreateNotification(ICredential credential, AdhocEmailDefinitionVO emailDefinition)
        {
            liveProcessService.ValidateAction(credential, emailDefinition.ProcessId, LiveProcessAction.ModifyLiveProcessDiagram);
            taskService.UpdateOrCreateNotification(emailDefinition);
        }

        internal Option<AdhocEmailDefinition> GetNotification(Guid processGuid, Guid taskId)
        {
            // A missing notification is replaced by a new, empty definition, so the recipient
            // filtering below always has an object to work on and the method never returns None.
            Option<AdhocEmailDefinition> notification = taskService.GetNotification(taskId);
            AdhocEmailDefinition newNotification = notification.Some(k => k).None(new AdhocEmailDefinition());

            // Attribute recipients that do not point at a GUIDWFUSER-related property are dropped
            // from To, Cc and Bcc. The lists are changed in place.
            newNotification.To  = ValidateAttributes(processGuid, newNotification.To);
            newNotification.Cc  = ValidateAttributes(processGuid, newNotification.Cc);
            newNotification.Bcc = ValidateAttributes(processGuid, newNotification.Bcc);
            
            return newNotification;
        }
        
        /// <summary>
        /// Edits and returns the same list instance it receives. Null or empty lists are returned
        /// as they are without loading the schema.
        /// </summary>
        private List<Recipient> ValidateAttributes(Guid processGuid, List<Recipient> recipientList)
        {
            List<Recipient> result = recipientList;

            if (recipientList != null && recipientList.Count > 0)
            {
                var properties = GetDataSchemaPropertiesByProcessGuid(processGuid);

                // The loop runs over a copy so that removing from the original list does not break
                // the enumeration. Only recipients of type Attribute are checked.
                foreach (var recipient in recipientList.ToList())
                {
                    if (recipient.Type == ToEmailType.Attribute
                        && !ValidateAttributesRelatedToWfUser(recipient, properties)) 
                        result.Remove(recipient);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the first property named recipient.Value that is either an Entity without
        /// predefined values or a Color, and keeps the recipient only if that property's
        /// RelatedEntity equals GUIDWFUSER.
        /// </summary>
        private bool ValidateAttributesRelatedToWfUser(Recipient recipient, IList<AdhocDataSchemaProperty> properties)
        {
            bool isForAllUsers = true;
            string recipientValue = recipient.Value;

            foreach (var property in properties.ToList())
            {
                // && binds tighter than ||, so this reads as (Entity and no predefined values) or
                // Color. A Color property matches even when it has predefined values.
                if (property.Type == AdhocPropertyType.Entity && property.PredefinedValues == null ||
                    property.Type == AdhocPropertyType.Color)
                {
                    if (property.Name.Equals(recipientValue))
                    {
                        // A matching property with no RelatedEntity compares unequal and drops the
                        // recipient. If no property matches at all, isForAllUsers stays true and
                        // the recipient is kept.
                        isForAllUsers = property.RelatedEntity.Equals(GUIDWFUSER);
                        break;
                    }
                }
            }
            return isForAllUsers;
        }

        /// <summary>
        /// Summary shape used by Create, Copy and search results. The projected id member is named
        /// Value, not Id, because an anonymous member takes the last name in process.Id.Value.
        /// </summary>
        private object BuildShallowResponse(AdhocProcess process)
        {
            return new
            {
                process.Id.Value,
                process.DisplayName,
                process.Version,
                process.ProcessGroup,
                State = process.State.ToString(),
                process.Category,
                process.CreationDate,
                process.Disabled
            };
        }

        /// <summary>
        /// Full shape used by Get. The category display name comes from the resource catalog, and
        /// the case number prefix and suffix stay null when no case number exists.
        /// </summary>
        private AdhocProcessVO BuildFullResponse(AdhocProcess process, CaseNumber caseNumber)
        {
            return new AdhocProcessVO
            {
                Id = process.Id.Value,
                DisplayName = process.DisplayName,
                Description = process.Description,
                Version = process.Version,
                ProcessGroup = process.ProcessGroup,
                State = process.State.ToString(),
                Category = process.Category,
                CategoryDisplayName = GetCategoryDisplayName(process.Category),
                CreationDate = process.CreationDate,
                EnableCustomizedCaseNumber = process.EnableCustomizedCaseNumber,
                CaseNumberPrefix = caseNumber?.Prefix,
                CaseNumberSuffix = caseNumber?.Suffix,
                Disabled = process.Disabled
            };
        }

        /// <summary>
        /// Accepts a comma-separated list of GUIDs and drops empty entries, so "a,,b" yields two
        /// ids. A null or empty string passes a null set, and a malformed entry throws
        /// FormatException from the Guid constructor.
        /// </summary>
        internal IEnumerable<UserInfoGuidVO> SearchUsersByGuid(string guids, string fullName, bool includePicture, bool? includeDisabledUsers)
        {
            var userIds = guids?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            System.Collections.Generic.HashSet<Guid> userGuids = null;
            if (userIds != null && userIds.Any())
            {
                userGuids = new System.Collections.Generic.HashSet<Guid>(userIds.Map(id => new Guid(id)));
            }

            return adhocUserService.GetUserInformationGuid(new UserFilterVO(userGuids, fullName, includePicture, includeDisabledUsers, 20));
        }

        /// <summary>
        /// Returns null for a process without a category. Otherwise the catalog text is returned,
        /// with the category's stored DisplayName passed as the default.
        /// </summary>
        private string GetCategoryDisplayName(Guid? categoryId)
        {
            if (categoryId != null)
            {
                Category category = metadataManager.GetById<Category>((Guid)categoryId, LoadType.Light);
                return ServiceLocator.GlobalLazyComponentForLegacyCode<IResourceCatalog>.Service.GetStringMetadata(category.Id.Value, "DisplayName", category.DisplayName);
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Ad hoc groups keep their stored description and name. Other groups have both texts
        /// looked up in the resource catalog.
        /// </summary>
        private object CreateUserGroupResponse(UserGroup userGroup)
        {
            return new
            {
                Description = GetStringMetadata(userGroup.Id.Value, "Description", userGroup.Description, userGroup.IsAdhoc),
                DisplayName = GetStringMetadata(userGroup.Id.Value, "DisplayName", userGroup.DisplayName, userGroup.IsAdhoc),
                userGroup.IsAdhoc,
                userGroup.Id
            };
        }

        /// <summary>
        /// When idAdhoc is true the stored text is returned directly. Otherwise the catalog is
        /// asked for the attribute with the stored text as the fallback value.
        /// </summary>
        private string GetStringMetadata(Guid key, string attribute, string description, bool idAdhoc)
        {
            if (idAdhoc)
                return description;

            return ServiceLocator.GlobalLazyComponentForLegacyCode<IResourceCatalog>.Service.GetStringMetadata(key, attribute, description);
        }

        internal object GetCollaborators(ICredential credential, Guid idProcess)
        {
            var process = liveProcessService.GetProcess(idProcess);
            // The collaboration returned here is used as is, with numeric user ids. isAdminMenu
            // tells the client whether the caller owns or administers the process.
            var collab = collaborationService.GetCollaborationOrDefault(credential, process);
            return new
            {
                isAdminMenu = collaborationService.IsOwnerOrAdmon(credential, process),
                currentUserId = credential.UserId,
                owner = collab.Owner,
                collaborators = collab.Collaborators,
                reports = collab.Reports
            };
        }

        internal object GetCollaboratorsGuid(ICredential credential, Guid idProcess)
        {
            var process = liveProcessService.GetProcess(idProcess);
            // Converts the collaboration's numeric user ids to GUIDs through the user manager, and
            // adds report user groups that the numeric variant does not return.
            var collab = AdhocCollaborationGuid.Parse(
                        collaborationService.GetCollaborationOrDefault(credential, process),
                        id => userManager.getUser(id).UserGuid);

            return new
            {
                isAdminMenu = collaborationService.IsOwnerOrAdmon(credential, process),
                currentUserId = credential.GuidUser,
                owner = collab.Owner,
                collaboratorsUserGroups = collab.ReportUserGroups,
                collaborators = collab.Collaborators,
                reports = collab.Reports
            };
        }

        internal void SaveCollaborators(ICredential credential, Guid idProcess, AdhocCollaboration collaboration)
        {
            var process = liveProcessService.GetProcess(idProcess);
            collaborationService.SaveCollaboration(credential, process, collaboration);
        }

        internal void DropCollaborator(ICredential credential, Guid idProcess)
        {
            var process = liveProcessService.GetProcess(idProcess);
            collaborationService.DropProcessCollaborator(credential, process);
        }

        internal void SaveReports(ICredential credential, Guid processId, AdhocCollaborationGuid collaborationGuid)
        {
            var process = liveProcessService.GetProcess(processId);
            collaborationService.SaveColaboratorsReports(credential, process, collaborationGuid);
        }

        internal LiveCaseQueryResult SearchCases(ICredential credential, CasesRequest filters)
        {
            return adhocCaseReportService.SearchCases(credential, filters);
        }

        internal LiveCasesExcel ExportCasesReport(ICredential credential, CasesRequest filters)
        {
            // false exports open cases, while ExportClosedCasesReport passes true to the same
            // service call.
            return adhocCaseReportService.ExportCasesReport(credential, filters, false);
        }

        internal LiveCasesExcel ExportClosedCasesReport(ICredential credential, CasesRequest filters)
        {
            return adhocCaseReportService.ExportCasesReport(credential, filters, true);
        }

        internal object GetUserPermissions(ICredential credential)
        {
            // The menu authorizations are fetched once and then checked for both subpages, instead
            // of querying the facade for each flag.
            var result = businessFacade.GetAllMenuAuthorization(credential);

            return new { 
                AdhocAccessEnabled = adhocCaseReportService.IsUserAllowedToGenerateReports(credential),
                AccessRolePage = VerifyAccessSubpage(result, AuthorizationPages.MaintenanceRolePage),
                AccessUserGroups = VerifyAccessSubpage(result, AuthorizationPages.UserGroupPageForm)
            };
        }

        /// <summary>
        /// True only when the OrgModelPage menu exists and has a subpage whose Page matches the
        /// requested page name and whose HasAccess is set. A missing OrgModelPage denies both
        /// flags.
        /// </summary>
        private bool VerifyAccessSubpage(List<MenuList> result, AuthorizationPages authorizationPage)
        {
            MenuList menuList = result.FirstOrDefault(x => AuthorizationPages.OrgModelPage.ToString().Equals(x.Page));
            return menuList != null && menuList.SubPages.Exists(y => y.Page.Equals(authorizationPage.ToString()) && y.HasAccess);
        }

        internal bool CanUserAllowedToGenerateReports(ICredential credential)
        {
            return adhocCaseReportService.IsUserAllowedToGenerateReports(credential);
        }

        /// <summary>
        /// Alias used by GetTreeUserCategories. It returns the injected authorization dependency.
        /// </summary>
        private PrireNor.Defs.IBLAuthorization AuthorizationFacade => authorizationFacade;

        /// <summary>
        /// Takes the first rule of the assignation's Formula precondition and uses the first
        /// segment of its XPath as the property name. "Request.Code" gives "Request", and no
        /// formula precondition gives a null name.
        /// </summary>
        internal SelectedProperty BuildSelectedProperty(Assignations assignation, Guid processId)
        {
            var selectedProperty = new SelectedProperty { 
                Name = FindPreconditionProperty(assignation)?.Condition?.Rules.FirstOrDefault().DataBinding?.Xpath?.Split('.')[0]?.ToString() 
            };

            // The display name is looked up only for a non-empty name. Otherwise it stays null, as
            // GetDisplayNameProperty returns null for those.
            selectedProperty.DisplayName = GetDisplayNameProperty(processId, selectedProperty.Name);

            return selectedProperty;
        }

        internal string GetDisplayNameProperty(Guid processId, string nameProperty)
        {
            string displayName = null;
            if (!string.IsNullOrEmpty(nameProperty))
            {
                displayName = GetDisplayNameByNameProperty(processId, nameProperty);
            }
            return displayName;
        }

        /// <summary>
        /// Returns the first precondition of type Formula, or null when there is none.
        /// DeleteAllocationsUnused and BuildSelectedProperty both rely on this.
        /// </summary>
        internal Precondition FindPreconditionProperty(Assignations assignations)
        {
            return assignations.Preconditions.Find(f => f.Type == PerformersType.Formula);
        }

        /// <summary>
        /// Returns null when the assignation has no Predefined precondition. Otherwise the first
        /// rule of that precondition decides the type.
        /// </summary>
        internal PredefinedAssignationType? SearchyPredefinedAssignation(Assignations assignation)
        {
            PredefinedAssignationType? predefine = null;
            Precondition preconditionPredefine = assignation.Preconditions.Find(p => p.Type == PerformersType.Predefined);
            if (preconditionPredefine != null)
            {
                AssignationRule rulePredefine = preconditionPredefine.Condition.Rules.FirstOrDefault();
                predefine = ConvertToEnumPredefineAssignationType(rulePredefine);
            }
            return predefine;
        }

        /// <summary>
        /// AssignedTo, CurrentUser and Initiator map one to one. Every other rule type also becomes
        /// CurrentUser.
        /// </summary>
        private PredefinedAssignationType ConvertToEnumPredefineAssignationType(AssignationRule rulePredefine)
        {
            switch (rulePredefine.Type) {
                    case AssignationRuleType.AssignedTo:
                        return PredefinedAssignationType.AssignedTo;
                    case AssignationRuleType.CurrentUser:
                        return PredefinedAssignationType.CurrentUser;
                    case AssignationRuleType.Initiator:
                        return PredefinedAssignationType.Initiator;
                    default:
                        return PredefinedAssignationType.CurrentUser;
            }
        }

        internal List<AdhocDefaultValueVO> GetDataCollection(string xpath, string value, ICredential credential, Guid guidEntity)
        {
            // The xpath, value, credential and entity id are passed straight to the default value
            // service, which builds the list.
            return _defaultValueService.GetDefaultValueList(xpath, value, credential, guidEntity);
        }

    }
}
