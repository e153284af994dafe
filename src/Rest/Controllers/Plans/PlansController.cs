/*
 * Serves the REST API under api/Plans for plans, their activities, transitions and work items, and
 * the parent case or parent plan of a plan. Most actions come in two forms. The legacy forms
 * exchange models that carry internal user ids and call ValidateUserEnumeration first. The Guid
 * forms exchange models that carry user GUIDs, converting them to or from internal ids with
 * _userManager inside the Parse lambdas. The current user comes from _authenticationService
 * reading HttpContext.Current, and the actions marked AuthorizedPages also pass that credential
 * and the running method to ValidatePageAuthorization before doing anything else. Reads and writes
 * go to _planManager, except for the credential-aware lookups in plansHandler and the discussion
 * flag read from _caseResourceRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Net.Http.Formatting;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Organization;
using PrireNor.Web.Interfaces.CaseResources;
using PrireNor.Web.Interfaces.Plans;
using PrireNor.Web.Interfaces.Plans.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Prirenor.Metadata;

namespace PrivaTo.Rest.Controllers.Plans
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The class attributes apply to every action below, and RoutePrefix makes each Route template
    /// relative to api/Plans, so Route("Guid") answers at api/Plans/Guid.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Plans")]
    public class PlansController : ApiController
    {
        private readonly IPlanManager _planManager;
        private readonly IAuthenticationService _authenticationService;
        private readonly IUserManager _userManager;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly ICaseResourceRepository _caseResourceRepository;
        /// <summary>
        /// Used only by GetPlanGuid and GetFirstParentCaseInfoByIdPlan, which pass it the caller's
        /// credential; every other lookup goes straight to _planManager without one.
        /// </summary>
        private readonly IPlansHandler plansHandler;

        /// <summary>
        /// Stores the six collaborators and does no other work, so each request's behaviour depends
        /// only on these services and on HttpContext.Current.
        /// </summary>
        public PlansController(IPlanManager planManager, IAuthenticationService authenticationService, IUserManager userManager, IAuthorizationHandlerFacade authorizationFacade, ICaseResourceRepository caseResourceRepository, IPlansHandler plansHandler)
        {
            _planManager = planManager;
            _authenticationService = authenticationService;
            _userManager = userManager;
            _authorizationFacade = authorizationFacade;
            _caseResourceRepository = caseResourceRepository;
            this.plansHandler = plansHandler;
        }

        [HttpPost]
        [Obsolete("CreatePlan by ids is deprecated, please use CreatePlanGuid instead.")]
        public HttpResponseMessage CreatePlan([FromBody] Plan plan)
        {
            // The legacy body holds internal user ids, so ValidateUserEnumeration runs before the
            // plan is written; the id returned by CreatePlan is copied onto the plan and returned
            // as { Id } with 201 Created.
            _authorizationFacade.ValidateUserEnumeration();
            plan.Id = _planManager.CreatePlan(plan);
            return Request.CreateResponse(HttpStatusCode.Created, new { plan.Id });
        }

        [HttpPost]
        [Route("Guid")]
        [AuthorizedPages(AuthorizationPages.PlanDesigner)]
        public HttpResponseMessage CreatePlanGuid([FromBody] PlanGuid planGuid)
        {
            // GetCurrentCredential is used here for the page check, while other actions use
            // LoadCredential when they need the user id or pass a credential on to the manager.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // GetCurrentMethod hands the facade the MethodBase of this very action, so the check
            // is tied to this action; if it throws, no user lookup or write below takes place.
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The lambda maps each user GUID in the body to its internal Id through getUser, so
            // the stored plan holds the same kind of ids as one created through the legacy
            // CreatePlan.
            var plan = Plan.Parse(planGuid, id => _userManager.getUser(id).Id);
            plan.Id = _planManager.CreatePlan(plan);
            return Request.CreateResponse(HttpStatusCode.Created, new { plan.Id });
        }

        /// <summary>
        /// GETs the Plans info.
        /// </summary>
        /// <param name="currentState">The current state fo the plan.</param>
        /// <param name="parentWorkItem">The parent workItem.</param>
        /// <param name="contextualized">The contextualized.</param>
        /// <returns>All the info of the Plans.</returns>
        [HttpGet]
        [Obsolete("GetPlan by ids is deprecated, please use GetPlanGuid instead.")]
        public IEnumerable<Plan> GetPlans([FromUri] PlanState? currentState = null, [FromUri] Guid? parentWorkItem = null, [FromUri] bool? contextualized = null)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // The plans are filtered by the caller's user id plus the three optional query values,
            // which are passed on unchanged, including as null when omitted.
            return _planManager.GetPlans(_authenticationService.LoadCredential(HttpContext.Current).UserId, currentState, parentWorkItem, contextualized);
        }

        [HttpGet]
        [Route("Guid")]
        public IEnumerable<PlanGuid> GetPlansGuid([FromUri] PlanState? currentState = null, [FromUri] Guid? parentWorkItem = null, [FromUri] bool? contextualized = null)
        {
            // Runs the same query as GetPlans, then maps each plan's internal user ids to
            // UserGuids; ToList performs all getUser calls here, inside the action, rather than
            // when the formatter enumerates the result.
            return _planManager.GetPlans(_authenticationService.LoadCredential(HttpContext.Current).UserId, currentState, parentWorkItem, contextualized)
                               .Select(plan => PlanGuid.Parse(plan, id => _userManager.getUser(id).UserGuid)).ToList();
        }

        /// <summary>
        /// Executes a plan.
        /// </summary>
        /// <param name="formData">The form data holding the plan identifier.</param>
        [HttpPost]
        [Route("Execute")]
        [AuthorizedPages(AuthorizationPages.PlanDesigner)]
        public HttpResponseMessage ExecutePlan(FormDataCollection formData)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            // Only an action marked AuthorizedPages calls this check; ExecutePlan is one of them,
            // while ClosePlan below has no such check.
            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The identifier arrives as form data rather than in the route, so it is read from the
            // field named idPlan.
            var idPlanString = formData["idPlan"];
            // Guid.Parse throws ArgumentNullException when the field is absent and FormatException
            // when it is not a GUID, so such requests never reach ExecutePlan.
            var idPlan = Guid.Parse(idPlanString);

            // The manager receives the full credential from LoadCredential, not the one used for
            // the page check above.
            _planManager.ExecutePlan(idPlan, _authenticationService.LoadCredential(HttpContext.Current));
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Closes a plan.
        /// </summary>
        /// <param name="formData">The form data holding the plan identifier.</param>
        [HttpPost]
        [Route("Close")]
        public HttpResponseMessage ClosePlan(FormDataCollection formData)
        {
            // Reads the plan id from form data the same way ExecutePlan does, with the same
            // exceptions for a missing or malformed value.
            var idPlanString = formData["idPlan"];
            var idPlan = Guid.Parse(idPlanString);
            
            // The credential goes to the manager first and the plan id second, which is the
            // reverse of the ExecutePlan argument order.
            _planManager.ClosePlan(_authenticationService.LoadCredential(HttpContext.Current), idPlan);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// PUTs the Plan.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        /// <param name="plan">The plan.</param>
        [HttpPut]
        [Obsolete("GetPlan by ids is deprecated, please use GetPlanGuid instead.")]
        [Route("{idPlan:Guid}")]
        public HttpResponseMessage UpdatePlan(Guid idPlan, [FromBody] Plan plan)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // The route id and the body id must be equal; for example, a PUT to .../A whose body
            // has Id B returns 400 BadRequest and nothing is updated.
            if (idPlan == plan.Id)
            {
                _planManager.UpdatePlan(plan);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            return Request.CreateResponse(HttpStatusCode.BadRequest);
        }

        [HttpPut]
        [Route("Guid/{idPlan:Guid}")]
        [AuthorizedPages(AuthorizationPages.PlanDesigner)]
        public HttpResponseMessage UpdatePlanGuid(Guid idPlan, [FromBody] PlanGuid planGuid)
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // The body is converted before the ids are compared, so getUser runs for its user
            // GUIDs even when the request ends as 400.
            var plan = Plan.Parse(planGuid, id => _userManager.getUser(id).Id);
            // The route id is compared with the Id of the converted plan; only an exact match
            // leads to UpdatePlan.
            if (idPlan == plan.Id)
            {
                _planManager.UpdatePlan(plan);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            return Request.CreateResponse(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// GETs the Plan info.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        /// <returns>All the info of the Plan.</returns>
        [HttpGet]
        [Obsolete("GetPlan by ids is deprecated, please use GetPlanGuid instead.")]
        [Route("{idPlan:Guid}")]
        public IHttpActionResult GetPlan(Guid idPlan)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // A null result from the manager becomes 404 NotFound; any other plan is returned as
            // it is stored, with internal user ids.
            var plan = _planManager.GetPlan(idPlan);
            
            if (plan == null)
            {
                return NotFound();
            }
            
            return Ok(plan);
        }

        [HttpGet]
        [Route("Guid/{idPlan:Guid}")]
        public IHttpActionResult GetPlanGuid(Guid idPlan)
        {
            // This lookup goes through plansHandler with the caller's credential, unlike the
            // legacy GetPlan, which passes only the id to _planManager.
            var plan = plansHandler.GetPlan(idPlan, _authenticationService.LoadCredential(HttpContext.Current));

            if (plan == null)
            {
                return NotFound();
            }

            // Maps the plan's internal user ids to UserGuids before it is returned, which is the
            // reverse of the conversion in CreatePlanGuid.
            return Ok(PlanGuid.Parse(plan, id => _userManager.getUser(id).UserGuid));
        }

        /// <summary>
        /// Deletes a Plan.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        [HttpDelete]
        [Route("{idPlan:Guid}")]
        public HttpResponseMessage DeletePlan(Guid idPlan)
        {
            // An HTTP DELETE is handled as AbortPlan with the caller's credential, and it returns
            // 200 OK with no body.
            _planManager.AbortPlan(_authenticationService.LoadCredential(HttpContext.Current), idPlan);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// GETs the Plans work items.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        /// <returns>The work items of the Plan.</returns>
        [HttpGet]
        [Obsolete("GetActivities by ids is deprecated, please use GetActivitiesGuid instead.")]
        [Route("{idPlan:Guid}/WorkItems")]
        public IEnumerable<WorkItemPlanInfo> GetPlanWorkItems(Guid idPlan)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // Returns the work items with internal user ids, after the enumeration check.
            return _planManager.GetPlanWorkItems(idPlan);
        }

        [HttpGet]
        [Route("{idPlan:Guid}/WorkItemsGuid")]
        public IEnumerable<WorkItemPlanInfoGuid> GetPlanWorkItemsGuid(Guid idPlan)
        {
            // Unlike GetPlansGuid there is no ToList here, so each item is converted, and getUser
            // is called, while the formatter enumerates the response.
            return _planManager.GetPlanWorkItems(idPlan).Select(plan => WorkItemPlanInfoGuid.Parse(plan, id => _userManager.getUser(id).UserGuid));
        }
        
        /// <summary>
        /// GETs the Plans activities.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        /// <returns>The activities of the Plan.</returns>
        [HttpGet]
        [Obsolete("GetActivities by ids is deprecated, please use GetActivitiesGuid instead.")]
        [Route("{idPlan:Guid}/Activities")]
        public IEnumerable<Activity> GetActivities(Guid idPlan)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // Returns the plan's activities with internal user ids, after the enumeration check.
            return _planManager.GetActivitiesByPlan(idPlan);
        }

        [HttpGet]
        [Route("{idPlan:Guid}/ActivitiesGuid")]
        public IEnumerable<ActivityGuid> GetActivitiesGuid(Guid idPlan)
        {
            // Converts each activity's user ids to UserGuids lazily, in the same way as
            // GetPlanWorkItemsGuid.
            return _planManager.GetActivitiesByPlan(idPlan).Select(activity => ActivityGuid.Parse(activity, id => _userManager.getUser(id).UserGuid));
        }
        
        /// <summary>
        /// PUTs the Plan Activity.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        /// <param name="idActivity">The activity identifier.</param>
        /// <param name="activity">The activity.</param>
        [HttpPut]
        [Obsolete("GetActivity by ids is deprecated, please use GetActivityGuid instead.")]
        [Route("{idPlan:Guid}/Activities/{idActivity}")]
        public HttpResponseMessage UpdateActivity(Guid idPlan, Guid idActivity, [FromBody] Activity activity)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // Both route ids must match the body: IdPlan must equal idPlan and Id must equal
            // idActivity, otherwise the result is 400 and no edit is made.
            if (idPlan == activity.IdPlan && idActivity == activity.Id)
            {
                _planManager.EditActivity(activity);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            return Request.CreateResponse(HttpStatusCode.BadRequest);
        }

        [HttpPut]
        [Route("{idPlan:Guid}/ActivitiesGuid/{idActivity:Guid}")]
        public HttpResponseMessage UpdateActivityGuid(Guid idPlan, Guid idActivity, [FromBody] ActivityGuid activityGuid)
        {
            // The activity is converted to internal user ids first, and then the same pair of id
            // checks as UpdateActivity decides between EditActivity and 400.
            var activity = Activity.Parse(activityGuid, id => _userManager.getUser(id).Id);
            if (idPlan == activity.IdPlan && idActivity == activity.Id)
            {
                _planManager.EditActivity(activity);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            return Request.CreateResponse(HttpStatusCode.BadRequest);
        }
        
        /// <summary>
        /// GETs the Plan Activity info.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        /// <param name="idActivity">The activity identifier.</param>
        /// <returns>All the info of the Plan Activity.</returns>
        [HttpGet]
        [Obsolete("GetActivity by ids is deprecated, please use GetActivityGuid instead.")]
        [Route("{idPlan:Guid}/Activities/{idActivity:Guid}")]
        public IHttpActionResult GetActivity(Guid idPlan, Guid idActivity)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // The activity is looked up by idActivity alone; the idPlan route value does not take
            // part in the lookup.
            var activity = _planManager.GetActivity(idActivity);

            if (activity == null)
            {
                return NotFound();
            }

            return Ok(activity);
        }

        [HttpGet]
        [Route("{idPlan:Guid}/ActivitiesGuid/{idActivity:Guid}")]
        public IHttpActionResult GetActivityGuid(Guid idPlan, Guid idActivity)
        {
            // Same lookup as GetActivity, by idActivity only, with null giving 404 and any other
            // result converted to UserGuids.
            var activity = _planManager.GetActivity(idActivity);

            if (activity == null)
            {
                return NotFound();
            }

            return Ok(ActivityGuid.Parse(activity, id => _userManager.getUser(id).UserGuid));
        }

        /// <summary>
        /// Deletes a Plan's activity.
        /// </summary>
        /// <param name="idPlan">The plan identifier.</param>
        /// <param name="idActivity">The activity identifier.</param>
        [HttpDelete]
        [Route("{idPlan:Guid}/Activities/{idActivity:Guid}")]
        public HttpResponseMessage DeleteActivity(Guid idPlan, Guid idActivity)
        {
            // Deletes by idActivity only and returns 200 OK with no body.
            _planManager.DeleteActivity(idActivity);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Updates the plan's transitions.
        /// </summary>
        /// <param name="idPlan">The identifier plan.</param>
        /// <param name="transitions">The transitions.</param>
        /// <returns>An HttpResponseMessage.</returns>
        [HttpPut]
        [Route("{idPlan:Guid}/Activities/Transitions")]
        [AuthorizedPages(AuthorizationPages.PlanDesigner)]
        public HttpResponseMessage UpdateTransitions(Guid idPlan, [FromBody] List<ActivityTransition> transitions)
        {
            // Replacing transitions is a Plan Designer action, so it goes through the same page
            // check as plan creation and execution.
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);

            _authorizationFacade.ValidatePageAuthorization(credential, System.Reflection.MethodBase.GetCurrentMethod());

            // Accepts the list only when every transition names this plan: for example, 3
            // transitions of which 2 have IdPlan equal to idPlan gives 2 ≠ 3 and returns 400,
            // while an empty list gives 0 = 0 and is passed on.
            if (transitions.Count(t => t.IdPlan == idPlan) == transitions.Count)
            {
                _planManager.CreateTransitionsPlan(idPlan, transitions);
                return Request.CreateResponse(HttpStatusCode.OK);
            }
            return Request.CreateResponse(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// Gets the transitions of the plan.
        /// </summary>
        /// <param name="idPlan">The id plan.</param>
        /// <returns>An IEnumerable&lt;ActivityTransition&gt;.</returns>
        [HttpGet]
        [Route("{idPlan:Guid}/Activities/Transitions")]
        public IEnumerable<ActivityTransition> GetTransitions(Guid idPlan)
        {
            // Returns whatever the manager yields for the plan, with no null or empty check.
            return _planManager.GetTransitions(idPlan);
        }

        /// <summary>
        /// Gets the parent case info by identifier plan.
        /// </summary>
        /// <param name="idPlan">The identifier plan.</param>
        /// <returns>An IHttpActionResult with the ParentCaseInfo.</returns>
        [HttpGet]
        [Route("{idPlan:Guid}/ParentCase")]
        public IHttpActionResult GetParentCaseInfoByIdPlan(Guid idPlan)
        {
            // A null parent case becomes 404; otherwise the manager's result is returned
            // unchanged.
            var parentCase = _planManager.GetParentCaseInfoByIdPlan(idPlan);

            if (parentCase == null)
            {
                return NotFound();
            }

            return Ok(parentCase);
        }

        /// <summary>
        /// Gets the first parent case info by identifier plan.
        /// </summary>
        /// <param name="idPlan">The identifier plan.</param>
        [HttpGet]
        [Route("{idPlan:Guid}/FirstParentCase")]
        public IHttpActionResult GetFirstParentCaseInfoByIdPlan(Guid idPlan)
        {
            var credential = _authenticationService.LoadCredential(HttpContext.Current);
            // plansHandler resolves the first parent case using the caller's credential; a null
            // result means there is nothing to return.
            var firstParentCase = plansHandler.GetFirstParentCaseInfo(idPlan, credential);

            if (firstParentCase == null)
            {
                return NotFound();
            }

            // The discussion flag is filled in only after the null check, from the repository
            // keyed by the case id as a string, so the response carries it along with the case
            // info.
            firstParentCase.hasDiscussionsOrComment = _caseResourceRepository.HasDiscussionsOrComment(firstParentCase.IdCase.ToString());

            return Ok(firstParentCase);
        }

        /// <summary>
        /// Gets the first parent plan.
        /// </summary>
        /// <param name="idPlan">The id plan.</param>
        /// <returns>An IHttpActionResult.</returns>
        [HttpGet]
        [Obsolete("GetFirstParentPlan by ids is deprecated, please use GetFirstParentPlanGuid instead.")]
        [Route("{idPlan:Guid}/FirstParentPlan")]
        public IHttpActionResult GetFirstParentPlan(Guid idPlan)
        {
            _authorizationFacade.ValidateUserEnumeration();
            // Legacy form: the parent plan is returned with internal user ids and without the
            // discussion flag that the Guid form sets.
            var plan = _planManager.GetFirstParentPlan(idPlan);

            if (plan == null)
            {
                return NotFound();
            }

            return this.Ok(plan);
        }

        [HttpGet]
        [Route("{idPlan:Guid}/FirstParentPlanGuid")]
        public IHttpActionResult GetFirstParentPlanGuid(Guid idPlan)
        {
            var plan = _planManager.GetFirstParentPlan(idPlan);

            if (plan == null)
            {
                return NotFound();
            }

            // The flag is looked up by the parent plan's own Id as a string and set before the
            // conversion to PlanGuid.
            plan.hasDiscussionsOrComment = _caseResourceRepository.HasDiscussionsOrComment(plan.Id.ToString());

            return Ok(PlanGuid.Parse(plan, id => _userManager.getUser(id).UserGuid));
        }

        [HttpGet]
        [Route("{idPlan:Guid}/IdCase")]
        public IHttpActionResult GetIdCase(Guid idPlan)
        {
            // A value greater than zero counts as a found case and is returned as { idCase }; zero
            // or a negative value becomes 404.
            var idCase = _planManager.GetIdCase(idPlan);

            if (idCase > 0)
            {
                return Ok(new { idCase });
            }

            return NotFound();
        }

        /// <summary>
        /// Save a plan as a template.
        /// </summary>
        /// <param name="jsonObject">The jsonObject that contains the PlanID to save, and the name for the template.</param>
        /// <returns>
        /// An HttpResponseMessage
        /// </returns>
        [HttpPost]
        [Route("Templates")]
        public HttpResponseMessage SavePlanAsTemplate([FromBody] JObject jsonObject)
        {
            // The is object pattern is a null test, so a missing or null body returns 400
            // BadRequest.
            if (jsonObject is object)
            {
                // idPlan and name are read from the body as required fields, Guid.Parse rejects a
                // malformed idPlan, and description falls back to an empty string when the body
                // has no such property.
                var idPlan = Guid.Parse(jsonObject["idPlan"].ToString());
                var name = (jsonObject["name"]).ToString();
                var description = (jsonObject["description"] ?? string.Empty).ToString();

                _planManager.SavePlanTemplate(idPlan, name, description);
                // Returns 201 Created with no body and no identifier for the new template.
                return Request.CreateResponse(HttpStatusCode.Created);
            }

            return Request.CreateResponse(HttpStatusCode.BadRequest);
        }
    }
}
