using System;

namespace valdaRia.Domain.Core.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// True when <paramref name="date"/> falls in a calendar month before the month of
        /// <paramref name="other"/>, the year included: 31 March is earlier than 1 April, and
        /// December 2023 is earlier than January 2024, but two days of one month are not.
        /// </summary>
        public static bool IsEarlierMonth(this DateTime date, DateTime other)
        {
            return date.Year < other.Year || (date.Year == other.Year && date.Month < other.Month);
        }
    }
}
