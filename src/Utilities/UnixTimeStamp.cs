/*
 * Converts between DateTime and whole Unix seconds, returning UTC times.
 */
using System;

namespace SyncLib.Utilities
{
    public static class UnixTimeStamp
    {
        public static long DateTimeToUnixTime(DateTime pDateTime)
        {
            // Unspecified times count as local, and the sub-second part is discarded.
            return new DateTimeOffset(pDateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        public static DateTime UnixTimeToDateTime(long pUnixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(pUnixTime).UtcDateTime;
        }
    }
}
