/*
 * Serves userfield data over HTTP by passing route values to the injected facade and shaping what
 * it returns. Dependency requests come back as a JSON array built by parsing each dependency's
 * stored definition text. Resource requests skip authentication and return raw bytes labelled with
 * an image media type taken from the type the facade reports.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using PrireNor.Authentication.CustomAttributes;
using PrireNor.OAuth2.CustomAttributes;
using PrireNor.Web.Services.Rest.UserfieldsHandler.Facade;
using PrivaTo.Rest.Controllers.ControllerUtil.Content;
using Prirenor.Diagnostics.Tracer.Provider.Tracer;
using Prirenor.Metadata;
using Prirenor.Services.WebApp.Interfaces.ManageException;
using Prirenor.UtilCommon;
using Newtonsoft.Json.Linq;
using UtilCommons = Prirenor.UtilCommon.UtilCommons;

namespace PrivaTo.Rest.Controllers.UserFields
{
    /// <summary>
    /// Class to handle UserField Services.
    /// </summary>
    [AllowUserAuthenticated]
    [AllowOAuth2]
    [RoutePrefix("rest/Userfields")]
    public class UserFieldController : ApiController
    {
        private readonly IUserfieldHandlerFacade _businessFacade;

        public UserFieldController(IUserfieldHandlerFacade businessFacade)
        {
            _businessFacade = businessFacade;
        }

        /// <summary>
        /// Get the dependencies of userfield
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{guidUserfield:Guid}/UserfieldDependency/{device}")]
        public JsonContent GetUserfieldDependency(Guid guidUserfield, string device)
        {
            // The {guidUserfield:Guid} route constraint keeps non-GUID segments from reaching this
            // action, while device is passed on exactly as received.
            var dependency = _businessFacade.GetUserfieldDependencies(guidUserfield, device);

            return Serialize(dependency);
        }

        private JsonContent Serialize(List<PrireNor.Web.Services.Rest.UserfieldsHandler.Model.ValueObject.UserfieldDependency> lstUserfieldDependencies)
        {
            var jArray = new JArray();
            foreach (var dependency in lstUserfieldDependencies)
            {
                // Each Definition must be the text of a single JSON object: JObject.Parse throws
                // on malformed text or on other JSON such as an array, failing the whole request.
                // An empty list yields an empty array.
                var jdata = Newtonsoft.Json.Linq.JObject.Parse(dependency.Definition);
                jArray.Add(jdata);
            }

            return new JsonContent(jArray);
        }

        /// <summary>
        /// Get the userfield dependency resource.
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("{guidUserfield:Guid}/resource/{device}/{resourcepath}")]
        public HttpResponseMessage GetUserfieldResource(Guid guidUserfield, string device, string resourcePath)
        {
            // A single route segment cannot carry slashes, so callers encode them as double
            // underscores; for example img__icons__a.png becomes img/icons/a.png before the
            // lookup.
            resourcePath = resourcePath.Replace("__", "/");

            UtilCommons.ImageType type;
            var result = _businessFacade.GetUserfieldResource(guidUserfield, device, resourcePath, out type);

            return ShapeImageStream(result, type);
        }

        private HttpResponseMessage ShapeImageStream(Prirenor.Web.RestServices.Framework.ValueObjects.ImageStream result, UtilCommons.ImageType type)
        {

            // Enum ToString yields the member name, so its spelling and casing go straight into
            // the Content-Type, e.g. a member named Png gives image/Png.
            string final_extension = string.Format("image/{0}", type.ToString());

            return new BinaryContent(result.Content, final_extension);
        }

    }
}
