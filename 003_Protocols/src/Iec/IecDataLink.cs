/*
 * Base of the IEC data links, sitting between an IecFrameType below and event subscribers above.
 * ConnectPort stores the frame layer, creates the response timer and subscribes to the frame
 * layer's events, which reach the abstract On* methods only while IecFrameType is still set;
 * subclasses report upward through the Raise* methods. LockObject guards IecFrameType and Timer so
 * connect, disconnect, timer arming and expiry do not overlap. DisconnectProtocol expects a prior
 * successful ConnectPort, since it disposes Timer directly.
 */
using System;

using BaseData;
using BaseData.Iec101;
using BaseData.Messages;

using Protocols.Communication;

namespace Protocols.Iec
{
    public abstract class IecDataLink : IProtocolInterface 
    {
        /// <summary>
        /// Null while not connected; the event handlers and subclass sends check it under
        /// LockObject.
        /// </summary>
        public IecFrameType IecFrameType { get; set; }
        /// <summary>
        /// Counts repeats of the current exchange; subclasses clear it when a new exchange starts
        /// and compare it with MaxRetries on timeout.
        /// </summary>
        protected Int32 RetryCount { get; set; }
        protected Boolean MasterStationReset { get; set; }
        /// <summary>
        /// FCB the primary puts in its next FCV frame: set true after a reset ack and flipped after
        /// each completed FCV exchange.
        /// </summary>
        protected Boolean MasterStationNextFcb { get; set; }
        protected Boolean MasterStationNextFcv { get; set; }
        protected Boolean MasterStationNextNoNackResponse { get; set; }
        protected Boolean MasterStationNextNoAckResponse { get; set; }
        protected IecDLControl MasterStationNextNoAckFunction { get; set; }
        protected Boolean MasterStationAllowBadFunction { get; set; }
        protected Boolean SecondaryBadDestinationAddressResponse { get; set; }
        protected Boolean SecondaryStationReset { get; set; }
        /// <summary>
        /// FCB the secondary expects on the next FCV frame; a frame with the other value is treated
        /// as a repeat.
        /// </summary>
        protected Boolean SecondaryStationExpectedFcb { get; set; }
        /// <summary>
        /// The outstanding request or last reply, whose Data is a {function, user data} array; it
        /// serves as the response timer's context and the source for repeats.
        /// </summary>
        protected AsynchState SendAsynchState { get; set; }
        /// <summary>
        /// Response timer; exists only between ConnectPort and DisconnectProtocol, and its Context
        /// is handed to OnTimeout when it expires.
        /// </summary>
        protected ProtocolTimerElement Timer { get; set; }

        protected object LockObject { get; set; }
        #region Events
        
        /// <summary>
        /// Each event keeps its own private delegate so the matching Raise method can check for
        /// subscribers and invoke it directly.
        /// </summary>
        private EventHandler<ProtocolDataEventArgs> receiveCompleteHandler;
        public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler
        {
            add { receiveCompleteHandler += value; }
            remove { receiveCompleteHandler -= value; }
        }
        
        private EventHandler<ProtocolDataEventArgs> sendCompleteHandler;
        public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler
        {
            add { sendCompleteHandler += value; }
            remove { sendCompleteHandler -= value; }
        }

        private EventHandler<ProtocolDataEventArgs> receiveConfirmHandler;
        public event EventHandler<ProtocolDataEventArgs> ReceiveConfirmHandler
        {
            add { receiveConfirmHandler += value; }
            remove { receiveConfirmHandler -= value; }
        }

        private EventHandler<ProtocolDataEventArgs> receiveRequestHandler;
        public event EventHandler<ProtocolDataEventArgs> ReceiveRequestHandler
        {
            add { receiveRequestHandler += value; }
            remove { receiveRequestHandler -= value; }
        }

        private EventHandler<ProtocolDataEventArgs> sentConfirmHandler;
        public event EventHandler<ProtocolDataEventArgs> SentConfirmHandler
        {
            add { sentConfirmHandler += value; }
            remove { sentConfirmHandler -= value; }
        }

        private EventHandler<NotifyEventArgs> notificationHandler;
        public event EventHandler<NotifyEventArgs> NotificationHandler
        {
            add { notificationHandler += value; }
            remove { notificationHandler -= value; }
        }

        private EventHandler<EventArgs> closedHandler;
        public event EventHandler<EventArgs> ClosedHandler
        {
            add { closedHandler += value; }
            remove { closedHandler -= value; }
        }

