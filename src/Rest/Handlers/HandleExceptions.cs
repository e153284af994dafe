using PrireNor.Authentication.ExceptionManagement;
using PrireNor.Defs;
using PrireNor.Defs.Licensing.ExceptionManagement;
using PrireNor.Resources;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using Prirenor.Diagnostics.Collector;
using Prirenor.Injection;
using Prirenor.UtilCommon.JSON;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Web;
using PrireNor.Defs.BAEnvironment;

namespace PrivaTo.Rest.Handlers
{
    /// <summary>
    /// Maps an exception to a JSON error body written straight into the ASP.NET response; each
    /// branch picks a shape by exception type and the first match wins.
    /// </summary>
    public class HandleExceptions
    {
        /// <summary>
        /// Renders the exception as a JSON response
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        public static void RenderException(HttpContext context, Exception ex)
        {
            //Catalog Exception 
            if (ex is CatalogQLException)
            {
                // Checked first so a catalog error never falls through to the generic path; it
                // returns its own code plus the serialized inner exception.
                RenderCatalogQLException(context, ex as CatalogQLException);
                return;
            }

            // Handled before the license and resource types, so a subclass of JSONException takes
            // this branch even if it also matches a later check.
            if (ex is JSONException)
            {
                RenderException(context, ex as JSONException);
                return;
            }

            if (ex is UIAuthenticationException)
            {
                RenderException(context, ex as UIAuthenticationException);
                return;
            }

            if (ex is CLicenseException)
            {
                RenderCodErrorException(context, ex as CLicenseException);
                return;
            }

            if (ex is CResourceException)
            {
                RenderCodErrorException(context, ex as CResourceException);
                return;
            }

            // Anything not matched above is wrapped as an UnknownException, and in production its
            // details are replaced before rendering.
            RenderGenericException(context, ex);
        }

        /// <summary>
        /// Handle the catalog QL exceptions 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        private static void RenderCatalogQLException(HttpContext context, CatalogQLException ex)
        {
            JSONObject response = new JSONObject();
            response.put("status", "error");
            response.put("code", ex.JsonCode);
            // The type key is written only when an inner exception exists.
            if (ex.InnerException != null)
            {
                response.put("exceptionType", ex.InnerException.GetType().AssemblyQualifiedName);
            }
            // The inner exception is serialized whole with Json.NET and embedded as a string
            // value, so the client must parse it a second time. In production a generic
            // exception is serialized in its place.
            response.put("exception", JsonConvert.SerializeObject(IsProductionEnvironment() ? new Exception("Error") : ex.InnerException));

            RenderJsonResponse(context, response.ToString());
        }

        /// <summary>
        /// rend the json response 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="content"></param>
        private static void RenderJsonResponse(System.Web.HttpContext context, string content)
        {
            context.Response.ContentType = "application/json";
            // Expires of -1 together with no-cache keeps error replies out of browser and proxy
            // caches, so a retry gets a fresh answer.
            context.Response.Expires = -1;
            context.Response.AddHeader("Cache-Control", "no-cache");
            context.Response.Write(content);
        }

        /// <summary>
        /// Render the UI Autentication exception 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        private static void RenderException(HttpContext context, UIAuthenticationException ex)
        {
            // Render exception JSON
            JSONObject response = new JSONObject();

            response.put("status", "error");
            // Federation failures get their own code so the client can tell them apart from a
            // plain login failure.
            response.put("code", ex.IsFederationAuthentication ? "FED_AUTHENTICATION_ERROR" : "AUTHENTICATION_ERROR");
            response.put("type", ex.GetType().Name);
            response.put("message", ex.Message);

            if (ex.InnerException != null)
            {
                // Inner exception details go out only when one exists; otherwise the key is left
                // out entirely rather than set to null.
                response.put("innerExceptions", UtilServer.ExtractException(ex.InnerException));
            }

            // Remove line breaks
            string contents = Regex.Replace(response.ToString(), @"\r\n", @"\n");

            // Remove line breaks
            contents = Regex.Replace(contents, @"\n", @"\n");

            // Replace tabs with four spaces
            contents = Regex.Replace(contents, @"\t", "    ");

            RenderJsonResponse(context, contents);
        }

        /// <summary>
        /// Render the Cod Error Exception for license managemt of BA
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        private static void RenderCodErrorException(HttpContext context, CLicenseException ex)
        {
            JSONObject response = new JSONObject();
            response.put("status", "error");
            response.put("code", "licenseError");
            // Here "type" carries the license error code, not a type name as in the other shapes.
            response.put("type", ex.codError);
            response.put("message", ex.Message);

            if (ex.InnerException != null)
            {
                response.put("innerExceptions", UtilServer.ExtractException(ex.InnerException));
            }

            // Remove line breaks
            string contents = Regex.Replace(response.ToString(), @"\r\n", @"\n");

            // Remove line breaks
            contents = Regex.Replace(contents, @"\n", @"\n");

            // Replace tabss with four spaces
            contents = Regex.Replace(contents, @"\t", "    ");

            RenderJsonResponse(context, contents);
        }

