// Stand-in for the missing product library Prirenor.Metadata.ProcessEngine.Calendar: holiday schemas
// (named sets of non-working dates) of the process engine's calendars.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prirenor.Metadata.ProcessEngine.Calendar
{
    public partial class DateInfo
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public partial class HolidaySchema
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>Whether users' working time follows this schema.</summary>
        [JsonProperty("isDefault")]
        public bool IsDefault { get; set; }

        [JsonProperty("dates")]
        public List<DateInfo> Dates { get; set; } = new List<DateInfo>();
    }
}
