using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest;
using PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Facade;
using PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Handler;
using PrireNor.Web.Services.Rest.DocumentTemplatesHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using PrireNor.Web.Services.Rest.QueryHandler.Util;
using PrireNor.Web.Services.Rest.Security;
using Prirenor.Injection;
using Prirenor.Metadata.Interop.DocumentTemplates;
using Prirenor.UtilCommon.JSON;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace PrivaTo.Rest.Handlers.DocumentTemplates
{
    /// <summary>
    ///     The <see cref="DocumentTemplateHandler"/> It's used to resolve and manage all requests about
    ///     document templates.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    public class DocumentTemplateHandler : IHttpHandler, IRequiresSessionState
    {
        #region Properties

        /// <summary>
        /// Property required by IHttpHandler
        /// </summary>
        public bool IsReusable { get { return false; } }

        #endregion

        #region Publics

        /// <summary>
        /// Method that receive a httpContext, validates its security
        /// and handles the request.
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // Requests that fail the security check get the unauthorized reply and are never
            // dispatched.
            IHandlerSecurity security = ServiceLocator.GlobalLazyComponentForLegacyCode<IHandlerSecurity>.Service;
            if (security.ValidateSecurity(context, this))
            {
                HandleRequest(context);
            }
            else
            {
                security.BuildUnauthorizedResponse(context);
            }
        }
		
        #endregion

        #region Handlers
        
        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <exception cref="System.Exception">Action not found</exception>
        private void HandleRequest(HttpContext context)
        {

            // Parsing happens outside the try below, so an unknown action throws out of the
            // handler instead of becoming a JSON error.
            var action = GetAction(context.Request.Path);
            DocumentTemplatesActions statusFileAction;

            try
            {
                // Unlike the render form handler this parse is case-sensitive: "casetemplates" is
                // not found.
                statusFileAction = (DocumentTemplatesActions)Enum.Parse(typeof(DocumentTemplatesActions), action);
            }
            catch (Exception)
            {
                throw new Exception("Action not found");
            }

            // Left null for an enum value with no case, which then fails on invocation inside the
            // try.
            Action<HttpContext> handler = null;
            string httpMethod = string.Empty;

            // Decide that method should be called.
            switch (statusFileAction)
            {
                case DocumentTemplatesActions.CaseTemplates:
                    httpMethod = "Post";
                    handler = GenerateCaseDocumentTemplate;
                    break;

                case DocumentTemplatesActions.TemplatesConcatFilesToPDF:
                    httpMethod = "Get";
                    handler = ConcatFilesToPDF;
                    break;

                case DocumentTemplatesActions.StoreDocumentTemplates:
                    httpMethod = "Get";
                    handler = StoreDocumentTemplates;
                    break;

                case DocumentTemplatesActions.RestoreDocumentTemplate:
                    httpMethod = "Get";
                    handler = RestoreDocumentTemplate;
                    break;

                case DocumentTemplatesActions.UploadDocumentTemplate:
                    httpMethod = "Post";
                    handler = UploadDocumentTemplate;
                    break;
            }

            try
            {
                // Validates request http method.
                var result = context.Request.HttpMethod.ToLower().Equals(httpMethod.ToLower());
                if (!result)
                {
                    throw new Exception("Method not allowed");
                }

                // Invokes handler
                handler(context);
            }
            catch (Exception ex)
            {
                // Errors from the helper calls, including PDF generation, become JSON error
                // replies.
                HandleExceptions.RenderException(context, ex);
            }
        }

        /// <summary>
        /// Handles the request to generate a document from template.
        /// </summary>
        /// <param name="context">The context.</param>
        private void GenerateCaseDocumentTemplate(HttpContext context)
        {
            //Gets the generated template
            var result = ServiceLocator.GlobalLazyComponentForLegacyCode<IDocumentTemplateHelper>.Service.GenerateCaseDocumentTemplate(context);

            //Serializes the result.
            var serialized = Serialize(result);

            // Writes response.
            WriteJsonResponse(context, serialized);
        }

        private void ConcatFilesToPDF(HttpContext context)
        {
            string contentDisposition;

            // The helper decides the disposition, for example inline or attachment, while the file
            // name is fixed below.
            PdfStream result = ServiceLocator.GlobalLazyComponentForLegacyCode<IDocumentTemplateHelper>.Service.ConcatFilesToPDF(context, out contentDisposition);

            // Writes pdf response
            WritePdfResponse(context, result, contentDisposition, "concatFile.pdf");
        }

        /// <summary>
        /// Handles the request to store all document template on cache.
        /// </summary>
        /// <param name="context">HTTP context.</param>
        private void StoreDocumentTemplates(HttpContext context)
        {
            //Gets the list result
            var result = ServiceLocator.GlobalLazyComponentForLegacyCode<IDocumentTemplateHelper>.Service.StoreDocumentTemplates();

            // Serializes the result.
            var serialized = Serialize(result);

            // Writes response.
            WriteJsonResponse(context, serialized);
        }

        private void RestoreDocumentTemplate(HttpContext context)
        {
            //Gets the result
            var result = ServiceLocator.GlobalLazyComponentForLegacyCode<IDocumentTemplateHelper>.Service.RestoreDocumentTemplate(context);

            // Serializes the result.
            var serialized = Serialize(result);

            // Writes response.
            WriteJsonResponse(context, serialized);
        }

        private void UploadDocumentTemplate(HttpContext context)
        {
            //Gets the result
            var result = ServiceLocator.GlobalLazyComponentForLegacyCode<IDocumentTemplateHelper>.Service.UploadDocumentTemplate(context);

            // Serializes the result.
            var serialized = Serialize(result);

            // Writes response.
            WriteJsonResponse(context, serialized);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Serializes the specified result.
        /// </summary>
        /// <param name="result">The result to serialize to json.</param>
        /// <returns>Return the serialized result.</returns>
        private string Serialize(GenerateTemplateResult result)
        {
            JSONObject response = new JSONObject();
            // Only the result type and message are returned; the generated document itself is not
            // in this reply.
            response.put("type", result.ResultType);
            response.put("message", result.Message);

            return response.ToString();
        }

        private string Serialize(List<DocumentTemplateJson> alarms)
        {
            var response = new JSONObject();
            var alarmsArray = new JSONArray();

            // An empty list produces "documentTemplate": [] and a null list throws.
            foreach (var alarm in alarms)
            {
                JSONObject item = new JSONObject();
                item.put("id", alarm.Id.ToString());
                item.put("templateName", alarm.TemplateName);
                item.put("format", alarm.Format.ToString());
                // Dates use the query utility format so they match what the query endpoints
                // return.
                item.put("uploadDate", FormatDateTime(alarm.UploadDate));
                // Sent as the string "True" or "False", not as a JSON boolean.
                item.put("hasOverride", alarm.HasOverride.ToString());

                alarmsArray.put(item);
            }
            response.put("documentTemplate", alarmsArray);

            return response.ToString();
        }

        private string Serialize(Tuple<string, bool> value)
        {
            var response = new JSONObject();
            // Item1 becomes the key, so ("success", true) gives {"success": true}.
            response.put(value.Item1, value.Item2);
            return response.ToString();
        }

        private string FormatDateTime(DateTime? date)
        {
            Util utilQuery = new Util();
            return utilQuery.FormatDateTime(date);
        }

        /// <summary>
        /// Writes json response.
        /// </summary>
        /// <param name="context">The context to write response.</param>
        /// <param name="serialized">The serialized result to write.</param>
        private void WriteJsonResponse(HttpContext context, string serialized)
        {
            context.Response.Write(serialized);
            context.Response.ContentType = "application/json";
        }

        /// <summary>
        /// Writes pdf response.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result"></param>
        private void WritePdfResponse(HttpContext context, PdfStream result, string disposition, string filename)
        {
            // Clears headers and writes binary data.
            context.Response.Clear();
            // All three clears run before the binary write so no earlier JSON or headers are mixed
            // into the PDF.
            context.Response.ClearContent();
            context.Response.ClearHeaders();
            context.Response.BinaryWrite(result.Content);

            // Sets headers to show a "Save" dialog.
            context.Response.ContentType = "application/pdf";
            // Example: "attachment" gives attachment; filename="concatFile.pdf".
            context.Response.Headers.Add("Content-Disposition", string.Format("{0}; filename=\"{1}\"", disposition, filename));
        }
        #endregion

        #region Utils

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns>Returns the action determined on url</returns>
        private string GetAction(string filePath)
        {
            // Get file name from url.
            var parts = filePath.Trim('/').Split('/');
            // Example: "/Rest/DocumentTemplates/CaseTemplates" gives "CaseTemplates".
            var fileName = parts.Last();

            return fileName;
        }        

        #endregion
    }
}
