/*
 * HTTP handler that checks the caller's session and, only in a development environment, upgrades
 * the request to a WebSocket whose session is run by a new ServerWebSocket. A failed session check
 * writes a 401 JSON error and stops. A valid session on a non-WebSocket or non-development request
 * returns without writing anything. The environment service is resolved once in a static field and
 * shared by all handler instances.
 */
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.WebSockets;
using Prirenor.Injection;
using PrireNor.Defs.BAEnvironment;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Defs;
using PrireNor.Rules.DynamicTracer;
using Prirenor.UtilCommon.JSON;

namespace PrivaTo.RestServices
{
    /// <summary>
    /// Summary description for DynamicRulesTracer
    /// </summary>
    [Authorize]
    [AllowOAuth2]
    public class DynamicRulesTracer : IHttpHandler {

        /// <summary>
        /// Resolved during type initialization and then reused by every request, so the lookup is
        /// not repeated per call.
        /// </summary>
        private static readonly IBusinessEnvironmentService BusinessEnvironmentService = ServiceLocator.GlobalLazyComponentForLegacyCode<IBusinessEnvironmentService>.Service;

        /// <summary>
        /// Proceses the requests over the ashx page
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context){

            bool success = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthenticationService>
                                         .Service
                                         .ValidateSession(context);

            // The environment is read before the session result is checked, so this lookup also
            // runs for unauthenticated requests.
            bool isDev = BusinessEnvironmentService.GetCurrentEnvironment().EnvType == EnvironmentType.Dev;

            if (!success)
            {
                this.RenderAuthenticationError(context);
                return;
            }

            // Both conditions must hold; otherwise the request ends with an empty response.
            if (context.IsWebSocketRequest() && isDev)
                AcceptWebSocketRequest(context);
        }

        /// Accepts the WebSocket apart from ProcessRequest, which must also compile on hosts without WebSockets (Mono)
        private void AcceptWebSocketRequest(HttpContext context)
        {
            // The callback runs after the WebSocket handshake, and the connection stays open until
            // the task returned by ProcessWebsocketSession completes.
            context.AcceptWebSocketRequest(
                    webSocketContext =>
                        this.ProcessWebsocketSession(webSocketContext));
        }

        public bool IsReusable
        {
            get {
                // Returning false means ASP.NET does not reuse a handler instance for later
                // requests.
                return false;
            }
        }


        /// Process the websocketSession
        private Task ProcessWebsocketSession(AspNetWebSocketContext context)
        {
            // Each session gets its own ServerWebSocket, so sessions share no state through this
            // handler.
            return new ServerWebSocket().ProcessWebSocketRequestAsync(context);
        }

        /// <summary>
        /// Render the json error response when
        /// the authenticaton failed.
        /// </summary>
        /// <param name="Context">The http context.</param>
        public void RenderAuthenticationError(HttpContext Context)
        {
            // Clearing first discards any buffered output, so the body holds only the JSON error
            // with status, code and message fields.
            Context.Response.Clear();
            Context.Response.ContentType = "application/json";

            var _out = new JSONObject();
            _out.put("status", "error");
            _out.put("code", "AUTH_ERROR");
            _out.put("message", "the user is not authenticated");
            
            Context.Response.Write(_out.ToString());
            Context.Response.StatusCode = 401;
        }
        
    }
}
