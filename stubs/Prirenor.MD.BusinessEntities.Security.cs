// Stand-in for the missing product library Prirenor.MD.BusinessEntities.Security: the permissions of an
// object (who may do what on it).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Prirenor.MD.BusinessEntities.Security
{
    /// <summary>A kind of permission on an object.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AuthorizationObjectType
    {
        Access,
        View,
        Create,
        Edit,
        Delete,
        Execute
    }

    /// <summary>Who is granted a permission: a User, Role or Group, by name.</summary>
    public partial class AuthorizationGrantee
    {
        public string Kind { get; set; }
        public string Name { get; set; }
    }

    /// <summary>One kind of permission and who holds it.</summary>
    public partial class AuthorizationRule
    {
        public AuthorizationObjectType Type { get; set; }
        public List<AuthorizationGrantee> Grantees { get; set; } = new List<AuthorizationGrantee>();
    }

    /// <summary>The permissions of one object.</summary>
    public partial class Authorization
    {
        public Guid Id { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public List<AuthorizationRule> Rules { get; set; } = new List<AuthorizationRule>();
    }
}
