// Stand-in for the missing product library Prirenor.DataServices: the data context's process data
// (which application a process belongs to), from the seed data.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Prirenor.DataServices
{
    public partial class ApplicationInfo
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    public partial class ProcessesDataContext
    {
        /// <summary>The application of a process (by its workflow id); KeyNotFoundException when unknown.</summary>
        public ApplicationInfo GetApplicationByWorkflow(int idWorkflow)
        {
            var process = Stubs.ProcessEngine.FindProcess(idWorkflow) ?? throw new KeyNotFoundException($"Process {idWorkflow} does not exist.");
            var application = Stubs.SeedData.Array("applications").OfType<JObject>().FirstOrDefault(a => (int)a["id"] == process.ApplicationId)
                              ?? throw new KeyNotFoundException($"Application {process.ApplicationId} does not exist.");
            return new ApplicationInfo
            {
                Id = (int)application["id"],
                Guid = PrireNor.Defs.BLAuthorization.ApplicationGuid((int)application["id"]),
                Name = (string)application["name"],
                DisplayName = (string)application["displayName"] ?? (string)application["name"]
            };
        }
    }

    public static partial class DataContext
    {
        public static ProcessesDataContext Processes { get; } = new ProcessesDataContext();
    }
}

namespace Prirenor.DataServices
{
    using System.Collections.Generic;
    using System.Linq;
    using Prirenor.BusinessEntities.Processes;

    public partial class ProcessesDataContext
    {
        /// <summary>The task with that id; null when there is none.</summary>
        public Task GetTask(int idTask)
        {
            var task = Stubs.ProcessEngine.FindTask(idTask);
            return task == null ? null : Task.From(task);
        }

        /// <summary>The workitem with that id; null when there is none.</summary>
        public WorkItem GetWorkItem(long idWorkItem)
        {
            var w = Stubs.ProcessEngine.FindWorkItem(idWorkItem);
            return w == null ? null : WorkItem.From(w);
        }

        /// <summary>The workitems of a case (only the pending ones unless all is true).</summary>
        public List<WorkItem> GetWorkItemsByWorkflowCase(int idCase, bool all)
        {
            var record = Stubs.ProcessEngine.FindCase(idCase);
            return record == null ? new List<WorkItem>() : record.WorkItems.Where(w => all || w.IsPending).Select(WorkItem.From).ToList();
        }
    }
}

namespace Prirenor.DataServices
{
    using System.Linq;
    using Prirenor.BusinessEntities.Processes;

    public partial class ProcessesDataContext
    {
        /// <summary>The task with that guid; null when there is none.</summary>
        public Task GetTask(System.Guid guidTask)
        {
            var task = Stubs.ProcessEngine.FindTask(guidTask);
            return task == null ? null : Task.From(task);
        }
    }
}
