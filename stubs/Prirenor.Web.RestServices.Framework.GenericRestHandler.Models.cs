// Stand-in for the missing product library Prirenor.Web.RestServices.Framework.GenericRestHandler.Models:
// the request and response models that the generic REST handler works on.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Prirenor.Web.RestServices.Framework.GenericRestHandler.Models
{
    /// <summary>A request for the generic REST handler: verb, path after the handler's prefix, body, form, query.</summary>
    public partial class HttpRequestModel
    {
        public string HttpMethod { get; set; }

        /// <summary>The resource path, e.g. "/Authentication/PrirenorConfig".</summary>
        public string UrlPath { get; set; }

        public Lazy<string> Body { get; set; }

        public Lazy<NameValueCollection> Form { get; set; }

        public Lazy<NameValueCollection> QueryString { get; set; }

        /// <summary>Host-specific data (culture, credential, the full HTTP context).</summary>
        public object CustomRequestModel { get; set; }
    }

    /// <summary>The answer of the generic REST handler, copied by the host onto the HTTP response.</summary>
    public partial class HttpResponseModel
    {
        /// <summary>True when the handler already wrote the HTTP response itself.</summary>
        public bool IsCustomResponse { get; set; }

        public int StatusCode { get; set; } = 200;

        public string ContentType { get; set; } = "application/json";

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        public byte[] Content { get; set; }
    }
}
