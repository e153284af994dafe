// Stand-in for the missing product library PrireNor.Web.Interfaces.Rest.Util: date conversions of the
// REST layer (client values to server dates; JavaScript epoch milliseconds).
using System;
using System.Globalization;

namespace PrireNor.Web.Interfaces.Rest.Util
{
    public static partial class DateExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly string[] Formats =
        {
            "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm", "MM/dd/yyyy"
        };

        /// <summary>
        /// A client value as a server (local) date: JavaScript epoch milliseconds, or an ISO or
        /// invariant date text; null when it is empty or not a date.
        /// </summary>
        public static DateTime? ObjectToServerDate(this object value)
        {
            if (value == null) return null;
            if (value is DateTime date) return date;
            var text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (text.Length == 0) return null;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var milliseconds))
            {
                return milliseconds.ToServerDate();
            }
            if (DateTime.TryParseExact(text, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var parsed))
            {
                return parsed.Kind == DateTimeKind.Utc ? parsed.ToLocalTime() : parsed;
            }
            return null;
        }

        /// <summary>JavaScript epoch milliseconds as a server (local) date.</summary>
        public static DateTime ToServerDate(this long milliseconds)
        {
            return Epoch.AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>A server (local) date as JavaScript epoch milliseconds.</summary>
        public static long ToJavaScript(this DateTime date)
        {
            var utc = date.Kind == DateTimeKind.Utc ? date : date.ToUniversalTime();
            return (long)(utc - Epoch).TotalMilliseconds;
        }
    }
}

namespace PrireNor.Web.Interfaces.Rest.Util
{
    using System;

    public static partial class DateTimeHelper
    {
        /// <summary>The milliseconds since 1970-01-01 UTC now.</summary>
        public static long GetCurrentUtcMilliseconds()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
