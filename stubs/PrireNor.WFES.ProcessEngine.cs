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
