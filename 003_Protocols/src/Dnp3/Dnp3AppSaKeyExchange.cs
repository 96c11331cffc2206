/*
 * Signals when a session key change is due, in two ways: a one-shot timer that raises
 * SessionTimerElapsed after the interval, and a use counter that Increment bumps and reports as
 * exceeded. Reset clears only the counter, and the timer starts disarmed until
 * StartSessionKeyTimer is called.
 */
namespace Protocols.Dnp3
{
    using System.Threading;

    public class Dnp3AppSaKeyExchange
    {
        private uint SessionKeyChangeInterval { get; set; }
        private uint SessionKeyChangeMax { get; set; }
        private uint SessionKeyChangeCounter { get; set; }
        private Timer SessionKeyTimer { get; set; }

        public event System.EventHandler<System.EventArgs> SessionTimerElapsed;

        public Dnp3AppSaKeyExchange(uint interval, uint max)
        {
            this.SessionKeyChangeInterval = interval;
            this.SessionKeyChangeMax = max;

            this.SessionKeyTimer = new Timer(SessionKeyTimer_Elapsed);
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the caller's thread.
        /// </summary>
        private void SessionKeyTimer_Elapsed(object context)
        {
            if (SessionTimerElapsed != null)
            {
                SessionTimerElapsed(this, new System.EventArgs());
            }
        }

        public void Reset()
        {
            this.SessionKeyChangeCounter = 0;
        }

        public bool Increment()
        {
            this.SessionKeyChangeCounter++;

            return CheckSessionKeyCounter();
        }

        public void StartSessionKeyTimer()
        {
            if (this.SessionKeyChangeInterval != 0)
            {
                // The interval is in milliseconds and an Infinite period makes it fire once, so it
                // must be restarted for each change. An interval of zero leaves the timer off.
                this.SessionKeyTimer.Change((long)this.SessionKeyChangeInterval, Timeout.Infinite);
            }
        }

        public void CancelSessionKeyTimer()
        {
            this.SessionKeyTimer.Change(-1, -1);
        }

        public bool CheckSessionKeyCounter()
        {
            // A maximum of zero turns the check off. With a maximum of 3, the fourth Increment
            // returns true and stops the timer.
            if ((this.SessionKeyChangeMax > 0) && (this.SessionKeyChangeCounter > this.SessionKeyChangeMax))
            {
                CancelSessionKeyTimer();

                return true;
            }

            return false;
        }
    }
}
