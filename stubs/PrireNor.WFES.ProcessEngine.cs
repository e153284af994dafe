// Stand-in for the missing product library PrireNor.WFES.ProcessEngine: the process engine manager
// (creates cases of the seed data's processes and answers about the processes), over the in-memory
// engine state of Stubs.ProcessEngine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs;
using PrireNor.WFES.ProcessEngine.Entities;
using Prirenor.Injection.Attributes;

namespace PrireNor.WFES.ProcessEngine
{
    public partial interface IProcessEngineManager
    {
        /// <summary>Creates a case of the process (by guid) for the credential's user, with the
        /// entity mapping (xpath -> surrogate key(s)) and an optional parent case (0: none).</summary>
        Case CreateCase(Guid processId, ICredential credential, Hashtable mapping, int parentCaseId);

        /// <summary>The id of the process's case entity (0 when it has none).</summary>
        int GetProcessEntityId(Guid processId, ICredential credential);

        /// <summary>The integer id of the process of that guid.</summary>
        int GetIdWfClass(Guid processId);

        /// <summary>The kind of start form the process has (None: it has none).</summary>
        TypeForm HasStartForm(Guid processId);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ProcessEngineManager : IProcessEngineManager
    {
        public Case CreateCase(Guid processId, ICredential credential, Hashtable mapping, int parentCaseId)
        {
            if (credential == null) throw new ArgumentNullException(nameof(credential));
            var map = new Dictionary<string, object>();
            if (mapping != null)
            {
                foreach (DictionaryEntry entry in mapping) map[Convert.ToString(entry.Key)] = entry.Value;
            }
            var process = Stubs.ProcessEngine.GetProcess(processId);
            var rec = Stubs.ProcessEngine.StartCase(process.Id, credential.UserId, parentCaseId, map);
            return Case.From(rec);
        }

        public int GetProcessEntityId(Guid processId, ICredential credential)
        {
            var process = Stubs.ProcessEngine.GetProcess(processId);
            return EntityIdOf(process.EntityGuid);
        }

        public int GetIdWfClass(Guid processId)
        {
            return Stubs.ProcessEngine.GetProcess(processId).Id;
        }

        public TypeForm HasStartForm(Guid processId)
        {
            var process = Stubs.ProcessEngine.GetProcess(processId);
            var seed = Stubs.SeedData.Array("processes").FirstOrDefault(p => (int?)p["id"] == process.Id);
            return (bool?)seed?["hasStartForm"] == true ? TypeForm.StartForm : TypeForm.None;
        }

        /// <summary>The seed id of the entity of that guid (0 when there is none).</summary>
        internal static int EntityIdOf(Guid entityGuid)
        {
            var entity = Stubs.SeedData.Array("entities").FirstOrDefault(e => Guid.TryParse((string)e["guid"], out var g) && g == entityGuid);
            return (int?)entity?["id"] ?? 0;
        }
    }
}

namespace PrireNor.WFES.ProcessEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Newtonsoft.Json.Linq;
    using PrireNor.Defs;
    using PrireNor.WFES.ProcessEngine.Entities;
    using PrireNor.Web.Services.Rest.ProcessesHandler.Model.ValueObject;

    public partial interface IProcessEngineManager
    {
        /// <summary>Creates a case with the values of the XML (&lt;Entities&gt;&lt;Entity&gt;&lt;Attribute&gt;value...) as a new row of the process entity.</summary>
        Case CreateCase(Guid processId, ICredential credential, XmlDocument values);

        Case CreateCase(Guid processId, ICredential credential, XmlDocument values, int idOrganization);

        /// <summary>Saves the values into the case's row and completes the case's pending workitem of the task.</summary>
        CProcessStateVO DoNext(ICredential credential, int idCase, int idTask, XmlDocument values);

        /// <summary>Saves the values into the case's row; the workitem stays pending.</summary>
        CProcessStateVO SaveActivity(ICredential credential, int idCase, long workItemId, XmlDocument values);

        /// <summary>The form of the process's first task.</summary>
        Guid GetStartFormId(Guid processId);

