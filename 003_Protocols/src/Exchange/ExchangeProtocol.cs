/*
 * Forms the base for exchange protocols that sit on a port monitor. Once ConnectProtocol succeeds,
 * port send and receive completions go to the subclass hooks, while closed and notification events
 * are re-raised with this object as sender. Subclasses build and parse frames and report results
 * through the protected Raise methods. A single application timer, guarded by a lock on itself,
 * reports a missing response as a receive completion. LastTime and LastRequestValues carry state
 * from the last request to the response that follows, for response timing and for building
 * replies.
 */
namespace Protocols.Exchange
{
    using BaseData;
    using BaseData.Messages;
    using Protocols;
    using Protocols.Communication;
    using Protocols.Iec;
    using Proto = Protocols;
    using System;

    public abstract class ExchangeProtocol : IProtocolInterface, Protocols.IProtocol
    {
        public abstract bool SendRequest(TSExchange exchange, int position, object context);
        public abstract bool SendResponse(TSExchange exchange, int position, object context);

        private int applicationTimeout;
        private Proto.MProtocol protocol;
        private TSComponentCollection components;
        private StationType stationType;
        private bool monitor;
        private int address;
        private IPortMonitor portMonitor;
        /// <summary>
        /// The exchange step in progress. Subclasses replace it on each send and pass it to the
        /// timer as context, and the receive path reads it to know which response to expect.
        /// </summary>
        private ExchangeAsynchState exchangeAsynchState;
        /// <summary>
        /// Timestamp of the last master-to-slave message, kept by SetResponseTime as the start
        /// point of the next response delta.
        /// </summary>
        private uint lastTime;
        
        public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;
        public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;
        public event EventHandler<NotifyEventArgs> NotificationHandler;
        public event EventHandler<EventArgs> ClosedHandler;
        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;
        
        public ExchangeProtocol(StationType stationType, bool monitor, int address, Proto.MProtocol protocol, TSComponentCollection components, int applicationTimeout)
        {
            this.StationType = stationType;
            this.monitor = monitor;
            this.address = address;
            this.Protocol = protocol;
            this.Components = components;
            this.ApplicationTimeout = applicationTimeout;
            // Starts empty, so a response built before any request is seen uses an empty value
            // collection.
            this.LastRequestValues = new LongCollection();
            this.Timer = new ProtocolTimerElement((long) this.ApplicationTimeout);
            // The handler is attached once for the object's lifetime; after that the timer is only
            // started and stopped.
            this.Timer.Elapsed += new EventHandler(this.Timer_Elapsed);
        }

        public bool ConnectProtocol(IProtocolInterface protocol)
        {
            // The given interface is itself taken as the port monitor; the cast throws
            // InvalidCastException if it does not implement IPortMonitor.
            this.PortMonitor = (IPortMonitor) protocol;
            if (!this.PortMonitor.ConnectProtocol(protocol))
            {
                // Cleared on failure so a later DisconnectProtocol skips the unsubscribe and
                // disconnect steps.
                this.PortMonitor = null;
                return false;
            }
            this.PortMonitor.ReceiveCompleteHandler += 
                new EventHandler<ProtocolDataEventArgs>(this.PortMonitor_ReceiveCompleteHandler);
            this.PortMonitor.SendCompleteHandler += 
                new EventHandler<ProtocolDataEventArgs>(this.PortMonitor_SendCompleteHandler);
            this.PortMonitor.NotificationHandler += 
                new EventHandler<NotifyEventArgs>(this.PortMonitor_NotificationHandler);
            this.PortMonitor.ClosedHandler += 
                new EventHandler<EventArgs>(this.PortMonitor_ClosedHandler);
            return true;
        }

        public void DisconnectProtocol(IProtocolInterface protocol)
        {
            // The timer is stopped first so a pending timeout is not reported after the monitor is
            // released.
            this.DisableTimer();
            if (this.PortMonitor != null)
            {
                // Removal works with new delegate instances because delegates compare equal by
                // target and method.
                this.PortMonitor.ReceiveCompleteHandler -= 
                    new EventHandler<ProtocolDataEventArgs>(this.PortMonitor_ReceiveCompleteHandler);
                this.PortMonitor.SendCompleteHandler -= 
                    new EventHandler<ProtocolDataEventArgs>(this.PortMonitor_SendCompleteHandler);
                this.PortMonitor.NotificationHandler -= 
                    new EventHandler<NotifyEventArgs>(this.PortMonitor_NotificationHandler);
                this.PortMonitor.ClosedHandler -= 
                    new EventHandler<EventArgs>(this.PortMonitor_ClosedHandler);
                this.PortMonitor.DisconnectProtocol(protocol);
                // Clearing the reference means a second call does nothing beyond stopping the
                // timer.
                this.PortMonitor = null;
            }
        }

        /// <summary>
        /// Takes no action here, and the closed flag is ignored.
        /// </summary>
        public void Init(bool closed)
        {
        }

        public int ApplicationTimeout
        {
            get
            {
                return this.applicationTimeout;
            }
            set
            {
                this.applicationTimeout = value;
            }
        }

        public MProtocol Protocol
        {
            get
            {
                return this.protocol;
            }
            set
            {
                this.protocol = value;
            }
        }

