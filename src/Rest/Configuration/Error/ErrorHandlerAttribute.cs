/*
 * Web API exception filter that logs each exception escaping a REST action and replaces it with an
 * HttpResponseException carrying a JSON error body. OnException first records the request URL and
 * the extracted exception in two diagnostics reporters and the event log. It then branches: a
 * CatalogQLException is rendered as a CustomErrorResponse, and any other exception goes through
 * GetResponseException. That method builds an ErrorResponse that the helpers fill in place. A
 * front-end-handled check sets the type and message; otherwise SetResponseType picks a type and
 * GetStatus sets status and code for selected paths.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using PrireNor.Defs;
using PrireNor.Log.ExceptionManagement;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using PrireNor.Web.Services.Rest.QueryFormHandler.Exceptions;
using PrireNor.WFES.ExceptionManagement.WFE;
using Prirenor.Injection;
using Prirenor.UtilCommon.Logger.EventLogCore;
using Prirenor.Diagnostics.Collector;
using Newtonsoft.Json;

namespace PrivaTo.Rest.Configuration.Error {

    /// <summary>
    ///     Represents the <see cref="ErrorHandlerAttribute" />
    /// </summary>
    public class ErrorHandlerAttribute : ExceptionFilterAttribute {

        /// <summary>
        ///     Raises the exception event.
        /// </summary>
        /// <param name="context">
        ///     The context for the action.
        /// </param>
        public override void OnException(HttpActionExecutedContext context) {
            // Write in Event Viewer
            string message = "REST SERVICE:\r\n" + context.Request.RequestUri + "\r\n";
            // The event-log text is the request URI followed by the extracted exception details,
            // each separated by CRLF.
            message += UtilServer.ExtractException(context.Exception);

            // eval for diagnostic
            DiagnosticEvent.DiagnoseException(context.Exception);
            PrirenorDiagnostics.ReportException(context.Exception);

            // Reporting and logging happen before any branching, so every exception is recorded
            // whichever response shape is chosen later.
            ServiceLocator.GlobalLazyComponentForLegacyCode<IEventLogService>.Service.WriteErrorInEventLog(message);

            // This is checked before the generic path because these exceptions use a different
            // body (CustomErrorResponse) and skip all ErrorResponse handling.
            if (context.Exception is CatalogQLException)
            {
                RenderCatalogQLException(context, context.Exception as CatalogQLException);

                // Returning here keeps the generic path from overwriting the response that
                // RenderCatalogQLException just set.
                return;
            }

            // Replacing the exception with an HttpResponseException makes Web API send that
            // prepared response instead of its default error output.
            context.Exception = GetResponseException(context);
        }

        /// <summary>
        /// Get the Http exception to be threw
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private HttpResponseException GetResponseException(HttpActionExecutedContext context)
        {
            // Stays 500 unless GetStatus changes it, which happens only for matching paths when
            // the exception is an HttpException.
            var httpStatusCode = HttpStatusCode.InternalServerError;

            // Code, Type and Status start from the ErrorResponse constructor defaults ("error",
            // "WorkportalException", "error"). Only the message is taken from the exception, with
            // angle brackets replaced.
            ErrorResponse errorResponse = new ErrorResponse {
                Message = UtilServer.ReplaceLessAndGreaterToUnicode(context.Exception.Message)
            };

            // A front-end-handled exception skips both the type override and the status lookup, so
            // it is always answered with 500.
            if (!CheckIfFrontEndHandlesTheException(context, errorResponse))
            {
                SetResponseType(context, errorResponse);

                // Lowercasing makes the substring match case-insensitive. Because "odata" is
                // tested first, a path containing both fragments is given the ODataException type.
                if (context.Request.RequestUri.LocalPath.ToLower().Contains("odata"))
                    httpStatusCode = GetStatus(context, httpStatusCode, errorResponse, "ODataException");
                else if (context.Request.RequestUri.LocalPath.ToLower().Contains("api/users/excel"))
                    httpStatusCode = GetStatus(context, httpStatusCode, errorResponse, "HttpException");
            }

            return new HttpResponseException(context.Request.CreateResponse(httpStatusCode, errorResponse));
        }

        /// <summary>
        /// Checks if frontend handles the exception.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <param name="errorResponse">The error response.</param>
        /// <returns>True if it is a FrontEndHandledException</returns>
        private bool CheckIfFrontEndHandlesTheException(HttpActionExecutedContext context, ErrorResponse errorResponse)
        {
            // The DuplicatedNameException test is nested, so its localized message replaces the
            // original only when the exception is also a FrontEndHandledException.
            if (context.Exception is FrontEndHandledException)
            {
                errorResponse.Type = "FrontEndHandledException";
                if (context.Exception is DuplicatedNameException)
                    errorResponse.Message = ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Defs.AppDomains.Interfaces.IResourceCatalog>.Service.GetResourceOrDefault("workportal-widget-queries-management-same-name-query-message", "There is already a query with that name");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the type of the response.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="errorResponse">The error response.</param>
        /// <returns></returns>
        private static void SetResponseType(HttpActionExecutedContext context, ErrorResponse errorResponse)
        {
            // The first matching type wins and returns early. If neither matches, Type keeps the
            // "WorkportalException" default.
            if (context.Exception is CaseNumberTooLongException)
            {
                errorResponse.Type = "CaseNumberTooLongException";
                return;
            }
            
            if (context.Exception is NoPreviousLoginFoundException)
            {
                errorResponse.Type = "NoPreviousLoginFoundException";
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="status">The status.</param>
        /// <param name="errorResponse">The error response.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        private static HttpStatusCode GetStatus(HttpActionExecutedContext context, HttpStatusCode status, ErrorResponse errorResponse, string type)
        {
            // For an HttpException with HTTP code 404, status becomes NotFound, Code "404" and
            // Status "NotFound". For any other exception, the passed-in 500 is kept, giving Code
            // "500" and Status "InternalServerError". Status is the enum name, not the number.
            var code = 500;
            var httpException = context.Exception as HttpException;
            if (httpException != null)
            {
                code = httpException.GetHttpCode();
                status = (HttpStatusCode)code;
            }

            errorResponse.Status = status.ToString();
            errorResponse.Type = type;
            errorResponse.Code = code.ToString();

            return status;
        }

        /// <summary>
        /// Renders the CatalogQLException.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="ex">The exepction to be rendered</param>
        private void RenderCatalogQLException(HttpActionExecutedContext context, CatalogQLException ex)
        {
            // The body has status "error", the exception's JsonCode, the assembly-qualified type
            // name of the inner exception and that inner exception serialized as a JSON string.
            // InnerException must therefore be set.
            var customErrorResponse = new CustomErrorResponse(
                "error",
                ex.JsonCode,
                ex.InnerException.GetType().AssemblyQualifiedName,
                JsonConvert.SerializeObject(ex.InnerException));

            // These responses always use 500, whatever the inner exception is.
            context.Exception = new HttpResponseException(context.Request.CreateResponse(HttpStatusCode.InternalServerError, customErrorResponse));
        }
    }
}
