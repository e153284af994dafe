// Stand-in for the missing product library Prirenor.Catalog.Entities: the entries of a catalog package
// (objects, references between them, tags, localized texts, index entries).
using System;

namespace Prirenor.Catalog.Entities
{
    public partial class CatalogObject
    {
        public string Id { get; set; }

        public string ParentId { get; set; }

        public string Name { get; set; }

        public int DeployOnParent { get; set; }

        public string ModifiedByUser { get; set; }

        public Objects Type { get; set; }

        /// <summary>The object's content (JSON text).</summary>
        public string Content { get; set; }

        public int Version { get; set; } = 1;

        /// <summary>The root object the object belongs to (its own id when it is a root).</summary>
        public string Root { get; set; }

        public int ChangeSetId { get; set; }

        public int Deleted { get; set; }

        /// <summary>0: plain content; 1: LZ4-compressed content (as stored, the catalog keeps it plain).</summary>
        public int ContentFormat { get; set; }
    }

    public partial class Reference
    {
        public string Pointer { get; set; }

        public string Referrer { get; set; }

        public string Target { get; set; }

        public string Root { get; set; }

        public int Deleted { get; set; }
    }

    public partial class IndexValue
    {
        public string IndexName { get; set; }

        public string Value { get; set; }

        public Guid ObjectId { get; set; }

        public Guid TagType { get; set; }

        public string Root { get; set; }

        public int Deleted { get; set; }
    }

    public partial class IndexObject
    {
        public string IndexName { get; set; }

        public Guid SourceGuid { get; set; }

        public Guid TargetGuid { get; set; }

        public string Root { get; set; }

        public int Deleted { get; set; }
    }

    public partial class LocalizableProperty
    {
        public Guid ObjectId { get; set; }

        public string URI { get; set; }

        public string Content { get; set; }
    }
}
