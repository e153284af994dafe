/*
 * Builds absolute image URLs for the OData image endpoint and decodes their code parameter. Entity
 * field images and user pictures are each described by a small JSON object, which is UTF-8
 * encoded, Base64 encoded and then URL-encoded into the query string. An empty string is returned
 * when there is nothing to show. DecodeDataFromBase64 reverses the Base64 and UTF-8 steps to give
 * back the JSON text.
 */
using Prirenor.Injection.Attributes;
using PrireNor.EntityManager;
using PrireNor.EntityManager.Entities;
using PrireNor.EntityManager.Persistence;
using PrireNor.PAL;
using PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject;
using PrivaTo.Rest.oData.QueryHandler.Profiles.Composites;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Web;

namespace PrivaTo.Rest.oData.Utils
{
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Scoped)]
    public class ImageServices : IImageServices

    {
        /// <summary>
        /// Returns the image url that carries the base64 encoded reference to the value in the specified xpath
        /// </summary>
        public string EncodeDataToBase64(Guid entityId, int surrogateKey, string xpath)
        {
            // A missing entity, a failed lookup, a null value or an upload with no data all yield
            // an empty URL instead of a link to nothing.
            if (!XPathContainsImage(entityId, surrogateKey, xpath))
            {
                return string.Empty;
            }

            // The JSON carries only the entity id, row key and xpath; the image endpoint is
            // expected to resolve the picture from these.
            var json = new JObject
                {
                    { "entity", JToken.FromObject(entityId) },
                    { "key", JToken.FromObject(surrogateKey) },
                    { "xpath", JToken.FromObject(xpath) }
                };

            return GenerateUrlForImage(json);
        }

        /// <summary>
        /// Returns the image url that carries the base64 encoded reference to the user picture
        /// </summary>
        /// <param name="user"> user object </param>
        public string EncodeUserPictureToBase64(UserVO user)
        {
            // No picture gives an empty URL; otherwise only the user id goes into the code.
            if (string.IsNullOrEmpty(user.UserPicture))
            {
                return string.Empty;
            }

            var json = new JObject
                {
                    { "idUser", JToken.FromObject(user.IdUser) },
                };

            return GenerateUrlForImage(json);
        }

        public string DecodeDataFromBase64(string base64)
        {
            // Null is treated as empty, which decodes to an empty string; text that is not valid
            // Base64 makes Convert.FromBase64String throw FormatException.
            if (base64 == null) base64 = string.Empty;
            byte[] dataBytes = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(dataBytes);
        }

        private bool XPathContainsImage(Guid entityId, int surrogateKey, string xpath)
        {
            try
            {
                var entity = CEntityManager.GetEntity(entityId);
                PersistenceManager persistenceManager = new PersistenceManagerEM();
                // The entity type is looked up by name under the PrireNor.EntityManager.Entities
                // namespace. Any failure along the way counts as no image.
                var entityObject = (IXPathable)persistenceManager.find("PrireNor.EntityManager.Entities." + entity.Name, surrogateKey);
                var value = entityObject.getXPath(xpath);
                if (value == null)
                {
                    return false;
                }

                // An upload record counts as an image only when it holds data; any other non-null
                // value counts as an image.
                if ((value as FileUploadRecord) != null && (value as FileUploadRecord).getData() == null)
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string GenerateUrlForImage(JObject json)
        {
            var path = json.ToString();
            // The code is the UTF-8 bytes of the indented JSON text in Base64, then URL-encoded
            // because Base64 can contain +, / and =.
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(path));
            var request = HttpContext.Current.Request;
            // Only port 80 is left out of the URL, so 8080 gives host:8080, and any other port,
            // 443 included, is written explicitly.
            var port = (request.Url.Port != 80) ? string.Format(":{0}", request.Url.Port) : string.Empty;
            return string.Format("{0}://{1}{2}{3}/odata/image?code={4}", request.Url.Scheme, request.Url.Host, port, request.ApplicationPath, HttpUtility.UrlEncode(token));
        }
    }
}
