/*
 * Bridges ASP.NET requests to a REST services handler obtained from the service locator, but only
 * for paths that contain Config/Authentication/PrirenorConfig. DoRequest builds an
 * HttpRequestModel from the request. GetRestUrl cuts the path down, and the body, form and query
 * string are wrapped in Lazy so they are read only if asked for. The model goes to ProcessRequest
 * with the authorization filter, and FillResponse copies the returned model onto the HTTP
 * response.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;

using PrireNor.Web.ServicesRest;
using PrireNor.Web.Services.Rest.Base;
using PrireNor.Web.Services.Rest.RestResources.Base;
using Prirenor.UtilCommon;
using Prirenor.Web.RestServices.Framework.GenericRestHandler;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Interfaces;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Models;
using Prirenor.Web.RestServices.Framework.RestException;
using Prirenor.Web.RestServices.Framework.Security;
using PrivaTo.Rest;
using Prirenor.Web.RestServices.Framework.StatusCodesHttp.Interfaces;
using PrireNor.UI;
using PrireNor.Defs;
using PrireNor.Configuration;
using PrireNor.Web;
using PrireNor.UI.WFBiz;
using Prirenor.DA;
using Prirenor.BusinessEntities;
using System.Globalization;
using Prirenor.Metadata.Configuration.Environment;
using Prirenor.Diagnostics.Collector;
using Prirenor.Settings;
using Prirenor.Injection;

namespace PrivaTo.Config
{
    /// <summary>
    /// Handles REST config requests only when the path contains the PrirenorConfig authentication
    /// segment; other requests get no output from this handler.
    /// </summary>
    public class ConfigServicesHttpHandler : BaseHandlerController
    {
        /// <summary>
        /// Taken from the global service locator in the two-argument constructor; the one-argument
        /// constructor reaches that lookup by chaining.
        /// </summary>
        private IRestServicesHandler _restServicesHandler;
        private IRestAuthorizationFilter _authorizationFilter;

        #region Client Methods

        /// <summary>
        /// Chains with a null context, so _context stays null while the locator lookup and the
        /// m_bIgnoreReferer assignment still run in the other constructor.
        /// </summary>
        protected ConfigServicesHttpHandler(IRestAuthorizationFilter authorizationFilter) : this(authorizationFilter: authorizationFilter, context: null)
        {
            _authorizationFilter = authorizationFilter;
        }

        protected ConfigServicesHttpHandler(HttpContext context, IRestAuthorizationFilter authorizationFilter)
        {
            _context = context;
            _restServicesHandler = Prirenor.Injection.ServiceLocator.GlobalLazyComponentForLegacyCode<IRestServicesHandler>.Service;
            _authorizationFilter = authorizationFilter;
            // Sets the inherited m_bIgnoreReferer flag to true for every instance, whichever
            // constructor built it.
            m_bIgnoreReferer = true;
        }

        #endregion Client Methods

        #region Methods

        public override void DoRequest(HttpContext context, IBaseHandlerController baseHandlerController)
        {
            var pathStarting = "Config/Authentication/PrirenorConfig";

            //this can be anywhere in the request
            var isOpenServices = context.Request.Url.AbsolutePath.ToLower().IndexOf(pathStarting.ToLower()) != -1;

            // The match ignores case and may sit anywhere in the path, e.g.
            // /app/config/authentication/prirenorconfig/x matches; when nothing matches, this
            // handler writes nothing to the response.
            if (isOpenServices)
            {
                // HEAD is passed on as GET; Credential is null when there is no current user.
                var requestModel = new HttpRequestModel()
                {
                    HttpMethod = context.Request.HttpMethod == "HEAD" ? "GET" : context.Request.HttpMethod,
                    UrlPath = GetRestUrl(context.Request.Url.AbsolutePath),
                    Body = new Lazy<string>(() => ReadRequestBody(context.Request)),
                    Form = new Lazy<NameValueCollection>(() => context.Request.Form),
                    QueryString = new Lazy<NameValueCollection>(() => context.Request.QueryString),
                    CustomRequestModel = new BasicRequestInfo()
                    {
                        Credential = this.oUser?.Credential,
                        I18nLocale = System.Globalization.CultureInfo.CurrentUICulture,
                        FullHttpContext = context
                    }
                };

                var responseModel = _restServicesHandler.ProcessRequest(requestModel, _authorizationFilter, baseHandlerController);
                FillResponse(context, responseModel);
            }
        }

        /// <summary>
        ///     This method takes from request the rest URL only, and removes the initial slash
        /// </summary>
        /// <param name="absolutePath"></param>
        /// <returns></returns>
        private string GetRestUrl(string absolutePath)
        {
            absolutePath = HttpContext.Current.Server.UrlDecode(absolutePath);
            string[] url = absolutePath.Trim('/').Split('/');
            
            // Worked example: /App/Config/Authentication/PrirenorConfig/x decodes and splits to
            // [App, Config, Authentication, PrirenorConfig, x]. Index 1 must be Config, and
            // joining from index 2 gives /Authentication/PrirenorConfig/x.
            Check.IsTrue(String.Equals(url[1], "Config", StringComparison.OrdinalIgnoreCase));
            return "/" + string.Join("/", url, 2, url.Length - 2);
        }
        
        private void FillResponse(HttpContext context, HttpResponseModel responseModel)
        {
            // When the model is flagged as a custom response, no content type, headers, encoding
            // or body are set here.
            if (responseModel.IsCustomResponse)
                return;

            context.Response.ContentType = responseModel.ContentType;

            foreach (var header in responseModel.Headers)
            {
                context.Response.AddHeader(header.Key, header.Value);
            }

            context.Response.ContentEncoding = Encoding.UTF8;

            // A null Content leaves the body empty, while the content type, headers and encoding
            // set above still apply.
            if (responseModel.Content != null)
            {
                context.Response.OutputStream.Write(responseModel.Content, 0, responseModel.Content.Length);
            }
        }

        /// <summary>
        /// Runs at most once per request model, through the Lazy Body; disposing the StreamReader
        /// also disposes the input stream it wraps.
        /// </summary>
        private string ReadRequestBody(HttpRequest request)
        {
            //request.InputStream stay in last position of the string, sets to first position
            request.InputStream.Position = 0;
            using (var reader = new StreamReader(request.InputStream))
                return reader.ReadToEnd();
        }

        #endregion Methods
    }


}
