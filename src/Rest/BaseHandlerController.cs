/*
 * Base for session-aware HTTP handlers that subclasses complete by implementing DoRequest.
 * ProcessRequest times each request and always stops and logs the chrono counters.
 * InternalProcessRequest first rethrows a stored startup error for most paths, stores the context
 * and calls DoRequest, then turns any exception into an error body: known exception types get
 * their own renderer, while any other is classified as an authentication, authorization or unknown
 * error, hidden in production, and may be rewritten as plain text for IE uploads. The unload step
 * runs after each request, failed or not, unless a renderer throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Linq.Expressions;
using System.Reflection;
using Prirenor.Web.RestServices.Framework.GenericRestHandler.Interfaces;


using Prirenor.Diagnostics.Collector;

using PrireNor.Authentication.ExceptionManagement;
using PrireNor.Defs;
using PrireNor.Defs.BAEnvironment;
using PrireNor.Resources;
using PrireNor.UI.WFBase;
using PrireNor.UI.WFBiz;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using Prirenor.DA;
using Prirenor.UtilCommon.JSON;

using Newtonsoft.Json;
using PrireNor.Web.Services.Rest.Base;
using PrireNor.OAuth2.CustomAttributes;
using Prirenor.Injection;
using System.Web.Http;
using PrireNor.Defs.Extensions;
namespace PrivaTo.Rest
{
    public abstract class BaseHandlerController : PrireNor.UI.WFBiz.CSite, IHttpHandler, IRequiresSessionState, IBaseHandlerController
    {
        /// <summary>
        /// Set by the context constructor and again by InternalProcessRequest before DoRequest
        /// runs; HandlerContext reads and writes this same field.
        /// </summary>
        protected HttpContext _context;

        protected readonly IBusinessEnvironmentService _businessEnvironmentService;

        /// <summary>
        /// Receives this instance as baseHandlerController; RestServicesHttpHandler casts it back
        /// to CSite to read the culture.
        /// </summary>
        public abstract void DoRequest(HttpContext context, IBaseHandlerController baseHandlerController);

        protected HttpContext HandlerContext { get { return _context; } set { _context = value; } }


		#region Constructors

        /// <summary>
        /// Both constructors resolve the environment service, which IsProductionEnvironment needs.
        /// </summary>
        protected BaseHandlerController() 
			: base()
		{
            m_bIgnoreReferer = true;
            _businessEnvironmentService = ServiceLocator.GlobalLazyComponentForLegacyCode<IBusinessEnvironmentService>.Service;
		}
        
		protected BaseHandlerController(HttpContext context)
            : base()
        {
            _context = context;
            m_bIgnoreReferer = true;
            _businessEnvironmentService = ServiceLocator.GlobalLazyComponentForLegacyCode<IBusinessEnvironmentService>.Service;
        }

		#endregion

		#region IHttpHandler Members

		/// <summary>
		/// Enables processing of HTTP Web requests by a custom HttpHandler that implements the 
		/// <see cref="T:System.Web.IHttpHandler"/>
		///  interface.
		/// </summary>
		/// <param name="context">
		/// An <see cref="T:System.Web.HttpContext"/>
		/// object that provides references to the intrinsic server objects
		/// (for example, Request, Response, Session, and Server) used to service HTTP requests.
		/// </param>
		public sealed override void ProcessRequest(HttpContext context)
		{
            // The timing scope spans the whole request, tagged with the raw URL, and is disposed
            // only after the finally block below has stopped and unregistered the chrono.
            using (new BATime("Request").Define("Url", context.Request.RawUrl))
			{
				try
				{
					InternalProcessRequest(context);
				}
				finally
				{
                    // Runs even when InternalProcessRequest lets an exception escape, so the BA
                    // chrono is stopped, its counters logged and then unregistered.
                    CChrono.Stop("BA");
				    this.LogChronoCounters();
					CChrono.Unregister();
				}
			}
		}

		private void InternalProcessRequest(HttpContext context)
		{
			try
			{
                // A startup failure kept in application state is rethrown for every path
                // VerifyActions does not exclude, and then goes through the catch blocks below; a
                // path containing Multilanguage skips the rethrow and is served normally.
                if (context.Application["Application_StartErrorException"] != null 
                    && VerifyActions(GetExcludedActions(), context))
                {
                    throw context.Application["Application_StartErrorException"] as Exception;
                }

			    // Stored before DoRequest so that HandlerContext refers to this request while the
			    // subclass handles it.
			    HandlerContext = context;
                DoRequest(context, this);
			}
            catch (CatalogQLException ex)
			{
                // Each known exception type has its own renderer; only the final catch classifies
                // the error and may hide its details.
                RenderCatalogQLException(ex);
			}
			catch (JSONException ex)
			{
				RenderException(ex);
			}
			catch (UIAuthenticationException ex)
			{
				RenderException(ex);
			}
			catch (PrireNor.Defs.Licensing.ExceptionManagement.CLicenseException ex)
			{
				RenderCodErrorException(ex);
			}
			catch (CResourceException ex)
			{
				RenderCodErrorException(ex);
			}
			catch (Exception ex)
			{
                // One level of inner message is appended when it differs: outer "Load failed" with
                // inner "Timeout" becomes "Load failed: Timeout", while equal messages are not
                // repeated.
                string message = ex.Message;
                //#156788 - Prirenor.rest.aspx returns error E1UNKNOWN
                if (ex.InnerException != null && !message.Equals(ex.InnerException.Message))
                {
                    message += ": " + ex.InnerException.Message;
                }

                bool isAuthenticationError = IsAuthenticationError(ex);
                bool isAuthorizationError = IsAuthorizationError(ex);

                // Both the message and the exception are replaced, so the original exception and
                // its inner exceptions never reach the renderers.
                if (IsProductionEnvironment())
                {
                    // Is on production, it's better to hide any sensitive information
                    message = "Internal server error. Please contact your administrator";
                    ex = new Exception("Error");
                }

                // Classification uses the original exception, taken before any production replacement.
                if (isAuthenticationError)
                {
                    // In production this carries the generic message, since message was replaced
                    // above.
                    RenderException(new AuthenticationException(message));
                }
                else if (isAuthorizationError)
                {
                    // Authorization errors always get this fixed message, in production or not.
                    message = "the user is not authorized";
                    RenderException(new AuthorizationException(message));
                }
                else
                {
                    RenderException(new UnknownException(message, ex));
                }
                // Runs after the JSON render for every generic exception, but only changes the
                // response when the request flags isIE and the action is uploadECMFile.
                CMISException(new UnknownException(message, ex), context);
			}

			//Performs cache Clean. Only clean on page end, i.e. has no Events
			this.OnUnload(EventArgs.Empty);
		}

        /// <summary>
        /// Determines whether [is authorization error] [the specified ex].
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns></returns>
        private bool IsAuthorizationError(Exception ex)
        {
            bool foundAuthorization = false;
            // Only an exception whose exact type is HttpResponseException with status 403 counts;
            // subclasses and wrapped inner exceptions do not.
            if (ex.GetType() == typeof(HttpResponseException) &&
                ((HttpResponseException)ex).Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                foundAuthorization = true;
            }
            return foundAuthorization;
        }

        /// <summary>
        /// This method validates the current environment, coming from the BE machine.key
        /// </summary>
        /// <returns></returns>
        public bool IsProductionEnvironment()
        {
            // Throws if the environment service was not resolved.
            var currentEnvironment = _businessEnvironmentService.GetCurrentEnvironment().EnvType;
            return currentEnvironment == EnvironmentType.production;
        }

		#endregion

		#region System.Web.UI.Page Members

		/// <summary>
		/// Performs all initialization tasks
		/// </summary>
        new public void OnInit()
		{
			// Hides the base OnInit behind a public parameterless form that raises it with empty
			// event args.
			base.OnInit(EventArgs.Empty);
		}

		#endregion

		#region Functionality

        private void RenderCatalogQLException(CatalogQLException ex)
        {
            // Unlike the JSONException renderer, this one writes without checking whether headers
            // were already sent.
            Context.Response.ContentType = "application/json";
            Context.Response.Expires = -1;
            Context.Response.AddHeader("Cache-Control", "no-cache");
            var jsonReply = new JSONObject();
            jsonReply.put("status", "error");
            jsonReply.put("code", ex.JsonCode);
            // Expects the exception to carry an inner exception: its assembly-qualified type name
            // and its Json.NET serialization are what the client receives.
            jsonReply.put("exceptionType", ex.InnerException.GetType().AssemblyQualifiedName);
            jsonReply.put("exception", JsonConvert.SerializeObject(ex.InnerException));
            Context.Response.Write(jsonReply);
        }

        /// <summary>
        /// Determines whether the specified ex is authentication error.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <returns>
        ///   <c>true</c> if [is authentication error] [the specified ex]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAuthenticationError(Exception ex)
        {
            bool foundAuthentication = false;
            if (ex.GetType() == typeof(UIAuthenticationException))
                foundAuthentication = true;
            else
            {
                // Checks the exception and then each inner exception down the chain by exact type,
                // so a wrapper whose inner exception wraps a UIAuthenticationException yields
                // true, while a subclass of UIAuthenticationException does not match.
                Exception aux = ex.InnerException;
                while (aux != null)
                {
                    if (aux.GetType() == typeof(UIAuthenticationException))
                    {
                        foundAuthentication = true;
                        break;
                    }
                    aux = aux.InnerException;
                }
            }
            return foundAuthentication;
        }

        private void CMISException(JSONException ex, HttpContext context)
        {
            bool isIe;

            // A missing or unparsable isIE value leaves isIe false, so the rewrite is skipped.
            bool.TryParse(context.Request.Params.Get("isIE"), out isIe);

            if (isIe && "uploadECMFile".Equals(context.Request.Params.Get("action")))
            {
                // Drops the buffered error body and headers written just before and resends the
                // error as text/plain, escaped the same way as in RenderException.
                Context.Response.ClearContent();
                Context.Response.ClearHeaders();
                Context.Response.ContentType = "text/plain";
                Context.Response.Expires = -1;
                Context.Response.AddHeader("Cache-Control", "no-cache");
                var jsonReply = new JSONObject();
                jsonReply.put("status", "error");
                jsonReply.put("code", ex.JsonCode);
                jsonReply.put("type", ex.GetType().Name);
                jsonReply.put("message", ex.Message);
                if (ex.InnerException != null) jsonReply.put("innerExceptions", UtilServer.ExtractException(ex.InnerException)); //#37040 - SonarQube
                string message = jsonReply.ToString().Replace("\r\n", "\\n");
                message = message.Replace("\n", "\\n");
                message = message.Replace("\t", "    ");
                Context.Response.Write(message);
            }
        }

        protected void RenderException(JSONException ex)
        {
            //Show exception in diagnose
            DiagnosticEvent.DiagnoseException(ex);

            // Once headers are sent, the content type and cache header can no longer be set, so
            // after the diagnostic step the method returns without writing a body.
            if (Context.Response.HeadersWritten()) 
            {
                return;                
            }

            Context.Response.ContentType = "application/json";
            Context.Response.Expires = -1;
            Context.Response.AddHeader("Cache-Control", "no-cache");
            var jsonReply = new JSONObject();
            jsonReply.put("status", "error");
            jsonReply.put("code", ex.JsonCode);
            jsonReply.put("type", ex.GetType().Name);
            jsonReply.put("message", ex.Message);
            if (ex.InnerException != null) jsonReply.put("innerExceptions", UtilServer.ExtractException(ex.InnerException)); //#37040 - SonarQube
            // CRLF is replaced before LF so a Windows line break becomes a single escaped newline:
            // the text a, CR, LF, b ends as a, backslash, n, b, whereas replacing LF first would
            // leave the CR behind. Tabs become four spaces, keeping the output on one line.
            string message = jsonReply.ToString().Replace("\r\n", "\\n");
            message = message.Replace("\n", "\\n");
            message = message.Replace("\t", "    ");

            Context.Response.Write(message);
        }        

        protected void RenderException(UIAuthenticationException ex)
        {
            Context.Response.ContentType = "application/json";
            Context.Response.Expires = -1;
            Context.Response.AddHeader("Cache-Control", "no-cache");
            var jsonReply = new JSONObject();
            jsonReply.put("status", "error");
            // Federated sign-in failures get FED_AUTHENTICATION_ERROR and all others
            // AUTHENTICATION_ERROR; this overload neither reports to diagnostics nor checks
            // whether headers were sent.
            jsonReply.put("code", ex.IsFederationAuthentication ? "FED_AUTHENTICATION_ERROR" : "AUTHENTICATION_ERROR");
            jsonReply.put("type", ex.GetType().Name);
            jsonReply.put("message", ex.Message);
            if (ex.InnerException != null) jsonReply.put("innerExceptions", UtilServer.ExtractException(ex.InnerException));
            string message = jsonReply.ToString().Replace("\r\n", "\\n");
            message = message.Replace("\n", "\\n");
            message = message.Replace("\t", "    ");
            Context.Response.Write(message);
        }

        protected void RenderCodErrorException(PrireNor.Defs.Licensing.ExceptionManagement.CLicenseException ex)
        {
            Context.Response.ContentType = "application/json";
            Context.Response.Expires = -1;
            Context.Response.AddHeader("Cache-Control", "no-cache");
            var jsonReply = new JSONObject();
            jsonReply.put("status", "error");
            // The code is always licenseError, and the specific license error travels in the type
            // field as codError.
            jsonReply.put("code", "licenseError");
            jsonReply.put("type", ex.codError);
            jsonReply.put("message", ex.Message);
            if (ex.InnerException != null) jsonReply.put("innerExceptions", UtilServer.ExtractException(ex.InnerException));  
            string message = jsonReply.ToString().Replace("\r\n", "\\n");
            message = message.Replace("\n", "\\n");
            message = message.Replace("\t", "    ");

            Context.Response.Write(message);
        }

        protected void RenderCodErrorException(CResourceException ex)
        {
            // This overload answers as text/html with a result flag of false instead of a status
            // field, and the message and detail are JSON-encoded by their own helpers.
            Context.Response.ContentType = "text/html";
            Context.Response.Expires = -1;
            Context.Response.AddHeader("Cache-Control", "no-cache");
            var jsonReply = new JSONObject();
            jsonReply.put("result", false);
            jsonReply.put("code", ex.codError);
            jsonReply.put("message", ex.GetMessageEncodedJson());
            // If ExtractException returns null, the null-conditional call leaves detail null
            // instead of throwing.
            if (ex.InnerException != null) jsonReply.put("detail", UtilServer.ExtractException(ex.InnerException)?.EncodeJson());
            string message = jsonReply.ToString().Replace("\r\n", "\\n");
            message = message.Replace("\n", "\\n");
            message = message.Replace("\t", "    ");

            Context.Response.Write(message);
        }


        private List<string> GetExcludedActions()
        {
            return new List<string>(new [] { "Authentication/PrirenorConfig", "Multilanguage" });
        }
        
        /// <summary>
        /// Returns true when the path contains none of the actions, which lets the startup error be
        /// rethrown; a path with Authentication/PrirenorConfig in it returns false.
        /// </summary>
        private bool VerifyActions(List<string> actions, HttpContext context)
        {
            string absoluteUrl = context.Request.Path;
            foreach (string action in actions)
            {
                // Contains compares ordinally and with case, so a lower-case multilanguage segment
                // does not match.
                if (absoluteUrl.Contains(action))
                {
                    return false;
                }
            }
            return true;
        }

        private static void HasOAuth2Attribute(Type clazz)
        {
            if(Attribute.GetCustomAttribute(clazz, typeof(AllowOAuth2Attribute)) as AllowOAuth2Attribute == null)
            {
                var methods = clazz.GetMethods();
                foreach (var metodo in methods)
                {
                    var atributo = Attribute.GetCustomAttribute(metodo, typeof (AllowOAuth2Attribute));
                    var oauth = atributo as AllowOAuth2Attribute;
                }
            }
        }
        #endregion
    }
}
