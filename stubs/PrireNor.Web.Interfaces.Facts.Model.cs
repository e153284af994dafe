// Stand-in for the missing product library PrireNor.Web.Interfaces.Facts.Model: facts (relations
// between entities: collections, stuff of a stakeholder) and the request for a page of a collection's
// or related entity's data.
using System;

namespace PrireNor.Web.Interfaces.Facts.Model
{
    /// <summary>A fact: a relation between a left and a right entity.</summary>
    public partial class EntityFact
    {
    }
}

namespace PrireNor.Web.Interfaces.Facts.Model
{
    using System;
    using PrireNor.Defs;
    using Prirenor.Web.Interfaces.Collections;

    /// <summary>A collection of the user (seed.json "collections"): the rows of the right entity reached
    /// from an instance (SurrogateKeyLeftEntity) of the left entity.</summary>
    public partial class EntityFact
    {
        public Guid GuidCollection { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public CollectionType CollectionType { get; set; }
        /// <summary>A virtual collection that serves several receivers (stakeholders).</summary>
        public bool MultiReceivers { get; set; }
        public Guid GuidLeftEntity { get; set; }
        public Guid GuidRightEntity { get; set; }
        public long SurrogateKeyLeftEntity { get; set; }
        /// <summary>The path of a virtual collection; the collection name for an entity collection.</summary>
        public string Xpath { get; set; }
        public int Order { get; set; }
    }

    /// <summary>A request for a page of an entity's, a collection's or a related entity's data (which
    /// entity, instance and xpath, for whom, filters, paging, whether filters are computed).</summary>
    public partial class ParameterDataCollectionsVO
    {
        public string DeviceType { get; set; }
        public ICredential Credential { get; set; }
        public bool IsProcessData { get; set; }
        public Prirenor.Metadata.Forms.TemplateType TemplateType { get; set; }
        public Guid EntityGuid { get; set; }
        public int SurrogateKey { get; set; }
        public string Xpath { get; set; }
        /// <summary>JSON array of {xpath, value, searchType}; empty or "[]" for none.</summary>
        public string Filters { get; set; }
        public int ActualPage { get; set; } = 1;
        public int PageSize { get; set; } = 10;
        /// <summary>The collection to read (none: the one the xpath names).</summary>
        public Guid? CollectionId { get; set; }
        public bool DefaultFilterApplied { get; set; }
        public bool IsOData { get; set; }
        public bool CalculateFilters { get; set; }
    }
}
