// Stand-in for the FluentDateTime package (not served): the two date steps AppStoreConnectApi calls.
using System;
using System.Globalization;

namespace FluentDateTime
{
    public static class DateTimeExtensions
    {
        /// <summary>The last moment of the week that holds the date, the week starting on the current culture's first day.</summary>
        public static DateTime EndOfWeek(this DateTime date)
        {
            var firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            var start = date.Date.AddDays(-(((int)date.DayOfWeek - (int)firstDay + 7) % 7));
            return start.AddDays(7).AddTicks(-1);
        }

        public static DateTime WeekEarlier(this DateTime date) => date.AddDays(-7);
    }
}
