/*
 * Provides diagnostics endpoints for the error log: listing entries in a time window, fetching
 * their stored content, exporting chosen entries as a password-protected zip, and importing
 * entries sent by a client. Every public action first resolves the caller's credential from the
 * current HTTP context and checks page authorization for the running method. The actions then work
 * against an error log obtained from ErrorLogFactory. Export reuses the content action and parses
 * its JSON back. Import replies at once and registers the entries in a hosting background work
 * item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Security;
using System.Web.Hosting;
using Prirenor.Diagnostics.Collector;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using PrireNor.Authentication.Service;
using Prirenor.Metadata;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Defs.Authentication.OAuth2.Model;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;

namespace PrivaTo.Rest.Controllers.Diagnostics
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [OAuth2Scope(OAuth2Scope.PrirenorAPI)]
    [RoutePrefix("api/ErrorLogs")]
    public class ErrorLogController : ApiController
    {
        private const string MAIN_NODE_HEADER = "ErrorLogMainNode";
        private const string AUTH_HEADER = "Authorization";

        private readonly IErrorLog _errorLog;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;

        public ErrorLogController(IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            // Unlike the other two dependencies, the error log is obtained from ErrorLogFactory
            // rather than injected.
            this._errorLog = ErrorLogFactory.Create();
            this._authenticationService = authenticationService;
            this._authorizationFacade = authorizationFacade;
        }

        [HttpGet, AuthorizedPages(AuthorizationPages.Diagnostics)]
        [Route("Items/{startTime?}/{endTime?}/{filter?}")]
        public JsonContent GetErrors(long? startTime = null, long? endTime = null,
                                        string filter = null)
        {
            // The credential and the running method are passed together so the authorization
            // facade can check this particular action.
            var currCredential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currCredential, MethodBase.GetCurrentMethod());

            var results = new List<ErrorLogItem>();

            // Obtains the itemrs
            var startDate = (startTime.HasValue && startTime.HasValue) ? new DateTime(startTime.Value + 621355968000000000L) : DateTime.MinValue;
            // 621355968000000000 is the DateTime tick count at the Unix epoch, so both bounds are
            // read as 100-nanosecond ticks since that epoch; a startTime of 0 gives midnight at
            // the epoch. A missing bound falls back to MinValue or MaxValue, which leaves that
            // side of the window open.
            var endDate = (endTime.HasValue && endTime.HasValue) ? new DateTime(endTime.Value + 621355968000000000L) : DateTime.MaxValue;

            // filter may be null and is passed on unchanged together with the window.
            results.AddRange(this._errorLog.GetErrorLogs(filter, startDate, endDate));

            return new JsonContent(JToken.FromObject(results));
        }

        [HttpPost, AuthorizedPages(AuthorizationPages.Diagnostics)]
        [Route("Content")]
        public JsonContent GetErrorsContent([FromBody] Guid[] guids)
        {
            var currCredential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currCredential, MethodBase.GetCurrentMethod());
            return new JsonContent(JToken.FromObject(this._errorLog.GetErrorsContent(guids)));
        }

        [HttpPost, AuthorizedPages(AuthorizationPages.Diagnostics)]
        [Route("Export")]
        public JsonContent GetZipFile([FromBody] Guid[] guids)
        {
            var currCredential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currCredential, MethodBase.GetCurrentMethod());

              // Calling the content action runs its authorization check a second time. Its JSON
              // body is then read back synchronously and parsed into ErrorLogItemContent objects
              // for zipping.
              var content = GetErrorsContent(guids);
            var logItems =
                JsonConvert.DeserializeObject<List<ErrorLogItemContent>>(content.Content.ReadAsStringAsync().Result);

            // If there is nothing to export, then we return an empty result
            if (!logItems.Any())
            {
                // The empty response serializes Password and ZipContent as null, which AllowNull
                // permits.
                return new JsonContent(JsonConvert.SerializeObject(new ErrorLogsExportResponse{}));
            }

            byte[] bytes;

            // The password has 16 characters with a minimum of 0 non-alphanumeric ones. It
            // encrypts the zip and is returned alongside it so the caller can open the archive.
            var password = Membership.GeneratePassword(16, 0);

            using (var ms = new MemoryStream())
            {
                using (var zs = new ZipOutputStream(ms))
                {
                    // Level 9 is the strongest compression; Zip64 is turned off, so the archive
                    // uses the classic format.
                    zs.SetLevel(9);
                    zs.Password = password;
                    zs.UseZip64 = UseZip64.Off;
                    foreach (ErrorLogItemContent logItem in logItems)
                    {
                        // Entry names follow the pattern yyyyMMdd_hhmm_Id.baerror, built from the
                        // log time and the log Id.
                        var dateInString = logItem.DateTime.ToString("yyyyMMdd_hhmm");
                        var entry = new ZipEntry($"{dateInString}_{logItem.Id}.baerror");
                        zs.PutNextEntry(entry);
                        zs.Write(logItem.Content, 0, logItem.Content.Length);
                        zs.CloseEntry();
                    }
                }

                // ToArray runs only after the zip stream is disposed, because disposal writes the
                // archive's closing directory. MemoryStream.ToArray still works after the stream
                // has been closed.
                bytes = ms.ToArray();
            }

            return new JsonContent(
                JsonConvert.SerializeObject(new ErrorLogsExportResponse {Password = password, ZipContent = Convert.ToBase64String(bytes)}));
        }

        [HttpPost, AuthorizedPages(AuthorizationPages.Diagnostics)]
        [Route("Import")]
        public JsonContent ImportErrors([FromBody] ErrorLogsImportRequest[] errors)
        {
            var currCredential = this._authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(currCredential, MethodBase.GetCurrentMethod());

            // A null or empty array gets a 400 reply. Otherwise the reply reports the count
            // without waiting for the entries to be registered.
            if (errors != null && errors.Length > 0)
            {
                // QueueBackgroundWorkItem lets the hosting environment track the work and signal
                // the token at application shutdown.
                HostingEnvironment.QueueBackgroundWorkItem(cancellationToken =>
                {
                    ImportBackgroundHelper(errors, cancellationToken);
                });

                return new JsonContent(JsonConvert.SerializeObject(new ErrorLogsImportResponse
                    {Result = $"Synchronizing {errors.Length} error logs."}));
            }
            else
            {
                var jsonContent = new JsonContent(JsonConvert.SerializeObject(new ErrorLogsImportResponse
                    {Result = "No error logs were sent with the request."}));
                jsonContent.StatusCode = HttpStatusCode.BadRequest;
                return jsonContent;
            }
        }

        private void ImportBackgroundHelper(ErrorLogsImportRequest[] errors, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                foreach (var error in errors)
                {
                    // A cancellation throws here and is caught below and reported like any other
                    // failure, so no entries after that point are imported.
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // The JSON message is stored as indented text. A null message becomes an empty
                    // string, which makes the check below skip the entry.
                    var content = error.Message != null? JsonConvert.SerializeObject(error.Message,Formatting.Indented): string.Empty;

                    // Entries lacking a title or content are skipped without failing the rest of
                    // the batch.
                    if (!string.IsNullOrEmpty(error.Title) && !string.IsNullOrEmpty(content))
                    {
                        var errorEvent = new ErrorLogEvent
                        {
                            Id = error.Id,
                            DateTime = error.DateTime,
                            UserName = error.Username,
                            Node = error.Source,
                            Content = content,
                            Description = error.Title
                        };
                        ErrorLogEvent.Register(errorEvent);

                        DiagnosticEvent.DiagnoseException(content);
                    }
                }
            }
            catch (Exception e)
            {
                // This is a background task, so it is important to log any exceptions that occur to avoid them being unhandled but this should not crash
                // the whole web application
                PrirenorDiagnostics.ReportException(e);
            }
        }

        /// <summary>
        /// Shape of one imported entry. Every property must be present but may be null, and Message
        /// accepts any JSON value.
        /// </summary>
        public class ErrorLogsImportRequest
        {
            //This makes the property mandatory, 
            //If it is not present it throws an error in DeserializeObject<T>
            [JsonProperty(Required = Required.AllowNull)]
            public Guid Id { get; set; }

            [JsonProperty(Required = Required.AllowNull)]
            public DateTime DateTime { get; set; }

            [JsonProperty(Required = Required.AllowNull)]
            public string Username { get; set; }
            [JsonProperty(Required = Required.AllowNull)]
            public string Source { get; set; }
            [JsonProperty(Required = Required.AllowNull)]
            public string Title { get; set; }
            [JsonProperty(Required = Required.AllowNull)]
            public JToken Message { get; set; }
           
        }

        /// <summary>
        /// With Required.Always, Json.NET refuses to serialize a null Result, so every reply must
        /// set it.
        /// </summary>
        public class ErrorLogsImportResponse
        {
            [JsonProperty(Required = Required.Always)]
            public string Result { get; set; }
        }

        public class ErrorLogsExportResponse
        {
            [JsonProperty(Required = Required.AllowNull)]
            public string Password { get; set; }
            [JsonProperty(Required = Required.AllowNull)]
            public string ZipContent { get; set; }
        }
    }
}
