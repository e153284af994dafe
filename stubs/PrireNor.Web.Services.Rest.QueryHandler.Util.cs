// Stand-in for the missing product library PrireNor.Web.Services.Rest.QueryHandler.Util: the query
// utilities' value formatting (dates as the query endpoints write them).
using System;
using System.Globalization;

namespace PrireNor.Web.Services.Rest.QueryHandler.Util
{
    public partial class Util
    {
        /// <summary>The user the dates are written for (his time zone, when he has one).</summary>
        public PrireNor.Defs.ICredential Credential { get; set; }

        /// <summary>Date and time as "yyyy-MM-ddTHH:mm:ss" (invariant), whatever the culture.</summary>
        public string FormatDateTimeNoGlobalizationDate(DateTime? date)
        {
            return FormatDateTime(date);
        }

        /// <summary>A date as "yyyy-MM-dd", or with its time as "yyyy-MM-ddTHH:mm:ss"; empty for no date
        /// (null or DateTime.MinValue).</summary>
        public string FormatDateNoGlobalizationDate(DateTime? date, bool withTime = false)
        {
            if (!date.HasValue || date.Value == DateTime.MinValue) return string.Empty;
            return withTime ? FormatDateTime(date) : date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>A date as the client shows it ("yyyy-MM-ddTHH:mm:ss", or "yyyy-MM-dd" without time).</summary>
        public string FormatDate(DateTime? date, bool hasTime = true)
        {
            return FormatDateNoGlobalizationDate(date, hasTime);
        }

        /// <summary>Date and time as "yyyy-MM-ddTHH:mm:ss" (invariant); empty for no date.</summary>
        public string FormatDateTime(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : string.Empty;
        }
    }
}

namespace PrireNor.Web.Services.Rest.QueryHandler.Util
{
    public partial class Util
    {
        /// <summary>The state label the query engine filters workitems by: "Running" for pending/open/running, "Completed" for
        /// completed/closed/finished, "Aborted" for aborted/cancelled; other text as given.</summary>
        public string GetStateName(string state)
        {
            switch ((state ?? string.Empty).Trim().Trim('\'').ToLowerInvariant())
            {
                case "pending": case "open": case "running": case "1": return "Running";
                case "completed": case "closed": case "finished": case "2": return "Completed";
                case "aborted": case "cancelled": case "canceled": case "3": return "Aborted";
                default: return state;
            }
        }
    }
}
