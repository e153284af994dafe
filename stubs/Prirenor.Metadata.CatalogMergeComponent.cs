// Stand-in for the missing product library Prirenor.Metadata.CatalogMergeComponent: the names under which a
// package's tables reach the catalog merge procedure (the tables' "attributeName" extended property).
namespace Prirenor.Metadata.CatalogMergeComponent
{
    public static partial class CatalogMergeTables
    {
        public const string Objects = "ObjectCatalog";
        public const string References = "ObjectReferences";
        public const string Tags = "ObjectTags";
        public const string Localization = "ObjectLocalization";
        public const string Indexes = "ObjectIndexObj";
    }
}
