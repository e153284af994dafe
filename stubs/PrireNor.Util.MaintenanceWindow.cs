// Stand-in for the missing product library PrireNor.Util.MaintenanceWindow: the maintenance window
// manager, which polls the maintenance windows (Prirenor.Metadata.MaintenanceWindow) and gives the
// down message and the notice of the next window.
using System;
using System.Threading;
using PrireNor.EntityManager.MaintenanceWindow;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.MaintenanceWindow;

namespace PrireNor.Util.MaintenanceWindow
{
    public partial interface IMaintenanceWindowManager
    {
        void StartMaintenceWindowPoll();

        void VerifyMaintenceWindowPoll();

        DownMessageMaintenanceWindow GetCustomizeMessage();

        AlertMessageMaintenanceWindow GetUpcomingMessage();
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class MaintenanceWindowManager : IMaintenanceWindowManager, IDisposable
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);
        private readonly object _lock = new object();
        private Timer _timer;

        /// <summary>The state seen by the last poll.</summary>
        public MaintenanceWindowState LastState { get; private set; }

        public DateTime? LastPolled { get; private set; }

        public bool Polling => _timer != null;

        /// <summary>Starts polling the windows' state every 30 seconds (once).</summary>
        public void StartMaintenceWindowPoll()
        {
            lock (_lock)
            {
                if (_timer == null)
                {
                    _timer = new Timer(_ => Poll(), null, TimeSpan.Zero, PollInterval);
                }
            }
        }

        /// <summary>Restarts the poll if it is not running.</summary>
        public void VerifyMaintenceWindowPoll()
        {
            if (!Polling)
            {
                StartMaintenceWindowPoll();
            }
        }

        private void Poll()
        {
            LastState = new MaintenanceWindowOperations().GetMaintenanceWindowState();
            LastPolled = DateTime.Now;
        }

        public DownMessageMaintenanceWindow GetCustomizeMessage()
        {
            var open = MaintenanceWindowStore.OpenAt(DateTime.Now);
            if (open == null)
            {
                return new DownMessageMaintenanceWindow { IsOpen = false, Message = string.Empty };
            }
            return new DownMessageMaintenanceWindow
            {
                Id = open.Id,
                IsOpen = true,
                Message = string.IsNullOrEmpty(open.DownMessage) ? MaintenanceWindowStore.DefaultDownMessage : open.DownMessage,
                StartDate = open.Start,
                EndDate = open.End
            };
        }

        /// <summary>The notice of the next window whose notice period has begun; null when none.</summary>
        public AlertMessageMaintenanceWindow GetUpcomingMessage()
        {
            var upcoming = MaintenanceWindowStore.UpcomingAt(DateTime.Now);
            if (upcoming == null)
            {
                return null;
            }
            return new AlertMessageMaintenanceWindow
            {
                Id = upcoming.Id,
                Message = string.IsNullOrEmpty(upcoming.UpcomingMessage)
                    ? "Maintenance is scheduled from " + upcoming.Start.ToString("u") + " to " + upcoming.End.ToString("u") + "."
                    : upcoming.UpcomingMessage,
                ModifiedDate = upcoming.ModifiedDate,
                StartDate = upcoming.Start,
                EndDate = upcoming.End
            };
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
