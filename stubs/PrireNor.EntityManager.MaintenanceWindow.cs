// Stand-in for the missing product library PrireNor.EntityManager.MaintenanceWindow: the maintenance
// window operations, answering whether a maintenance window is open now (from the windows that
// Prirenor.Metadata.MaintenanceWindow keeps).
using System;
using Prirenor.Metadata.MaintenanceWindow;

namespace PrireNor.EntityManager.MaintenanceWindow
{
    public enum MaintenanceWindowState
    {
        Closed = 0,
        Open = 1
    }

    public partial interface IMaintenanceWindowOperations
    {
        MaintenanceWindowState GetMaintenanceWindowState();
    }

    public partial class MaintenanceWindowOperations : IMaintenanceWindowOperations
    {
        public MaintenanceWindowState GetMaintenanceWindowState()
        {
            return MaintenanceWindowStore.OpenAt(DateTime.Now) != null ? MaintenanceWindowState.Open : MaintenanceWindowState.Closed;
        }
    }
}
