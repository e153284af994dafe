// Stand-in for the missing product library PrireNor.BL: business-layer helpers (date conversion
// between the server's time zone and a user's).
using System;

namespace PrireNor.BL
{
    public partial class CBLGlobalization
    {
        private readonly TimeZoneInfo _clientZone;

        /// <summary>The user's time zone (a TimeZoneInfo id); unknown or empty means the server's.</summary>
        public CBLGlobalization(string timeZoneName)
        {
            _clientZone = TimeZoneInfo.Local;
            if (!string.IsNullOrEmpty(timeZoneName))
            {
                try
                {
                    _clientZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneName);
                }
                catch (TimeZoneNotFoundException)
                {
                }
                catch (InvalidTimeZoneException)
                {
                }
            }
        }

        public DateTime ServerDateToClientDate(DateTime serverDate)
        {
            var local = DateTime.SpecifyKind(serverDate, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(local, TimeZoneInfo.Local, _clientZone);
        }

        public DateTime ClientDateToServerDate(DateTime clientDate)
        {
            var local = DateTime.SpecifyKind(clientDate, DateTimeKind.Unspecified);
            return TimeZoneInfo.ConvertTime(local, _clientZone, TimeZoneInfo.Local);
        }
    }
}