        private EventHandler<ProtocolStatisticsNotification> statisticsHandler;
        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust
        {
            add { statisticsHandler += value; }
            remove { statisticsHandler -= value; }
        }
        #endregion

        protected IecDataLink()
        {
            LockObject = new Object();
        }

        public Boolean ConnectPort(IecFrameType frameType, IProtocolInterface protocol)
        {

            lock (LockObject)
            {
                // IecFrameType is set before ConnectProtocol and cleared again on failure, so a
                // failed connect leaves the link unconnected and creates no timer.
                IecFrameType = frameType;
                if (!IecFrameType.ConnectProtocol(protocol))
                {
                    IecFrameType = null;
                    return false;
                }
                Timer = new ProtocolTimerElement();
                Timer.Elapsed += Timer_Elapsed;

                // The handlers are subscribed only after a successful connect and removed again in
                // DisconnectProtocol.
                IecFrameType.ReceiveCompleteHandler += IecFrameType_ReceiveCompleteHandler;
                IecFrameType.SendCompleteHandler += IecFrameType_SendCompleteHandler;
                IecFrameType.NotificationHandler += IecFrameType_NotificationHandler;
                IecFrameType.ClosedHandler += IecFrameType_ClosedHandler;

                return true;
            }
        }

        public abstract Boolean ConnectProtocol(IProtocolInterface protocol);

        public virtual void DisconnectProtocol(IProtocolInterface protocol)
        {
            lock (LockObject)
            {
                // All teardown runs under LockObject: the timer is disposed and the handlers
                // removed before the frame layer disconnects, and IecFrameType is cleared last.
                Timer.Dispose();
                Timer = null;

                if (IecFrameType != null)
                {
                    IecFrameType.ReceiveCompleteHandler -= IecFrameType_ReceiveCompleteHandler;
                    IecFrameType.SendCompleteHandler -= IecFrameType_SendCompleteHandler;
                    IecFrameType.NotificationHandler -= IecFrameType_NotificationHandler;
                    IecFrameType.ClosedHandler -= IecFrameType_ClosedHandler;

                    IecFrameType.DisconnectProtocol(protocol);
                    IecFrameType = null;
                }
            }
        }

        public abstract Boolean SetParameter(String parameter, Object value);

        /// <summary>
        /// Passes straight to the frame layer, so it needs a connected link.
        /// </summary>
        public virtual void Init(Boolean closed)
        {
            IecFrameType.Init(closed);
        }
        #region Event Process
        /// <summary>
        /// Every Raise method passes this link as sender whatever sender it was given, and does
        /// nothing when there is no subscriber.
        /// </summary>
        internal void RaiseReceiveComplete(Object sender, ProtocolDataEventArgs e)
        {
            if (receiveCompleteHandler != null)
                receiveCompleteHandler(this, e);
        }

        internal void RaiseSendComplete(Object sender, ProtocolDataEventArgs e)
        {
            if (sendCompleteHandler != null)
                sendCompleteHandler(this, e);
        }

        internal void RaiseConfirmReceived(Object sender, ProtocolDataEventArgs e)
        {
            if (receiveConfirmHandler != null)
                receiveConfirmHandler(this, e);
        }

        internal void RaiseRequestReceived(Object sender, ProtocolDataEventArgs e)
        {
            if (receiveRequestHandler != null)
                receiveRequestHandler(this, e);
        }

        internal void RaiseConfirmSent(Object sender, ProtocolDataEventArgs e)
        {
            if (sentConfirmHandler != null)
                sentConfirmHandler(this, e);
        }

        internal void RaiseNotification(Object sender, NotifyEventArgs e)
        {
            if (notificationHandler != null)
                notificationHandler(this, e);
        }

        internal void RaiseClosed(Object sender, EventArgs e)
        {
            if (closedHandler != null)
                closedHandler(this, e);
        }

        internal void RaiseStatisticsAdjust(Object sender, ProtocolStatisticsNotification e)
        {
            if (statisticsHandler != null)
                statisticsHandler(this, e);
        }

        internal abstract void OnReceiveComplete(Object sender, ProtocolDataEventArgs e);

        internal abstract void OnSendComplete(Object sender, ProtocolDataEventArgs e);

        internal abstract void OnNotification(Object sender, NotifyEventArgs e);

