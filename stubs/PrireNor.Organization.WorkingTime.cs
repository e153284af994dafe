// Stand-in for the missing product library PrireNor.Organization.WorkingTime: working-time schemas
// (working days and hours) and a user's own working-time data (days off, extra days).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PrireNor.Organization.WorkingTime
{
    /// <summary>The working hours of one week day.</summary>
    public partial class CWorkingDay
    {
        public DayOfWeek Day { get; set; }
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
    }

    /// <summary>A working-time schema.</summary>
    public partial class CWorkingTimeSchema
    {
        public static readonly Guid DefaultId = new Guid("57a0d000-0001-4c1e-9a1d-000000000001");

        /// <summary>The schemas of the installation: a Monday-to-Friday 8:00-17:00 one and a 24x7 one.</summary>
        public static readonly IReadOnlyList<CWorkingTimeSchema> All = new List<CWorkingTimeSchema>
        {
            Week(DefaultId, "Standard", new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }, 8, 17),
            Week(new Guid("57a0d000-0002-4c1e-9a1d-000000000002"), "AlwaysOn", (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek)), 0, 24)
        };

        private static CWorkingTimeSchema Week(Guid id, string name, DayOfWeek[] days, int from, int to)
        {
            var schema = new CWorkingTimeSchema { Id = id, Name = name };
            foreach (var day in days)
            {
                schema.WorkingDays.Add(new CWorkingDay { Day = day, Start = TimeSpan.FromHours(from), End = TimeSpan.FromHours(to) });
            }
            return schema;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<CWorkingDay> WorkingDays { get; set; } = new List<CWorkingDay>();
    }

    /// <summary>A user's own working-time entry: a period that is (or is not) worked.</summary>
    public partial class CWorkingTimeUserData
    {
        public Guid Id { get; set; }
        public int IdUser { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public bool Working { get; set; }
        public string Description { get; set; }
    }

    public partial class CWorkingTimeUserDataCollection : List<CWorkingTimeUserData>
    {
    }

    /// <summary>The working-time data a client sends for a user.</summary>
    public partial class WorkingTimeSchemaData
    {
        [JsonProperty("userData")]
        public List<CWorkingTimeUserData> UserData { get; set; } = new List<CWorkingTimeUserData>();
    }
}
