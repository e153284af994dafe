/*
 * Workportal OData endpoints for inbox headers, inbox data, processes and cases. Each endpoint
 * reads the caller's credential on demand and delegates to the header, inbox, workflow or JSON
 * services. Collection routes pass $filter, $orderby, $top and $skip through, and return a total
 * count plus a flag that tells the framework whether to apply query options itself. Single-item
 * routes reuse the collection call with an "id eq N" filter and return the first row. The Default
 * variants pass true as the service's third argument. The constructor hooks base-class events that
 * register or remove an odata/workportal marker in the operation cache.
 */
namespace PrivaTo.Rest.oData
{
    using PrireNor.Authentication.Service;
    using PrireNor.Cache;
    using PrireNor.Defs;
    using PrireNor.Defs.Authentication.OAuth2.Model;
    using PrireNor.Defs.CaseCreation;
    using PrireNor.Defs.Traces;
    using PrireNor.OAuth2.CustomAttributes;
    using PrireNor.PAL;
    using PrireNor.PALII;
    using PrireNor.WFES;
    using PrivaTo.Rest.oData.Metadata;
    using PrivaTo.Rest.oData.Trace;
    using PrivaTo.Rest.oData.Utils;
    using PrivaTo.Rest.oData.Utils.WorkPortal;
    using Prirenor.oData.Controllers;
    using Prirenor.oData.Core.Routing;
    using Prirenor.Trace;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Web;
    using System.Web.Http;

    [AllowOAuth2]
    [RoutePrefix("odata/workportal")]
    public class WorkportalController : oDataController
    {
        private readonly IAuthenticationService _authentication;
        private readonly IInboxHeadersService _inboxHeadersService;
        /// <summary>
        /// This controller is used here only by GetProcesses for paged process retrieval.
        /// </summary>
        private readonly ODataDataController _oDataDataController;
        private readonly IJsonServices _jsons;
        private readonly IWorkflowServices _workflow;
        private readonly IInboxDataService _inboxDataService;
        /// <summary>
        /// Re-reads the credential from HttpContext.Current on each access and throws 401 when none
        /// is found. Endpoints evaluate it as their first service argument, so a failed load stops
        /// them before any data is fetched.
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
        /// <summary>
        /// Supplies the workportal metadata resource to the base controller.
        /// </summary>
        protected override string MetadataDescriptor => MetadataResources.workportal;
        private readonly ITraceStrategy<ODataTraceProperties> _traceStrategy = TraceStrategyBuilder.GetStrategy<
            ODataCloudTraceStrategy, ODataOnPremiseTraceStrategy, ODataTraceProperties>();

        public WorkportalController(IAuthenticationService authentication, IInboxHeadersService inboxHeadersService,
            ODataDataController oDataDataController, IJsonServices jsonServices, IWorkflowServices workflowServices, 
            IInboxDataService inboxDataService)
        {
            _authentication = authentication;
            _inboxHeadersService = inboxHeadersService;
            _oDataDataController = oDataDataController;
            _jsons = jsonServices;
            _workflow = workflowServices;
            _inboxDataService = inboxDataService;
            // Handlers are attached to events declared by the base controller, once per controller
            // instance.
            RegisterIsODataInOperationalCache += RegisterODataOperationCache;
            UnregisterIsODataFromOperationalCache += UnRegisterODataOperationCache;
        }
        [oDataRoute("inboxHeaders")]
        public JToken GetInboxHeaders()
        {
            // Headers are resolved per credential with no process scope.
            return _inboxHeadersService.GetHeaders(this.Credential);
        }

        [oDataRoute("inboxHeaders({columnId})")]
        public JToken GetInboxHeaders(Guid columnId)
        {
            // Matches by comparing each header's id string with columnId.ToString(), which uses
            // lowercase hyphenated form, so ids stored in another format never match. First throws
            // InvalidOperationException when no header matches.
            return ((JArray)this.GetInboxHeaders()).First(e => e["id"].ToString() == columnId.ToString());
        }

        /// <summary>
        /// Without process scope this covers every process. Top defaults to 1000 and skip to 0.
        /// </summary>
        [oDataRoute("inboxData")]
        public JToken GetInboxData(
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // The service takes skip before top, the reverse of this method's parameter order.
            return this._inboxDataService.GetInboxData(this.Credential, null, false, filter, orderby, skip, top, out letTheFrameworkDoTheJob, out count);
        }
        [oDataRoute("inboxData({id})")]
        public JToken GetInboxData(int id)
        {
            // Id 42 becomes the filter "id eq 42" with skip 0 and top 1000, and the total count is
            // discarded. No rows raises a plain Exception rather than a 404; several rows return
            // only the first.
            int totalCount = -1;
            bool letTheFrameworkDoTheJob = false;
            string filter = $"id eq {id}";
            JArray data = this._inboxDataService.GetInboxData(this.Credential, null, false, filter, "", 0, 1000, out letTheFrameworkDoTheJob, out totalCount);
            if (data.Count == 0)
            {
                throw new Exception("id not found");
            }
            return data[0];
        }

