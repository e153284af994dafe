using System;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using Prirenor.Metadata.Workportal.Themes;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.Defs;
using PrireNor.Log;
using PrireNor.Web.Modules;
using PrivaTo.Rest.Handlers;
using System.Collections.Generic;
using PrireNor.Web.Services.Rest.ThemeHandler;
using PrireNor.Web.Services.Rest.ThemeHandler.Model;
using PrireNor.Web.Services.Rest.ThemeHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil;
using System.Net.Http.Formatting;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.OAuth2.CustomAttributes;

namespace PrivaTo.Rest.Controllers.Themes
{
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Theme")]
    public class ThemeRestController : ApiController
    {
        private IThemeHandlerFacade _businessFacade;

        /// <summary>
        /// Constructor
        /// </summary>
        public ThemeRestController(IThemeHandlerFacade businessFacade)
        {
            _businessFacade = businessFacade;
        }
        /// <summary>
        /// Upload a picture from the client
        /// </summary>
        /// <returns>FileResponse</returns>
        [HttpPost]
        [Route("GetFileData")]
        public FileResponse GetFileData()
        {
            return _businessFacade.GetFileData();
        }

        #region RESTful

        /// <summary>
        /// Gets the currently published theme.
        /// </summary>
        /// <returns>A JObject containing the currently published theme.</returns>
        [HttpGet]
        [Route("Current")]
        public JObject GetPublishedTheme()
        {
            Theme response = _businessFacade.GetPublishedTheme();

            // When nothing is published an empty JSON object is returned instead of null, so
            // clients always get an object body.
            if (response == null)
                return new JObject();

            return JObject.FromObject(response);
        }

        /// <summary>
        /// Gets all the themes.
        /// </summary>
        /// <returns>All the themes</returns>
        [HttpGet]
        [Route("")]
        public List<Theme> GetAllThemes()
        {
            return _businessFacade.GetAllThemes();
        }

        /// <summary>
        /// Create a theme
        /// </summary>
        /// <param name="formData">form data</param>
        /// <returns>Create theme status</returns>
        [HttpPost]
        [Route("")]
        public Tuple<string, string> CreateTheme([FromBody]System.Net.Http.Formatting.FormDataCollection formData)
        {

            // The theme travels as a JSON string inside the "json" form field, not as the request
            // body itself.
            string json = WebApiUtil.GetFormValue<string>(formData, "json");

            // Malformed JSON throws here, before anything reaches the facade.
            Theme theme = JsonConvert.DeserializeObject<Theme>(json);

            // Create shares SaveTheme with UpdateTheme; this action sets nothing on the theme
            // itself.
            _businessFacade.SaveTheme(theme);

            // The tuple is a fixed status pair returned only when the facade call did not throw;
            // failures surface as exceptions, never as a different tuple.
            return new Tuple<string, string>("saveTheme", "success");
        }

        /// <summary>
        /// Publish a theme
        /// </summary>
        /// <param name="formData">form data</param>
        /// <returns>Publish theme status</returns>
        [HttpPut]
        [Route("Publish/Theme")]
        public Tuple<string, string> PublishTheme([FromBody]System.Net.Http.Formatting.FormDataCollection formData)
        {

            // Publishing uses the same "json" form field encoding as create.
            string json = WebApiUtil.GetFormValue<string>(formData, "json");

            Theme theme = JsonConvert.DeserializeObject<Theme>(json);

            _businessFacade.PublishTheme(theme);

            return new Tuple<string, string>("PublishTheme", "success");
        }

        /// <summary>
        /// Updates a theme
        /// </summary>
        /// <param name="formData">form data</param>
        /// <returns>Update theme status</returns>
        [HttpPut]
        [Route("{guidTheme:length(0,50)}")]
        public Tuple<string, string> UpdateTheme(string guidTheme, [FromBody]System.Net.Http.Formatting.FormDataCollection formData)
        {

            // The route restricts guidTheme to at most 50 characters; the saved content comes from
            // the "json" form field.
            string json = WebApiUtil.GetFormValue<string>(formData, "json");

            Theme theme = JsonConvert.DeserializeObject<Theme>(json);

            _businessFacade.SaveTheme(theme);

            return new Tuple<string, string>("updateTheme", "success");
        }

        /// <summary>
        /// Deletes a theme.
        /// </summary>
        /// <param name="idTheme">the id of the theme that needs to be deleted.</param>
        /// <returns>Delete theme status</returns>
        [HttpDelete]
        [Route("{idTheme:Guid}")]
        public Tuple<string, string> DeleteTheme(Guid idTheme)
        {
            // Unlike the string route on update, this id must parse as a Guid or the route does
            // not match.
            _businessFacade.DeleteTheme(idTheme);

            return new Tuple<string, string>("deleteTheme", "success");
        }

        #endregion
    }
}
