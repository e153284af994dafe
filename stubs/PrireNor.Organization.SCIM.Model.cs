// Stand-in for the missing product library PrireNor.Organization.SCIM.Model: SCIM 2.0 users, roles,
// PATCH requests, list responses and errors (RFC 7643 / 7644).
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Organization.SCIM.Schema;

namespace PrireNor.Organization.SCIM.Model
{
    public partial class Name
    {
        [JsonProperty("formatted", NullValueHandling = NullValueHandling.Ignore)]
        public string Formatted { get; set; }

        [JsonProperty("familyName", NullValueHandling = NullValueHandling.Ignore)]
        public string FamilyName { get; set; }

        [JsonProperty("givenName", NullValueHandling = NullValueHandling.Ignore)]
        public string GivenName { get; set; }
    }

    public partial class MultiValuedAttribute
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
        public string Display { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty("primary", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Primary { get; set; }
    }

    public partial class UserResource : Resource
    {
        public const string UserSchema = "urn:ietf:params:scim:schemas:core:2.0:User";

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public Name Name { get; set; }

        [JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }

        [JsonProperty("active", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Active { get; set; }

        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }

        [JsonProperty("emails", NullValueHandling = NullValueHandling.Ignore)]
        public List<MultiValuedAttribute> Emails { get; set; }

        [JsonProperty("roles", NullValueHandling = NullValueHandling.Ignore)]
        public List<MultiValuedAttribute> Roles { get; set; }

        protected override string[] NeverReturned => new[] { "password" };
    }

    public partial class RoleResource : Resource
    {
        public const string RoleSchema = "urn:ietf:params:scim:schemas:extension:prirenor:2.0:Role";

        [JsonProperty("display")]
        public string Display { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }

    public partial class PatchOperation
    {
        [JsonProperty("op")]
        public string Op { get; set; }

        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Value { get; set; }
    }

    public partial class PatchRequest
    {
        [JsonProperty("schemas")]
        public List<string> Schemas { get; set; } = new List<string>();

        [JsonProperty("Operations")]
        public List<PatchOperation> Operations { get; set; } = new List<PatchOperation>();
    }

    /// <summary>A SCIM error (RFC 7644 section 3.12).</summary>
    public partial class SCIMError
    {
        public SCIMError(HttpStatusCode status, string scimType, string detail)
        {
            HttpStatus = status;
            ScimType = scimType;
            Detail = detail;
        }

        public HttpStatusCode HttpStatus { get; set; }
        public string ScimType { get; set; }
        public string Detail { get; set; }

        public JObject ToJson()
        {
            var json = new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:Error"),
                ["status"] = ((int)HttpStatus).ToString(),
                ["detail"] = Detail
            };
            if (!string.IsNullOrEmpty(ScimType))
            {
                json["scimType"] = ScimType;
            }
            return json;
        }
    }

    public partial class UserResourceResponse
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public UserResource UserResource { get; set; }
        public SCIMError Error { get; set; }
        public bool HasError => Error != null;
    }

    /// <summary>A list response (RFC 7644 section 3.4.2).</summary>
    public partial class ListResourceResponse<T> where T : Resource
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public SCIMError Error { get; set; }
        public bool HasError => Error != null;
        public int TotalResults { get; set; }
        public int StartIndex { get; set; } = 1;
        public List<T> Resources { get; set; } = new List<T>();

        public JObject ToJson(bool full)
        {
            return new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:ListResponse"),
                ["totalResults"] = TotalResults,
                ["startIndex"] = StartIndex,
                ["itemsPerPage"] = Resources.Count,
                ["Resources"] = new JArray(Resources.Select(r => r.ToJson(full)))
            };
        }
    }

    public partial class ListUserResourceResponse : ListResourceResponse<UserResource>
    {
    }

    public partial class ListRoleResourceResponde : ListResourceResponse<RoleResource>
    {
    }

    public partial class ResourceSchemaRepresentationResponse
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string Schema { get; set; }
        public SCIMError Error { get; set; }
        public bool HasError => Error != null;
    }
}
