/*
 * Serves case endpoints under api/Cases: starting a case of a process, reading a case's events and
 * involved users, paging and counting the caller's activities, and fetching offline cases. Every
 * action loads the caller's credential from HttpContext.Current through the authentication service
 * and hands it to the process engine, the case-state manager or the process facade. Starting a
 * case needs a Hashtable from xpath to surrogate key. That table is either decoded from the
 * entityMapping JSON form field or built by GetXpathsMapping from the current user's stakeholders
 * whose entity links to the process's case entity. UsersGuid reshapes case users, translating each
 * internal user id into a GUID through the user manager.
 */
using PrireNor.WFES.ProcessEngine.Entities;
using PrivaTo.Rest.Controllers.Cases.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web;
using PrireNor.BL.EntityMapping;
using PrireNor.BL.Entity.ActionMapping;
using PrireNor.Defs;
using PrireNor.Defs.EntityManager.Entities;
using PrireNor.WFES.ProcessEngine;
using System.Web.Http.Controllers;
using PrireNor.Web.Interfaces.Entities.Model;
using PrireNor.Authentication.Service;
using PrireNor.EntityManager.EntityFacade;
using PrireNor.Web.Interfaces.BL;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Organization;
using PrireNor.Web.Interfaces.Authorization.Enums;
using PrireNor.Web.Interfaces.AuthorizationHandler.Dtos;
using PrireNor.Web.Interfaces.Process.Models;
using PrireNor.WFES.DA;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.ProcessesHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil;

namespace PrivaTo.Rest.Controllers.Cases
{
    /// <summary>
    /// The class admits user-authenticated and OAuth2 callers, and no action here is marked
    /// anonymous.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Cases")]
    public class CasesController : ApiController
    {
        /// <summary>
        /// Creates cases and resolves which entity a process class uses for its case data.
        /// </summary>
        private readonly PrireNor.WFES.ProcessEngine.IProcessEngineManager _processEngineManager;
        private readonly PrireNor.Authentication.Service.IAuthenticationService _authenticationService;
        private readonly IEntityMapper _entityMapper;
        private readonly IStakeHolderFacade _stakeHolderFacade;
        /// <summary>
        /// Supplies case events, involved users and offline cases, each scoped by the caller's
        /// credential.
        /// </summary>
        private readonly ICaseStateManager _caseStateManager;
        /// <summary>
        /// Used only to turn internal user ids into user GUIDs in the UsersGuid response.
        /// </summary>
        private readonly IUserManager _userManager;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly IProcessesHandlerFacade _processesHandlerFacade;

        public CasesController(IProcessEngineManager processEngineManager,
            IEntityMapper entityMapper,
            IStakeHolderFacade stakeHolderFacade,
            ICaseStateManager caseStateManager,
            IAuthenticationService authenticationService,
            IBLWFES workflowEngineFacade,
            IUserManager userManager,
            IAuthorizationHandlerFacade authorizationFacade,
            IProcessesHandlerFacade processesHandlerFacade)
        {
            _processEngineManager = processEngineManager;
            _entityMapper = entityMapper;
            _stakeHolderFacade = stakeHolderFacade;
            _caseStateManager = caseStateManager;
            _authenticationService = authenticationService;
            _userManager = userManager;
            _authorizationFacade = authorizationFacade;
            // Only these eight collaborators are kept; the workflow engine facade parameter is not
            // stored.
            _processesHandlerFacade = processesHandlerFacade;
        }

        /// <summary>
        /// Start a new case from a process identified with the specified process id.
        /// </summary>
        /// <param name="processId">The identifier of the process class</param>
        [HttpPost, Route("{processId:Guid}/Start")]
        public object Post(Guid processId, FormDataCollection formData)
        {
            // Keys are xpaths such as "Case.Client", and values are either one surrogate key or a
            // list of them.
            Hashtable mapping = new Hashtable();
            // A missing parent defaults to "0", and Convert.ToInt32 later throws a FormatException
            // if the supplied text is not an integer.
            string parentCaseId = formData.Get("parentCaseId") ?? "0";
            string entityMapping = formData.Get("entityMapping");