        /// <summary>How the process may be reached (every process of the seed data is a standard one).</summary>
        string GetWfAccessType(Guid processId);

        int GetProcessEntityId(int idWfClass, ICredential credential);
    }

    public partial class ProcessEngineManager
    {
        public Case CreateCase(Guid processId, ICredential credential, XmlDocument values) => CreateCase(processId, credential, values, -1);

        public Case CreateCase(Guid processId, ICredential credential, XmlDocument values, int idOrganization)
        {
            if (credential == null) throw new ArgumentNullException(nameof(credential));
            var process = Stubs.ProcessEngine.GetProcess(processId);
            var map = Flatten(values);
            var row = new JObject();
            foreach (var pair in map) row[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
            var key = Stubs.EntityData.Save(process.EntityGuid.ToString(), row);
            var rec = Stubs.ProcessEngine.StartCase(process.Id, credential.UserId, 0, map.ToDictionary(p => p.Key, p => p.Value));
            rec.SurrogateKey = key;
            rec.IdOrganization = idOrganization;
            return Case.From(rec);
        }

        public CProcessStateVO DoNext(ICredential credential, int idCase, int idTask, XmlDocument values)
        {
            var rec = Save(idCase, values);
            var workItem = rec.Pending.FirstOrDefault(w => w.TaskId == idTask) ?? throw new KeyNotFoundException($"The case {idCase} has no pending activity of task {idTask}.");
            Stubs.ProcessEngine.Advance(workItem.Id, credential?.UserId ?? workItem.AssigneeId);
            return CProcessStateVO.From(rec);
        }

        public CProcessStateVO SaveActivity(ICredential credential, int idCase, long workItemId, XmlDocument values)
        {
            var rec = Save(idCase, values);
            if (!rec.Pending.Any(w => w.Id == workItemId))
            {
                throw new KeyNotFoundException($"The case {idCase} has no pending workitem {workItemId}.");
            }

            return CProcessStateVO.From(rec);
        }

        public Guid GetStartFormId(Guid processId)
        {
            var first = Stubs.ProcessEngine.GetProcess(processId).FirstTask;
            return first == null ? Guid.Empty : Stubs.ProcessEngineGuid.For("task-form", first.Id.ToString());
        }

        public string GetWfAccessType(Guid processId)
        {
            Stubs.ProcessEngine.GetProcess(processId);
            return "Standard";
        }

        public int GetProcessEntityId(int idWfClass, ICredential credential) => GetProcessEntityId(Stubs.ProcessEngine.GetProcess(idWfClass).Guid, credential);

        private static Stubs.CaseRecord Save(int idCase, XmlDocument values)
        {
            var rec = Stubs.ProcessEngine.FindCase(idCase) ?? throw new KeyNotFoundException($"The case {idCase} does not exist.");
            var process = Stubs.ProcessEngine.GetProcess(rec.ProcessId);
            var row = new JObject();
            foreach (var pair in Flatten(values)) row[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
            if (rec.SurrogateKey > 0) row["surrogateKey"] = rec.SurrogateKey;
            rec.SurrogateKey = Stubs.EntityData.Save(process.EntityGuid.ToString(), row);
            return rec;
        }

        /// <summary>The leaf elements under the entity element (attribute name to text; numbers and booleans as such).</summary>
        private static List<KeyValuePair<string, object>> Flatten(XmlDocument values)
        {
            var result = new List<KeyValuePair<string, object>>();
            var root = values?.DocumentElement;
            if (root == null) return result;
            foreach (XmlElement entity in root.ChildNodes.OfType<XmlElement>())
            {
                foreach (XmlElement attribute in entity.ChildNodes.OfType<XmlElement>())
                {
                    if (attribute.ChildNodes.OfType<XmlElement>().Any()) continue;
                    var text = attribute.InnerText;
                    object value = text;
                    if (long.TryParse(text, out var l)) value = l;
                    else if (decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d)) value = d;
                    else if (bool.TryParse(text, out var b)) value = b;
                    result.Add(new KeyValuePair<string, object>(attribute.Name, value));
                }
            }

            return result;
        }
    }
}
