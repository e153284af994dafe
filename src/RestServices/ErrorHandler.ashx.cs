/*
 * Reports the last error cached for a session as a bare HTTP status. The handler builds a key from
 * LastException plus the sessionNumber parameter and looks it up in the WKPL region of the global
 * cache. It then copies the entry's status code and description to the response. No body is
 * written, and any failure falls back to a fixed 500.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.SessionState;
using PrireNor.Defs;
using PrireNor.Cache;

namespace PrivaTo.RestServices
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class ErrorHandler : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            int statusCode;
            string statusDescription;
            try
            {
                // A missing sessionNumber makes ToString throw, and the catch turns that into a
                // 500.
                string sessionNumber = context.Request["sessionNumber"].ToString();
                // For sessionNumber 42 the key is LastException42. A cached entry of another type
                // also yields null here.
                BaseHandlerException errorInfo = CCacheManager.GlobalCache.GetData("WKPL", "LastException" + sessionNumber) as BaseHandlerException;

                if (errorInfo != null)
                {
                    statusCode = errorInfo.StatusCode;
                    statusDescription = errorInfo.StatusDescription;

                    context.Response.StatusCode = statusCode;
                    context.Response.StatusDescription = statusDescription;
                }
                else
                {
                    context.Response.StatusCode = 500;
                    context.Response.StatusDescription = "Could not display the error";
                }

            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
                context.Response.StatusDescription = "Could not display the error";
            }
        }

        public bool IsReusable
        {
            get { return false; }
        }
    }
}
