// Stand-in for the missing product library PrireNor.BL.Entity.ActionMapping: one entity mapping of a
// new case (an xpath of the case entity and the surrogate keys it points to), and the attribute of an
// entity that relates it to another.
using System;
using System.Collections.Generic;

namespace PrireNor.BL.Entity.ActionMapping
{
    /// <summary>An attribute of an entity that relates it to another entity.</summary>
    public partial class EntityRelated
    {
        public string Name { get; set; }
        /// <summary>"Attribute" for a plain relation; "Collection" for a collection of the other entity.</summary>
        public string AttributeType { get; set; }
        public Guid RelatedEntity { get; set; }
    }

    public partial class Mapping
    {
        public string Xpath { get; set; }
        /// <summary>The surrogate keys (JSON numbers: long values once read).</summary>
        public List<object> SurrogateKey { get; set; } = new List<object>();
    }
}
