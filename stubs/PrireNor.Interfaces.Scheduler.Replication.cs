// Stand-in for the missing product library PrireNor.Interfaces.Scheduler.Replication: the replications
// (scheduled copies of entities' data from an external source), kept in memory and seeded from the seed
// data's "replications": each one's enabled state, next run, entities and execution log.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.Interfaces.Scheduler.Replication
{
    public partial class ReplicationModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public DateTime? CurNextRunTime { get; set; }
    }

    /// <summary>A change to a replication: enable or disable it, and run it at ScheduleNowTime when given.</summary>
    public partial class ReplicationVO
    {
        public Guid Id { get; set; }

        public bool Enabled { get; set; }

        public DateTime? ScheduleNowTime { get; set; }
    }

    public partial class ReplicationLogEntry
    {
        public DateTime ExecutionDate { get; set; }

        public string Result { get; set; }

        public int Rows { get; set; }
    }

    public partial class ReplicationEntity
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }
    }

    public partial interface IReplicationManagementFacade
    {
        /// <summary>The replication; KeyNotFoundException when there is none.</summary>
        ReplicationModel GetReplication(Guid id);

        /// <summary>Applies the change; true when it changed the replication.</summary>
        bool RescheduleService(ReplicationVO replication);

        List<ReplicationLogEntry> GetReplicationLog(Guid id);

        List<ReplicationEntity> GetReplicationEntities(Guid id);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ReplicationManagementFacade : IReplicationManagementFacade
    {
        private class Replication
        {
            public ReplicationModel Model;
            public List<Guid> Entities;
            public List<ReplicationLogEntry> Log;
        }

        private readonly object _lock = new object();
        private List<Replication> _replications;

        private List<Replication> Replications
        {
            get
            {
                if (_replications == null)
                {
                    _replications = Stubs.SeedData.Array("replications").Select(r => new Replication
                    {
                        Model = new ReplicationModel
                        {
                            Id = Guid.Parse((string)r["id"]),
                            Name = (string)r["name"],
                            Enabled = r.Value<bool?>("enabled") ?? true,
                            CurNextRunTime = r.Value<DateTime?>("nextRunTime")
                        },
                        Entities = ((JArray)r["entities"] ?? new JArray()).Select(e => Guid.Parse((string)e)).ToList(),
                        Log = ((JArray)r["log"] ?? new JArray()).Select(l => new ReplicationLogEntry
                        {
                            ExecutionDate = l.Value<DateTime>("date"),
                            Result = (string)l["result"],
                            Rows = l.Value<int?>("rows") ?? 0
                        }).ToList()
                    }).ToList();
                }
                return _replications;
            }
        }

        private Replication Find(Guid id)
        {
            return Replications.FirstOrDefault(r => r.Model.Id == id) ?? throw new KeyNotFoundException("No replication " + id);
        }

        public ReplicationModel GetReplication(Guid id)
        {
            lock (_lock)
            {
                var model = Find(id).Model;
                return new ReplicationModel { Id = model.Id, Name = model.Name, Enabled = model.Enabled, CurNextRunTime = model.CurNextRunTime };
            }
        }

        public bool RescheduleService(ReplicationVO replication)
        {
            lock (_lock)
            {
                var model = Find(replication.Id).Model;
                var next = replication.ScheduleNowTime ?? model.CurNextRunTime;
                if (model.Enabled == replication.Enabled && model.CurNextRunTime == next)
                {
                    return false;
                }
                model.Enabled = replication.Enabled;
                model.CurNextRunTime = next;
                return true;
            }
        }

        public List<ReplicationLogEntry> GetReplicationLog(Guid id)
        {
            lock (_lock)
            {
                return Find(id).Log.OrderByDescending(l => l.ExecutionDate).ToList();
            }
        }

        public List<ReplicationEntity> GetReplicationEntities(Guid id)
        {
            lock (_lock)
            {
                var entities = Stubs.SeedData.Array("entities");
                return Find(id).Entities.Select(guid => entities.FirstOrDefault(e => (string)e["guid"] == guid.ToString()))
                    .Where(e => e != null)
                    .Select(e => new ReplicationEntity { Id = Guid.Parse((string)e["guid"]), Name = (string)e["name"], DisplayName = (string)e["displayName"] })
                    .ToList();
            }
        }
    }
}
