// Stand-in for the maker's Peru library: the clock, on the same UTC epoch as file modification times.
using System;

namespace Peru
{
    public static class TimeManager
    {
        public static long TimeMillis
        {
            get { return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond; }
        }

        public static long TimeMicros
        {
            get { return ToMicros(DateTime.UtcNow); }
        }

        internal static long ToMicros(DateTime utcTime)
        {
            return utcTime.Ticks / 10;
        }
    }
}
