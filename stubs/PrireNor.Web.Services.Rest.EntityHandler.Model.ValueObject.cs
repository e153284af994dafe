// Stand-in for the missing product library PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject:
// the entity handler's value objects (the context accumulated by cascading entity actions). Plain data.
using System;
using System.Collections.Generic;

namespace PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject
{
    /// <summary>One step of the accumulated context: an instance of an entity reached through an xpath.</summary>
    public partial class AccumulatedContextItem
    {
        public Guid GuidEntity { get; set; }
        public long SurrogateKey { get; set; }
        public string Xpath { get; set; }
    }

    /// <summary>The instances that cascading actions passed through, in order.</summary>
    public partial class AccumulatedContext : List<AccumulatedContextItem>
    {
    }
}

namespace PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject
{
    /// <summary>A page of a parameter entity's instances.</summary>
    public partial class EntityMetadata
    {
    }
}
