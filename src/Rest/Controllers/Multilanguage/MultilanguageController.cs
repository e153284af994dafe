/*
 * Serves translation resources under rest/Multilanguage: language lists, client resource bundles,
 * Excel export and import of interface labels and of parameter entity names, and a personalization
 * reset. Actions marked with AuthorizedPages resolve the caller's credential from the current HTTP
 * context and pass it, with the running method, to the authorization facade before touching the
 * resource facade; the other actions go straight to the facade. Results are wrapped as JSON, Excel
 * or HTML-labelled JSON content. The two upload actions read the target culture from the request
 * parameters rather than from the method signature.
 */
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Authentication.Service;
using PrireNor.Defs;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.AuthorizationHandler.Facade;
using PrireNor.Web.Services.Rest.MultilanguageHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.Interfaces.Multilanguage.Model;
using Prirenor.Metadata;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using PrireNor.Web.Services.Rest.MultilanguageHandler.Util;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web;
using System.Web.Http;
using Prirenor.UtilCommon.JSON;
using Prirenor.Web.RestServices.Framework.ValueObjects;

namespace PrivaTo.Rest.Controllers.Multilanguage
{
    /// <summary>
    /// REST API for Multilanguages resources
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Multilanguage")]
    public class MultilanguageController : ApiController
    {
        private readonly IMultilanguageHandlerFacade _resourceFacade;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthorizationHandlerFacade _authorizationFacade;
        /// <summary>
        /// Helper used only to turn JSON arrays into string or integer lists for the two Excel
        /// downloads.
        /// </summary>
        private readonly Utils _util;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultilanguageController" /> class.
        /// Fill the dependencies
        /// </summary>
        public MultilanguageController(IMultilanguageHandlerFacade resourceFacade, IAuthenticationService authenticationService, IAuthorizationHandlerFacade authorizationFacade)
        {
            _resourceFacade = resourceFacade;
            _authenticationService = authenticationService;
            _authorizationFacade = authorizationFacade;
            _util = new Utils();
        }

        /// <summary>
        /// Gets the languages.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.InterfaceTranslation, AuthorizationPages.ParameterTranslation)]
        [Route("Languages")]
        public JsonContent GetLanguages()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            // The running method carries the InterfaceTranslation and ParameterTranslation page
            // attributes, so passing it lets the check see which pages grant access; it runs
            // before any data is read.
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var result = _resourceFacade.GetLanguages();
            return new JsonContent(Serializer.Serialize("result", result, true));
        }

        /// <summary>
        /// Gets the enabled languages.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("EnabledLanguages")]
        public JsonContent GetEnabledLanguages()
        {
            var result = _resourceFacade.GetEnabledLanguages();
            return new JsonContent(Serializer.Serialize("result", result, true));
        }

        /// <summary>
        /// Saves the languages.
        /// </summary>
        /// <param name="formData">The form data.</param>
        /// <returns></returns>
        [HttpPost]
        [Route("Languages")]
        public JsonContent SaveLanguages([FromBody] FormDataCollection formData)
        {
            // Reads the languages form field as a raw string without parsing it here; the facade
            // does the saving and reports success as a boolean.
            string languages = WebApiUtil.GetFormValue<string>(formData, "languages", true, null);
            bool result = _resourceFacade.SaveLanguages(languages);
            return new JsonContent(Serializer.SerializeValue("result", result));
        }

        /// <summary>
        /// Gets the client resources.
        /// </summary>
        /// <param name="cultureName">Name of the culture.</param>
        /// <param name="category">The category.</param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("Client")]
        public JsonContent GetClientResources(string cultureName, string category = "client.workportal")
        {
            // A culture name containing characters that UtilServer flags gets an error object
            // instead of resources; the category is not screened. Without a category, the
            // client.workportal bundle is returned.
            if (UtilServer.ContainsXSSCharacters(cultureName))
                return new JsonContent(Serializer.SerializeValue("error", "Some fields have illegal characters"));

            // The facade result is sent as JSON with no contract resolver; the null is cast so the
            // compiler picks this constructor overload.
            return new JsonContent(_resourceFacade.GetClientResources(cultureName, category), (IContractResolver)null, "application/json");
        }

        /// <summary>
        /// Resets the personalization.
        /// </summary>
        [Route("ResetPersonalization")]
        [HttpDelete]
        public JsonContent ResetPersonalization()
        {
            // The reset takes no input from the request; only the facade's boolean outcome is sent
            // back under result.
            bool result = _resourceFacade.ResetPersonalization();
            return new JsonContent(Serializer.SerializeValue("result", result));
        }

