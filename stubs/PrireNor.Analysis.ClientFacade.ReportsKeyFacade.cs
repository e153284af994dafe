// Stand-in for the missing product library PrireNor.Analysis.ClientFacade.ReportsKeyFacade: the
// services that list processes (with their versions) for the analytics reports, by key.
using System.Linq;
using Newtonsoft.Json.Linq;
using PrireNor.Defs;
using Prirenor.Injection.Attributes;

namespace PrireNor.Analysis.ClientFacade.ReportsKeyFacade
{
    public enum EReportsEmbeddedProcessKeyType
    {
        ReportsGetIncludeEmbedded,
        ReportsGetExcludeEmbedded
    }

    public partial interface IProcessListService
    {
        /// <summary>JSON {"processes":[{id, name, displayName, versions:[...]}]}.</summary>
        string GetProcessListVersion(ICredential credential);
    }

    public partial interface IProcessListServiceFactory
    {
        IProcessListService GetInstance(EReportsEmbeddedProcessKeyType key);
    }

    public partial class ProcessListService : IProcessListService
    {
        public ProcessListService(bool includeEmbedded)
        {
            IncludeEmbedded = includeEmbedded;
        }

        public bool IncludeEmbedded { get; }

        public string GetProcessListVersion(ICredential credential)
        {
            var processes = Stubs.ProcessEngine.Processes()
                .Where(p => IncludeEmbedded || Stubs.SeedData.Array("processes").OfType<JObject>().Any(s => (int?)s["id"] == p.Id && (bool?)s["embedded"] != true))
                .Select(p => new JObject
                {
                    ["id"] = p.Id,
                    ["guid"] = p.Guid,
                    ["name"] = p.Name,
                    ["displayName"] = p.DisplayName,
                    ["versions"] = new JArray(new JObject { ["id"] = p.Id, ["version"] = p.Version })
                });
            return new JObject { ["processes"] = new JArray(processes) }.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class ProcessListServiceFactory : IProcessListServiceFactory
    {
        public IProcessListService GetInstance(EReportsEmbeddedProcessKeyType key)
        {
            return new ProcessListService(key == EReportsEmbeddedProcessKeyType.ReportsGetIncludeEmbedded);
        }
    }
}
