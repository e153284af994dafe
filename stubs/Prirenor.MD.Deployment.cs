// Stand-in for the missing product library Prirenor.MD.Deployment: a deployment package's catalog (its
// objects, references, tags, localized texts and index entries).
using System.Collections.Generic;
using System.Linq;
using Prirenor.Catalog.Entities;

namespace Prirenor.MD.Deployment
{
    public partial class Catalog
    {
        public Catalog(List<CatalogObject> objects, List<Reference> references, List<IndexValue> indexValues,
            List<LocalizableProperty> localizableProperties, List<IndexObject> indexObjects)
        {
            Objects = objects ?? new List<CatalogObject>();
            References = references ?? new List<Reference>();
            IndexValues = indexValues ?? new List<IndexValue>();
            LocalizableProperties = localizableProperties ?? new List<LocalizableProperty>();
            IndexObjects = indexObjects ?? new List<IndexObject>();
        }

        public List<CatalogObject> Objects { get; }

        public List<Reference> References { get; }

        public List<IndexValue> IndexValues { get; }

        public List<LocalizableProperty> LocalizableProperties { get; }

        public List<IndexObject> IndexObjects { get; }
    }
}
