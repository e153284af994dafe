// Stand-in for the missing product library Prirenor.Metadata.MaintenanceWindow: the maintenance windows
// (periods when the service is down for maintenance) and their messages, kept in memory and seeded from
// the seed data's "maintenanceWindows" (start/end, or startsInHours/hours relative to the process start).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Prirenor.Metadata.MaintenanceWindow
{
    /// <summary>One maintenance window: the service is down from Start until End.</summary>
    public partial class MaintenanceWindowSchedule
    {
        public Guid Id { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        /// <summary>The message shown while the window is open (the customized down message).</summary>
        public string DownMessage { get; set; }

        /// <summary>The notice shown before the window opens.</summary>
        public string UpcomingMessage { get; set; }

        /// <summary>How long before Start the notice is shown.</summary>
        public TimeSpan NoticeBefore { get; set; } = TimeSpan.FromDays(7);

        public DateTime ModifiedDate { get; set; }

        public bool IsOpenAt(DateTime moment) => Start <= moment && moment < End;
    }

    /// <summary>The customized message shown while the service is down.</summary>
    public partial class DownMessageMaintenanceWindow
    {
        public Guid? Id { get; set; }

        public string Message { get; set; }

        /// <summary>Whether a maintenance window is open now.</summary>
        public bool IsOpen { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }

    /// <summary>The notice of a maintenance window to come.</summary>
    public partial class AlertMessageMaintenanceWindow
    {
        public Guid Id { get; set; }

        public string Message { get; set; }

        public DateTime ModifiedDate { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }

    /// <summary>The maintenance windows of this process.</summary>
    public static partial class MaintenanceWindowStore
    {
        /// <summary>The message shown while a window is open and it has none of its own.</summary>
        public const string DefaultDownMessage = "The service is down for maintenance.";

        private static readonly object _lock = new object();
        private static List<MaintenanceWindowSchedule> _windows;

        private static List<MaintenanceWindowSchedule> Windows
        {
            get
            {
                if (_windows == null)
                {
                    _windows = Seed();
                }
                return _windows;
            }
        }

        private static List<MaintenanceWindowSchedule> Seed()
        {
            var now = DateTime.Now;
            var windows = new List<MaintenanceWindowSchedule>();
            foreach (JObject seed in Stubs.SeedData.Array("maintenanceWindows"))
            {
                var start = seed["start"] != null ? seed.Value<DateTime>("start") : now.AddHours(seed.Value<double?>("startsInHours") ?? 0);
                var end = seed["end"] != null ? seed.Value<DateTime>("end") : start.AddHours(seed.Value<double?>("hours") ?? 1);
                windows.Add(new MaintenanceWindowSchedule
                {
                    Id = seed["id"] != null ? Guid.Parse(seed.Value<string>("id")) : Guid.NewGuid(),
                    Start = start,
                    End = end,
                    DownMessage = seed.Value<string>("downMessage"),
                    UpcomingMessage = seed.Value<string>("upcomingMessage"),
                    NoticeBefore = TimeSpan.FromHours(seed.Value<double?>("noticeHours") ?? 24 * 7),
                    ModifiedDate = seed["modified"] != null ? seed.Value<DateTime>("modified") : now
                });
            }
            return windows;
        }

        public static List<MaintenanceWindowSchedule> All()
        {
            lock (_lock)
            {
                return Windows.OrderBy(w => w.Start).ToList();
            }
        }

        /// <summary>Adds a window, or replaces the one of the same Id.</summary>
        public static void Save(MaintenanceWindowSchedule window)
        {
            lock (_lock)
            {
                Windows.RemoveAll(w => w.Id == window.Id);
                window.ModifiedDate = DateTime.Now;
                Windows.Add(window);
            }
        }

        public static bool Remove(Guid id)
        {
            lock (_lock)
            {
                return Windows.RemoveAll(w => w.Id == id) > 0;
            }
        }

        /// <summary>The window open at the moment, if any.</summary>
        public static MaintenanceWindowSchedule OpenAt(DateTime moment)
        {
            return All().FirstOrDefault(w => w.IsOpenAt(moment));
        }

        /// <summary>The next window to open after the moment whose notice period has begun, if any.</summary>
        public static MaintenanceWindowSchedule UpcomingAt(DateTime moment)
        {
            return All().FirstOrDefault(w => w.Start > moment && w.Start - w.NoticeBefore <= moment);
        }
    }
}
