// Stand-in for the missing product library PrireNor.Organization.Calendars: a user's working calendar
// (its working-time schema, less the default holiday schema's dates).
using System;
using System.Linq;
using PrireNor.Organization.Holiday;
using PrireNor.Organization.WorkingTime;

namespace PrireNor.Organization.Calendars
{
    public partial class CalendarFacade
    {
        /// <summary>
        /// The minutes from the start of the date's day to the end of the user's working hours that
        /// day; null when the user does not work that day (a non-working week day or a holiday).
        /// </summary>
        public int? EndHourWorkingByDate(DateTime date, CUserPreferences preferences)
        {
            var schema = new OrganizationManager().getWorkingTimeSchemaByUserId(preferences?.IdUser ?? 0);
            if (schema == null) return null;
            if (HolidayManager.DefaultHolidayDates().Contains(date.Date)) return null;
            var day = schema.WorkingDays.Where(d => d.Day == date.DayOfWeek).OrderByDescending(d => d.End).FirstOrDefault();
            if (day == null) return null;
            return (int)day.End.TotalMinutes;
        }
    }
}
