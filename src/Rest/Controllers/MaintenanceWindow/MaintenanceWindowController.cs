/*
 * Serves maintenance window messages under rest/MaintenanceWindow by wrapping blocking manager
 * calls in Task.Run and returning their results. The customized down message is open to anonymous
 * callers. The upcoming alert requires an authenticated user or OAuth2 caller, and it is either
 * reshaped into a smaller object or answered with 204 when the manager has none.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Util.MaintenanceWindow;
using Prirenor.Metadata.MaintenanceWindow;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace PrivaTo.Rest.Controllers.MaintenanceWindow
{
    /// <summary>
    /// Controller to use for configurations about MaintenanceWindow
    /// </summary>
    [RoutePrefix("rest/MaintenanceWindow")]
    public class MaintenanceWindowController : ApiController
    {
        private readonly IMaintenanceWindowManager _maintenanceWindowManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaintenanceWindowController"/> class.
        /// </summary>
        /// <param name="maintenanceWindowManager"></param>
        public MaintenanceWindowController(IMaintenanceWindowManager maintenanceWindowManager)
        {
            _maintenanceWindowManager = maintenanceWindowManager;
        }

        /// <summary>
        /// Gets the customize message.
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("CustomizeMessage")]
        public async Task<IHttpActionResult> GetCustomizeMessage()
        {
            // Task.Run moves the synchronous manager call onto a thread-pool thread while the
            // action awaits it; the message object is sent back unchanged.
            DownMessageMaintenanceWindow downMessage = await Task.Run(() =>
            {
                return _maintenanceWindowManager.GetCustomizeMessage();
            });

            return Ok(downMessage);
        }

        /// <summary>
        /// Gets the ShowUpcomingMessage message.
        /// </summary>
        /// <returns></returns>
        [AllowUserAuthenticated]
        [AllowOAuth2]
        [HttpGet]
        [Route("ShowUpcoming")]
        public async Task<IHttpActionResult> GetShowUpcoming()
        {
            AlertMessageMaintenanceWindow upcomingMessage = await Task.Run(() =>
                {
                    return _maintenanceWindowManager.GetUpcomingMessage();
                });

            // Only Id, Message and ModifiedDate (renamed Date) leave the server; a null result
            // becomes 204 No Content instead of an empty 200.
            if (upcomingMessage != null)
                return Ok(new
                {
                    Id = upcomingMessage.Id,
                    Message = upcomingMessage.Message,
                    Date = upcomingMessage.ModifiedDate,
                });

            return StatusCode(HttpStatusCode.NoContent);
        }
    }
}
