// Stand-in for the missing product library Prirenor.Metadata.Process.Catalog: the catalog of process
// classes and their relations to entities.
using System;
using System.Collections.Generic;

namespace Prirenor.Metadata.Process.Catalog
{
    /// <summary>A process class in the catalog.</summary>
    public partial class ProcessClassCatalog
    {
    }

    /// <summary>A relation between a process and an entity.</summary>
    public partial class ProcessEntityRelation
    {
    }
}

namespace Prirenor.Metadata.Process.Catalog
{
    public partial class ProcessClassCatalog
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }

    public partial class ProcessEntityRelation
    {
        public Guid? Id { get; set; }

        /// <summary>The process.</summary>
        public Guid? ParentId { get; set; }

        /// <summary>The relation as JSON: {"entity": guid, "attribute": name}.</summary>
        public string Content { get; set; }
    }
}

namespace Prirenor.Metadata.Process.Catalog
{
    using System.Linq;
    using Newtonsoft.Json.Linq;

    public partial class ProcessEntityRelation
    {
        /// <summary>Puts each seed process in the catalog, with its relation to its process entity
        /// (Content: {"entity": {"baref": {"ref": "&lt;entity guid&gt;"}}}).</summary>
        internal static void SeedMetadataStore()
        {
            foreach (var process in Stubs.ProcessEngine.Processes())
            {
                Stubs.MetadataStore.Put(new ProcessClassCatalog { Id = process.Guid, Name = process.Name, DisplayName = process.DisplayName });
                Stubs.MetadataStore.Put(new ProcessEntityRelation
                {
                    Id = Stubs.ProcessEngine.StableGuid("processEntityRelation", process.Id),
                    ParentId = process.Guid,
                    Content = new JObject { ["entity"] = new JObject { ["baref"] = new JObject { ["ref"] = process.EntityGuid.ToString() } } }.ToString(Newtonsoft.Json.Formatting.None)
                });
            }
        }
    }
}