            // Without an explicit mapping, the keys are inferred from the stakeholders tied to the
            // current user.
            if (string.IsNullOrEmpty(entityMapping))
            {
                mapping = GetXpathsMapping(processId);
            }
            else
            {
                // The field must hold a JSON array of Mapping objects, each with an Xpath and a
                // SurrogateKey list.
                List<Mapping> map = (List <Mapping>)JsonConvert.DeserializeObject(entityMapping, typeof(List <Mapping>));
                foreach (Mapping item in map)
                {
                    // A repeated xpath is not an error: the later entry overwrites the earlier
                    // one.
                    if (mapping.ContainsKey(item.Xpath))
                    {
                        // Single-element lists collapse to a scalar; for example, a SurrogateKey
                        // of [42] stores 42, while [4, 7] stores the list itself.
                        mapping[item.Xpath] = item.SurrogateKey.Count == 1 ? item.SurrogateKey[0] : item.SurrogateKey;
                    }
                    else
                    {
                        mapping.Add(item.Xpath, item.SurrogateKey.Count == 1 ? item.SurrogateKey[0] : item.SurrogateKey);
                    }
                }
            }

            // The credential, the mapping and the integer parent id together drive case creation
            // in the process engine.
            Case caseData = _processEngineManager.CreateCase(processId, _authenticationService.LoadCredential(HttpContext.Current), mapping, Convert.ToInt32(parentCaseId));

            // Only the new case id and its radicado-style number are returned, as an anonymous
            // JSON object.
            return new { caseId = caseData.Id, radNumber = caseData.RadNumber };
        }

        /// <summary>
        /// Returns the list of current events for the specified user and case
        /// </summary>
        /// <param name="caseId">The case identifier</param>
        [HttpGet, Route("{caseId:int}/CurrentEvents")]
        public object Events(int caseId)
        {
            var items = _caseStateManager.GetEvents(_authenticationService.LoadCredential(HttpContext.Current), caseId);
            return items;
        }

        /// <summary>
        /// Returns the list of associated users for the specified case,
        /// including the creator and all the users that have an assigned activity.
        /// </summary>
        /// <param name="caseId">The case identifier</param>
        [HttpGet, Route("{caseId:int}/Users"), Obsolete("Users by ids is deprecated, please use UsersGuid instead.")]
        public object Users(int caseId)
        {
            // This validation runs before any case users are loaded, so when it fails the user
            // list is never fetched.
            _authorizationFacade.ValidateUserEnumeration();

            var user = _caseStateManager.GetUsers(_authenticationService.LoadCredential(HttpContext.Current), caseId);
            return user;
        }

        /// <summary>
        /// Returns the list of associated users for the specified case,
        /// including the creator and all the users that have an assigned activity.
        /// </summary>
        /// <param name="caseId">The case identifier</param>
        [HttpGet, Route("{caseId:int}/UsersGuid")]
        public object UsersGuid(int caseId)
        {
            // The same user data as the obsolete Users action, reshaped so users are identified by
            // GUID.
            var teams = _caseStateManager.GetUsers(_authenticationService.LoadCredential(HttpContext.Current), caseId);
            return new
            {
                assignees = GetAssignees(teams),
                createdBy = CreatedBy(teams)
            };
        }

        /// <summary>
        /// The creator's GUID is fetched by a user-manager lookup on IdUser, while the name fields
        /// come straight from the case data.
        /// </summary>
        private object CreatedBy(AssigneesAndEventsVO assignes)
        {
            return new
            {
                userName = assignes.CreatedBy.UserName,
                fullName = assignes.CreatedBy.FullName,
                userGuid = _userManager.getUser(assignes.CreatedBy.IdUser).UserGuid
            };
        }

        /// <summary>
        /// For each assignee, both userGuid and idUser carry the GUID, each from its own getUser
        /// call; ToList runs these lookups now rather than during serialization.
        /// </summary>
        private object GetAssignees(AssigneesAndEventsVO assignes)
        {
            return assignes.Assignees.Select(x => new
            {
                userGuid = _userManager.getUser(x.IdUser).UserGuid,
                idUser = _userManager.getUser(x.IdUser).UserGuid,
                fullName = x.FullName,
                userName = x.UserName,
                idTask = x.IdTask,
                taskDisplayName = x.TaskDisplayName,
                idWorkitem = x.IdWorkitem
            }).ToList();
        }

