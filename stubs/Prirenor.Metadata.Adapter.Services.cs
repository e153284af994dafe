// Stand-in for the missing product library Prirenor.Metadata.Adapter.Services: the record of the
// post-deployments run by this process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prirenor.Metadata.Adapter.Services
{
    public partial class PostDeploymentRecord
    {
        public DateTime ExecutedAt { get; set; }

        public Dictionary<string, int> ObjectsByType { get; set; }

        public int References { get; set; }

        /// <summary>The objects in the database's catalog after the deployment.</summary>
        public int CatalogObjects { get; set; }
    }

    public static partial class PostDeploymentHistory
    {
        private static readonly List<PostDeploymentRecord> _records = new List<PostDeploymentRecord>();

        public static void Add(PostDeploymentRecord record)
        {
            lock (_records)
            {
                _records.Add(record);
            }
        }

        public static List<PostDeploymentRecord> All()
        {
            lock (_records)
            {
                return _records.ToList();
            }
        }
    }
}
