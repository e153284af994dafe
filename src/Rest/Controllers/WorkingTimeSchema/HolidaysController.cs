/*
 * Exposes holiday records over Web API under api/WorkingTimeSchema/Holidays: list all, fetch one
 * by Guid, and update one from a JSON body. Each action first resolves the current credential from
 * HttpContext.Current and checks page authorization with it before touching the holiday manager.
 * The update action binds the body to DatesToReplaceModel, whose "delete" and "add" lists start
 * empty, so a body lacking either key still yields an empty list.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Organization.Holiday;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using Prirenor.Metadata;
using Prirenor.Metadata.ProcessEngine.Calendar;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.WorkingTimeSchema
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/WorkingTimeSchema/Holidays")]
    public class HolidaysController : ApiController
    {
        private readonly IHolidayManager _holidayManager; 
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        public HolidaysController(IHolidayManager holidayManager, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _holidayManager = holidayManager;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
        }

        /// <summary>
        /// The return type is dynamic, so Web API serializes whatever object the manager returns
        /// without a fixed contract.
        /// </summary>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.AdministratorWorkingTimeCalendars)]
        [Route("")]
        public dynamic GetHolidays()
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // GetCurrentMethod passes this action's own method to the check; moving this line into
            // a shared helper would pass the helper's method instead.
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());
            return _holidayManager.GetAllHolidays();
        }

        [HttpGet]
        [AuthorizedPages(AuthorizationPages.AdministratorWorkingTimeCalendars)]
        [Route("{id:Guid}")]
        public dynamic GetHoliday(Guid id)
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());
            return _holidayManager.GetHoliday(id);
        }

        [HttpPost]
        [AuthorizedPages(AuthorizationPages.AdministratorWorkingTimeCalendars)]
        [Route("{id:Guid}")]
        public HttpResponseMessage UpdateHolidaySchema(Guid id, [FromBody] JObject data)
        {
            var currentCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currentCredential, MethodBase.GetCurrentMethod());
            // Keys are matched through the JsonProperty names; because the variable is dynamic,
            // the UpdateHoliday call below is bound at run time.
            dynamic datesToReplace = data.ToObject<DatesToReplaceModel>();

            // Only a true result gives 200; false gives 500 with an empty body.
            if (_holidayManager.UpdateHoliday(id, datesToReplace))
            {
                return new HttpResponseMessage(HttpStatusCode.OK);
            }

            return new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }

    /// <summary>
    /// Request body for the update, holding the dates to remove and the dates to add.
    /// </summary>
    public class DatesToReplaceModel
    {
        public DatesToReplaceModel()
        {
            Delete = new List<DateInfo>();
            Add = new List<DateInfo>();
        }

        [JsonProperty(PropertyName = "delete")]
        public List<DateInfo> Delete { get; set; }

        [JsonProperty(PropertyName = "add")]
        public List<DateInfo> Add { get; set; }
    }
}
