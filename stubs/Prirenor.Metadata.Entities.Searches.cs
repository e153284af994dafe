// Stand-in for the missing product library Prirenor.Metadata.Entities.Searches: a user's saved search
// (a query form over an entity; built from seed.json "queryForms").
using System;
using Prirenor.Catalog;

namespace Prirenor.Metadata.Entities.Searches
{
    public partial class MySearch
    {
        public Guid? Id { get; set; }
        public string CatalogName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The entity (template) the search returns rows of.</summary>
        public Guid Entity { get; set; }
        /// <summary>The search's form (its query form).</summary>
        public Guid Form { get; set; }
        public Objects Type { get; set; } = Objects.MySearch;
    }
}
