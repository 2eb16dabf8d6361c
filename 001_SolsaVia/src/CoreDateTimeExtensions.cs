/*
 * Moves DateTime values between UTC, device-local and app time, and formats them with fixed
 * invariant-culture patterns. App time is an Unspecified-kind value on the clock of the profile's
 * time zone. That is why ToAppTime returns such a value unchanged, and why its own result can pass
 * through it again without being shifted twice.
 */
using System;
using System.Globalization;

namespace SolsaVia
{
    public static class CoreDateTimeExtensions
    {
        public static readonly string TimeFormat = "h:mm tt";
        public static readonly string WeekdayFormat = "dddd";
        public static readonly string ShortDateFormat = "d/M/yyyy";

        public static DateTime UtcToLocalTime(this DateTime dateTime)
        {
            DateTime _dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.Utc, TimeZoneInfo.Local);
            // The result is marked Local explicitly, so later conversions treat it as device time.
            return DateTime.SpecifyKind(_dateTime, DateTimeKind.Local);
        }

        /// <summary>
        /// Moves a UTC or local time to the wall clock of the profile's AppDefaultTimeZone (the
        /// device's zone without a profile). A time of unspecified kind is already app time.
        /// </summary>
        public static DateTime ToAppTime(this DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Unspecified) return dateTime;

            var timeZoneId = BaseApp.Profile?.AppDefaultTimeZone;
            // FindSystemTimeZoneById throws when the configured id is not known on the device; a
            // null id falls back to the device zone.
            var timeZone = timeZoneId == null ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
            // Marking the result Unspecified is what tags it as app time for the early return
            // above.
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTime(dateTime, timeZone), DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Invariant culture keeps "tt" and "dddd" in English whatever the device culture, e.g.
        /// 15:05 gives "3:05 PM" and a 5 March date gives "5/3/yyyy" order as day/month.
        /// </summary>
        public static string ToFormat(this DateTime dateTime, string format) =>
            dateTime.ToString(format, CultureInfo.InvariantCulture);

        public static string ToTimeFormat(this DateTime dateTime) => dateTime.ToFormat(TimeFormat);

        public static string ToWeekdayFormat(this DateTime dateTime) => dateTime.ToFormat(WeekdayFormat);

        public static string ToShortDateFormat(this DateTime dateTime) => dateTime.ToFormat(ShortDateFormat);
    }
}
