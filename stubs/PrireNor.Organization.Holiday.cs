// Stand-in for the missing product library PrireNor.Organization.Holiday: the holiday schemas, kept in
// memory and seeded from stubs/seed.json ("holidays"); the default schema's dates are non-working
// days for the working-time calculations (PrireNor.Util.CHelper, PrireNor.Organization.Calendars).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Prirenor.Injection.Attributes;
using Prirenor.Metadata.ProcessEngine.Calendar;

namespace PrireNor.Organization.Holiday
{
    public partial interface IHolidayManager
    {
        List<HolidaySchema> GetAllHolidays();

        /// <summary>The schema, or null when there is none with that id.</summary>
        HolidaySchema GetHoliday(Guid id);

        /// <summary>
        /// Replaces dates of a schema: datesToReplace has lists Delete and Add of DateInfo (the dates
        /// to remove, then the dates to add). False when there is no schema with that id.
        /// </summary>
        bool UpdateHoliday(Guid id, object datesToReplace);
    }

    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    public partial class HolidayManager : IHolidayManager
    {
        private static readonly object _lock = new object();
        private static List<HolidaySchema> _schemas;

        private static List<HolidaySchema> Schemas
        {
            get
            {
                if (_schemas == null)
                {
                    _schemas = Stubs.SeedData.Array("holidays").OfType<JObject>().Select(s => s.ToObject<HolidaySchema>()).ToList();
                    if (_schemas.Count > 0 && !_schemas.Any(s => s.IsDefault)) _schemas[0].IsDefault = true;
                }
                return _schemas;
            }
        }

        private static HolidaySchema Copy(HolidaySchema schema)
        {
            return schema == null ? null : JObject.FromObject(schema).ToObject<HolidaySchema>();
        }

        /// <summary>The non-working dates of the default schema.</summary>
        public static HashSet<DateTime> DefaultHolidayDates()
        {
            lock (_lock)
            {
                var schema = Schemas.FirstOrDefault(s => s.IsDefault);
                return new HashSet<DateTime>((schema?.Dates ?? new List<DateInfo>()).Select(d => d.Date.Date));
            }
        }

        public List<HolidaySchema> GetAllHolidays()
        {
            lock (_lock)
            {
                return Schemas.Select(Copy).ToList();
            }
        }

        public HolidaySchema GetHoliday(Guid id)
        {
            lock (_lock)
            {
                return Copy(Schemas.FirstOrDefault(s => s.Id == id));
            }
        }

        private static IEnumerable<DateInfo> Dates(object datesToReplace, string property)
        {
            var value = datesToReplace?.GetType().GetProperty(property)?.GetValue(datesToReplace) as IEnumerable;
            return value == null ? Enumerable.Empty<DateInfo>() : value.OfType<DateInfo>();
        }

        public bool UpdateHoliday(Guid id, object datesToReplace)
        {
            lock (_lock)
            {
                var schema = Schemas.FirstOrDefault(s => s.Id == id);
                if (schema == null) return false;
                var delete = new HashSet<DateTime>(Dates(datesToReplace, "Delete").Select(d => d.Date.Date));
                schema.Dates.RemoveAll(d => delete.Contains(d.Date.Date));
                foreach (var date in Dates(datesToReplace, "Add"))
                {
                    schema.Dates.RemoveAll(d => d.Date.Date == date.Date.Date);
                    schema.Dates.Add(new DateInfo { Date = date.Date.Date, Description = date.Description });
                }
                schema.Dates.Sort((a, b) => a.Date.CompareTo(b.Date));
                return true;
            }
        }
    }
}