        internal abstract void OnClosed(Object sender, EventArgs e);

        internal abstract void OnTimeout(ProtocolDataEventArgs e);

        protected void EnableTimer(Int64 interval, Object context)
        {
            // LockObject guards the timer, so starting and stopping it cannot overlap a disconnect
            // that disposes it.
            lock (LockObject)
            {
                // Timer is null before connect and after disconnect, and the call then does
                // nothing.
                if (Timer != null)
                    Timer.Start(interval, context);
            }
        }

        protected void DisableTimer()
        {
            lock (LockObject)
            {
                if (Timer != null)
                    Timer.Stop();
            }
        }

        /// <summary>
        /// The connected check is made under LockObject, but OnReceiveComplete runs after the lock
        /// is released, so subclass processing does not hold LockObject.
        /// </summary>
        private void IecFrameType_ReceiveCompleteHandler(Object sender, ProtocolDataEventArgs e)
        {
            lock (LockObject)
            {
                if (IecFrameType == null)
                    return;
            }
            OnReceiveComplete(sender, e);
        }

        private void IecFrameType_SendCompleteHandler(Object sender, ProtocolDataEventArgs e)
        {
            lock (LockObject)
            {
                if (IecFrameType == null)
                    return;
            }
            OnSendComplete(sender, e);
        }

        private void IecFrameType_NotificationHandler(Object sender, NotifyEventArgs e)
        {
            lock (LockObject)
            {
                if (IecFrameType == null)
                    return;
            }
            // OnNotification receives this link as sender, not the frame layer.
            OnNotification(this, e);
        }

        /// <summary>
        /// Close is passed on without the connected check the other handlers make.
        /// </summary>
        private void IecFrameType_ClosedHandler(Object sender, EventArgs e)
        {
            OnClosed(this, e);
        }

        /// <summary>
        /// On expiry the timer is stopped first, so it fires once per EnableTimer, and its Context
        /// is read under the lock before OnTimeout runs outside it; nothing happens if the link was
        /// disconnected meanwhile.
        /// </summary>
        private void Timer_Elapsed(Object sender, EventArgs e)
        {
            Object context;
            lock (LockObject)
            {
                if (IecFrameType == null || Timer == null)
                    return;

                // DisableTimer takes LockObject again while this thread already holds it; a C#
                // lock can be re-entered by its owning thread, so this does not block.
                DisableTimer();

                // Timer.Context is read while the lock is held, so a disconnect cannot clear Timer
                // in between.
                context = Timer.Context;
            }

            // The timeout args carry no data and no message, two new VelroNex values, the timer
            // context and a set timeout flag.
            OnTimeout(new ProtocolDataEventArgs(null, null, new VelroNex(), new VelroNex(), context, true));
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The DIR bit is always false on an unbalanced link; a balanced link uses the configured
        /// Direction.
        /// </summary>
        protected Boolean GetDirection(IecDataLinkOptions options)
        {
            if (!options.Balanced)
                return false;
            return options.Direction;
        }

        /// <summary>
        /// Balanced frames are classified by their DIR bit, unbalanced ones by PRM, so an
        /// unbalanced reply with PRM clear counts as SlaveMaster.
        /// </summary>
        protected MessageDirection GetMessageDirection(IecDataLinkOptions options, IecDLControl dlControl)
        {
            if (options.Balanced)
                return dlControl.Dir ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster;
            return dlControl.Prm ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster;
        }

        /// <summary>
        /// True for a primary ReqUserData or ReqUserDataConfirm and for a secondary RspUserData;
        /// every other function carries no user data.
        /// </summary>
        protected static bool UserData(IecDLControl dlControl)
        {
            if (dlControl.Prm)
            {
                if ((dlControl.Function == DLFunction.ReqUserDataConfirm)
                    || (dlControl.Function == DLFunction.ReqUserData))
                    return true;
            }
            if ((!dlControl.Prm)
                && (dlControl.Function == DLFunction.RspUserData))
                return true;
            return false;
        }

        /// <summary>
        /// With AllowNotImplementedResponse clear this returns null, which the callers take as
        /// sending no reply.
        /// </summary>
        protected IecDLControl ServiceNotImpemented(IecDataLinkOptions options)
        {
            if (options.AllowNotImplementedResponse)
                return new IecDLControl(GetDirection(options), false, false, DLFunction.RspLinkServiceNotImplemented);
            return null;
        }
        #endregion
    }
}
