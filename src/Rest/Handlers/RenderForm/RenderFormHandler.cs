using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using PrireNor.Web.Services.Rest.RenderFormHandler.Facade;
using PrireNor.Web.Services.Rest.RenderFormHandler.Model.ValueObject;
using PrireNor.Web.Services.Rest.Security;
using Prirenor.BusinessEntities.Forms;
using Prirenor.Injection;
using Prirenor.UtilCommon.JSON;
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace PrivaTo.Rest.Handlers.RenderForm
{
	/// <summary>
	///     The <see cref="RenderFormHandler"/> It's used to resolve and manage all requests about
	///     the piece of web rendering forms for offline.
	/// </summary>
	[AllowUserAuthenticated]
    [AllowOAuth2]
    public class RenderFormHandler : IHttpHandler, IRequiresSessionState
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
			
			// The security check runs before any action parsing, so unauthorized callers never
			// reach the handlers or the error renderer.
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

        private void HandleRequest(HttpContext context)
        {
            // Called outside the try below, so "Action not found" escapes this handler instead of
            // being rendered as JSON.
            RenderFormActions action = GetAction(context);
            // Stays null for an enum value with no case, and then invoking it throws a
            // NullReferenceException that the catch renders.
            Action<HttpContext> handler = null;
            string httpMethod = string.Empty;

            switch (action)
            {
                case RenderFormActions.OfflineForms:
                    httpMethod = "Get";
                    handler = OfflineForms;
                    break;
                case RenderFormActions.FormsOffline:
                    httpMethod = "Get";
                    handler = FormsOffline;
                    break;
            }

            // Any failure inside the chosen handler is turned into a JSON error reply by
            // HandleExceptions.
            try
            {
                // Validate request http method
                var result = context.Request.HttpMethod.ToLower().Equals(httpMethod.ToLower());
                if (!result)
                {
                    throw new Exception("Method not allowed");
                }

                // Invoke handler
                handler(context);
            }
            catch (Exception ex)
            {
                HandleExceptions.RenderException(context, ex);
            }
        }

        /// <summary>
        /// Method that gets offline form.
        /// </summary>
        /// <param name="context">The context.</param>
        private void OfflineForms(HttpContext context)
        {
            // Gets the changeset id on request params.
            var id = GetChangesetId(context);

            // Called to serice to get the offline form.
            ChangeSetVO result = ServiceLocator.GlobalLazyComponentForLegacyCode<IRenderFormHandlerFacade>.Service.OfflineForms(HttpContext.Current, id);

            // Serializes the result.
            JSONObject serialized = Serialize(result);

            // Writes json response.
            WriteJsonResponse(context, serialized);
        }

        /// <summary>
        /// Method that gets the status offile form.
        /// </summary>
        /// <param name="context">The context.</param>
        private void FormsOffline(HttpContext context)
        {
            // Update failures are swallowed and reported only as "success": false, never as an
            // error reply.
            bool result;

            // If asked to do a reload is called to service to update information
            try
            {
                ServiceLocator.GlobalLazyComponentForLegacyCode<IRenderFormHandlerFacade>.Service.UpdateFormsOffline(context);
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            // Serializes the result.
            JSONObject serialized = Serialize("success", result);

            // Writes json response.
            WriteJsonResponse(context, serialized);
        }
		#endregion

		#region Private methods

		/// <summary>
		/// Serializes the specified result.
		/// </summary>
		/// <param name="result">The result to serialize to json.</param>
		/// <returns>Return the serialized result.</returns>
		private JSONObject Serialize(ChangeSetVO result)
		{
			// Creates value to JSONObject
			var response = new JSONObject();
			// Built for every change set type but attached only when the type matches a case
			// below.
			var jsonResult = new JSONObject();
			
			// Merge
			response.put("changeSet", result.ChangeSet);

			// An unknown type leaves only "changeSet" in the reply, with no "changeSetType" or
			// "result".
			switch (result.ChangeSetType)
			{
				// Forms
				case ChangeSetType.Forms:
					// The enum goes out as its integer value, so renumbering the enum changes what
					// clients receive.
					response.put("changeSetType", Convert.ToInt32(result.ChangeSetType));
					jsonResult.put("wfClass", result.IdWFClass);
					jsonResult.put("workFlow", result.IdWorkFlow);
					jsonResult.put("data", new JSONObject(result.OfflineForm));
					response.put("result", jsonResult);
					break;

				// Rules
				case ChangeSetType.Rules:
					response.put("changeSetType", Convert.ToInt32(result.ChangeSetType));
					jsonResult.put("wfClass", result.IdWFClass);
					jsonResult.put("workFlow", result.IdWorkFlow);
					jsonResult.put("name", result.Process);
					jsonResult.put("path", result.ProcessPath);
					response.put("result", jsonResult);
					break;

				// Queries
				case ChangeSetType.Queries:
					response.put("changeSetType", Convert.ToInt32(result.ChangeSetType));
					jsonResult.put("wfClass", result.IdWFClass);
					jsonResult.put("workFlow", result.IdWorkFlow);
					jsonResult.put("name", result.Process);
					jsonResult.put("path", result.ProcessPath);
					response.put("result", jsonResult);
					break;
			}

			return response;
		}

		/// <summary>
		/// Serializes the specified label and value.
		/// </summary>
		/// <param name="label">The label response.</param>
		/// <param name="value">The value response.</param>
		/// <returns>
		/// Return the serialized response.
		/// </returns>
		private JSONObject Serialize(string label, object value)
		{
			var response = new JSONObject();
			response.put(label, value);
			return response;
		}

		/// <summary>
		/// Writes json response.
		/// </summary>
		/// <param name="context">The context to write response.</param>
		/// <param name="serialized">The serialized result to write.</param>
		private void WriteJsonResponse(HttpContext context, JSONObject serialized)
		{
			// Content type is set after the write; this holds only while the response is buffered
			// and headers are unsent.
			context.Response.Write(serialized.ToString());
			context.Response.ContentType = "application/json";
		}
		#endregion

		#region Utils

		private RenderFormActions GetAction(HttpContext context)
        {
            try
            {
                var action = GetAction(context.Request.Path);
                // Matching ignores case, so "offlineforms" in the path resolves the same as
                // "OfflineForms".
                return (RenderFormActions)Enum.Parse(typeof(RenderFormActions), action, true);
            }
            catch (Exception)
            {
                throw new Exception("Action not found");
            }
        }

		/// <summary>
		/// Gets the action.
		/// </summary>
		/// <param name="filePath">The file path</param>
		/// <returns>Returns the action determined on url</returns>
		private string GetAction(string filePath)
		{
			// Get file name from url
			var parts = filePath.Trim('/').Split('/');
			// The last path segment is the action: "/Rest/RenderForm/OfflineForms/" gives
			// "OfflineForms".
			var fileName = parts.Last();

			return fileName;
		}

        private int GetChangesetId(HttpContext context)
        {
            var id = context.Request["idChangeSet"];
            
            // A missing parameter throws; an empty or non-numeric one instead fails in
            // Convert.ToInt32 with a FormatException.
            if (id == null)
            {
                throw new ServiceArgumentException("The parameter value idChangeSet is required. Invalid Arguments.");
            }

            // Convert.ToInt32 rejects values out of Int32 range with an OverflowException, which
            // the caller renders as an error.
            return Convert.ToInt32(id);
        }

        #endregion
    }
}
