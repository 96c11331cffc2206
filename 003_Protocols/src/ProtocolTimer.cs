/*
 * Multiplexes many protocol timeouts onto one one-shot System.Threading.Timer shared by the whole
 * process. Elements are kept sorted by DueTime, each measured from startTime, the moment the
 * backing timer was last armed; a startTime of DateTime.MaxValue means the timer is not armed.
 * While the timer is armed, adding, removing or suspending first subtracts the time elapsed since
 * startTime from all elements, then re-arms for the earliest. When the timer fires, expired
 * elements are removed and raised, and the timer is re-armed for the rest. All shared state is
 * guarded by padlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Protocols
{
    public sealed class ProtocolTimer
    {
        #region Constructors

        private static ProtocolTimer instance = null;
        private static readonly object padlock = new object();
        private static Timer timer;

        private ProtocolTimer()
        {
            timer = new Timer(Timer_Elapsed); // Must be constructed/initialised here!
        }

        internal static ProtocolTimer Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new ProtocolTimer();
                    }

                    return instance;
                }
            }
        }
        #endregion

        private static List<ProtocolTimerElement> protocolTimerElements = new List<ProtocolTimerElement>();
        private static DateTime startTime = DateTime.MaxValue;

        internal void AddTimerElement(ProtocolTimerElement timerElement)
        {
            lock (padlock)
            {
                if (protocolTimerElements.Count == 0)
                {
                    // Interval is in milliseconds, since one millisecond is 10,000 ticks; an
                    // Interval of 250 gives a DueTime of 250 ms.
                    timerElement.DueTime = new TimeSpan(timerElement.Interval * 10000);
                    protocolTimerElements.Add(timerElement);
                }
                else
                {
                    if (startTime != DateTime.MaxValue)
                    {
                        // Example: A is armed for 1000 ms, and B with an interval of 500 ms is
                        // added 300 ms later. A drops to 700 and B gets 500, so the list becomes
                        // B, A and the timer is armed for 500 ms.
                        TimeSpan elapsedTime = DateTime.Now - startTime;

                        foreach (ProtocolTimerElement element in protocolTimerElements)
                        {
                            element.DueTime = element.DueTime - elapsedTime;
                        }

                        DisableTimer();
                    }

                    // The new due time is set after the elapsed time is taken off the others, so
                    // a running element that is started again waits its whole interval.
                    timerElement.DueTime = new TimeSpan(timerElement.Interval * 10000);
                    if (!protocolTimerElements.Contains(timerElement))
                    {
                        protocolTimerElements.Add(timerElement);
                    }
                    // OrderBy is stable, so elements with equal DueTime keep their order, and the
                    // sorted copy replaces the list.
                    protocolTimerElements = protocolTimerElements.OrderBy(p => p.DueTime).ToList();
                }

                EnableTimer((long)protocolTimerElements.First().DueTime.TotalMilliseconds);
            }
        }

        internal void RemoveTimerElement(ProtocolTimerElement timerElement)
        {
            lock (padlock)
            {
                // Removing an element that is not in the list still rebases and re-arms the
                // others, and removing the last one leaves the timer disarmed.
                if (startTime != DateTime.MaxValue)
                {
                    TimeSpan elapsedTime = DateTime.Now - startTime;

                    foreach (ProtocolTimerElement element in protocolTimerElements)
                    {
                        element.DueTime = element.DueTime - elapsedTime;
                    }

                    DisableTimer();
                }

                if (protocolTimerElements.Contains(timerElement))
                {
                    protocolTimerElements.Remove(timerElement);
                }

                if (protocolTimerElements.Count != 0)
                {
                    EnableTimer((long)protocolTimerElements.First().DueTime.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Freezes the remaining times and disarms the timer while the elements stay listed. An
        /// Add, or a Remove that leaves elements, made while suspended arms the timer again.
        /// </summary>
        public static void SuspendTimers()
        {
            lock (padlock)
            {
                if (startTime != DateTime.MaxValue)
                {
                    TimeSpan elapsedTime = DateTime.Now - startTime;

                    foreach (ProtocolTimerElement element in protocolTimerElements)
                    {
                        element.DueTime = element.DueTime - elapsedTime;
                    }

                    DisableTimer();
                }
            }
        }

        public static void ResumeTimers()
        {
            lock (padlock)
            {
                // Re-arms only when the timer is not already running, so calling this without a
                // prior suspend does not restart the countdown.
                if (startTime == DateTime.MaxValue)
                {
                    if (protocolTimerElements.Count != 0)
                    {
                        EnableTimer((long)protocolTimerElements.First().DueTime.TotalMilliseconds);
                    }
                }
            }
        }

        // Backing timer is disabled!
        private static void EnableTimer(long dueTime)
        {
            // The cast truncates TotalMilliseconds, so a remaining time under 1 ms counts as zero.
            // A zero or negative due time runs Timer_Elapsed at once on the calling thread, which
            // already holds padlock; Monitor locks are re-entrant, so the nested lock succeeds.
            if (dueTime > 0)
            {
                startTime = DateTime.Now;

                timer.Change(dueTime, System.Threading.Timeout.Infinite);
            }
            else  // Allowable to have a zero time! Unfortunately this creates the timer element but doesn't put it on the stack.!
            {
                Timer_Elapsed(null);
            }
        }

        // Backing timer is disabled!
        private static void DisableTimer()
        {
            startTime = DateTime.MaxValue;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private static void Timer_Elapsed(object context)
        {
            List<ProtocolTimerElement> timeElapsedTimerElements = new List<ProtocolTimerElement>();

            lock (padlock)
            {
                if (protocolTimerElements.Count != 0)
                {
                    // The first element's DueTime is what the timer was armed for, so it is used
                    // as the elapsed time instead of reading the clock. For example, with B at 500
                    // ms and A at 700 ms, B reaches 0 and fires while A is left with 200 ms and
                    // re-armed.
                    TimeSpan previousDueTime = protocolTimerElements.First().DueTime;

                    DisableTimer();

                    foreach (ProtocolTimerElement element in protocolTimerElements)
                    {
                        element.DueTime = element.DueTime - previousDueTime;

                        if (element.DueTime.TotalMilliseconds <= 0)
                        {
                            timeElapsedTimerElements.Add(element);
                        }
                    }

                    protocolTimerElements.RemoveAll(element => (element.DueTime.TotalMilliseconds <= 0));

                    if (protocolTimerElements.Count != 0)
                    {
                        EnableTimer((long)protocolTimerElements.First().DueTime.TotalMilliseconds);
                    }
                }
            }

            // Handlers are raised after padlock is released, so other threads are not blocked
            // while they run. The exception is the zero-time path through EnableTimer, where the
            // caller still holds the lock.
            foreach (ProtocolTimerElement element in timeElapsedTimerElements)
            {
                element.RaiseElapsed();
            }
        }
    }
}
