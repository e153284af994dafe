/*
 * Serves inbox summaries over REST. The summary endpoint totals the per-state case counts from the
 * inbox facade and adds an "All" entry, and the full-summary endpoint builds one JSON document by
 * joining that summary with the outputs of the processes controller, the stored query forms
 * controller and the smart inbox service. Every endpoint first resolves the caller's credential
 * from the current HTTP context.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.InboxHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Authentication.Service;
using Prirenor.UtilCommon.JSON;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.Processes;
using PrireNor.Web.Services.Rest.SmartInboxHandler;
using PrivaTo.Rest.Controllers.Queryform;
using Newtonsoft.Json;

namespace PrivaTo.Rest.Controllers.Inbox
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Inbox")]
    public class InboxController : ApiController
    {
        private readonly IInboxHandlerFacade _businessFacade;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Other controllers are injected through interfaces and called directly, so their endpoint
        /// logic runs inside this request.
        /// </summary>
        private readonly IProcessesRestController _processesRestController;
        private readonly ISmartInboxHandlerFacade _smartInboxService;
        private readonly IQueryFormController _queryFormController;

        public InboxController(IInboxHandlerFacade businessFacade,
            IAuthenticationService authenticationService,
            IProcessesRestController processesRestController,
            ISmartInboxHandlerFacade smartInboxService,
            IQueryFormController queryFormController)
        {
            _businessFacade = businessFacade;
            _authenticationService = authenticationService;
            _processesRestController = processesRestController;
            _smartInboxService = smartInboxService;
            _queryFormController = queryFormController;
        }

        /// <summary>
        ///  REST method that returns summarized amount of prirenor inbox cases grouped by case states
        /// </summary>
        /// <returns>JSON object containing states</returns>
        /// <example>{"inboxSummary": {
        ///                        "Running": 7,
        ///                        "ToDo": 5,
        ///                        "WaitingFor": 2,
        ///                        "Notification": 2,
        ///                        "Open": 2,
        ///                        "All": 18
        ///                         }}</example>
        [HttpGet]
        [Route("Summary")]
        public JsonContent GetInboxSummary()
        {
            // GetInboxFullSummary calls this method directly, so this lookup also runs within that
            // combined request.
            var userCredential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            Dictionary<string, int> dictSummary = _businessFacade.GetInboxSummary(userCredential);

            return Serialize(dictSummary);
        }

        /// <summary>
        /// Serialize the response object
        /// </summary>
        /// <param name="caseCount">Dictionary object containing states</param>
        /// <returns>JSONOBject</returns>
        private JsonContent Serialize(Dictionary<string, int> caseCount)
        {
            var categoryResult = new JSONObject();
            var caseResult = new JSONObject();

            int total = 0;
            foreach (KeyValuePair<string, int> item in caseCount)
            {
                int count = item.Value;
                total += count;
                categoryResult.put(item.Key, count);
            }
            categoryResult.put("All", total);
            // The counts are nested under "inboxSummary", so the full summary's "summary" field
            // holds {"inboxSummary": {...}}.
            caseResult.put("inboxSummary", categoryResult);
            return new JsonContent(caseResult);
        }

        /// <summary>
        /// REST endpoint to get inbox full summary
        /// This endpoint combines multiple REST calls (or endpoints) into one request
        /// Currently it returns 4 endpoints outputs: inboxsummary, myprocesses, myunsavedqueryforms and mysmartinbox
        /// </summary>
        /// <param name="taskState"></param>
        /// <param name="onlyFavorites"></param>
        /// <param name="myActivities"></param>
        /// <param name="idCustomFolder"></param>
        /// <param name="idSimpleSmartFolder"></param>
        /// <param name="idWorkflow"></param>
        /// <param name="mobileDevice"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("FullSummary")]
        public JsonContent GetInboxFullSummary(string taskState = null,
                                                  bool onlyFavorites = false,
                                                  bool myActivities = false,
                                                  int idCustomFolder = -1,
                                                  int idSimpleSmartFolder = -1,
                                                  int idWorkflow = -1,
                                                  bool mobileDevice = false)
        {
            // Credentials
            _authenticationService.GetCurrentCredential(HttpContext.Current);

            // The document is assembled by string concatenation: each part's OriginalContent text
            // is spliced in raw, so every part must already be valid JSON on its own, and the
            // smart inbox data is serialized here with Json.NET instead. The four parts are
            // fetched in order (summary, processes, stored queries, smart inbox) and an exception
            // from any of them ends the request with no partial output. The filter arguments go
            // only to GetAllProcesses; the other parts ignore them.
            return new JsonContent("{\"summary\":" + GetInboxSummary().OriginalContent +
                                    ",\"processes\":" + _processesRestController.GetAllProcesses(taskState, onlyFavorites, myActivities, idCustomFolder,
                                        idSimpleSmartFolder, idWorkflow, mobileDevice).OriginalContent +
                                    ",\"storedQueries\":" + _queryFormController.GetAllStoredQueryForms().OriginalContent +
                                    ",\"smartInbox\":" + JsonConvert.SerializeObject(_smartInboxService.GetAllSmartInbox()) +
                                   "}");
        }
    }
}
