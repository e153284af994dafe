/*
 * Serves health-check endpoints under api/HealthCheck that discover tests, run them all, by module
 * or from a payload, and report a cloud health result. The constructor registers four collectors
 * with the injected manager handler, and the discover and run actions delegate to that handler.
 * Each of these actions first records an administrator-activity audit event built from the current
 * credential and request URL. The health action uses a locally created cloud monitor and turns any
 * exception into a 500 response.
 */
using Prirenor.MD.BusinessEntities.EventBus;
using Prirenor.MD.BusinessLogic.EmailConfiguration;
using Prirenor.MD.BusinessLogic.EmailConfiguration.Interfaces;
using Prirenor.MD.BusinessLogic.EventBus;
using Prirenor.MD.Metadata.Implementation.EmailConfiguration.Validators.Elements;
using Prirenor.Metadata.Configuration;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.Defs.HealthCheck.Elements;
using PrireNor.Defs.HealthCheck.Implementation;
using PrireNor.Defs.HealthCheck.Interfaces;
using PrireNor.EntityManager;
using PrireNor.Log;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Util;
using PrireNor.Web;
using PrireNor.WFES;
using PrivaTo.HealthCheck;
using PrivaTo.Rest.Controllers.Util;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web;
using Prirenor.Trace.Audit.Logs.Enums;
using Prirenor.Trace.Audit.Logs.Helper;
using Prirenor.Trace.Audit.Logs.Model.Business;
using Prirenor.Trace.Audit.Logs.Model.Enums;
using Prirenor.Injection;
using Prirenor.UtilCommon.JSON;
using Prirenor.Trace.Audit.Logs;

namespace PrivaTo.Rest.Controllers.HealthCheck
{
    [RoutePrefix("api/HealthCheck")]
    [AllowAnonymous]
    public class HealthCheckController : ApiController
    {
        private readonly IHealthCheckManagerHandler _healthCheckManagerHandler;
        private readonly IHealthCheckCloudMonitor _healthCheckCloudMonitor;
        private readonly IEmailConfigurationFacade _emailConfigurationFacade;
        private readonly IAuthenticationService _authenticationService;

        public HealthCheckController(
            IHealthCheckManagerHandler healthCheckManagerHandler,
            IEmailConfigurationFacade emailConfigurationFacade,
            IPrirenorInfoManager infoManager,
            IAuthenticationService authenticationService)
        {
            _healthCheckManagerHandler = healthCheckManagerHandler;
            _emailConfigurationFacade = emailConfigurationFacade;

            _authenticationService = authenticationService;
            // The collectors are added on every construction of this controller; infoManager is
            // used only here and is not kept in a field.
            _healthCheckManagerHandler.AddCollectors(new IHealthCheckCollector[]
                {
                    new PrireNorEntityManagerHealthCheckCollector(),
                    new PrireNorWebHealthCheckCollector(),
                    new BizagWFESHealthCheckCollector(),
                    new PrivaToHealthCheckCollector(infoManager)
                });

            // Unlike the other dependencies, the cloud monitor is created here rather than
            // injected.
            _healthCheckCloudMonitor = new HealthCheckCloudMonitor();
        }

        [Route("discover"), HttpGet]
        [AllowOAuth2Attribute]
        public IHttpActionResult Discover()
        {
            // The audit record is written before the tests are listed.
            RegisterHealthCheckLog("discover");
            return Ok(new { tests = _healthCheckManagerHandler.DiscoverTests() });
        }

        [Route("run"), HttpPost]
        [AllowOAuth2Attribute]
        public RestResponseVo<dynamic> RunTest([FromBody] HealthCheckTestPayload payload)
        {
            RegisterHealthCheckLog("run", payload);

            // An invalid payload is answered with an empty object and BadArguments instead of an
            // exception, so the handler never receives a null payload or null Modules.
            return IsValidPayload(payload)
                ? RestResponseVo<dynamic>.GetRestResponseVo(_healthCheckManagerHandler.RunTest(payload), StatusEnum.Successful)
                : RestResponseVo<dynamic>.GetRestResponseVo(new { }, StatusEnum.BadArguments, "Invalid payload");
        }

        [Route("runAll"), HttpGet]
        [AllowOAuth2Attribute]
        public RestResponseVo<dynamic> RunAll()
        {
            RegisterHealthCheckLog("runAll");
            return RestResponseVo<dynamic>.GetRestResponseVo(_healthCheckManagerHandler.RunAll(), StatusEnum.Successful);
        }

        [Route("runModules"), HttpGet]
        [AllowOAuth2Attribute]
        public RestResponseVo<dynamic> RunModules([FromUri] string modules = "")
        {
            RegisterHealthCheckLog("runModules");
            // Null and empty are both rejected here, because Split on null would throw.
            if (string.IsNullOrEmpty(modules))
            {
                return RestResponseVo<dynamic>.GetRestResponseVo(new { }, StatusEnum.BadArguments, "Parameter 'modules' required");
            }

            // The text is split on commas with no trimming or filtering, so "a, b,,c" yields "a",
            // " b", "" and "c", and each entry reaches the handler as written.
            var modulesAsList = modules.Split(',').ToList();
            return RestResponseVo<dynamic>.GetRestResponseVo(_healthCheckManagerHandler.RunModules(modulesAsList), StatusEnum.Successful);
        }
        
        [Route("health"), HttpGet]
        public IHttpActionResult Health()
        {
            // Any failure from the monitor is caught and returned as a 500 whose body is the
            // exception message.
            try
            {
                HealthCheckCloudMonitorResult result = _healthCheckCloudMonitor.RunHealth();
                return Ok(result);
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        #region Private Methods

        /// <summary>
        /// Only null checks are made, so a payload with an empty Modules collection still counts as
        /// valid.
        /// </summary>
        private bool IsValidPayload(HealthCheckTestPayload payload)
        {
            if (payload == null) return false;
            if (payload.Modules == null) return false;

            return true;
        }


        /// <summary>
        /// Every exception is swallowed, including a missing HttpContext.Current or a failing audit
        /// logger, so an audit failure never stops the health-check action.
        /// </summary>
        private void RegisterHealthCheckLog(string service, HealthCheckTestPayload payload = null)
        {
            try
            {
                var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
                RegistrerObjectAuthorizationLog(credential, service, HttpContext.Current.Request.Url.AbsoluteUri, payload);
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// The event detail is JSON in which the payload is serialized a second time into a string,
        /// for example {"Service":"run","FullUrl":"...","Payload":"{...}"}, and is "" when no
        /// payload is given; a null credential leaves user name and domain null.
        /// </summary>
        private void RegistrerObjectAuthorizationLog(ICredential credential, string hcService,  string fullRequestUrl, HealthCheckTestPayload payload = null)
        {            
            var administratorActivityEvent = new AdministratorActivityEvent(
                EventSubType.AdministratorActivity,
                Newtonsoft.Json.JsonConvert.SerializeObject(new { Service = hcService.ToString(), FullUrl = fullRequestUrl, Payload = payload != null ? Newtonsoft.Json.JsonConvert.SerializeObject(payload) : "" }),
                credential?.UserName,
                credential?.Domain);

            // The audit logger is resolved through the service locator at call time rather than
            // injected.
            ServiceLocator.GlobalLazyComponentForLegacyCode<IAuditLogger>.Service.Log(administratorActivityEvent);
        }
        #endregion
    }
}
