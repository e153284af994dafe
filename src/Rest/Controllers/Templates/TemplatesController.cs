/*
 * Creates plans from templates and lists plan templates over REST under api/Templates. Both
 * creation actions call the plan manager with the template id taken from the route and answer 201
 * Created with a body holding the new plan's Guid under planId. The Guid variant first converts
 * its PlanGuid body into a Plan, resolving user references through the user manager.
 */
using Prirenor.Metadata.Workportal.Themes;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Web.Interfaces.Plans;
using PrireNor.Web.Interfaces.Plans.Model;
using PrireNor.Organization;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.SessionState;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.Templates
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Templates")]
    public class TemplatesController : ApiController
    {
        private readonly IPlanManager _planManager;
        private readonly IUserManager _userManager;

        public TemplatesController(IPlanManager planManager, IUserManager userManager)
        {
            _planManager = planManager;
            _userManager = userManager;
        }

        [HttpPost]
        [Obsolete("CreateTemplate by ids is deprecated, please use CreateTemplateGuid instead.")]
        [Route("{idTemplate:guid}/Plans")]
        public HttpResponseMessage CreateTemplate(Guid idTemplate, [FromBody]Plan plan)
        {
            Guid response = _planManager.GeneratePlanFromTemplate(plan, idTemplate);
            return Request.CreateResponse(HttpStatusCode.Created, new { planId = response });
        }

        [HttpPost]
        [Obsolete("CreateTemplate by ids is deprecated, please use CreateTemplateGuid instead.")]
        [Route("{idTemplate:guid}/PlansGuid")]
        public HttpResponseMessage CreateTemplateGuid(Guid idTemplate, [FromBody]PlanGuid plan)
        {
            // Plan.Parse receives a lambda that looks up each id with _userManager.getUser and
            // keeps that user's Id, so user references in the PlanGuid body become user Ids before
            // the plan is generated.
            Guid response = _planManager.GeneratePlanFromTemplate(Plan.Parse(plan, id => _userManager.getUser(id).Id), idTemplate);
            return Request.CreateResponse(HttpStatusCode.Created, new { planId = response });
        }

        [HttpGet]
        public IEnumerable<PlanTemplate> GetTemplates([FromUri] Guid? parentWorkItem = null)
        {
            // A null parentWorkItem, the default when the query string omits it, is passed to the
            // plan manager unchanged.
            return _planManager.GetPlansTemplate(parentWorkItem);
        }
    }
}
