/*
 * Receives execution results that an RPA backend posts back, and forwards them to the RPA manager
 * together with identifiers taken from request headers. The callback parses the work item, RPA
 * instance and case identifiers and the bearer token from the headers. It then resolves the case
 * scope and its base entity and hands all of that, plus the payload, to the manager. The caller's
 * credential is loaded from the current HTTP context on every read of the `Credential` property.
 * Any exception raised during the callback reaches the client as a 400 carrying the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using Prirenor.Catalog;
using PrireNor.Defs.Authentication.OAuth2.Model;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.PAL;
using PrireNor.Web.Interfaces.Interop;
using PrireNor.Web.Interfaces.Interop.Rpa;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.Controllers.RPA
{
    [AllowOAuth2]
    [OAuth2Scope(OAuth2Scope.RPA)]
    [RoutePrefix("api/rpa")]
    public class RPAController : ApiController
    {
        private readonly IAuthenticationService _authentication;
        private readonly IRpaManager _rpaManager;
        private readonly IScopeManager _scopeManager;

        /// <summary>
        /// Re-evaluated on each access, so every read reloads the credential from the current
        /// context. A null credential becomes a 401, but when this is read inside Callback the
        /// catch block turns it into a 400.
        /// </summary>
        private ICredential Credential
        {
            get
            {
                ICredential credential = _authentication.LoadCredential(HttpContext.Current);
                if (credential == null)
                {
                    throw new HttpException(401, "Authentication error");
                }
                return credential;
            }
        }

        public RPAController(IInteropRpaManagerFacade rpaManagersFactory, IScopeManager scopeManager, IAuthenticationService authentication)
        {
            // Resolved once per controller instance from the facade, using `Objects.RPA`.
            _rpaManager = rpaManagersFactory.LogManager(Objects.RPA);
            _scopeManager = scopeManager;
            _authentication = authentication;
        }

        /// <summary>
        /// Callback methods used by RPA backend (Automation Platform) to send results of the execution.
        /// Results of the execution should be send in the payload.
        /// Authorization: Needs to be done through OAuth2 using RPA scope.
        /// Following headers should be present in request:
        ///  X-Biz-WorkItemId
        ///  X-Biz-RPAInstanceId
        ///  X-Biz-CaseId
        ///
        /// </summary>
        /// <param name="payload">Payload sent to the server.</param>
        [HttpPost]
        [Route("automation/callback")]
        public void Callback([FromBody] JObject payload)
        {
            try
            {
                // `Convert.ToInt64(null)` returns 0, so a missing header reaches the zero check
                // below, while a non-numeric value throws a `FormatException`.
                long workitemId = Convert.ToInt64(HttpContext.Current.Request.Headers["X-Biz-WorkItemId"]);
                // Unlike the numeric headers, a missing or malformed instance id throws at once
                // from `Guid.Parse`.
                Guid rpaInstanceId = Guid.Parse(HttpContext.Current.Request.Headers["X-Biz-RPAInstanceId"]);
                int caseId = Convert.ToInt32(HttpContext.Current.Request.Headers["X-Biz-CaseId"]);
                // A missing Authorization header makes `Replace` throw on null. Every occurrence
                // of "Bearer " is removed, so "Bearer abc" yields "abc".
                string token = HttpContext.Current.Request.Headers["Authorization"].Replace("Bearer ", "");
                if (workitemId == 0 || caseId == 0)
                {
                    throw new HttpException("Invalid headers for callback request");
                }
                // Only the payload's top-level properties become keys; nested objects and arrays
                // stay as JSON tokens inside the values.
                Dictionary<string, object> resultParameters = payload.ToObject<Dictionary<string, object>>();
                IScopeable scope = _scopeManager.getCaseScope(caseId);
                // The entity id is nullable and is stored as-is, even when null.
                Guid? entityId = scope.getBaseEntity(true).getGuidEnt();

                var parameters = new Dictionary<string, object>();
                parameters.Add("workitemId", workitemId);
                parameters.Add("rpaInstanceId", rpaInstanceId);
                parameters.Add("entityId", entityId);
                parameters.Add("token", token);

                _rpaManager.ProcessCallback(Credential, scope, parameters, resultParameters);
            }
            catch (Exception ex)
            {
                // Every failure, including the 401 from `Credential`, is reported as a 400 with
                // only the message kept.
                throw new HttpException(400, ex.Message);
            }
        }
    }
}
