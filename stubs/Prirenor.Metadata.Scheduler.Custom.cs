// Stand-in for the missing product library Prirenor.Metadata.Scheduler.Custom: a custom job's definition in
// the metadata (kept in Stubs.MetadataStore, seeded from the seed data's "customJobs").
using System;
using System.Collections.Generic;

namespace Prirenor.Metadata.Scheduler.Custom
{
    public partial class Job
    {
        public Guid? Id { get; set; }

        public string CatalogName { get; set; }

        public string Description { get; set; }

        public DateTime? CreationDate { get; set; }

        public bool Enabled { get; set; }

        public List<Schedule> Schedules { get; set; } = new List<Schedule>();
    }
}
