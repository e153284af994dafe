// Stand-in for the missing product library Prirenor.Metadata.Scheduler: a job's schedule in the metadata
// (its start and, if recurring, its interval).
using System;

namespace Prirenor.Metadata.Scheduler
{
    public partial class Schedule : IComparable<Schedule>, IComparable
    {
        public DateTime StartDate { get; set; }

        public bool Recurring { get; set; }

        /// <summary>Minutes between runs of a recurring schedule.</summary>
        public int IntervalMinutes { get; set; }

        /// <summary>The first run at or after the moment; DateTime.MaxValue when there is none.</summary>
        public DateTime NextRunAfter(DateTime moment)
        {
            if (StartDate >= moment) return StartDate;
            if (!Recurring || IntervalMinutes <= 0) return DateTime.MaxValue;
            var periods = Math.Ceiling((moment - StartDate).TotalMinutes / IntervalMinutes);
            return StartDate.AddMinutes(periods * IntervalMinutes);
        }

        /// <summary>Schedules order by their start.</summary>
        public int CompareTo(Schedule other) => other == null ? 1 : StartDate.CompareTo(other.StartDate);

        public int CompareTo(object obj) => CompareTo(obj as Schedule);
    }
}
