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

namespace PrireNor.Web.Services.Rest.EntityHandler.Model.ValueObject
{
    using System;
    using System.Collections.Generic;
    using PrireNor.Web.Services.Rest.Base.ValueObject;

    /// <summary>One column of a parameter entity's instance list.</summary>
    public partial class EntityHeader
    {
        public string DisplayName { get; set; }
        public string FieldValue { get; set; }
        public string DataType { get; set; }
        public string AttributeType { get; set; }
        public Guid? RelatedEntity { get; set; }
        public Guid? GuidAttribute { get; set; }
        public Guid? MasterEntity { get; set; }
        public bool isSurrogateKey { get; set; }
    }

    public partial class EntityMetadata
    {
        /// <summary>The rows of the page: values by column.</summary>
        public List<Dictionary<string, object>> EntityDataList { get; set; } = new List<Dictionary<string, object>>();

        public List<EntityHeader> EntityHeaderList { get; set; } = new List<EntityHeader>();

        public PaginationInfo PagInfo { get; set; } = new PaginationInfo();
    }
}
