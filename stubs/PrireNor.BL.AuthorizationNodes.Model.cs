// Stand-in for the missing product library PrireNor.BL.AuthorizationNodes.Model: a node of the
// authorization tree.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrireNor.BL.AuthorizationNodes.Model.Permissions;

namespace PrireNor.BL.AuthorizationNodes.Model
{
    public partial class Node
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public PermissionsType Type { get; set; }
        public Guid? ParentId { get; set; }
        public bool HasChildren { get; set; }
    }
}
