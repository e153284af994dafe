// Stand-in for the missing product library PrireNor.Organization.SCIM.Attributes: the attribute
// definitions of the SCIM schemas this server offers (RFC 7643 section 7).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace PrireNor.Organization.SCIM.Attributes
{
    public partial class SCIMAttributeDefinition
    {
        public SCIMAttributeDefinition(string name, string type = "string", bool required = false, bool multiValued = false,
            string mutability = "readWrite", string returned = "default", string uniqueness = "none", params SCIMAttributeDefinition[] subAttributes)
        {
            Name = name;
            Type = type;
            Required = required;
            MultiValued = multiValued;
            Mutability = mutability;
            Returned = returned;
            Uniqueness = uniqueness;
            SubAttributes = new List<SCIMAttributeDefinition>(subAttributes);
        }

        public string Name { get; }
        public string Type { get; }
        public bool Required { get; }
        public bool MultiValued { get; }
        public string Mutability { get; }
        public string Returned { get; }
        public string Uniqueness { get; }
        public List<SCIMAttributeDefinition> SubAttributes { get; }

        public JObject ToJson()
        {
            var json = new JObject
            {
                ["name"] = Name,
                ["type"] = Type,
                ["multiValued"] = MultiValued,
                ["required"] = Required,
                ["caseExact"] = false,
                ["mutability"] = Mutability,
                ["returned"] = Returned,
                ["uniqueness"] = Uniqueness
            };
            if (SubAttributes.Count > 0)
            {
                var subs = new JArray();
                foreach (var sub in SubAttributes)
                {
                    subs.Add(sub.ToJson());
                }
                json["subAttributes"] = subs;
            }
            return json;
        }

        /// <summary>The core User schema's attributes this server keeps.</summary>
        public static List<SCIMAttributeDefinition> User => new List<SCIMAttributeDefinition>
        {
            new SCIMAttributeDefinition("userName", required: true, uniqueness: "server"),
            new SCIMAttributeDefinition("name", "complex", subAttributes: new[]
            {
                new SCIMAttributeDefinition("formatted"), new SCIMAttributeDefinition("familyName"), new SCIMAttributeDefinition("givenName")
            }),
            new SCIMAttributeDefinition("displayName"),
            new SCIMAttributeDefinition("active", "boolean"),
            new SCIMAttributeDefinition("password", mutability: "writeOnly", returned: "never"),
            new SCIMAttributeDefinition("emails", "complex", multiValued: true, subAttributes: new[]
            {
                new SCIMAttributeDefinition("value"), new SCIMAttributeDefinition("type"), new SCIMAttributeDefinition("primary", "boolean")
            }),
            new SCIMAttributeDefinition("roles", "complex", multiValued: true, subAttributes: new[]
            {
                new SCIMAttributeDefinition("value"), new SCIMAttributeDefinition("display")
            })
        };

        /// <summary>The Role schema's attributes.</summary>
        public static List<SCIMAttributeDefinition> Role => new List<SCIMAttributeDefinition>
        {
            new SCIMAttributeDefinition("display", required: true, uniqueness: "server"),
            new SCIMAttributeDefinition("value")
        };
    }
}