        /// <summary>
        /// Render CResourceException 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        private static void RenderCodErrorException(HttpContext context, CResourceException ex)
        {
            JSONObject response = new JSONObject();

            // This shape differs from the others: it uses "result": false instead of "status", and
            // "detail" instead of "innerExceptions".
            response.put("result", false);
            response.put("code", ex.codError);
            response.put("message", ex.Message);

            if (ex.InnerException != null)
            {
                response.put("detail", UtilServer.ExtractException(ex.InnerException));
            }

            // Remove line breaks
            string contents = Regex.Replace(response.ToString(), @"\r\n", @"\n");

            // Remove line breaks
            contents = Regex.Replace(contents, @"\n", @"\n");

            // Replace tabs with four spaces
            contents = Regex.Replace(contents, @"\t", "    ");

            RenderJsonResponse(context, contents);
        }

        /// <summary>
        /// renters exception and determine if manage the client render
        /// </summary>
        /// <param name="context"></param>
        /// <param name="jsonException"></param>
        private static void RenderException(HttpContext context, JSONException jsonException)
        {
            // Diagnose the exception
            DiagnosticEvent.DiagnoseException(jsonException);

            //Determine if the headers are not written (and these are not a stream) and we are not dealing with windows.open when uploading a document
            if (!context.Response.HeadersWritten())
            {
                // Render exception JSON
                JSONObject response = new JSONObject();

                // Written only while headers are unsent; once they are flushed, for example
                // mid-stream, the error is diagnosed but nothing is rendered.
                response.put("status", "error");
                response.put("code", jsonException.JsonCode);
                response.put("type", jsonException.GetType().Name);
                response.put("message", jsonException.Message);

                if (jsonException.InnerException != null)
                {
                    response.put("innerExceptions", UtilServer.ExtractException(jsonException.InnerException));
                }

                // Remove line breaks
                string contents = Regex.Replace(response.ToString(), @"\r\n", @"\n");

                // Remove line breaks
                contents = Regex.Replace(contents, @"\n", @"\n");

                // Replace tabs with four spaces
                contents = Regex.Replace(contents, @"\t", "    ");

                // Ends the JSON path; the CMIS reply below may clear this content and rewrite it.
                RenderJsonResponse(context, contents);
            }
        }

        /// <summary>
        /// Renders a generic exception when no other kind of exception applies
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        private static void RenderGenericException(HttpContext context, Exception ex)
        {
            // Example: "Timeout" with inner "Socket closed" becomes "Timeout: Socket closed".
            string message = ex.Message;
            if (ex.InnerException != null)
            {
                message += ": " + ex.InnerException.Message;
            }

            // In production both the message and the exception passed on are replaced, so neither
            // inner details nor the stack reach the client.
            if (IsProductionEnvironment())
            {
                message = "Internal server error. Please contact your administrator";
                ex = new Exception("Error");
            }

            // Goes through the JSONException overload, so the generic case is diagnosed and
            // rendered like any JSON error.
            RenderException(context, new UnknownException(message, ex));

            //if this is part of the CMIS flow
            CMISException(context, new UnknownException(message, ex));
        }

        /// <summary>
        /// Resolved once per AppDomain and shared by every request.
        /// </summary>
        private static readonly IBusinessEnvironmentService BusinessEnvironmentService = ServiceLocator.GlobalLazyComponentForLegacyCode<IBusinessEnvironmentService>.Service;
        
        private static bool IsProductionEnvironment()
        {
            return BusinessEnvironmentService.GetCurrentEnvironment().EnvType == EnvironmentType.PRODUCTION;
        }

        /// <summary>
        /// Reponse if it is part of the UI
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ex"></param>
        private static void CMISException(HttpContext context, JSONException ex)
        {
            // Stays false when "isIE" is missing or not a boolean, and then nothing extra is
            // written.
            bool IsIE = false;
            bool.TryParse(context.Request.Params.Get("isIE"), out IsIE);

            if (IsIE)
            {
                if ("uploadECMFile".Equals(context.Request.Params.Get("action")))
                {
                    // Clean response content
                    context.Response.ClearContent();
                    // Clears what the JSON path already wrote so only this plain text body goes
                    // out; text/plain suits the upload window in that browser.
                    context.Response.ClearHeaders();
                    context.Response.ContentType = "text/plain";
                    context.Response.Expires = -1;
                    context.Response.AddHeader("Cache-Control", "no-cache");

                    // Render exception JSON
                    JSONObject response = new JSONObject();

                    response.put("status", "error");
                    response.put("code", ex.JsonCode);
                    response.put("type", ex.GetType().Name);
                    response.put("message", ex.Message);

                    if (ex.InnerException != null)
                    {
                        response.put("innerExceptions", UtilServer.ExtractException(ex.InnerException));
                    }

                    // Remove line breaks
                    string contents = Regex.Replace(response.ToString(), @"\r\n", @"\n");

                    // Remove line breaks
                    contents = Regex.Replace(contents, @"\n", @"\n");

                    // Replace tabs with four spaces
                    contents = Regex.Replace(contents, @"\t", "    ");

                    context.Response.Write(contents);
                }
            }
        }
    }
}
