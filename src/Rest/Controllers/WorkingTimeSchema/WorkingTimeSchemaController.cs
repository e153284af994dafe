using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.Diagnostics.Tracer.Provider.Tracer;
using Prirenor.Metadata;
using Prirenor.Services.WebApp.Interfaces.ManageException;
using PrireNor.Util;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Interfaces.Rest.Util;
using Newtonsoft.Json.Linq;


namespace PrivaTo.Rest.Controllers.WorkingTimeSchema
{
    /// <summary>
    /// Handles HTTP requests related with working time schema
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/WorkingTimeSchema")]
    public class WorkingTimeSchemaController : ApiController
    {
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        private readonly IAuthenticationService _authenticationService;

        public WorkingTimeSchemaController(IAuthorizationHandlerFacade authorizationFacade, IAuthenticationService authenticationService)
        {
            _authorizationFacade = authorizationFacade;
            _authenticationService = authenticationService;
        }

        #region Read Information

        /// <summary>
        /// Gets the effective USER duration (between two dates in minutes).
        /// </summary>
        /// <param name="idUser"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>

        [HttpGet]
        [Obsolete("In the request the user ID is being used")]
        [Route("EffectiveDuration")]
        public JObject GetEffectiveDuration(int idUser, string fromDate, string toDate)
        {
            // Get effective duration for user
            _authorizationFacade.ValidateUserEnumeration();
            // The user enumeration check runs before any duration lookup. Both dates must convert
            // to server dates, because .Value is read straight away.
            var seconds = CHelper.getEffectiveDurationForUser(idUser, fromDate.ObjectToServerDate().Value, toDate.ObjectToServerDate().Value);

            // Json.NET accepts the single-quoted key. Because the number is built with ToInt64,
            // the text is always a valid integer, giving {"minutes": N}.
            return JObject.Parse("{ 'minutes' : " + System.Convert.ToInt64(seconds) + " }");
        }

        /// <summary>
        /// Gets the effective USER duration (between two dates in minutes).
        /// </summary>
        /// <param name="idUser"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>

        [HttpGet]
        [Route("EffectiveDurationGuid")]
        public JObject GetEffectiveDurationGuid(string idUser, string fromDate, string toDate)
        {
            // Valida si el idUser es un Guid válido
            var userGuid = System.Guid.Empty;
            // Both unparseable text and Guid.Empty are rejected, so the all-zero id never reaches
            // the duration lookup.
            if (!System.Guid.TryParse(idUser, out userGuid) || userGuid == System.Guid.Empty)
            {
                //Se debe enviar un respuesta con un status que no sea OK cuando definimos la respuesta para mostrarle información en el cliente.
                var response = new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "Invalid user identifier"
                };

                // The exception sets the response to 400 with the reason phrase, so the client
                // gets a non-OK status it can show.
                throw new HttpResponseException(response);
            }

            // Get effective duration for user
            var seconds = CHelper.getEffectiveDurationForUserGuid(idUser, fromDate.ObjectToServerDate().Value, toDate.ObjectToServerDate().Value);

            return JObject.Parse("{ 'minutes' : " + System.Convert.ToInt64(seconds) + " }");
        }


        /// <summary>
        /// Gets the effective duration (between two dates in minutes) for users like admin
        /// </summary>
        /// <param name="idUser"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.NoPageSpecified)]
        [Route("EffectiveDurationGuidForAdminUsers")]
        public JObject GetEffectiveDurationGuidForAdminUsers(string idUser, string fromDate, string toDate)
        {
            // Valida authorization
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // Authorization is checked before the id is validated, so an unauthorized caller is
            // refused even when the id is malformed. The current method identifies this action to
            // the facade.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());

            // Valida si el idUser es un Guid válido
            System.Guid userGuid = System.Guid.Empty;
            if (!System.Guid.TryParse(idUser, out userGuid) || userGuid == System.Guid.Empty)
            {
                //Se debe enviar un respuesta con un status que no sea OK cuando definimos la respuesta para mostrarle información en el cliente.
                var response = new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "Invalid user identifier"
                };

                throw new HttpResponseException(response);
            }

            var seconds = CHelper.getEffectiveDurationForUserGuid(idUser, fromDate.ObjectToServerDate().Value, toDate.ObjectToServerDate().Value);

            return JObject.Parse("{ 'minutes' : " + System.Convert.ToInt64(seconds) + " }");
        }


        /// <summary>
        /// Gets the last end hour of working day by day
        /// </summary>
        /// <param name="idUser"></param>
        /// <param name="date"></param>
        /// <returns></returns>

        [HttpGet]
        [Obsolete("In the request the user ID is being used")]
        [Route("EndHourWorkingByDate")]
        public Object GetEndHourWorkingByDate(int idUser, long date)
        {
            // The integer id is resolved to a user here, and the work is delegated to the shared
            // private overload.
            var userManager = new PrireNor.Organization.CUserManager();
            var user = userManager.getUser(idUser);
            return this.GetEndHourWorkingByDateGuid(user, date);
        }

        /// <summary>
        /// Gets the last end hour of working day by day
        /// </summary>
        /// <param name="idUser"></param>
        /// <param name="date"></param>
        /// <returns></returns>

        [HttpGet]
        [Route("EndHourWorkingByDateGuid")]
        public Object GetEndHourWorkingByDateGuid(string idUser, long date)
        {
            var userManager = new PrireNor.Organization.CUserManager();
            // Unlike the EffectiveDurationGuid actions, an invalid id here throws FormatException
            // instead of returning a 400 with a reason phrase.
            var user = userManager.getUser(System.Guid.Parse(idUser));
            return this.GetEndHourWorkingByDateGuid(user, date);
        }

        /// <summary>
        /// Gets the last end hour of working day by day
        /// </summary>
        /// <param name="user"></param>
        /// <param name="date"></param>
        /// <returns></returns>

        private Object GetEndHourWorkingByDateGuid(PrireNor.Organization.CUser user, long date)
        {
            var calendarFacade = new PrireNor.Organization.Calendars.CalendarFacade();
            var fromDate = date.ToServerDate();
            // Drops the time of day, so any instant in the day maps to its midnight.
            fromDate = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day);
            // This is the last second of the same day, for example 00:00:00 to 23:59:59. It is the
            // fallback when no end hour is known.
            var toDate = fromDate.AddDays(1).AddSeconds(-1);
            var seconds = calendarFacade.EndHourWorkingByDate(fromDate, user.UserPreferences);
            // The calendar value is added as minutes from midnight, less one second. For example,
            // 1080 gives 17:59:59. A null value falls back to 23:59:59.
            var result = seconds.HasValue ? fromDate.AddMinutes(seconds.Value).AddSeconds(-1) : toDate;

            return new { value = result.ToJavaScript() };
        }

        #endregion
    }
}
