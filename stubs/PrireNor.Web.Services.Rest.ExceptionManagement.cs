// Stand-in for the missing product library PrireNor.Web.Services.Rest.ExceptionManagement: the
// exceptions that the REST layer renders as JSON errors; each carries the code ("JsonCode") the
// client reads.
using System;

namespace PrireNor.Web.Services.Rest.ExceptionManagement
{
    /// <summary>An error rendered to the client as {status:"error", code: JsonCode, ...}.</summary>
    public partial class JSONException : Exception
    {
        public JSONException(string message) : this(message, null) { }

        public JSONException(string message, Exception innerException) : base(message, innerException) { }

        public virtual string JsonCode => "ERROR";
    }

    public partial class UnknownException : JSONException
    {
        public UnknownException(string message) : base(message) { }

        public UnknownException(string message, Exception innerException) : base(message, innerException) { }

        public override string JsonCode => "E1UNKNOWN";
    }

    public partial class AuthenticationException : JSONException
    {
        public AuthenticationException(string message) : base(message) { }

        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }

        public override string JsonCode => "AUTHENTICATION_ERROR";
    }

    public partial class AuthorizationException : JSONException
    {
        public AuthorizationException(string message) : base(message) { }

        public AuthorizationException(string message, Exception innerException) : base(message, innerException) { }

        public override string JsonCode => "AUTHORIZATION_ERROR";
    }

    /// <summary>A missing or invalid argument of a REST service.</summary>
    public partial class ServiceArgumentException : JSONException
    {
        public ServiceArgumentException(string message) : base(message) { }

        public ServiceArgumentException(string message, Exception innerException) : base(message, innerException) { }

        public override string JsonCode => "INVALID_ARGUMENTS";
    }

    /// <summary>A catalog query failure; the inner exception is the catalog's own error.</summary>
    public partial class CatalogQLException : JSONException
    {
        public CatalogQLException(string message, Exception innerException) : base(message, innerException) { }

        public override string JsonCode => "CATALOGQL_ERROR";
    }
}
