/*
 * Converts between Unix seconds and DateTime values. FromUnixTime counts seconds from the UTC
 * epoch and returns local time.
 */
using System;
namespace BrivoNex.Helpers
{
    public static class EpochTools
    {
        public static DateTime FromUnixTime(long unixTime)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime).ToLocalTime();
        }

        public static decimal? ToUnixTime(DateTime DT, bool milliseconds)
        {
            try
            {
                // Sub-second parts are dropped: 1.5 s past the epoch gives 1, or 1000 with
                // milliseconds.
                decimal ts = ((DateTimeOffset)DT).ToUnixTimeSeconds();
                if (milliseconds)
                {
                    return ts * 1000;
                }
                return ts;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
