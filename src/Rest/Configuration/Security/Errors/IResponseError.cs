using PrivaTo.Rest.Configuration.Security.Rules;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;

namespace PrivaTo.Rest.Configuration.Security.Errors
{
    /// <summary>
    /// Interface to write errors on server
    /// </summary>
    public interface IResponseError
    {
        /// <summary>
        /// Get the response depending on the rule
        /// </summary>
        /// <param name="actionContext">The action context to write erro response</param>
        /// <param name="httpContext">The http context to write error response</param>
        /// <param name="enviromentRule">The enviroment rule</param>
        /// <returns>The error response message</returns>
        HttpResponseMessage GetResponseError(HttpActionContext actionContext, HttpContext httpContext, IAttributeRestActionRule enviromentRule);
    }
}
