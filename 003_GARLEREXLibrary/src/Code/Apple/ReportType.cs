/*
 * Enumerates five report periods, from daily and cumulative daily to yearly.
 */
namespace GARLEREX.Library.Code.Apple
{
    public enum ReportType
    {
        DAILY,
        DAILYCUMULATIVE,
        WEEKLY,
        MONTHLY,
        YEARLY
    }
}
