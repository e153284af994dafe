// Stand-in for the missing product library PrireNor.Organization.SCIM.Schema: the base of SCIM 2.0
// resources (RFC 7643 section 3) and their "meta" attribute.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrireNor.Organization.SCIM.Schema
{
    public partial class Metadata
    {
        [JsonProperty("resourceType", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceType { get; set; }

        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Created { get; set; }

        [JsonProperty("lastModified", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastModified { get; set; }

        [JsonProperty("location", NullValueHandling = NullValueHandling.Ignore)]
        public string Location { get; set; }
    }

    /// <summary>A SCIM resource.</summary>
    public partial class Resource
    {
        [JsonProperty("schemas")]
        public List<string> Schemas { get; set; } = new List<string>();

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("externalId", NullValueHandling = NullValueHandling.Ignore)]
        public string ExternalId { get; set; }

        [JsonProperty("meta", NullValueHandling = NullValueHandling.Ignore)]
        public Metadata Metadata { get; set; }

        /// <summary>The attributes a request asked for (the "attributes" parameter); empty for all.</summary>
        [JsonIgnore]
        public List<string> RequestedAttributes { get; set; } = new List<string>();

        /// <summary>Attributes never returned (RFC 7643 "returned": "never").</summary>
        protected virtual string[] NeverReturned => new string[0];

        /// <summary>The resource as JSON: every attribute when full, otherwise schemas, id, meta and the requested attributes.</summary>
        public virtual JObject ToJson(bool full)
        {
            var json = JObject.FromObject(this, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            foreach (var name in NeverReturned)
            {
                json.Remove(name);
            }
            if (full || RequestedAttributes.Count == 0)
            {
                return json;
            }
            var keep = new HashSet<string>(new[] { "schemas", "id", "meta" }.Concat(RequestedAttributes.Select(a => a.Split('.')[0])), StringComparer.OrdinalIgnoreCase);
            foreach (var property in json.Properties().ToList())
            {
                if (!keep.Contains(property.Name))
                {
                    property.Remove();
                }
            }
            return json;
        }
    }
}
