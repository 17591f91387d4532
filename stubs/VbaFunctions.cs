// Stand-in for the VBA functions that Jet SQL calls, in just the forms that the reports use.
// Dates are kept as 'yyyy-MM-dd' text, so that they compare in order.
namespace JetStandIn
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// VBA functions declared on each connection of the stand-in
    /// </summary>
    internal static class VbaFunctions
    {
        /// <summary>
        /// Forms of a date value: as stored, with a month name, else day first (as CDate reads dd/mm/yyyy)
        /// </summary>
        private static readonly string[] ValueDateFormats = { "yyyy-MM-dd", "d/MMM/yyyy", "d/M/yyyy" };

        /// <summary>
        /// Declares the functions on an open connection
        /// </summary>
        /// <param name="connection">Open connection</param>
        public static void Declare(SqliteConnection connection)
        {
            Func<object, string> toStored = value => IsNull(value) ? null : Stored(ToDate(value));
            connection.CreateFunction("JetIsNull", (object value) => IsNull(value), true);
            connection.CreateFunction("Format", (object value, string format) => IsNull(value) ? null : ToDate(value).ToString(NetFormat(format), CultureInfo.InvariantCulture), true);
            connection.CreateFunction("DateAdd", (string interval, long number, object value) => IsNull(value) ? null : Stored(AddInterval(interval, (int)number, ToDate(value))), true);
            connection.CreateFunction("Day", (object value) => IsNull(value) ? null : (object)ToDate(value).Day, true);
            connection.CreateFunction("DateValue", toStored, true);
            connection.CreateFunction("CDate", toStored, true);
            connection.CreateFunction("Mid", (string text, long start) => text == null ? null : Mid(text, start, text.Length), true);
            connection.CreateFunction("Mid", (string text, long start, long length) => text == null ? null : Mid(text, start, length), true);
            connection.CreateFunction("Int", (object value) => IsNull(value) ? null : (object)(long)Math.Floor(Convert.ToDouble(value, CultureInfo.InvariantCulture)), true);
            connection.CreateFunction("Len", (string text) => text == null ? null : (object)text.Length, true);
        }

        /// <summary>
        /// Whether a SQL value is null
        /// </summary>
        private static bool IsNull(object value)
        {
            return value == null || value is DBNull;
        }

        /// <summary>
        /// Part of a text from a 1-based position, as VBA's Mid
        /// </summary>
        private static string Mid(string text, long start, long length)
        {
            int from = (int)Math.Min(start - 1, text.Length);
            return text.Substring(from, (int)Math.Min(length, text.Length - from));
        }

        /// <summary>
        /// Reads a date value
        /// </summary>
        private static DateTime ToDate(object value)
        {
            return DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), ValueDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// Writes a date as it is stored
        /// </summary>
        private static string Stored(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// VBA date format (dd, mm, mmm, yyyy, in any case) as .NET's
        /// </summary>
        private static string NetFormat(string format)
        {
            return Regex.Replace(format.ToLowerInvariant(), "m+", m => m.Value.ToUpperInvariant());
        }

        /// <summary>
        /// DateAdd of the intervals 'yyyy' and 'm'
        /// </summary>
        private static DateTime AddInterval(string interval, int number, DateTime date)
        {
            switch (interval.ToLowerInvariant())
            {
                case "yyyy":
                    return date.AddYears(number);
                case "m":
                    return date.AddMonths(number);
                default:
                    throw new ArgumentException("DateAdd interval not supported by the Jet stand-in: " + interval);
            }
        }
    }
}
