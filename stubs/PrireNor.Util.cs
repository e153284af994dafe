// Stand-in for the missing product library PrireNor.Util: helpers of the process engine (a user's
// effective working time, in minutes, between two dates: its working-time schema's hours, less the default
// holiday schema's dates and the periods the user marked as not worked).
using System;
using System.Collections.Generic;
using System.Linq;
using PrireNor.Organization;
using PrireNor.Organization.Holiday;
using PrireNor.Organization.Users;
using PrireNor.Organization.WorkingTime;

namespace PrireNor.Util
{
    public static partial class CHelper
    {
        /// <summary>The minutes the user works between the two dates; KeyNotFoundException for an unknown user.</summary>
        public static double getEffectiveDurationForUser(int idUser, DateTime fromDate, DateTime toDate)
        {
            var manager = new OrganizationManager();
            var schema = manager.getWorkingTimeSchemaByUserId(idUser) ?? throw new KeyNotFoundException($"User {idUser} does not exist.");
            if (toDate <= fromDate) return 0;
            var holidays = HolidayManager.DefaultHolidayDates();
            var offPeriods = manager.getWorkingTimeUserDataCollection(idUser).Where(d => !d.Working).ToList();
            double seconds = 0;
            for (var day = fromDate.Date; day <= toDate.Date; day = day.AddDays(1))
            {
                if (holidays.Contains(day)) continue;
                foreach (var hours in schema.WorkingDays.Where(d => d.Day == day.DayOfWeek))
                {
                    var start = Max(day + hours.Start, fromDate);
                    var end = Min(day + hours.End, toDate);
                    if (end <= start) continue;
                    seconds += (end - start).TotalSeconds;
                    foreach (var off in offPeriods)
                    {
                        var offStart = Max(start, off.From);
                        var offEnd = Min(end, off.To);
                        if (offEnd > offStart) seconds -= (offEnd - offStart).TotalSeconds;
                    }
                }
            }
            return Math.Max(0, seconds) / 60;
        }

        /// <summary>As getEffectiveDurationForUser, for the user of that Guid.</summary>
        public static double getEffectiveDurationForUserGuid(string idUser, DateTime fromDate, DateTime toDate)
        {
            var record = UserDirectory.Find(Guid.Parse(idUser)) ?? throw new KeyNotFoundException($"User {idUser} does not exist.");
            return getEffectiveDurationForUser(record.Id, fromDate, toDate);
        }

        private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;

        private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;
    }
}

namespace PrireNor.Util
{
    public static partial class CHelper
    {
        private static readonly List<string> _traces = new List<string>();

        /// <summary>The trace lines written, oldest first (the last 500).</summary>
        public static List<string> Traces
        {
            get { lock (_traces) { return _traces.ToList(); } }
        }

        /// <summary>Writes a trace line under the category (to the process's trace listeners, and kept).</summary>
        public static void trace(string category, string message)
        {
            var line = DateTime.Now.ToString("o") + " [" + category + "] " + message;
            lock (_traces)
            {
                _traces.Add(line);
                if (_traces.Count > 500) _traces.RemoveAt(0);
            }
            System.Diagnostics.Trace.WriteLine(line);
        }
    }
}

namespace PrireNor.Util
{
    using System.Text.RegularExpressions;

    public static partial class SecurityUtils
    {
        /// <summary>The value without the characters that could break out of HTML or script (&lt; &gt; " ' ` ; ( ) \ and line breaks); null stays null.</summary>
        public static string sanitizeData(string value)
        {
            return value == null ? null : Regex.Replace(value, "[<>\"'`;()\\\\\\r\\n]", "");
        }
    }
}
