/*
 * Turns an ISO 8601 date text into the query engine's date string. The input is parsed, rewritten
 * in a fixed pattern, then rebuilt as the current culture's short date with each part padded to
 * two digits and joined by "/". A zero-padded time is appended when the fixed text matches the
 * date-time pattern. The class holds no fields and reads culture settings from the calling thread,
 * so its single shared instance can serve any caller.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Xml;
using Prirenor.Injection.Attributes;

namespace PrivaTo.Rest.oData.Utils
{
    ///<inheritdoc/>
    [DefaultInterfaceImplementation(LifetimeScope = LifetimeScopeType.Singleton)]
    class DateForQueryEngineUtil : IDateForQueryEngineUtil
    {
        ///<inheritdoc/>
        public string GetDateForQueryEngine(string Iso8601Date)
        {
            // Taking DateTime keeps the clock time written in the input and drops its offset, so
            // "2024-03-07T09:05:00+02:00" yields 09:05 and not a UTC time; text the UI culture
            // cannot parse makes Parse throw.
            var queryDate = DateTimeOffset.Parse(Iso8601Date, Thread.CurrentThread.CurrentUICulture).DateTime;
            // Puts the value into one known layout with no fraction or offset, so the exact parses
            // below see the same shape whatever the input looked like.
            var iso8601DateWithFractionAndOffsetNormalized = XmlConvert.ToString(queryDate, "yyyy-MM-ddTHH:mm:ss");

            if (DateTime.TryParseExact(iso8601DateWithFractionAndOffsetNormalized, "yyyy-MM-dd",
                        Thread.CurrentThread.CurrentUICulture, DateTimeStyles.None, out queryDate))
            {
                return GetStringDateAsQueryEngineLikes(queryDate);
            }
            else if (DateTime.TryParseExact(iso8601DateWithFractionAndOffsetNormalized, "yyyy-MM-ddTHH:mm:ss",
                       Thread.CurrentThread.CurrentUICulture, DateTimeStyles.None, out queryDate))
            {
                string qeDate = GetStringDateAsQueryEngineLikes(queryDate);
                // For example, 09:05:00 on 7 March 2024 under en-US gives "03/07/2024 09:05:00".
                qeDate = qeDate + " " + queryDate.Hour.ToString("D2") + ":" + queryDate.Minute.ToString("D2") + ":" + queryDate.Second.ToString("D2");
                return qeDate;
            }
            else
            {
                //Don't handle this cases, no OData V3 standar (time attribute values)
                return GetStringDateAsQueryEngineLikes(queryDate);
            }
        }

        /// <summary>
        /// Pads each part of the culture's short date to two digits and joins the parts with "/",
        /// e.g. "3/7/2024" or "3.7.2024" becomes "03/07/2024".
        /// </summary>
        private string GetStringDateAsQueryEngineLikes(DateTime date)
        {
            string qeDate = null;
            // The short date and its separator come from the current formatting culture, so the
            // order of day, month and year is that culture's.
            var qeShortDate = date.ToShortDateString();
            var separator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            // When the short date lacks the separator, the method returns null.
            if (!string.IsNullOrEmpty(qeShortDate) && qeShortDate.Contains(separator))
            {
                var split = qeShortDate.Split(new[] { separator }, StringSplitOptions.None);
                for (int i = 0; i < split.Length; i++)
                {
                    var element = split[i];
                    // Only one-character parts get a leading zero; the year and two-digit parts
                    // pass through unchanged.
                    if (element.Length == 1)
                        qeDate += "0" + element;
                    else
                        qeDate += element;
                    if (i != split.Length - 1)
                        qeDate += "/";
                }
            }
            return qeDate;
        }
    }
}
