// Stand-in for the missing product library PrireNor.Web.Services.Rest.RenderFormHandler.Facade: the
// offline forms. Each process of the seed data gives three change sets (its forms, its rules, its
// queries), numbered in order; refreshing rebuilds them from the seed processes and raises their
// version.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrireNor.Web.Services.Rest.ExceptionManagement;
using PrireNor.Web.Services.Rest.RenderFormHandler.Model.ValueObject;
using Prirenor.BusinessEntities.Forms;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Services.Rest.RenderFormHandler.Facade
{
    public partial interface IRenderFormHandlerFacade
    {
        ChangeSetVO OfflineForms(HttpContext context, int idChangeSet);

        void UpdateFormsOffline(HttpContext context);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class RenderFormHandlerFacade : IRenderFormHandlerFacade
    {
        private readonly object _lock = new object();
        private List<ChangeSetVO> _changeSets;
        private int _version;

        public ChangeSetVO OfflineForms(HttpContext context, int idChangeSet)
        {
            lock (_lock)
            {
                if (_changeSets == null) Build();
                var changeSet = _changeSets.FirstOrDefault(c => c.ChangeSet == idChangeSet);
                if (changeSet == null)
                {
                    throw new ServiceArgumentException("The change set " + idChangeSet + " does not exist. Invalid Arguments.");
                }
                return changeSet;
            }
        }

        public void UpdateFormsOffline(HttpContext context)
        {
            lock (_lock)
            {
                Build();
            }
        }

        private void Build()
        {
            _version++;
            var list = new List<ChangeSetVO>();
            var id = 0;
            foreach (var process in Stubs.SeedData.Array("processes"))
            {
                var idProcess = (int)process["id"];
                var name = (string)process["name"];
                var path = ProcessPath(idProcess, name);
                var entity = Stubs.SeedData.Array("entities").FirstOrDefault(e => (string)e["guid"] == (string)process["entity"]);
                var form = new JObject
                {
                    ["process"] = name,
                    ["version"] = _version,
                    ["entity"] = (string)entity?["name"],
                    ["tasks"] = new JArray(((JArray)process["tasks"] ?? new JArray()).Select(t => new JObject
                    {
                        ["id"] = t["id"],
                        ["name"] = t["name"],
                        ["displayName"] = t["displayName"],
                        ["fields"] = new JArray(((JArray)entity?["attributes"] ?? new JArray()).Select(a => new JObject
                        {
                            ["name"] = a["name"],
                            ["type"] = a["type"]
                        }))
                    }))
                };
                list.Add(new ChangeSetVO { ChangeSet = ++id, ChangeSetType = ChangeSetType.Forms, IdWFClass = idProcess, IdWorkFlow = idProcess, OfflineForm = form.ToString(Formatting.None), Process = name, ProcessPath = path });
                list.Add(new ChangeSetVO { ChangeSet = ++id, ChangeSetType = ChangeSetType.Rules, IdWFClass = idProcess, IdWorkFlow = idProcess, Process = name, ProcessPath = path });
                list.Add(new ChangeSetVO { ChangeSet = ++id, ChangeSetType = ChangeSetType.Queries, IdWFClass = idProcess, IdWorkFlow = idProcess, Process = name, ProcessPath = path });
            }
            _changeSets = list;
        }

        private static string ProcessPath(int idProcess, string name)
        {
            foreach (var application in Stubs.SeedData.Array("applications"))
            {
                foreach (var category in (JArray)application["categories"] ?? new JArray())
                {
                    if (((JArray)category["processes"] ?? new JArray()).Any(p => (int)p == idProcess))
                    {
                        return application["name"] + "/" + category["name"] + "/" + name;
                    }
                }
            }
            return name;
        }
    }
}
