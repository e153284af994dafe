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
