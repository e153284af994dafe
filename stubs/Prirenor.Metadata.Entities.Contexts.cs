// Stand-in for the missing product library Prirenor.Metadata.Entities.Contexts: the contexts of a
// stakeholder (the entities it sees as its stuff).
using System;

namespace Prirenor.Metadata.Entities.Contexts
{
    /// <summary>A context of a stakeholder.</summary>
    public partial class Context
    {
    }
}

namespace Prirenor.Metadata.Entities.Contexts
{
    using System.Collections.Generic;
    using System.Linq;

    public partial class Context
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        /// <summary>The stakeholder the context belongs to.</summary>
        public Guid? ParentId { get; set; }

        /// <summary>The contexts of a stakeholder: one per collection of the stakeholder (seed "collections").</summary>
        public static List<Context> Of(Guid stakeholder)
        {
            var seed = Stubs.Stakeholders.Find(stakeholder);
            if (seed == null)
            {
                return new List<Context>();
            }

            var id = (int)seed["id"];
            return Stubs.SeedData.Array("collections").OfType<Newtonsoft.Json.Linq.JObject>()
                .Where(c => (int?)c["stakeholder"] == id)
                .Select(c => new Context
                {
                    Id = Guid.Parse((string)c["guid"]),
                    Name = (string)c["name"],
                    ParentId = stakeholder,
                    RelatedObjects = new[] { (string)c["guid"], (string)c["rightEntity"], (string)c["process"] }
                        .Where(r => r != null).Select(r => new ContextRelatedObject { Reference = Guid.Parse(r) }).ToList()
                })
                .ToList();
        }
    }
}

namespace Prirenor.Metadata.Entities.Contexts
{
    using System.Collections.Generic;

    /// <summary>An object a context refers to.</summary>
    public partial class ContextRelatedObject
    {
        public Guid Reference { get; set; }
    }

    public partial class Context
    {
        /// <summary>The objects the context refers to: its collection, the collection's entity and process.</summary>
        public List<ContextRelatedObject> RelatedObjects { get; set; } = new List<ContextRelatedObject>();
    }
}