        public TSComponentCollection Components
        {
            get
            {
                return this.components;
            }
            set
            {
                this.components = value;
            }
        }

        public StationType StationType
        {
            get
            {
                return this.stationType;
            }
            set
            {
                this.stationType = value;
            }
        }

        public bool Monitor
        {
            get
            {
                return this.monitor;
            }
            set
            {
                this.monitor = value;
            }
        }

        public int Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.address = value;
            }
        }

        public IPortMonitor PortMonitor
        {
            get
            {
                return this.portMonitor;
            }
            set
            {
                this.portMonitor = value;
            }
        }

        protected ExchangeAsynchState ExchangeAsynchState
        {
            get
            {
                return this.exchangeAsynchState;
            }
            set
            {
                this.exchangeAsynchState = value;
            }
        }

        private ProtocolTimerElement Timer
        {
            get;
            set;
        }

        private uint LastTime
        {
            get
            {
                return this.lastTime;
            }
            set
            {
                this.lastTime = value;
            }
        }

        protected LongCollection LastRequestValues
        {
            get;
            set;
        }

        private void PortMonitor_ClosedHandler(object sender, EventArgs e)
        {
            this.RaiseClosed(this, e);
        }

        private void PortMonitor_NotificationHandler(object sender, NotifyEventArgs e)
        {
            this.RaiseNotification(this, e);
        }

        /// <summary>
        /// Send and receive completions are not forwarded directly but handed to the subclass,
        /// which parses them before raising its own events.
        /// </summary>
        private void PortMonitor_SendCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            this.OnSendComplete(sender, e);
        }

        private void PortMonitor_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            this.OnReceiveComplete(sender, e);
        }

        protected abstract void OnSendComplete(object sender, ProtocolDataEventArgs e);
        protected abstract void OnReceiveComplete(object sender, ProtocolDataEventArgs e);

        /// <summary>
        /// On timeout the timer is stopped. If its context is an exchange state, a SlaveMaster
        /// timeout notification is raised, followed by a receive completion that has no data, fresh
        /// times, the caller's original context and the trailing true flag used for timeouts.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            this.DisableTimer();
            ExchangeAsynchState state = this.Timer.Context as ExchangeAsynchState;
            if (state != null)
            {
                this.RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, MessageDirection.SlaveMaster, null));
                this.RaiseReceiveComplete(this, 
                    new ProtocolDataEventArgs(null, new VelroNex(), new VelroNex(), 
                        state.Context, true));
            }
        }

        protected void EnableTimer(long interval, object context)
        {
            // The lock serializes starting and stopping between the sending, receiving and timeout
            // paths.
            lock (this.Timer)
            {
                this.Timer.Start(interval, context);
            }
        }

        protected void DisableTimer()
        {
            lock (this.Timer)
            {
                this.Timer.Stop();
            }
        }

        /// <summary>
        /// Copies any non-null start and end times onto the message. A master-to-slave message only
        /// records its last timestamp. Any other direction gets a response time measured from that
        /// recorded timestamp to its own start.
        /// </summary>
        protected void SetResponseTime(TSExchangeMessage message, VelroNex startTime, VelroNex endTime, uint start, uint last, 
            double wordTime)
        {
            if (message != null)
            {
                if (startTime != null)
                {
                    message.StartTime = startTime;
                }
                if (endTime != null)
                {
                    message.EndTime = endTime;
                }


                if (message.Direction == MessageDirection.MasterSlave)
                {
                    this.LastTime = last;
                    return;
                }


                // The counter wraps at 65536. With LastTime 65500 and start 100, LastTime minus
                // start is 65400, so the delta is 65536 minus 65400, which is 136. Equal values
                // give 0.
                uint delta = (start >= this.LastTime) ? (start - this.LastTime) : (65536 - (this.LastTime - start));
                // The delta is divided by 10 and the word time is subtracted; with delta 136 and
                // word time 0 this gives 13.6, truncated to 13; below the word time it is 0.
                message.ResponseTime = new VelroNexSpan((long)Math.Max(0, delta / 10.0 - wordTime));
            }
        }

        /// <summary>
        /// Each Raise method reports this object as sender, whatever sender is passed, and does
        /// nothing when no handler is attached.
        /// </summary>
        protected void RaiseReceiveComplete(object sender, ProtocolDataEventArgs e)
        {
            if (this.ReceiveCompleteHandler != null)
            {
                this.ReceiveCompleteHandler(this, e);
            }
        }

        protected void RaiseSendComplete(object sender, ProtocolDataEventArgs e)
        {
            if (this.SendCompleteHandler != null)
            {
                this.SendCompleteHandler(this, e);
            }
        }

        protected void RaiseNotification(object sender, NotifyEventArgs e)
        {
            if (this.NotificationHandler != null)
            {
                this.NotificationHandler(this, e);
            }
        }


        protected void RaiseClosed(object sender, EventArgs e)
        {
            if (this.ClosedHandler != null)
            {
                this.ClosedHandler(this, e);
            }
        }


        protected void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            if (this.StatisticsAdjust != null)
            {
                this.StatisticsAdjust(this, e);
            }
        }
    }
}
