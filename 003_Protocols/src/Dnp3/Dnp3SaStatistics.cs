/*
 * Keeps one unsigned counter per DNP3 secure-authentication statistic, stored as list entries
 * indexed by the Dnp3SecurityStatistics value, plus five Max limits. Increment adds one to a
 * counter and then notifies StatisticsAdjust subscribers with the id and the new value. Reset
 * zeroes one or all counters, while the two-argument Reset leaves counters unchanged and sets a
 * Max limit to the current count plus a threshold. Subscribing and unsubscribing use lock-free
 * compare-and-swap, so handlers can be added or removed from several threads.
 */
using System;
using System.Collections.Generic;
using BaseData;

#nullable disable
namespace Protocols.Dnp3
{
    public class Dnp3SaStatistics : List<uint>
    {
        private EventHandler<ProtocolStatisticsNotification> statisticsAdjust;

        /// <summary>
        /// Pre-sizes the list with one zero per enum name, so each enum value must be a distinct
        /// index from zero up to the name count minus one for the indexer calls below to stay in
        /// range.
        /// </summary>
        public Dnp3SaStatistics()
          : base((IEnumerable<uint>)new List<uint>((IEnumerable<uint>)new uint[Enum.GetNames(typeof(Dnp3SecurityStatistics)).Length]))
        {
        }

        public uint MaxAuthenticationFailures { get; set; }

        public uint MaxReplyTimeouts { get; set; }

        public uint MaxAuthenticationRekeys { get; set; }

        public uint MaxErrorMessagesSent { get; set; }

        public uint MaxRekeysRestart { get; set; }

        public void Reset()
        {
            foreach (Dnp3SecurityStatistics statistic in Enum.GetValues(typeof(Dnp3SecurityStatistics)))
                this[(int)statistic] = 0U;
        }

        public void Reset(Dnp3SecurityStatistics statisticId)
        {
            // Ids at or past the list size are ignored rather than throwing.
            if (statisticId >= (Dnp3SecurityStatistics)this.Count)
                return;
            this[(int)statisticId] = 0U;
        }

        public void Reset(Dnp3SecurityStatistics statisticId, uint threshold)
        {
            if (statisticId >= (Dnp3SecurityStatistics)this.Count)
                return;
            // Example: ReplyTimeouts at 4 with threshold 3 gives MaxReplyTimeouts 7; the counter
            // itself is not changed, and ids without a case set nothing.
            switch (statisticId)
            {
                case Dnp3SecurityStatistics.ReplyTimeouts:
                    this.MaxReplyTimeouts = this[(int)statisticId] + threshold;
                    break;
                case Dnp3SecurityStatistics.AuthenticationFailures:
                    this.MaxAuthenticationFailures = this[(int)statisticId] + threshold;
                    break;
                case Dnp3SecurityStatistics.RekeysAuthenticationFailure:
                    this.MaxAuthenticationRekeys = this[(int)statisticId] + threshold;
                    break;
                case Dnp3SecurityStatistics.ErrorMessagesSent:
                    this.MaxErrorMessagesSent = this[(int)statisticId] + threshold;
                    break;
                case Dnp3SecurityStatistics.RekeysRestarts:
                    this.MaxRekeysRestart = this[(int)statisticId] + threshold;
                    break;
            }
        }

        public void Increment(Dnp3SecurityStatistics statisticId)
        {
            if (statisticId >= (Dnp3SecurityStatistics)this.Count)
                return;
            this[(int)statisticId] = this[(int)statisticId] + 1U;
            // Handlers run synchronously on the calling thread after the stored value is updated,
            // so they see the new count.
            this.RaiseStatisticsAdjust((object)this, new ProtocolStatisticsNotification((int)statisticId, this[(int)statisticId]));
        }

        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust
        {
            add
            {
                EventHandler<ProtocolStatisticsNotification> eventHandler = this.statisticsAdjust;
                EventHandler<ProtocolStatisticsNotification> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ProtocolStatisticsNotification> handler = (EventHandler<ProtocolStatisticsNotification>)Delegate.Combine((Delegate)comparand, (Delegate)value);
                    // Retries if another thread replaced the delegate between the read and the
                    // exchange, so no concurrent subscription is lost.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ProtocolStatisticsNotification>>(ref this.statisticsAdjust, handler, comparand);
                }
                while (eventHandler != comparand);
            }
            remove
            {
                EventHandler<ProtocolStatisticsNotification> eventHandler = this.statisticsAdjust;
                EventHandler<ProtocolStatisticsNotification> comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler<ProtocolStatisticsNotification> handler = (EventHandler<ProtocolStatisticsNotification>)Delegate.Remove((Delegate)comparand, (Delegate)value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<ProtocolStatisticsNotification>>(ref this.statisticsAdjust, handler, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        private void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            // Reading the field once into a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            EventHandler<ProtocolStatisticsNotification> handler = this.statisticsAdjust;
            if (handler == null)
                return;
            handler((object)this, e);
        }
    }
}