        /// <summary>
        /// Processes page by a default top of 100 rather than the 1000 used for inbox and cases.
        /// </summary>
        [oDataRoute("processes")]
        internal JToken GetProcesses([oDataTotalCount] out int count, [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob, [oDataQueryOption("$top")] int top = 100, [oDataQueryOption("$skip")] int skip = 0)
        {
            // Paging is done by ODataDataController, and the result is reshaped into the
            // workportal category tree JSON.
            var result = this._oDataDataController.GetPagedProcesses(out count, out letTheFrameworkDoTheJob, top, skip);
            return this._jsons.ProcessesWorkportalTreeCategoryToJson(result);
        }

        [oDataRoute("processes({processId})")]
        internal JToken GetProcess(Guid processId)
        {
            // The definition comes from the workflow service by id and is converted to workportal
            // JSON without reading the credential.
            CProcessDefinition def = _workflow.GetProcessDefinition(processId);
            return _jsons.ProcessWorkportalToJson(def);
        }

        [oDataRoute("processes({processId})/inboxHeaders")]
        public JToken GetProcessInboxHeaders(Guid processId)
        {
            // Same headers lookup as inboxHeaders, narrowed to one process.
            return _inboxHeadersService.GetHeaders(this.Credential, processId);
        }

        [oDataRoute("processes({processId})/inboxHeaders({columnId})")]
        public JToken GetProcessInboxHeaders(Guid processId, Guid columnId)
        {
            // Same id-string match as the unscoped header lookup, so First throws when the column
            // is absent.
            return ((JArray)this.GetProcessInboxHeaders(processId)).First(e => e["id"].ToString() == columnId.ToString());
        }

        [oDataRoute("processes({processId})/inboxData")]
        public JToken GetProcessInboxData(
            Guid processId,
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // The process id scopes the inbox query; false selects the non-default variant.
            return this._inboxDataService.GetInboxData(this.Credential, processId, false, filter, orderby, skip, top, out letTheFrameworkDoTheJob, out count);
        }

        [oDataRoute("processes({processId})/inboxData({id})")]
        public JToken GetProcessInboxSpecificData(Guid processId, int id)
        {
            // Same single-item pattern as inboxData(id), narrowed to the given process.
            bool letTheFrameworkDoTheJob = false;
            int totalCount = -1;
            string filter = $"id eq {id}";
            JArray data = this._inboxDataService.GetInboxData(this.Credential, processId, false, filter, "", 0, 1000, out letTheFrameworkDoTheJob, out totalCount);
            if (data.Count == 0)
            {
                throw new Exception("id not found");
            }
            return data[0];
        }

        [oDataRoute("processes({processId})/inboxDataDefault")]
        public JToken GetProcessInboxDataDefault(
            Guid processId,
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // True as the third argument selects the default variant for this process.
            return this._inboxDataService.GetInboxData(this.Credential, processId, true, filter, orderby, skip, top, out letTheFrameworkDoTheJob, out count);
        }

        [oDataRoute("processes({processId})/inboxDataDefault({id})")]
        public JToken GetProcessInboxDataDefault(Guid processId, int id)
        {
            int totalCount;
            bool letTheFrameworkDoTheJob;
            string filter = $"id eq {id}";
            // Same id-filter lookup against the default variant; an empty result throws "id not
            // found".
            JArray data = this._inboxDataService.GetInboxData(this.Credential, processId, true, filter, "", 0, 1000, out letTheFrameworkDoTheJob, out totalCount);
            if (data.Count == 0)
            {
                throw new Exception("id not found");
            }
            return data[0];
        }

        [oDataRoute("processes({processId})/cases")]
        public JToken GetProcessCasesData(
            Guid processId,
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // Cases are paged and filtered the same way as inbox data, through GetCases with the
            // process scope.
            return this._inboxDataService.GetCases(
                this.Credential,
                processId,
                false,
                filter,
                orderby,
                skip,
                top,
                out letTheFrameworkDoTheJob,
                out count);
        }

        [oDataRoute("processes({processId})/cases({idCase})")]
        public JToken GetProcessCasesData(Guid processId, long idCase)
        {
            bool letTheFrameworkDoTheJob;
            int totalCount;
            // The case id is a long here, so the filter can carry ids beyond the int range, for
            // example "id eq 5000000000".
            string filter = $"id eq {idCase}";

            JArray data = this._inboxDataService.GetCases(
                this.Credential,
                processId,
                false,
                filter,
                "",
                0,
                1000,
                out letTheFrameworkDoTheJob,
                out totalCount);

            if (data.Count == 0)
            {
                throw new Exception("id not found");
            }
            return data[0];
        }

        [oDataRoute("inboxHeadersDefault")]
        public JToken GetInboxDefaultColumns()
        {
            // Default headers come from a separate service call rather than from filtering the
            // normal headers.
            return _inboxHeadersService.GetHeadersDefault(this.Credential);
        }

        [oDataRoute("inboxHeadersDefault({columnId})")]
        public JToken GetInboxDefaultColumn(Guid columnId)
        {
            // Uses the same id-string comparison, and First throws when the column is absent.
            return ((JArray)this.GetInboxDefaultColumns()).First(e => e["id"].ToString() == columnId.ToString());
        }

        [oDataRoute("inboxDataDefault")]
        public JToken GetInboxDataDefault(
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // Unscoped inbox data with the default flag set.
            return this._inboxDataService.GetInboxData(this.Credential, null, true, filter, orderby, skip, top, out letTheFrameworkDoTheJob, out count);
        }

        [oDataRoute("inboxDataDefault({id})")]
        public JToken GetInboxDataDefault(int id)
        {
            int totalCount = -1;
            bool letTheFrameworkDoTheJob = false;
            string filter = $"id eq {id}";
            // Single default inbox row by id, using the same first-row-or-throw rule.
            JArray data = this._inboxDataService.GetInboxData(this.Credential, null, true, filter, "", 0, 1000, out letTheFrameworkDoTheJob, out totalCount);
            if (data.Count == 0)
            {
                throw new Exception("id not found");
            }
            return data[0];
        }

        [oDataRoute("cases")]
        public JToken cases
            (
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // Cases across all processes; false selects the non-default variant.
            return _inboxDataService.GetCases(this.Credential, null, false, filter, orderby, skip, top, out letTheFrameworkDoTheJob, out count);
        }

        [oDataRoute("casesbyProcesses(parameters={parameters})")]
        public JToken casesByProcess(
            JToken parameters,
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // Each value in parameters is converted to a string, and the list goes as the final
            // GetCases argument with a null process id. For example, ["a","b"] passes a two-item
            // list.
            return _inboxDataService.GetCases(
                    this.Credential,
                    null,
                    false,
                    filter,
                    orderby,
                    skip,
                    top,
                    out letTheFrameworkDoTheJob,
                    out count,
                    parameters.Values<string>().ToList());
        }

        [oDataRoute("cases({id})")]
        public JToken cases(int id)
        {
            bool letTheFrameworkDoTheJob;
            int totalCount;
            string filter = $"id eq {id}";

            // Single case by id across all processes, using the same first-row-or-throw rule.
            JArray data = this._inboxDataService.GetCases(this.Credential, null, false, filter, "", 0, 1000, out letTheFrameworkDoTheJob, out totalCount);
            if (data.Count == 0)
            {
                throw new Exception("id not found");
            }
            return data[0];
        }

        [oDataRoute("casesDefault")]
        public JToken casesDefault
            (
            [oDataTotalCount] out int count,
            [oDataManageQueryOptions] out bool letTheFrameworkDoTheJob,
            [oDataQueryOption("$filter")] string filter = "",
            [oDataQueryOption("$orderby")] string orderby = "",
            [oDataQueryOption("$top")] int top = 1000,
            [oDataQueryOption("$skip")] int skip = 0)
        {
            // Unscoped cases with the default flag set.
            return _inboxDataService.GetCases(this.Credential, null, true, filter, orderby, skip, top, out letTheFrameworkDoTheJob, out count);
        }

        [oDataRoute("casesDefault({id})")]
        public JToken casesDefault(int id)
        {
            bool letTheFrameworkDoTheJob;
            int totalCount;
            string filter = $"id eq {id}";

            // Single default case by id; no match throws "id not found".
            JArray data = this._inboxDataService.GetCases(this.Credential, null, true, filter, "", 0, 1000, out letTheFrameworkDoTheJob, out totalCount);
            if (data.Count == 0)
            {
                throw new Exception("id not found");
            }
            return data[0];
        }

        /// <summary>
        /// The operation cache is registered before the entry is added, so OperationCache is set up
        /// when Add runs. The stored value is 1 under name odata and key workportal.
        /// </summary>
        private void RegisterODataOperationCache()
        {
            CCacheManager.RegisterOperationCache();
            CCacheManager.OperationCache.Add(pName: "odata", pKey: "workportal", pValue: 1);
        }

        private void UnRegisterODataOperationCache()
        {
            // The cache is unregistered first and then the odata/workportal entry is removed, in
            // that order.
            CCacheManager.UnregisterOperationCache();
            CCacheManager.OperationCache.Remove(pName: "odata", pKey: "workportal");
        }
        //Call after send responses in the endpoints
        public override void CallBackResponse(string url, JObject querystring, JObject body, JToken data)
        {
            // Response tracing mirrors the rules controller: it is gated on the Info level of the
            // Odata_Workportal trace class and titled with the url.
            var traceClass = (int)PrireNorTraces.Odata_Workportal;
            var trace = TraceManager.GetTrace((PrireNorTraces)traceClass);
            if (trace.IsLevelEnabled(TraceLevel.Info))
            {
                var separationLine = "#--------------------------------#";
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
            // Errors are traced only when the Error level is enabled, tagged Source: WorkPortal
            // controller and titled "Error".
            if (trace.IsLevelEnabled(TraceLevel.Error))
            {
                string information =
                    $"Source: WorkPortal controller \n Message: {message} \n";

                _traceStrategy.Trace(new ODataTraceProperties
                {
                    Title = "Error",
                    Level = TraceLevel.Error
                }, information);
            }

        }
    }
}
