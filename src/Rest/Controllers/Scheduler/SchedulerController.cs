/*
 * Provides HTTP endpoints to trigger the scheduler agent and to read when it last ran. All three
 * actions are marked anonymous. The "Secure" route does its own Basic authentication against the
 * `SchedulerUsername` and `SchedulerPassword` settings and then calls the same run action as the
 * open POST. Times are rendered as long date and long time strings in the server's current
 * culture.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Prirenor.Injection;
using Prirenor.Metadata.Settings;
using Prirenor.UtilCommon.JSON;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Scheduler;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;

namespace PrivaTo.Rest.Controllers.Scheduler
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/Scheduler")]
    public class SchedulerController : ApiController
    {
        private readonly ISchedulerAgentService _agentService;
        private readonly ISettingsFactory _settingsFactory;

        public SchedulerController(ISchedulerAgentService agentService, ISettingsFactory settingsFactory)
        {
            _agentService = agentService;
            _settingsFactory = settingsFactory;
        }

        /// <summary>
        /// Run scheduler task
        /// </summary>
        /// <returns>Empty result</returns>
        [HttpPost]
        [AllowAnonymous]
        [Route("")]
        public object ExecuteScheduler()
        {
            // Runs synchronously, so the 200 response is sent only after `Run` returns or throws.
            _agentService.Run();
            return Ok();
        }

        /// <summary>
        /// Get scheduler status
        /// </summary>
        /// <returns>Date and time of the last scheduler run</returns>
        [HttpGet]
        [AllowAnonymous]
        [Route("")]
        public JsonContent Status()
        {
            SchedulerAgentStatus status = null;
            status = _agentService.GetStatus();
            JSONObject json = new JSONObject();

            // The text depends on the server culture, being the long date and the long time joined
            // by a space.
            json.put("lastRanAt", (status.LastRanAt.ToLongDateString() + " " + status.LastRanAt.ToLongTimeString()));
            return new JsonContent(json);
        }

        /// <summary>
        /// Calls the scheduler
        /// <para>This endpoint is supposed to be protected with basic authentication. Check for scheduler credentials in azure settings or webservices app settings.</para>
        /// </summary>
        /// <returns>Status of the operation</returns>
        [HttpPost]
        [AllowAnonymous]
        [Route("Secure")]
        public HttpResponseMessage CallFromAzureScheduler()
        {
            // The checks run in a fixed order: missing settings give 501, a non-Basic scheme gives
            // 401, and a wrong or empty credential gives 403. Only then does the scheduler run.
            HttpResponseMessage responseMessage = null;
            HttpRequestHeaders requestHeaders = Request.Headers;
            string authenticationScheme = requestHeaders.Authorization?.Scheme ?? String.Empty;
            string authenticationParameter = requestHeaders.Authorization?.Parameter ?? String.Empty;
            // A null setting counts as empty, which leads to the 501 branch.
            string schedulerUser = _settingsFactory.GetSetting("SchedulerUsername") ?? String.Empty;
            string schedulerPassword = _settingsFactory.GetSetting("SchedulerPassword") ?? String.Empty;
            // The expected value is Base64 of the ISO-8859-1 bytes of "user:password"; for user
            // "a" and password "b", "a:b" encodes to "YTpi".
            string expectedParameter = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(schedulerUser + ":" + schedulerPassword));

            // This is checked before any header, so an unconfigured server answers 501 whatever
            // credentials are sent.
            if (String.IsNullOrEmpty(schedulerUser) || String.IsNullOrEmpty(schedulerPassword))
            {
                responseMessage = new HttpResponseMessage(HttpStatusCode.NotImplemented);
            }
            else if (String.IsNullOrEmpty(authenticationScheme) || authenticationScheme.ToLowerInvariant() != "basic")
            {
                // The scheme check ignores case. The challenge text is placed in the response
                // body, and no WWW-Authenticate header is set.
                responseMessage = new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    Content = new StringContent($"WWW-Authenticate: Basic realm=\"Scheduler\"")
                };
            }
            else if (String.IsNullOrEmpty(authenticationParameter) || expectedParameter != authenticationParameter)
            {
                // The comparison is an exact, case-sensitive string match against the encoded
                // parameter.
                responseMessage = new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    Content = new StringContent($"Wrong credentials")
                };
                responseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
            }
            else
            {
                // The time is captured before the run starts, so the response reports the start
                // time in server local time.
                DateTime now = DateTime.Now;
                // This calls the action method directly; its `Ok` result is discarded.
                ExecuteScheduler();
                JSONObject json = new JSONObject();
                json.put("Started scheduler run at", (now.ToLongDateString() + " " + now.ToLongTimeString()));
                // `JsonContent` is assignable here, so it serves as the whole response message.
                responseMessage = new JsonContent(json);
            }
            return responseMessage;
        }
    }
}
