using System;
using System.Linq;
using System.Text;
using System.Web;
using Prirenor.Injection.Attributes;
using PrireNor.EntityManager;
using PrireNor.EntityManager.Entities;
using PrireNor.EntityManager.Persistence;
using PrireNor.PAL;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData.Utils
{
	[DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
	public class FileUploadRecordServices : IFileUploadRecordServices
	{

		/// <summary>
		/// Get The image Url from an entity
		/// </summary>
		public string GetFileURL(Guid entityId, int surrogateKey, string xpath, long? fileId = null)
		{
			// No link is built when the record cannot be loaded, the path resolves to null, or an
			// upload record holds no data; callers get null.
			if (!XPathContainsImage(entityId, surrogateKey, xpath))
			{
				return null;
			}

			var json = new JObject();
			json.Add("entity", JToken.FromObject(entityId));
			json.Add("key", JToken.FromObject(surrogateKey));
			json.Add("xpath", JToken.FromObject(xpath));

			// With a file id the payload gains a "field" member and points at the file endpoint;
			// without it, the image endpoint.
			if (fileId.HasValue)
			{
				json.Add("field", JToken.FromObject(fileId));
				return GenerateUrlForFile(json);
			}
			else
			{
				return GenerateUrlForImage(json);
			}
		}

		/// <summary>
		/// Encode a user picture to base 64 for being added to the user's V.O.
		/// </summary>
		public string EncodeUserPictureToBase64(PrireNor.Web.Services.Rest.UserHandler.Model.ValueObject.UserVO user)
		{
			// A user with no picture gets an empty string rather than null, and no link is built.
			if (string.IsNullOrEmpty(user.UserPicture))
			{
				return string.Empty;
			}

			var json = new JObject();
			json.Add("idUser", JToken.FromObject(user.IdUser));
			return GenerateUrlForImage(json);
		}


		public string DecodeDataFromBase64(string base64)
		{
			// Null is treated as empty, so the result is an empty string; malformed Base64 still
			// throws FormatException.
			if (base64 == null)
				base64 = string.Empty;

			byte[] data = System.Convert.FromBase64String(base64);
			return Encoding.UTF8.GetString(data);
		}


		private bool XPathContainsImage(Guid entityId, int surrogateKey, string xpath)
		{
			// Any failure while loading the entity or resolving the path counts as "no image"
			// rather than an error.
			try
			{
				var entity = CEntityManager.GetEntity(entityId);
				var persistance = new PersistenceManagerEM();
				IXPathable instanceEntity = (IXPathable)persistance.find(
												"PrireNor.EntityManager.Entities." + entity.Name,
												surrogateKey, null);
				var value = instanceEntity.getXPath(xpath);

				//If value is null then the entity does not contains the attribute
				if (value == null)
					return false;

				var imaga = value as FileUploadRecord;
				//check if the attribute for that entity does not contains an image
				if (imaga != null && imaga.getData() == null)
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

		/// <summary>
		///  Here we generate an Url for this format.
		/// <remarks>Ex: http://localhost/WorkPortal/odata/image?code=233453</remarks>
		/// </summary> 
		private string GenerateUrlForImage(JObject json)
		{
			var entityCode = EncodeEntityParameters(json);
			var request = HttpContext.Current.Request;
			// Only port 80 is left out, so an HTTPS request on 443 still gets ":443" in the link.
			var port = request.Url.Port != 80 ? string.Format(":{0}", request.Url.Port) : string.Empty;
			return request.Url.Scheme + "://" + request.Url.Host + port
				   + request.ApplicationPath + "/odata/image?code=" + HttpUtility.UrlEncode(entityCode);
		}

		/// <summary>
		///  Here we generate an Url for this format.
		/// <remarks>Ex: http://localhost/WorkPortal/odata/file?code=233453</remarks>
		/// </summary> 
		private string GenerateUrlForFile(JObject json)
		{
			var entityCode = EncodeEntityParameters(json);
			var request = HttpContext.Current.Request;
			var port = request.Url.Port != 80 ? string.Format(":{0}", request.Url.Port) : string.Empty;
			return request.Url.Scheme + "://" + request.Url.Host + port
				   + request.ApplicationPath + "/odata/file?code=" + HttpUtility.UrlEncode(entityCode);
		}

		/// <summary>
		/// Encoding to base 64
		/// </summary>
		private string EncodeEntityParameters(JObject json)
		{
			// The code is the indented JSON text, UTF-8 encoded, then Base64; it is readable, not
			// protected.
			string entityCode = json.ToString();
			var plainTextBytes = Encoding.UTF8.GetBytes(entityCode);
			return System.Convert.ToBase64String(plainTextBytes);
		}
	}
}
