/*
 * Concrete handler that bridges ASP.NET requests to the generic REST services handler. DoRequest
 * builds a request model from the current request, holding the method, the path after the Rest
 * segment and lazily read body, form and query values. It passes that model and the shared
 * authorization filter to the REST handler, then copies the returned content type, headers and
 * bytes to the response.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Prirenor.Diagnostics.Collector;
using Prirenor.Web.RestServices;
using Prirenor.Web.RestServices.Framework.GenericRestHandler;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Interfaces;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Models;
using Prirenor.Web.RestServices.Framework.Security;
using PrireNor.Web.Services.Rest.Base;
using PrireNor.Defs;
using PrireNor.Resources;
using PrireNor.UI.WFBiz;
using Prirenor.Injection;
using Prirenor.UtilCommon;

using PrireNor.Web.Services.Rest.ExceptionManagement;

namespace PrivaTo.Rest
{
    public class RestServicesHttpHandler : BaseHandlerController
    {
        private IRestServicesHandler _restServicesHandler;
        /// <summary>
        /// Static, so every new instance reassigns the single filter shared by all handlers.
        /// </summary>
        private static IRestAuthorizationFilter _authorizationFilter;

        protected RestServicesHttpHandler()
            : this(HttpContext.Current)
        {
        }
        protected RestServicesHttpHandler(HttpContext context)
            : base()
        {
            _context = context;
            _authorizationFilter = ServiceLocator.GlobalLazyComponentForLegacyCode<IRestAuthorizationFilter>.Service;
            _restServicesHandler = ServiceLocator.GlobalLazyComponentForLegacyCode<IRestServicesHandler>.Service;
            m_bIgnoreReferer = true;
        }

        public override void DoRequest(HttpContext context, IBaseHandlerController baseHandlerController)
        {
            // HEAD is passed on as GET, and the body, form and query string are read only if the
            // REST handler asks for them.
            var requestModel = new HttpRequestModel
            {
                HttpMethod = context.Request.HttpMethod == "HEAD"? "GET" : context.Request.HttpMethod,
                UrlPath = GetRestUrl(context.Request.Url.AbsolutePath),
                Body = new Lazy<string>(() => ReadRequestBody(context.Request)),
                Form = new Lazy<System.Collections.Specialized.NameValueCollection>(() => context.Request.Form),
                QueryString = new Lazy<System.Collections.Specialized.NameValueCollection>(() => context.Request.QueryString),
                CustomRequestModel = new BasicRequestInfo
                {
                    I18nLocale = ((PrireNor.UI.WFBase.CSite)baseHandlerController).CurrencyCulture,
                    FullHttpContext = context
                }
            };

            var responseModel = _restServicesHandler.ProcessRequest(requestModel, _authorizationFilter, baseHandlerController);

            FillResponse(context, responseModel);
        }

        /// <summary>
        /// Example: /app/Rest/users/5 splits into app, Rest, users, 5; the match stops at index 1,
        /// so the result is /users/5. A path ending in Rest yields just /, and the segment match
        /// ignores case.
        /// </summary>
        private string GetRestUrl(string absolutePath)
        {
            // Decoding first means an encoded slash inside a segment also becomes a separator.
            absolutePath = HttpContext.Current.Server.UrlDecode(absolutePath);
            var splits = absolutePath.Trim(new[] { '/' }).Split(new[] { '/' });
            
            var currentIndex = -1;
            foreach(var split in splits)
            {
                currentIndex++;
                // Case-insensitive match; the check below throws when no segment is "Rest".
                if (string.Equals(split, "Rest", StringComparison.OrdinalIgnoreCase))
                    break;
            }

            Check.IsTrue(string.Equals(splits[currentIndex], "Rest", StringComparison.OrdinalIgnoreCase));
            currentIndex++;

            return "/" + string.Join("/", splits, currentIndex, splits.Length - currentIndex);
        }

        private void FillResponse(HttpContext context, HttpResponseModel responseModel)
        {
            // A custom response is left exactly as the REST handler produced it, and none of the
            // steps below are applied.
            if (responseModel.IsCustomResponse)
            {
                return;
            }

            context.Response.ContentType = responseModel.ContentType;

            foreach (var header in responseModel.Headers)
            {
                context.Response.AddHeader(header.Key, header.Value);
            }

            // Only text written through the response writer uses this encoding; the byte content
            // below goes to the output stream unchanged.
            context.Response.ContentEncoding = Encoding.UTF8;

            if (responseModel.Content != null)
            {
                context.Response.OutputStream.Write(responseModel.Content, 0, responseModel.Content.Length);
            }
        }

        private string ReadRequestBody(HttpRequest request)
        {
            // Rewinding lets the body be read even if the input stream was consumed earlier;
            // disposing the reader also disposes the request's input stream.
            request.InputStream.Position = 0;
            using (StreamReader reader = new StreamReader(request.InputStream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
