/*
 * Converts DateTime values to and from the server's text forms: UNIX seconds, 'yyyy-MM-dd
 * HH:mm:ss', and ISO 8601 with an offset. All of them use the invariant culture, so the text does
 * not change with the user's locale. The Japan-time parser reads the plain full form as UTC+9 and
 * converts it to the machine's local time.
 */
using System;
using System.Globalization;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// サーバーとやり取りする日時の文字列表現
    /// </summary>
    public static class VCSDateTimeExtension
    {
        private const string fullFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// K writes the value's offset according to its Kind: '+09:00' for local time in that zone,
        /// 'Z' for UTC, and nothing for Unspecified.
        /// </summary>
        private const string iso8601ExtendedFormat = "yyyy-MM-dd'T'HH:mm:ssK";
        private static readonly TimeSpan jpnOffset = TimeSpan.FromHours(9);

        /// <summary>
        /// UNIX時間（秒）
        /// </summary>
        public static string unixTimeStampRepresentation(this DateTime date)
        {
            // The DateTimeOffset constructor goes by Kind, treating Local and Unspecified values
            // as local time and Utc values as UTC, before counting seconds from the UNIX epoch.
            return new DateTimeOffset(date).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        }

        public static string FullRepresentation(this DateTime date)
        {
            return date.ToString(fullFormat, CultureInfo.InvariantCulture);
        }

        public static string ISO8601ExtendedRepresentation(this DateTime date)
        {
            return date.ToString(iso8601ExtendedFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime datetimeWithFull(string text)
        {
            return DateTime.ParseExact(text, fullFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ISO 8601拡張形式。空なら DateTime.MinValue
        /// </summary>
        public static DateTime datetimeWithISO8601Extended(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return DateTime.MinValue;
            }
            return DateTime.ParseExact(text, iso8601ExtendedFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 日本時間の日時（yyyy-MM-dd HH:mm:ss）を現地時間にする
        /// </summary>
        public static DateTime datetimeWithJPN(string text)
        {
            var jpn = datetimeWithFull(text);
            // ParseExact returns an Unspecified Kind, which this constructor accepts with any
            // offset. For example, 09:00 Japan time is 00:00 UTC, shown as 01:00 on a UTC+1
            // machine.
            return new DateTimeOffset(jpn, jpnOffset).LocalDateTime;
        }
    }
}
