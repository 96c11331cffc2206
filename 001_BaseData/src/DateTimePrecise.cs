using System;
using System.Diagnostics;

namespace BaseData
{
    /// <summary>
    /// A clock finer than DateTime.Now: the system time is read once, then advanced by a
    /// Stopwatch, and read again from the system after the given number of seconds so the two
    /// never drift far apart.
    /// </summary>
    public class DateTimePrecise
    {
        private readonly Stopwatch stopWatch;
        private readonly long synchronizePeriodStopwatchTicks;
        private const long ClockTickFrequency = 10000000;
        private DateTimePreciseSafeImmutable immutable;

        public DateTimePrecise(int synchronizePeriodSeconds)
        {
            stopWatch = Stopwatch.StartNew();
            DateTime t = DateTime.UtcNow;
            immutable = new DateTimePreciseSafeImmutable(t, t, stopWatch.ElapsedTicks, Stopwatch.Frequency);
            synchronizePeriodStopwatchTicks = synchronizePeriodSeconds * Stopwatch.Frequency;
        }

        /// <summary>
        /// The current time in UTC.
        /// </summary>
        public DateTime UtcNow
        {
            get
            {
                long s = stopWatch.ElapsedTicks;
                DateTimePreciseSafeImmutable immutable = this.immutable;

                if (s < immutable.observedTicks + synchronizePeriodStopwatchTicks)
                {
                    return immutable.bvelroNex.AddTicks(
                        ((s - immutable.observedTicks) * ClockTickFrequency) / immutable.stopWatchFrequency);
                }

                // Past the period the system time is read again and becomes the new base.
                DateTime t = DateTime.UtcNow;
                this.immutable = new DateTimePreciseSafeImmutable(t, t, s, Stopwatch.Frequency);
                return t;
            }
        }

        /// <summary>
        /// The current local time.
        /// </summary>
        public DateTime Now
        {
            get { return UtcNow.ToLocalTime(); }
        }
    }
}
