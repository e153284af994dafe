/*
 * Looks up process tasks by Guid or by integer id; both overloads forward to the static
 * DataContext process store.
 */
namespace PrivaTo.Rest.oData.Utils.Utils
{
    using System;

    using Prirenor.BusinessEntities.Processes;
    using Prirenor.DataServices;
    using Prirenor.Injection.Attributes;

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public class DataContextUtilServices : IDataContextUtilServices
    {
        public Task GetTask(Guid idTask)
        {
            return DataContext.Processes.GetTask(idTask);
        }

        public Task GetTask(int idTask)
        {
            return DataContext.Processes.GetTask(idTask);
        }
    }
}
