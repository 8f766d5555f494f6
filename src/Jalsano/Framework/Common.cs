/*
 * ConvertToInt and ConvertToDateTime both go through ConvertToString first, so null and DBNull
 * become an empty string that then fails to parse and takes the fallback value.
 */
using System;

namespace Jalsano.Framework
{
    /// <summary>
    /// Conversions of database and control values; DBNull and empty values give 0, "" or DefaultDate.
    /// </summary>
    public static class Common
    {
        public static readonly DateTime DefaultDate = DateTime.MinValue;

        public static int ConvertToInt(object value)
        {
            int result;
            // int.TryParse uses the current culture and accepts only whole numbers, so "42" gives
            // 42 but "12.5" gives 0.
            return int.TryParse(ConvertToString(value), out result) ? result : 0;
        }

        public static string ConvertToString(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        public static DateTime ConvertToDateTime(object value)
        {
            DateTime result;
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            return DateTime.TryParse(ConvertToString(value), out result) ? result : DefaultDate;
        }
    }
}
