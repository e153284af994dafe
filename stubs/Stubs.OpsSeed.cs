// Stand-in helper: puts the operations' metadata of the seed data (environments, custom jobs) into the
// in-memory metadata repository (Stubs.MetadataStore), once.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static partial class OpsSeed
    {
        private static readonly object _lock = new object();
        private static bool _done;

        public static void Ensure()
        {
            lock (_lock)
            {
                if (_done) return;
                _done = true;
            }
            MetadataStore.AddSeeder(Seed);
        }

        private static void Seed()
        {
            var now = DateTime.Now;
            foreach (JObject job in SeedData.Array("customJobs"))
            {
                MetadataStore.Put(new Prirenor.Metadata.Scheduler.Custom.Job
                {
                    Id = Guid.Parse(job.Value<string>("id")),
                    CatalogName = job.Value<string>("name"),
                    Description = job.Value<string>("description"),
                    CreationDate = job.Value<DateTime?>("created"),
                    Enabled = job.Value<bool?>("enabled") ?? true,
                    Schedules = ((JArray)job["schedules"] ?? new JArray()).Select(s => new Prirenor.Metadata.Scheduler.Schedule
                    {
                        StartDate = s["start"] != null ? s.Value<DateTime>("start") : now.AddHours(s.Value<double?>("startsInHours") ?? 0),
                        Recurring = s.Value<bool?>("recurring") ?? false,
                        IntervalMinutes = s.Value<int?>("intervalMinutes") ?? 0
                    }).ToList()
                });
            }
            foreach (JObject environments in SeedData.Array("environments"))
            {
                MetadataStore.Put(new Prirenor.Metadata.Configuration.Environment.EnvironmentObject
                {
                    Id = Guid.Parse(environments.Value<string>("id")),
                    Environments = ((JArray)environments["environments"] ?? new JArray()).Select(e => new Prirenor.Metadata.Configuration.Environment.Environment
                    {
                        EnvironmentName = (PrireNor.Defs.EnvironmentType)System.Enum.Parse(
                            typeof(PrireNor.Defs.EnvironmentType), e.Value<string>("name"), true),
                        Params = new Prirenor.Metadata.Configuration.Environment.EnvironmentParams
                        {
                            SmtpServer = e.Value<string>("smtpServer"),
                            SmtpSender = e.Value<string>("smtpSender")
                        }
                    }).ToList()
                });
            }
        }
    }
}
