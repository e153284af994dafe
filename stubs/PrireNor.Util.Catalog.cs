// Stand-in for the missing product library PrireNor.Util.Catalog: starts the catalog (the
// in-memory metadata of the stand-ins) in the background.
using System.Threading.Tasks;

namespace PrireNor.Util.Catalog
{
    public static partial class CatalogHelper
    {
        /// <summary>Loads the seed data that the catalog stands on, off the calling thread.</summary>
        public static Task EnableCatalog3Async()
        {
            return Task.Run(() => Stubs.SeedData.Root.Count);
        }
    }
}
