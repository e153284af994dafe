// Stand-in for the missing product library Prirenor.BusinessEntities.Entities: business entities as
// the metadata describes them (a stakeholder entity).
using System;

namespace Prirenor.BusinessEntities.Entities
{
    /// <summary>An entity of the business model (e.g. a stakeholder).</summary>
    public partial class Entity
    {
    }
}

namespace Prirenor.BusinessEntities.Entities
{
    public partial class Entity
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }
}
