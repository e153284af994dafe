// Stand-in for the missing product library PrireNor.Web.Interfaces.Interop.Rpa: the RPA manager that
// takes the results an automation platform sends back for a workitem: the results are kept (per RPA
// instance), the values named like attributes of the case's entity are written to its instance, and
// the workitem, when still pending, is completed so the case moves on.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using PrireNor.PAL;

namespace PrireNor.Web.Interfaces.Interop.Rpa
{
    public partial interface IRpaManager
    {
        void ProcessCallback(ICredential credential, IScopeable scope, Dictionary<string, object> parameters, Dictionary<string, object> resultParameters);
    }

    /// <summary>One callback received from the automation platform.</summary>
    public partial class RpaCallbackRecord
    {
        public Guid RpaInstanceId { get; set; }
        public long WorkItemId { get; set; }
        public int IdCase { get; set; }
        public DateTime Received { get; set; }
        public Dictionary<string, object> Results { get; set; }
        public List<string> UpdatedAttributes { get; set; } = new List<string>();
        public bool WorkItemCompleted { get; set; }
    }

    public partial class RpaManager : IRpaManager
    {
        private static readonly List<RpaCallbackRecord> Callbacks = new List<RpaCallbackRecord>();

        public static List<RpaCallbackRecord> Received()
        {
            lock (Callbacks)
            {
                return Callbacks.ToList();
            }
        }

        public void ProcessCallback(ICredential credential, IScopeable scope, Dictionary<string, object> parameters, Dictionary<string, object> resultParameters)
        {
            var workItemId = Convert.ToInt64(parameters["workitemId"]);
            var workItem = Stubs.ProcessEngine.FindWorkItem(workItemId) ?? throw new KeyNotFoundException($"Workitem {workItemId} does not exist.");
            if (workItem.CaseId != scope.IdCase)
            {
                throw new InvalidOperationException($"Workitem {workItemId} does not belong to case {scope.IdCase}.");
            }
            var record = new RpaCallbackRecord
            {
                RpaInstanceId = (Guid)parameters["rpaInstanceId"],
                WorkItemId = workItemId,
                IdCase = scope.IdCase,
                Received = DateTime.Now,
                Results = resultParameters ?? new Dictionary<string, object>()
            };
            var entity = scope.getBaseEntity(true);
            Guid? entityGuid = entity.getGuidEnt();
            if (entityGuid.HasValue && entityGuid.Value != Guid.Empty)
            {
                var definition = Stubs.EntityData.Definition(entityGuid.Value.ToString());
                var attributes = (definition?["attributes"] as JArray ?? new JArray()).Select(a => (string)a["name"]).ToList();
                var values = new JObject { ["surrogateKey"] = entity.getSurrogateKey() };
                foreach (var result in record.Results.Where(r => attributes.Contains(r.Key, StringComparer.OrdinalIgnoreCase)))
                {
                    var name = attributes.First(a => string.Equals(a, result.Key, StringComparison.OrdinalIgnoreCase));
                    values[name] = result.Value == null ? JValue.CreateNull() : JToken.FromObject(result.Value);
                    record.UpdatedAttributes.Add(name);
                }
                if (record.UpdatedAttributes.Count > 0 && Stubs.EntityData.Row(entityGuid.Value.ToString(), entity.getSurrogateKey()) != null)
                {
                    Stubs.EntityData.Save(entityGuid.Value.ToString(), values);
                }
            }
            if (workItem.IsPending)
            {
                Stubs.ProcessEngine.Advance(workItemId, credential.UserId);
                record.WorkItemCompleted = true;
            }
            lock (Callbacks)
            {
                Callbacks.Add(record);
            }
        }
    }
}