        /// <summary>
        /// Returns the activities paginated and optionally filtered.
        /// </summary>
        /// <param name="page">Page number</param>
        /// <param name="pageSize">Quantity of records by page</param>
        /// <param name="orderFieldName">Sorting field list</param>
        /// <param name="order">Sort order direction</param>
        /// <param name="orderType">Sort mode</param>
        /// <param name="radNumber">Search radNumber</param>
        /// <param name="expirationDateMin">Search expirationDateMin</param>
        /// <param name="expirationDateMax">Search expirationDateMax</param>
        /// <param name="isFavorite">Search isFavorite</param>
        /// <param name="idWfClass">Search idWfClass</param>
        /// <param name="mobileDevice">Search mobileDevice</param>
        /// <param name="taskStateColor">Search taskStateColor</param>
        /// <returns>ActivitiesCount</returns>
        [HttpGet, Route("Activities")]
        public HttpResponseMessage GetActivities(
            int page,
            int pageSize,
            string orderFieldName = "",
            string order = "",
            string orderType = "",
            string radNumber = null,
            string expirationDateMin = null,
            string expirationDateMax = null,
            bool? isFavorite = null,
            int? idWfClass = null,
            bool? mobileDevice = null,
            string taskStateColor = null)
        {
            // Filtering, paging and sorting all happen in the facade, which returns ready-made
            // JSON text.
            var content = _processesHandlerFacade.GetActivitiesAsJson(HttpContext.Current, radNumber, expirationDateMin, expirationDateMax, isFavorite, mobileDevice, idWfClass, taskStateColor, page, pageSize, orderFieldName, order, orderType);

            var response = Request.CreateResponse(HttpStatusCode.OK);
            // The JSON string is written as the body unchanged, bypassing Web API's formatter.
            response.Content = new StringContent(content, Encoding.UTF8, "application/json");
            return response;
        }

        /// <summary>
        /// Returns the current task actitities count
        /// </summary>
        [HttpGet, Route("Activities/Count")]
        public async Task<IHttpActionResult> GetActivitiesCount()
        {
            // The credential is read before Task.Run because HttpContext.Current is bound to the
            // request and is not reliably available on the thread-pool thread.
            var credential = _authenticationService.LoadCredential(HttpContext.Current);

            // The count query runs off the request thread and is wrapped as an object with a
            // single "total" property.
            var count = await Task.Run(() => new { total = CWorkItemDA.GetCurrentWorkitemsCount(credential.UserId) });
            return Ok(count);
        }

        /// <summary>
        /// Full Sync: Returns a list of offline cases
        /// </summary>
        /// <returns>A string containing a list of offline cases in JSON format</returns>
        [HttpGet, Route("GetOfflineTasks")]
        public HttpResponseMessage GetOfflineTasks()
        {
            // The manager already returns JSON, so the text is sent as the body without
            // reserializing.
            string items = _caseStateManager.GetOfflineCasesAsJson(_authenticationService.LoadCredential(HttpContext.Current));
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(items, Encoding.UTF8, "application/json");
            return response;
        }

        /// <summary>
        /// Builds the default start mapping, linking each case-entity attribute that points to one
        /// of the user's stakeholder entities to that stakeholder's id.
        /// </summary>
        private Hashtable GetXpathsMapping(Guid idWfClass)
        {
            Hashtable mapping = new Hashtable();
            PrireNor.Defs.ICredential credential = _authenticationService.LoadCredential(HttpContext.Current);

            // Get case entity id
            int idEntity = _processEngineManager.GetProcessEntityId(idWfClass, credential);
            // The case entity is found through the entity id the process class declares, not from
            // the Guid directly.
            var caseEntity = _entityMapper.GetEntity(idEntity);
            // Get the entity related to the user stakeholder.
            var stakeholderUser = _stakeHolderFacade.GetStakeHolderAssociatedUser(credential.UserId);

            // Each stakeholder associated with the current user is checked separately against the
            // case entity.
            foreach (StakeholderAssociatedUser stakeholder in stakeholderUser)
            {
                var userEntity = _entityMapper.GetEntity(stakeholder.IdEntity);

                // Only map the xpath if is a pointer to the case entity.
                EntityRelated attribute = _entityMapper.GetAttributeToMap(caseEntity, userEntity);
                // A null attribute means the case entity has no attribute pointing at this
                // stakeholder's entity, so the stakeholder is skipped.
                if (attribute != null)
                {
                    // Hashtable.Add rejects a key already present, so two stakeholders resolving
                    // to the same xpath make this call throw.
                    mapping.Add(GetXpaths(attribute, caseEntity.Name), stakeholder.IdStakeHolder);
                }
            }

            return mapping;
        }

        private string GetXpaths(EntityRelated attribute, string entityName)
        {
            // Example: an entity named "Case" with an attribute "Client" of type "Attribute"
            // yields "Case.Client"; any other attribute type yields "Case.Client[]", which marks a
            // collection.
            return string.Format(attribute.AttributeType == "Attribute" ? "{0}.{1}" : "{0}.{1}[]", entityName, attribute.Name);
        }
    }
}
