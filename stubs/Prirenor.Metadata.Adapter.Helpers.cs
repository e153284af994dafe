// Stand-in for the missing product library Prirenor.Metadata.Adapter.Helpers: summaries of a catalog.
using System.Collections.Generic;
using System.Linq;

namespace Prirenor.Metadata.Adapter.Helpers
{
    public static partial class CatalogSummaryHelper
    {
        /// <summary>The number of the catalog's objects of each type.</summary>
        public static Dictionary<string, int> CountByType(Prirenor.MD.Deployment.Catalog catalog)
        {
            return catalog.Objects.GroupBy(o => o.Type.ToString()).ToDictionary(g => g.Key, g => g.Count());
        }
    }
}
