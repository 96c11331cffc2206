using System;
using System.Timers;

namespace Protocols
{
    public class ProtocolTimerElement : IDisposable
    {
        public event EventHandler Elapsed;

        public long Interval { get; set; }
        public object Context { get; set; }
        private ProtocolTimer ProtocolTimer { get; set; }
        internal TimeSpan DueTime { get; set; }

        /// <summary>
        /// Instantiates ProtocolTimerElement class.
        /// </summary>
        public ProtocolTimerElement()
        {
            // Every element refers to the same scheduler instance, but it is only registered with
            // it by Start.
            this.ProtocolTimer = ProtocolTimer.Instance;
            // DueTime starts at zero and can only be set from within this assembly.
            this.DueTime = new TimeSpan();
        }

        /// <summary>
        /// Instantiates ProtocolTimerElement class with the specified timer interval.
        /// </summary>
        /// <param name="interval">The interval for the timer in millisecond.</param>
        public ProtocolTimerElement(long interval)
            : this()
        {
            this.Interval = interval;
        }

        /// <summary>
        /// Starts ProtocolTimerElement until it times out or is stopped.
        /// </summary>
        /// <param name="interval">The interval for the timer in millisecond.</param>
        /// <param name="context">User specific object.</param>
        public void Start(long interval, object context)
        {
            this.Interval = interval;
            this.Context = context;
            // Interval and context are stored before registering, so the scheduler sees the new
            // values; an interval given to the constructor is replaced here.
            this.ProtocolTimer.AddTimerElement(this);
        }

        /// <summary>
        /// Stops the current ProtocolTimerElement.
        /// </summary>
        public void Stop()
        {
            this.ProtocolTimer.RemoveTimerElement(this);
        }

        /// <summary>
        /// Extends the timers by suspending them.
        /// </summary>
        public void ExtendTimer()
        {
            // The call goes to the shared scheduler and covers all its timers, not this element
            // alone.
            ProtocolTimer.SuspendTimers();
        }

        /// <summary>
        /// Raises elapsed event.
        /// </summary>
        internal void RaiseElapsed()
        {
            // With no subscribers the raise is skipped, since invoking a null delegate would
            // throw.
            if (this.Elapsed != null)
            {
                this.Elapsed(this, new EventArgs());
            }
        }

        #region IDisposable
        /// <summary>
        /// Dispose the current ProtocolTimerElement.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the current ProtocolTimerElement.
        /// </summary>
        /// <param name="disposing">Indicates whether should dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing unregisters the element the same way Stop does.
                this.ProtocolTimer.RemoveTimerElement(this);
            }
        }
        #endregion
    }
}
