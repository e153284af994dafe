/*
 * Exposes vocabulary data over HTTP for the current caller. Each action reads the request's
 * credential from the authentication service and passes it, with identifiers parsed from the
 * route, to the vocabulary facade. The read actions write the result as camel-cased JSON text. The
 * update action instead reads a JSON body by hand and maps the facade's boolean result to 200 or
 * 401. Two private helpers check a page permission through service-locator components and build an
 * unauthorized payload.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Interfaces.Rest;
using PrireNor.Web.Interfaces.Vocabulary;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.Diagnostics.Tracer.Provider.Tracer;
using Prirenor.Injection;
using Prirenor.Metadata;
using Prirenor.Metadata.Authorization;
using Prirenor.Services.WebApp.Interfaces.ManageException;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO;
using System.Web;
using System.Web.Http;
using System;
using PrireNor.Authorization.Services;
using PrireNor.Defs.Authorization;
using Newtonsoft.Json.Linq;
using System.Net;
using Prirenor.Injection.Attributes;
using PrireNor.Web.Interfaces.Vocabulary.Model;
using System.Collections.Generic;
using System.Net.Http;

namespace PrivaTo.Rest.Controllers.Vocabulary
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("api/vocabularies")]
    public class VocabularyRestController : ApiController
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly IVocabularyFacade _vocabularyService;

        public VocabularyRestController(IAuthenticationService authenticationService, IVocabularyFacade vocabularyService)
        {
            _authenticationService = authenticationService;
            _vocabularyService = vocabularyService;
        }

        /// <summary>
        /// Get all applications tree node 
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("applications")]
        public JsonContent GetApplications()
        {
            
            // The credential is taken from the live HttpContext, so these actions depend on
            // running under ASP.NET with a current request.
            var credential = _authenticationService.GetCurrentCredential(System.Web.HttpContext.Current);
            VocabularyApplicationsVO LApplications = _vocabularyService.GetAllApplicationsNode(credential);
            
            // Camel-case resolution renames properties on output, e.g. a property Name is written
            // as name.
            var settings = new JsonSerializerSettings()
            {
               ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return new JsonContent(JsonConvert.SerializeObject(LApplications, settings));
        }

        /// <summary>
        /// Returns  all the processes for the specified application.   Only for Subscript 
        /// </summary>
        /// <param name="application">Application identifier </param>
        [HttpGet]
        [Route("applications/{application:length(1,50)}/processes")]
        public JsonContent GetProcessesByApplications([FromUri] string application)
        {

            var credential = _authenticationService.GetCurrentCredential(System.Web.HttpContext.Current);
            // The route allows 1 to 50 characters, but Guid.Parse still needs GUID text; anything
            // else throws a FormatException that is not caught here and so surfaces as a server
            // error.
            List<VocabularyProcessesVO> Lprocesses =  _vocabularyService.GetProcessesByApplications(Guid.Parse(application), credential);

            var settings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return new JsonContent(JsonConvert.SerializeObject(Lprocesses, settings));
        }


        /// <summary>
        /// Returns all the Vocabularies for entity, email definition, xpath and others .
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{idVocabulary:length(0,50)}/definitions")]
        public JsonContent GetDefinitionsByVocabulary([FromUri] string idVocabulary)
        {
            var settings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var credential = _authenticationService.GetCurrentCredential(System.Web.HttpContext.Current);
            // idVocabulary must likewise be GUID text for Guid.Parse, despite the looser route
            // length constraint.
            var vocabularyDefinition = _vocabularyService.GetDefinitionsByVocabulary(Guid.Parse(idVocabulary), credential);

            return new JsonContent(JsonConvert.SerializeObject(vocabularyDefinition, settings));

        }

        /// <summary>
        /// Updates vocaulary definition by identifier
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Route("{idVocabulary:length(0,50)}/definitions/{idDefinition:length(0,50)}")]
        public IHttpActionResult UpdateDefinition([FromUri] string idVocabulary, [FromUri] string idDefinition)
        {

            #region Read request parameters send in the body

            var requestBody = string.Empty;

            // The body is read straight from the ASP.NET request stream as UTF-8 rather than
            // through model binding.
            using (Stream stream = System.Web.HttpContext.Current.Request.InputStream)
            {
                using (var streamReader = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    requestBody = streamReader.ReadToEnd();
                }
            }

            // The body must be a JSON object such as one with a value string; other JSON throws,
            // and a missing value key leaves vocabularyValue null, which is passed on as is.
            var dataParams = JObject.Parse(requestBody);
            
            var vocabularyValue = (string)dataParams["value"];

            #endregion

            try
            {
                var credential = _authenticationService.GetCurrentCredential(System.Web.HttpContext.Current);
                // Both identifiers are parsed before the facade call, so malformed GUID text
                // throws before any update happens; a false result is reported as 401
                // Unauthorized.
                bool isModified = _vocabularyService.UpdateDefinitionAction(Guid.Parse(idVocabulary), Guid.Parse(idDefinition), vocabularyValue, credential);
                if (isModified)
                    return Ok();

                return Unauthorized();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Resolves the GUID of the given page, asks the authorization manager for Query permission
        /// on it using the loaded credential, and returns true only for the Allowed status.
        /// </summary>
        private bool IsPermissionGranted(AuthorizationPages authPages, AuthorizationObjectType authType)
        {
            var credential = _authenticationService.LoadCredential();
            var pageManager = ServiceLocator.GlobalLazyComponentForLegacyCode<IAuthorizationPagesService>.Service;
            var authManager = ServiceLocator.GlobalLazyComponentForLegacyCode<IWebAppAuthorizationManager>.Service;

            //Check authorization
            var authorizationPage = pageManager.GetGuidPageBy(authPages);
            var hasAuthorizations = authManager.IsPermissionGranted(authType, authorizationPage, AuthorizationPermissionType.Query, credential);

            return AuthorizationJsonPermissionStatus.Allowed == hasAuthorizations;
        }


        /// <summary>
        /// Builds a payload with code, status and message keys; status holds the enum name
        /// Unauthorized, and message falls back to the built-in English text when the catalog lacks
        /// the resource key.
        /// </summary>
        private object NotAuthorizedResponse()
        {
            var responseManager = ServiceLocator.GlobalLazyComponentForLegacyCode<PrireNor.Defs.AppDomains.Interfaces.IResourceCatalog>.Service;

            return new Dictionary<string, string>() {
                                            { "code", "unauthorized_client" },
                                            { "status", HttpStatusCode.Unauthorized.ToString() },
                                            { "message", responseManager.GetResourceOrDefault("UserAuthorization_Invalid_Action","User is not authorized to perform this action") }
        };
        }

    }
}
