// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.GenericRestHandler: the
// generic REST handler. It keeps a table of REST resources (verb + path template such as
// "Authentication/PrirenorConfig" or "Multilanguage/{category}/{culture}"), finds the one a request names,
// checks that the caller is signed in unless the resource is open, runs it and answers JSON. A
// failure is also kept as the session's last error (PrireNor.Defs.BaseHandlerException.KeepAsLast).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using PrireNor.Authentication.ExceptionManagement;
using PrireNor.Defs;
using PrireNor.Web.Services.Rest.Base;
using Prirenor.Injection.Attributes;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Interfaces;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Models;
using Prirenor.Web.RestServices.Framework.Security;

namespace Prirenor.Web.RestServices.Framework.GenericRestHandler
{
    /// <summary>One call of a REST resource: the request, the values of the template's {names}, the caller.</summary>
    public partial class RestResourceCall
    {
        public HttpRequestModel Request { get; set; }

        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ICredential Credential { get; set; }

        public HttpContext Context => (Request?.CustomRequestModel as BasicRequestInfo)?.FullHttpContext ?? HttpContext.Current;

        /// <summary>A template value, else a query-string or form value of that name.</summary>
        public string this[string name]
        {
            get
            {
                string value;
                if (Values.TryGetValue(name, out value)) return value;
                return Request?.QueryString?.Value?[name] ?? (Request?.HttpMethod == "GET" ? null : Request?.Form?.Value?[name]);
            }
        }
    }

    /// <summary>A REST resource: verb, path template, whether anonymous callers may run it, and what it does.</summary>
    public partial class RestResource
    {
        public string HttpMethod { get; set; }

        public string Template { get; set; }

        public bool AllowAnonymous { get; set; }

        public Func<RestResourceCall, object> Execute { get; set; }

        internal bool Matches(string method, string[] segments, Dictionary<string, string> values)
        {
            if (!string.Equals(HttpMethod, method, StringComparison.OrdinalIgnoreCase)) return false;
            var parts = Template.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != segments.Length) return false;
            for (var i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("{") && parts[i].EndsWith("}"))
                {
                    values[parts[i].Substring(1, parts[i].Length - 2)] = segments[i];
                }
                else if (!string.Equals(parts[i], segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class RestServicesHandler : IRestServicesHandler
    {
        private static readonly List<RestResource> _resources = new List<RestResource>();

        static RestServicesHandler()
        {
            RegisterBuiltInResources();
        }

        /// <summary>The resources that the handler serves.</summary>
        public static IReadOnlyList<RestResource> Resources
        {
            get { lock (_resources) { return _resources.ToList(); } }
        }

        public static void Register(string httpMethod, string template, bool allowAnonymous, Func<RestResourceCall, object> execute)
        {
            lock (_resources)
            {
                _resources.Add(new RestResource { HttpMethod = httpMethod, Template = template, AllowAnonymous = allowAnonymous, Execute = execute });
            }
        }

        private static void RegisterBuiltInResources()
        {
            PrireNor.Web.Services.Rest.RestResources.Base.RestResources.RegisterDefaults();
        }

        public HttpResponseModel ProcessRequest(HttpRequestModel request, IRestAuthorizationFilter authorizationFilter, IBaseHandlerController handler)
        {
            var method = string.IsNullOrEmpty(request.HttpMethod) ? "GET" : request.HttpMethod.ToUpperInvariant();
            var segments = (request.UrlPath ?? string.Empty).Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            var call = new RestResourceCall { Request = request };
            var resource = Resources.FirstOrDefault(r =>
            {
                call.Values.Clear();
                return r.Matches(method, segments, call.Values);
            });

            if (resource == null)
            {
                // Answered here rather than thrown: the host's JSON error page needs
                // HttpResponse.HeadersWritten, which Mono's System.Web lacks.
                var notFound = new Prirenor.Web.RestServices.Framework.RestException.RestResourceNotFoundException(
                    "No REST resource answers " + method + " " + request.UrlPath);
                var httpContext = call.Context;
                if (httpContext != null)
                {
                    httpContext.Response.StatusCode = notFound.StatusCode;
                }
                return Json(new Dictionary<string, object>
                {
                    ["status"] = "error",
                    ["code"] = notFound.JsonCode,
                    ["type"] = notFound.GetType().Name,
                    ["message"] = notFound.Message
                });
            }

            call.Credential = authorizationFilter?.GetCredential(request);
            if (!resource.AllowAnonymous && (authorizationFilter == null || !authorizationFilter.IsAuthorized(request)))
            {
                BaseHandlerException.KeepAsLast(call.Context, 401, "the user is not authenticated");
                throw new UIAuthenticationException("the user is not authenticated");
            }

            try
            {
                return Json(resource.Execute(call));
            }
            catch (Exception ex)
            {
                // The failure is also kept as the session's last error (see the error handler).
                BaseHandlerException.KeepAsLast(call.Context, StatusOf(ex), ex.Message, ex);
                throw;
            }
        }

        private static int StatusOf(Exception ex)
        {
            if (ex is UIAuthenticationException) return 401;
            if (ex is PrireNor.Web.Services.Rest.ExceptionManagement.ServiceArgumentException || ex is ArgumentException) return 400;
            if (ex is KeyNotFoundException) return 404;
            return (ex as HttpException)?.GetHttpCode() ?? 500;
        }

        private static HttpResponseModel Json(object value)
        {
            var text = value as string ?? JsonConvert.SerializeObject(value);
            return new HttpResponseModel
            {
                ContentType = "application/json",
                Content = Encoding.UTF8.GetBytes(text)
            };
        }
    }
}
