// Stand-in for the missing product library PrireNor.WarmUp.Contract.Formatters: text formats of the
// warm-up's reports (an elapsed time).
using System;
using System.Globalization;

namespace PrireNor.WarmUp.Contract.Formatters
{
    public static partial class WarmUpFormatter
    {
        /// <summary>An elapsed time as seconds with milliseconds, e.g. "1.250 s".</summary>
        public static string Elapsed(TimeSpan elapsed)
        {
            return elapsed.TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture) + " s";
        }
    }
}