        /// <summary>
        /// Gets the Prirenor objects.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.InterfaceTranslation, AuthorizationPages.ParameterTranslation)]
        [Route("PrirenorObjects")]
        public JsonContent GetPrirenorObjects()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            var result = _resourceFacade.GetPrirenorObjects(HttpContext.Current);
            return new JsonContent(Serializer.Serialize("result", result, true));
        }

        /// <summary>
        /// Gets the resources.
        /// </summary>
        /// <param name="cultureName">Name of the culture.</param>
        /// <param name="elements">The elements.</param>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.InterfaceTranslation)]
        [Route("LanguageExcel")]
        public ExcelContent GetResources(string cultureName = "en", string elements = "")
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            string returnName = "";
            if (string.IsNullOrEmpty(elements))
            {
                // With no elements given, the export covers three fixed categories and the file is
                // named interfaceLabels_{culture}.xlsx.
                elements = "{\"elements\":[\"client.workportal\",\"client.autotesting\",\"server.complete\"]}";
                returnName = "interfaceLabels";
            }

            // The elements text must be a JSON object holding an elements array, which is
            // converted to a list of category names.
            var categoryElements = _util.JsonToList(new JSONObject(elements).getJSONArray("elements"));
            if (string.IsNullOrEmpty(returnName))
            {
                // For a caller-supplied list, the file name comes from the text before the first
                // dot of the first category: ["server.complete","client.workportal"] with culture
                // fr gives server_fr.xlsx.
                returnName = categoryElements[0].Split('.')[0];
            }

            string filename = $"{returnName}_{cultureName}.xlsx";
            var result = _resourceFacade.DownloadXlsLanguage(cultureName, categoryElements);
            return new ExcelContent(((AbstractBinaryStream)result).Content, filename);
        }

        /// <summary>
        /// Uploads the resources.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.InterfaceTranslation)]
        [Route("Resource")]
        public HttpResponseMessage UploadExcel()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // The culture comes from Request.Params, so it can arrive in the query string or in
            // the posted form alongside the uploaded file.
            string cultureName = GetCultureName(HttpContext.Current);
            var returnValue = _resourceFacade.UploadExcelLanguage(HttpContext.Current, cultureName);

            // The upload result is returned through BuildIEBrowserResponse, so the JSON body is
            // labelled text/html.
            return BuildIEBrowserResponse(Serializer.SerializeObject(returnValue, true));
        }

        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [AuthorizedPages(AuthorizationPages.InterfaceTranslation, AuthorizationPages.ParameterTranslation)]
        [Route("Entities")]
        public JsonContent GetEntities()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            // Unlike the other actions, the credential is also handed to the facade along with the
            // entity lookup.
            var result = _resourceFacade.GetEntities(credential);
            return Serialize(result);
        }

        /// <summary>
        /// Builds {"entities":[{"id":…,"name":…}]} with one item per entity in list order; an empty
        /// list yields an empty array.
        /// </summary>
        private JsonContent Serialize(List<ParameterEntityLocalization> result)
        {
            JSONObject response = new JSONObject();
            JSONArray entities = new JSONArray();
            foreach (ParameterEntityLocalization entity in result)
            {
                JSONObject item = new JSONObject();
                item.put("id", (object)entity.IdEntity);
                item.put("name", entity.Name);
                entities.put(item);
            }
            response.put("entities", entities);
            return new JsonContent(response);
        }

        /// <summary>
        /// Gets the entities excel.
        /// </summary>
        /// <param name="cultureName">Name of the culture.</param>
        /// <param name="entities">The entities.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("EntitiesExcel")]
        public ExcelContent GetEntitiesExcel(string cultureName = "en", string entities = "")
        {
            var name = $"Entities_{cultureName}.xlsx";

            // An empty entities parameter exports with an empty id list. Otherwise the text must
            // be a JSON object with an integer entities array, so {"entities":[3,7]} gives [3, 7].
            var categoryElements = string.IsNullOrEmpty(entities) ? new List<int>() : _util.JsonToListInt(new JSONObject(entities).getJSONArray("entities"));
            var result = _resourceFacade.DownloadXlsEntities(cultureName, categoryElements);

            // Unlike GetResources, this passes the spreadsheet MIME type explicitly; the file is
            // named Entities_{culture}.xlsx.
            return new ExcelContent(((AbstractBinaryStream)result).Content, name, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }

        /// <summary>
        /// Uploads the entities excel.
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [AuthorizedPages(AuthorizationPages.InterfaceTranslation, AuthorizationPages.ParameterTranslation)]
        [Route("Entities")]
        public JsonContent UploadEntitiesExcel()
        {
            var credential = _authenticationService.GetCurrentCredential(HttpContext.Current);
            _authorizationFacade.ValidatePageAuthorization(credential, MethodBase.GetCurrentMethod());
            string cultureName = GetCultureName(HttpContext.Current);
            var result = _resourceFacade.UploadExcelEntities(HttpContext.Current, cultureName);
            // Same response shape as UploadExcel: the serialized result with a text/html content
            // type.
            return BuildIEBrowserResponse(Serializer.SerializeObject(result, true));
        }

        private static JsonContent BuildIEBrowserResponse(JSONObject serializedResponse)
        {
            // Labels the JSON body text/html instead of a JSON media type; both upload actions
            // answer this way.
            return new JsonContent(serializedResponse, "text/html");
        }

        private string GetCultureName(HttpContext context)
        {
            // Request.Params merges query string, form fields, cookies and server variables, so
            // the first source holding cultureName supplies it; a missing value gives null.
            return context.Request.Params["cultureName"];
        }
    }
}
