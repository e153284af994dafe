// Stand-in for the missing product library PrireNor.Web.Interfaces.Operations: long operations (loads,
// exports) and their status; those left in process ("P") when the application stopped are marked
// finished ("F") at start.
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;

namespace PrireNor.Web.Interfaces.Operations
{
    public partial interface IOperationFacade
    {
        void FinishAllOperationsInProcess();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class OperationFacade : IOperationFacade
    {
        private readonly Dictionary<int, string> _statusById;

        public OperationFacade()
        {
            _statusById = Stubs.SeedData.Array("operations")
                .ToDictionary(o => (int)o["id"], o => (string)o["status"]);
        }

        public IDictionary<int, string> Status => _statusById;

        public void FinishAllOperationsInProcess()
        {
            lock (_statusById)
            {
                foreach (var id in _statusById.Where(o => o.Value == "P").Select(o => o.Key).ToList())
                {
                    _statusById[id] = "F";
                }
            }
        }
    }
}
