// Stand-in for the missing product library PrireNor.Web.Services.Rest.CaseSecurity.Facade: case
// security (which processes give a user access to cases by case security), over the applications'
// process tree and the in-memory process engine's cases.
using System.Collections.Generic;
using System.Linq;
using PrireNor.Defs;
using PrireNor.Defs.WFES;
using PrireNor.Web.Services.Rest.ApplicationHandler.Facade;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.Authorization;

namespace PrireNor.Web.Services.Rest.CaseSecurity.Facade
{
    public partial interface ICaseSecurityHandlerFacade
    {
        List<CApplicationVO> GetApplications(ICredential credential);

        CategoriesData GetProcessesTree(ICredential credential, int idApp, int idCategory, bool groupByApplication, bool sortBySpecificationCategory,
            AuthorizationObjectType authorizationContext, int idUser, bool getFullProcessInformation, bool filterStartEvent);

        /// <summary>Of the processes given, those whose cases the user reaches through case security (he
        /// created a case of it or has had a workitem of one).</summary>
        IEnumerable<long> GetProcessesWithCaseSecurity(int idUser, List<int> idProcesses);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class CaseSecurityHandlerFacade : ICaseSecurityHandlerFacade
    {
        private readonly ApplicationHandlerFacade _applications = new ApplicationHandlerFacade();

        public List<CApplicationVO> GetApplications(ICredential credential)
        {
            return _applications.GetApplications(credential);
        }

        public CategoriesData GetProcessesTree(ICredential credential, int idApp, int idCategory, bool groupByApplication, bool sortBySpecificationCategory,
            AuthorizationObjectType authorizationContext, int idUser, bool getFullProcessInformation, bool filterStartEvent)
        {
            var tree = _applications.GetProcessesTree(credential, idApp, idCategory, groupByApplication, filterStartEvent, authorizationContext);
            if (sortBySpecificationCategory)
            {
                foreach (var key in tree.ProcessTree.Keys.ToList())
                {
                    tree.ProcessTree[key] = tree.ProcessTree[key].OrderBy(t => t.CategoryInfo.DisplayName).ToList();
                }
            }
            return tree;
        }

        public IEnumerable<long> GetProcessesWithCaseSecurity(int idUser, List<int> idProcesses)
        {
            var wanted = new HashSet<int>(idProcesses ?? new List<int>());
            return Stubs.ProcessEngine.Cases()
                .Where(c => wanted.Contains(c.ProcessId) && Stubs.ProcessEngine.IsParticipant(c, idUser))
                .Select(c => (long)c.ProcessId).Distinct().ToList();
        }
    }
}
