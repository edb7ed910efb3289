/*
 * Converts DateTime values between a named time zone and UTC using the NodaTime tz database, and
 * supplies format strings for showing dates and times. Each conversion reads the input's date and
 * time fields as wall-clock time in the source zone, builds a ZonedDateTime there, moves it to the
 * target zone, and returns the DateTime part of that offset, with Kind ignored. A null zone name
 * means the device's local zone.
 */
namespace RapidServiceRequest.Common
{
    using System;
    using System.Globalization;
    using NodaTime;
    using Xamarin.Essentials;

    public static class DateTimeUtil
    {
        /// <summary>
        /// Example: 09:00 given in a zone at UTC+2 comes back as 07:00.
        /// </summary>
        public static DateTime LocalToUtc(this DateTime dt, string timeZone = null)
        {
            var dT = GetZonedDateTimeFromDateTime(dt, timeZone);
            return dT.WithZone(GetTimeZone("UTC")).ToDateTimeOffset().DateTime;
        }

        public static DateTime LocalToUtc(DateTimeOffset dto, string timeZone = null)
        {
            return LocalToUtc(dto.DateTime, timeZone);
        }

        public static DateTime UtcToLocal(this DateTime dt, string timeZone = null)
        {
            var dT = GetZonedDateTimeFromDateTime(dt, "UTC");
            return dT.WithZone(GetTimeZone(timeZone)).ToDateTimeOffset().DateTime;
        }

        public static DateTime UtcToLocal(this DateTimeOffset dto, string timeZone = null)
        {
            return UtcToLocal(dto.UtcDateTime, timeZone);
        }

        /// <summary>
        /// An Id that the tz database does not contain throws rather than falling back to UTC.
        /// </summary>
        private static DateTimeZone GetTimeZone(string timeZone = null)
        {
            if(timeZone == null)
            {
                timeZone = TimeZoneInfo.Local.Id;
            }
            var tzone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(timeZone);
            if (tzone == null)
            {
                throw new Exception("Time zone is invalid.");
            }

            return tzone;
        }

        private static ZonedDateTime GetZonedDateTimeFromDateTime(DateTime dt, string timeZone = null)
        {
            var tzone = GetTimeZone(timeZone);

            LocalDateTime localDateTime = LocalDateTime.FromDateTime(dt);
            // InZoneLeniently moves a time inside a spring-forward gap later by the gap's length
            // and picks the earlier of two times in a fall-back overlap, so daylight-saving
            // transitions do not throw.
            return localDateTime.InZoneLeniently(tzone);
        }

        public static class Constants
        {
            public static string DateFormatShort => CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            public static string DateFormatLong => "MMMM d, yyyy";
            public static string DateFormatShortMonth => "MMM d, yyyy";
            public static string TimeFormat => isUseMilitaryTime ? "H:mm" : "h:mm tt";

            /// <summary>
            /// The backslash escapes the "t" format specifier, so "at" appears literally between
            /// the date and the time.
            /// </summary>
            public static string DateTimeFormat => DateFormatShort + @" a\t " + TimeFormat;

            /// <summary>
            /// Read from preferences on every access, so a changed setting affects the next
            /// TimeFormat use; false gives the 12-hour "h:mm tt" pattern.
            /// </summary>
            private static bool isUseMilitaryTime => Preferences.Get("is_use_military_time", false);
        }
    }
}
