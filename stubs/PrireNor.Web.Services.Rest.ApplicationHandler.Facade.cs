// Stand-in for the missing product library PrireNor.Web.Services.Rest.ApplicationHandler.Facade: the
// applications, their category/process tree and their processes, read from stubs/seed.json
// ("applications", "processes").
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Authorization;
using PrireNor.Defs;
using PrireNor.Defs.WFES;

namespace PrireNor.Web.Services.Rest.ApplicationHandler.Facade
{
    public partial interface IApplicationHandlerFacade
    {
        List<CApplicationVO> GetApplications(ICredential credential);

        /// <summary>
        /// The category/process tree of one application (idApp) or of all (-1); below one category
        /// (idCategory) or from the top (-1).
        /// </summary>
        CategoriesData GetProcessesTree(ICredential credential, int idApp, int idCategory, bool groupByApplication, bool filterStartEvent, AuthorizationObjectType authorizationContext);

        List<CWorkflowClassVO> GetApplicationProcesses(ICredential credential, int idApp);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ApplicationHandlerFacade : IApplicationHandlerFacade
    {
        internal static CApplicationVO ToApplication(JObject app)
        {
            return new CApplicationVO
            {
                Id = (int)app["id"],
                Name = (string)app["name"],
                DisplayName = (string)app["displayName"] ?? (string)app["name"],
                AppName = (string)app["name"]
            };
        }

        internal static CategoryInfo ToProcess(JObject process, int idCategory)
        {
            return new CategoryInfo
            {
                IdCategory = idCategory,
                IdWorkflow = (int)process["id"],
                GuidCategory = Guid.TryParse((string)process["guid"], out var guid) ? guid : Guid.Empty,
                Name = (string)process["name"],
                DisplayName = (string)process["displayName"] ?? (string)process["name"],
                Description = (string)process["description"] ?? string.Empty,
                IsWfClass = true
            };
        }

        private static JObject Process(int id)
        {
            return Stubs.SeedData.Array("processes").OfType<JObject>().FirstOrDefault(p => (int?)p["id"] == id);
        }

        private static CategoryInfo ToCategory(JObject category)
        {
            var info = new CategoryInfo
            {
                IdCategory = (int)category["id"],
                Name = (string)category["name"],
                DisplayName = (string)category["displayName"] ?? (string)category["name"],
                Description = (string)category["description"] ?? string.Empty,
                IsWfClass = false
            };
            info.CategoryInfoList = (category["processes"] as JArray ?? new JArray())
                .Select(id => Process((int)id)).Where(p => p != null)
                .Select(p => ToProcess(p, info.IdCategory)).ToList();
            return info;
        }

        public List<CApplicationVO> GetApplications(ICredential credential)
        {
            return Stubs.SeedData.Array("applications").OfType<JObject>().Select(ToApplication).ToList();
        }

        public CategoriesData GetProcessesTree(ICredential credential, int idApp, int idCategory, bool groupByApplication, bool filterStartEvent, AuthorizationObjectType authorizationContext)
        {
            var data = new CategoriesData { GroupByApplication = groupByApplication, ParentCategory = idCategory };
            foreach (JObject app in Stubs.SeedData.Array("applications").OfType<JObject>())
            {
                if (idApp != -1 && (int)app["id"] != idApp) continue;
                var nodes = new List<TreeCategory>();
                foreach (JObject category in (app["categories"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var info = ToCategory(category);
                    if (idCategory == -1)
                    {
                        nodes.Add(new TreeCategory { CategoryInfo = info, ChildsCategory = info.CategoryInfoList });
                    }
                    else if (info.IdCategory == idCategory)
                    {
                        nodes.AddRange(info.CategoryInfoList.Select(child => new TreeCategory { CategoryInfo = child, ChildsCategory = null }));
                    }
                }
                if (nodes.Count > 0 || idCategory == -1)
                {
                    data.ProcessTree[ToApplication(app)] = nodes;
                }
            }
            return data;
        }

        public List<CWorkflowClassVO> GetApplicationProcesses(ICredential credential, int idApp)
        {
            return Stubs.SeedData.Array("processes").OfType<JObject>()
                .Where(p => (int?)p["application"] == idApp)
                .Select(p => new CWorkflowClassVO
                {
                    WorkflowClassId = (int)p["id"],
                    WorkflowClassGuid = Guid.TryParse((string)p["guid"], out var guid) ? guid : (Guid?)null,
                    Name = (string)p["name"],
                    DisplayName = (string)p["displayName"] ?? (string)p["name"],
                    IdApplication = idApp
                }).ToList();
        }
    }
}
