/*
 * Keeps recording interval, duration, timestamps and threshold state in static properties, so one
 * shared set of values serves the whole process, with no checks between them.
 */
using System;

namespace ObleTia
{
    public static class RMSRecordingInfo
    {
        public static int Interval { get; set; }

        public static int Duration { get; set; }

        public static DateTime startTimestamp { get; set; }

        public static DateTime stopTimestamp { get; set; }

        public static int Threshold { get; set; }

        public static bool ThresholdExceeded { get; set; }

        private static int Delay { get; set; }
    }
}
