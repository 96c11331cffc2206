using System;
using System.Diagnostics;

namespace BaseData
{
    /// <summary>
    /// Summary description for DateTimePrecise.
    /// </summary>
    internal sealed class DateTimePreciseSafeImmutable
    {
        /// <summary>
        /// Fields are readonly and set once, so a snapshot is replaced whole rather than updated.
        /// </summary>
        internal readonly DateTime observedDateTime;

        // Observed time must be computed
        // true DateTime will be (observedDateTime + observedTicks)
        internal readonly DateTime bvelroNex;

        // observedDateTime compuing from BvelroNex, observedTicks and StopWatch
        internal readonly long observedTicks;

        internal readonly long stopWatchFrequency;

        internal DateTimePreciseSafeImmutable(
                            DateTime observedDateTime,
                            DateTime bvelroNex,
                            long observedTicks,
                            long stopWatchFrequency)
        {
            // A negative frequency is written to the console and replaced by Stopwatch.Frequency;
            // zero is kept as given.
            if (stopWatchFrequency < 0)
            {
                Console.WriteLine("Bad StopWatch frquency {0}", stopWatchFrequency);
                stopWatchFrequency = Stopwatch.Frequency;
            }

            this.observedDateTime = observedDateTime;
            this.bvelroNex = bvelroNex;
            this.observedTicks = observedTicks;
            this.stopWatchFrequency = stopWatchFrequency;
        }        
    }
}
