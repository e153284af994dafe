/*
 * Reports service health for anonymous callers as a small JSON body carrying a status_code string.
 * GetStatus asks the maintenance-window operations for the current state. It answers 503
 * "maintenance window" when that state is Open and 200 "ok" for any other state. If the lookup
 * throws, it answers 500 "error".
 */
using PrireNor.EntityManager.MaintenanceWindow;
using Prirenor.BusinessEntities.Entities;
using Prirenor.Injection;
using Prirenor.Metadata.Configuration.PrirenorInfo.Util;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PrireNor.EntityManager.ClassGenerator;
using PrireNor.EntityManager;
using PrireNor.WFES;

namespace PrivaTo.Rest.Controllers.Ping
{
    [AllowAnonymous]
    [RoutePrefix("api/Ping")]
    public class PingController : ApiController
    {
        /// <summary>
        /// These strings are what clients see in the status_code field, so a change here changes
        /// the public response body.
        /// </summary>
        private const string STATUS_CODE_OK = "ok";
        private const string STATUS_CODE_MAINTENANCE_WINDOW = "maintenance window";
        private const string STATUS_CODE_ERROR = "error";

        private IMaintenanceWindowOperations _maintenanceWindowOperations;

        public PingController()
        {
            // The operations object is built directly rather than injected, so every controller
            // instance gets its own one.
            _maintenanceWindowOperations = new MaintenanceWindowOperations();
        }

        [HttpGet]
        [Route("")]
        public HttpResponseMessage GetStatus()
        {
            try
            {
                var maintenanceWindowState = _maintenanceWindowOperations.GetMaintenanceWindowState();
                if (MaintenanceWindowState.Open == maintenanceWindowState)
                {
                    return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, new { status_code = STATUS_CODE_MAINTENANCE_WINDOW });
                }

                return Request.CreateResponse(HttpStatusCode.OK, new { status_code = STATUS_CODE_OK });
            }
            catch (Exception)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, new { status_code = STATUS_CODE_ERROR });
            }   
        }
    }
}
