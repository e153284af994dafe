// Stand-in for the missing product library PrireNor.Web.Services.Rest.BusinessPolicyHandler.Facade:
// the applications, processes and workflows that business policies are defined on, read from
// stubs/seed.json ("applications", "processes").
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.BusinessEntities.Rules.Policies;
using Prirenor.Injection.Attributes;
using PrireNor.Defs.WFES;

namespace PrireNor.Web.Services.Rest.BusinessPolicyHandler.Facade
{
    public partial interface IBusinessPolicyHandlerFacade
    {
        CApplicationCollection GetAllApplications();

        /// <summary>The processes (ProcessVO) of an application.</summary>
        ArrayList GetApplicationProcesses(int idApplication);

        /// <summary>The workflows (WorkflowVO, one per version) of a process.</summary>
        ArrayList GetProcessWorkflows(int idWfClass);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class BusinessPolicyHandlerFacade : IBusinessPolicyHandlerFacade
    {
        public CApplicationCollection GetAllApplications()
        {
            var collection = new CApplicationCollection();
            foreach (JObject app in Stubs.SeedData.Array("applications").OfType<JObject>())
            {
                collection.Items.Add(new CApplication
                {
                    Id = (int)app["id"],
                    Name = (string)app["name"],
                    DisplayName = (string)app["displayName"] ?? (string)app["name"],
                    OrganizationId = (int?)app["organization"] ?? 1,
                    CreationDate = (DateTime?)app["created"]
                });
            }
            return collection;
        }

        public ArrayList GetApplicationProcesses(int idApplication)
        {
            var result = new ArrayList();
            foreach (JObject process in Stubs.SeedData.Array("processes").OfType<JObject>().Where(p => (int?)p["application"] == idApplication))
            {
                result.Add(new ProcessVO
                {
                    IdProcess = (int)process["id"],
                    ProcessName = (string)process["name"],
                    ProcessDisplayName = (string)process["displayName"] ?? (string)process["name"]
                });
            }
            return result;
        }

        public ArrayList GetProcessWorkflows(int idWfClass)
        {
            var result = new ArrayList();
            var process = Stubs.SeedData.Array("processes").OfType<JObject>().FirstOrDefault(p => (int?)p["id"] == idWfClass);
            if (process != null)
            {
                var version = (int?)process["version"] ?? 1;
                for (int v = 1; v <= version; v++)
                {
                    result.Add(new WorkflowVO
                    {
                        IdWorkflow = idWfClass * 100 + v,
                        IdProcess = idWfClass,
                        Version = v,
                        WorkflowName = (string)process["name"] + " v" + v,
                        WorkflowDisplayName = ((string)process["displayName"] ?? (string)process["name"]) + " v" + v
                    });
                }
            }
            return result;
        }
    }
}
