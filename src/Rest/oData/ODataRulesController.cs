/*
 * Exposes rule-library endpoints under odata/rules through the oData controller base. Callers can
 * list library rules, fetch one rule by Guid, or execute one with parameters, and each call is
 * delegated directly to IRuleServices. Access requires OAuth2 with the Api scope. Two callback
 * overrides trace responses and errors through a strategy built from cloud and on-premise
 * implementations. Each trace is gated by the level enabled for the Odata_Workportal trace class.
 */
namespace PrivaTo.Rest.oData
{
    using PrireNor.Authentication.Service;
    using PrireNor.Defs;
    using PrireNor.Defs.Authentication.OAuth2.Model;
    using PrireNor.Defs.Traces;
    using PrireNor.OAuth2.CustomAttributes;
    using PrivaTo.Rest.oData.Metadata;
    using PrivaTo.Rest.oData.Trace;
    using PrivaTo.Rest.oData.Utils.Rules;
    using Prirenor.oData.Controllers;
    using Prirenor.oData.Core.Routing;
    using Prirenor.Trace;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Diagnostics;
    using System.Web;
    using System.Web.Http;

    [AllowOAuth2]
    [OAuth2Scope(OAuth2Scope.Api)]
    [RoutePrefix("odata/rules")]
    public class ODataRulesController : oDataController
    {
        private readonly IAuthenticationService _authentication;
        /// <summary>
        /// The metadata resource for rules is handed to the base controller to describe this
        /// endpoint set.
        /// </summary>
        protected override string MetadataDescriptor => MetadataResources.rules;
        /// <summary>
        /// TraceStrategyBuilder picks between the cloud and on-premise strategy types once per
        /// controller instance.
        /// </summary>
        private readonly ITraceStrategy<ODataTraceProperties> _traceStrategy = TraceStrategyBuilder.GetStrategy<
            ODataCloudTraceStrategy, ODataOnPremiseTraceStrategy, ODataTraceProperties>();
        private readonly IRuleServices _ruleServices;

        public ODataRulesController(IAuthenticationService authentication, IRuleServices ruleServices)
        {
            _authentication = authentication;
            _ruleServices = ruleServices;
        }

        /// <summary>
        /// Loads the credential from HttpContext.Current on each access and throws 401 when none is
        /// found.
        /// </summary>
        protected ICredential Credential
        {
            get
            {
                var credential = _authentication.LoadCredential(HttpContext.Current);
                if (credential == null)
                {
                    throw new HttpException(401, "Authentication error");
                }
                return credential;
            }
        }

        [oDataRoute("libraryRules")]
        public JToken GetLibraryRules()
        {
            return this._ruleServices.GetLibraryRules();
        }

        [oDataRoute("libraryRules({ruleId})")]
        public JToken GetLibraryRule(Guid ruleId)
        {
            return this._ruleServices.GetLibraryRule(ruleId);
        }

        [oDataRoute("libraryRules({ruleId})/execute(parameters={parameters})")]
        public JToken ExecuteLibraryRule(Guid ruleId, JToken parameters)
        {
            // Parameters are passed to ExecuteRule only as a JArray; a token of any other kind
            // becomes null through the "as" cast.
            return this._ruleServices.ExecuteRule(ruleId, parameters as JArray);
        }

        //Call after send responses in the endpoints
        public override void CallBackResponse(string url, JObject querystring, JObject body, JToken data)
        {
            // Tracing is gated on the Info level of the Odata_Workportal trace class, so when that
            // level is off nothing is formatted.
            var traceClass = (int)PrireNorTraces.Odata_Workportal;
            var trace = TraceManager.GetTrace((PrireNorTraces)traceClass);
            if (trace.IsLevelEnabled(TraceLevel.Info))
            {
                var separationLine = "#--------------------------------#";
                // The entry lists the url, query string and body, then a separator line, then the
                // response. The url also becomes the trace title.
                string information =
                $"Endpoint: {url}\n QueryString: {querystring} \n Body: {body}\n{separationLine}\n Response: {data}";

                _traceStrategy.Trace(new ODataTraceProperties
                {
                    Title = url
                }, information);
            }
        }

        // Call when an exception occurs    
        public override void CallBackError(string message, string status)
        {
            var traceClass = (int)PrireNorTraces.Odata_Workportal;
            var trace = TraceManager.GetTrace((PrireNorTraces)traceClass);
            
            // Errors are traced only when the Error level is enabled, titled "Error" and tagged
            // Source: Rules controller.
            if (trace.IsLevelEnabled(TraceLevel.Error))
            {
                string information =
                    $"Source: Rules controller \nMessage: {message} \n";

                _traceStrategy.Trace(new ODataTraceProperties
                {
                    Title = "Error",
                    Level = TraceLevel.Error
                }, information);
            }
        }
    }
}
