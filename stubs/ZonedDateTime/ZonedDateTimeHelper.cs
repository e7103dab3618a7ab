// Stand-in for the ZonedDateTime package (not served by any registry here): only the member the
// library calls. Now is the current time in the service's zone, Asia/Bangkok.
namespace ZonedDateTime
{
    public static class ZonedDateTimeHelper
    {
        private static readonly TimeZoneInfo Zone = TimeZoneInfo.FindSystemTimeZoneById("Asia/Bangkok");

        public static DateTime Now => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, Zone);
    }
}
