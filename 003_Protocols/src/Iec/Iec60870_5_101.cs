/*
 * Runs the application layer of IEC 60870-5-101 on top of an Iec101DataLink that ConnectProtocol
 * creates and DisconnectProtocol releases. Send encodes the caller's objects into one or more
 * ASDUs through the shared Iec60870_5_ParseBuild and hands each ASDU to the data link. The data
 * link's send, receive and notification events are turned back into parsed ApplicationIec objects
 * and re-raised as this object's own events. A shared IecApplicationState lets one activation or
 * deactivation at a time wait for its confirmation, with the application timer as fallback. In
 * unbalanced mode, the Poll flag and class 2 requests keep the link polled after data moves.
 */
using System;
using System.Collections.Generic;
using VelroNexType = BaseData.VelroNex;
using global::Protocols.Communication;
using BaseData;
using BaseData.Messages;
using BaseData.Iec101;

namespace Protocols.Iec
{
    /// <summary>
	/// IEC 60870-5-101
	/// </summary>
    internal class Iec60870_5_101 : IProtocolInterface, IProtocol
    {
		// fields
		private	Iec101DataLink				dataLink			= null;
        /// <summary>
        /// Link options; the DLIec101Options setter also pushes them to a data link that already
        /// exists.
        /// </summary>
        private Iec101DataLinkOptions	    dlOptions			= null;
        //
		private int							applicationTimeout;

        /// <summary>
        /// Shared by Send, both data link handlers and the timer: it holds the await-confirm state,
        /// the pending AsynchState and the deferred state.
        /// </summary>
        private IecApplicationState         applicationState    = null;
        /// <summary>
        /// Keeps position state between BuildApplication and later BuildNextApplication calls, so
        /// it is reset at the start of each Send.
        /// </summary>
        private Iec60870_5_ParseBuild       objectBuilder       = null;

        // events
        private EventHandler<ProtocolDataEventArgs>	        receiveCompleteHandler;
        /// <summary>
        /// Backing delegates for the public events; they are changed only through the
        /// compare-exchange loops in the add and remove accessors.
        /// </summary>
        private EventHandler<ProtocolDataEventArgs>	        sendCompleteHandler;
		private EventHandler<NotifyEventArgs>		        notificationHandler;
		private EventHandler<EventArgs>				        closedHandler;
        private EventHandler<ProtocolStatisticsNotification> statisticsAdjust;
        private EventHandler<EventArgs>                     disconnectNeeded;

        #region Object Properties

        public Iec101DataLink DataLink
        {
            get { return dataLink; }
            set { dataLink = value; }
        }
        /// <summary>
        /// Setting this before ConnectProtocol only stores the options; ConnectProtocol later
        /// passes them to the new data link.
        /// </summary>
        public Iec101DataLinkOptions DLIec101Options // == DLOptions
        {
            get { return dlOptions; }
            set
            {
                dlOptions = value;
                if (this.DataLink != null)
                    this.DataLink.Iec101Options = DLIec101Options;
            }
        }
        public int ApplicationTimeout
        {
            get { return applicationTimeout; }
            set { applicationTimeout = value; }
        }
        internal IecApplicationState ApplicationState
        {
            get { return applicationState; }
            set { applicationState = value; }
        }
        protected Iec60870_5_ParseBuild ObjectParseBuild
        {
            get { return objectBuilder; }
            set { objectBuilder = value; }
        }
        /// <summary>
        /// One timer guards the confirmation of the single pending command; its Context carries the
        /// AsynchState given to EnableTimer back to Timer_Elapsed.
        /// </summary>
        private ProtocolTimerElement Timer
        {
            get;
            set;
        }
        /// <summary>
        /// In unbalanced mode, set after user data moves so that RspNoData and later replies keep
        /// issuing class 2 requests; PollEnabled resets it from each received ASDU.
        /// </summary>
        private bool Poll
        {
            get;
            set;
        }
        public int CommonAddressSize
        {
            get;
            set;
        }
        public int ObjectAddressSize
        {
            get;
            set;
        }
        /// <summary>
        /// Either 1 or 2 bytes in practice: BuildApplication and ParseApplication add the
        /// originator byte only when this is 2.
        /// </summary>
        public int CauseOfTransmissionSize
        {
            get;
            set;
        }
        /// <summary>
        /// Room for the ASDU in a frame whose length fits in a byte: with a link address size of 1,
        /// this is 255 - (1 + 1) = 253.
        /// </summary>
        protected virtual int AsduDataSize
        {
            get
            {
                return 255 - (DLIec101Options.AddressSize + 1); // control below 255
            }
        }
        // lock
        protected object LockObject
        {
            get;
            set;
        }

        #endregion

        #region Construction
        /// <summary>
        /// constructor
        /// </summary>
        public Iec60870_5_101(int applicationTimeout)
		{
            // Assigned before any data link exists, so the setter only stores the options here.
            DLIec101Options  = new Iec101DataLinkOptions();
            ApplicationTimeout = applicationTimeout;
            ApplicationState   = new IecApplicationState(APState.Idle);

            // Default builder for 2-byte object addresses without UTC time; the second constructor
            // replaces it with its own sizes.
            ObjectParseBuild = new Iec60870_5_ParseBuild(2, false);

            // The timer is built with the application timeout, and EnableTimer later starts it
            // with the same value.
            Timer = new ProtocolTimerElement(ApplicationTimeout);
            Timer.Elapsed += Timer_Elapsed;

            CommonAddressSize = 2;
            ObjectAddressSize = 2;
            CauseOfTransmissionSize = 1;

            LockObject = new object();
		}
        /// <summary>
        /// Runs the basic constructor first, so the state, timer and lock exist, then overrides the
        /// options, field sizes and parse builder.
        /// </summary>
        public Iec60870_5_101(Iec101DataLinkOptions dlOptions, int applicationTimeout, int causeOfTransmissionSize, int commonAddressSize, int objectAddressSize, bool buildUtcDateTime)
            : this(applicationTimeout)
		{
            DLIec101Options = dlOptions;
            //
            CommonAddressSize = commonAddressSize;
            ObjectAddressSize = objectAddressSize;
            CauseOfTransmissionSize = causeOfTransmissionSize;

            // Rebuilt because the builder needs the object address size given to this constructor,
            // not the default of 2.
            ObjectParseBuild = new Iec60870_5_ParseBuild(this.ObjectAddressSize, buildUtcDateTime);
        }
        #endregion

        #region IProtocolInterface Members
        /// <summary>
		/// Connect
		/// </summary>
		/// <param name="protocol"></param>
		/// <returns></returns>
		public virtual bool	ConnectProtocol(IProtocolInterface protocol)
		{
			// LockObject serialises the swap of DataLink against SendDataLink, SendDataLinkPoll
			// and DisconnectProtocol.
			lock(LockObject)
			{
                // A fresh data link is created on each call with the options current at that
                // moment.
                this.DataLink = new Iec101DataLink(this.DLIec101Options);
				if (this.DataLink.ConnectProtocol(protocol) == false)
				{
                    // On failure DataLink stays null, so later sends return false and polls are
                    // dropped.
                    this.DataLink = null;
					return	(false);
				}
				// Handlers are attached only after a successful connect, so a failed attempt
				// leaves no subscriptions behind.
				this.DataLink.ReceiveCompleteHandler += new EventHandler<ProtocolDataEventArgs>(DataLink101_ReceiveCompleteHandler);
				this.DataLink.SendCompleteHandler += new EventHandler<ProtocolDataEventArgs>(DataLink101_SendCompleteHandler);
                this.DataLink.NotificationHandler += new EventHandler<NotifyEventArgs>(DataLink101_NotificationHandler);
                this.DataLink.ClosedHandler += new EventHandler<EventArgs>(DataLink101_ClosedHandler);
			}
			return	(true);
		}
        /// <summary>
        /// DisconnectProtocol
        /// </summary>
        /// <param name="protocol"></param>
        public virtual void DisconnectProtocol(IProtocolInterface protocol)
		{
            // The timer is stopped first so a late timeout does not report a command for a link
            // that is being torn down.
            DisableTimer();
            lock(LockObject)
			{
				if (this.DataLink != null)
				{
					// Removing a newly made delegate works because delegates compare equal when
					// target and method match.
					this.DataLink.ReceiveCompleteHandler -= new EventHandler<ProtocolDataEventArgs>(DataLink101_ReceiveCompleteHandler);
					this.DataLink.SendCompleteHandler -= new EventHandler<ProtocolDataEventArgs>(DataLink101_SendCompleteHandler);
                    this.DataLink.NotificationHandler -= new EventHandler<NotifyEventArgs>(DataLink101_NotificationHandler);
                    this.DataLink.ClosedHandler -= new EventHandler<EventArgs>(DataLink101_ClosedHandler);
				    this.DataLink.DisconnectProtocol(protocol);
				    // Clearing the reference makes any send after disconnect return false instead
				    // of using the old link.
				    this.DataLink = null;
                }
			}
		}
        /// <summary>
        /// Init
        /// </summary>
        /// <param name="closed"></param>
        public virtual void Init(bool closed)
        {
            // ConnectProtocol must have succeeded first, because DataLink is used here without a
            // null check.
            this.DataLink.Init(closed);
        }
        #endregion

        // IProtocolInterface Events
        #region IProtocolInterface Events
        /// <summary>
        /// ReceiveCompleteHandler
        /// </summary>
        public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler
        {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value read, otherwise the loop rereads and retries, so two concurrent subscribers
            // cannot lose each other.
            add
            {
                EventHandler<ProtocolDataEventArgs>	h;
                EventHandler<ProtocolDataEventArgs>	newHandler;

                do
                {
                    h = receiveCompleteHandler;
                    newHandler = (EventHandler<ProtocolDataEventArgs>)Delegate.Combine(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref receiveCompleteHandler, newHandler, h) != h);
            }
            // Same retry loop with Delegate.Remove; removing a handler that is not subscribed
            // leaves the list unchanged.
            remove
            {
                EventHandler<ProtocolDataEventArgs>	h;
                EventHandler<ProtocolDataEventArgs>	newHandler;

                do
                {
                    h = receiveCompleteHandler;
                    newHandler = (EventHandler<ProtocolDataEventArgs>)Delegate.Remove(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref receiveCompleteHandler, newHandler, h) != h);
            }
        }
        /// <summary>
        /// SendCompleteHandler
        /// </summary>
        public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler
        {
            // The remaining event accessors follow the same compare-exchange pattern on their own
            // backing field.
            add
            {
                EventHandler<ProtocolDataEventArgs>	h;
                EventHandler<ProtocolDataEventArgs>	newHandler;

                do 
                {
                    h  = sendCompleteHandler;
                    newHandler = (EventHandler<ProtocolDataEventArgs>)Delegate.Combine(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref sendCompleteHandler, newHandler, h) != h);
            }
            remove
            {
                EventHandler<ProtocolDataEventArgs>	h;
                EventHandler<ProtocolDataEventArgs>	newHandler;

                do 
                {
                    h  = sendCompleteHandler;
                    newHandler = (EventHandler<ProtocolDataEventArgs>)Delegate.Remove(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref sendCompleteHandler, newHandler, h) != h);
            }
        }
        /// <summary>
		/// NotificationHandler
		/// </summary>
        public event EventHandler<NotifyEventArgs> NotificationHandler
		{
			add
			{
				EventHandler<NotifyEventArgs>	h;
				EventHandler<NotifyEventArgs>	newHandler;

				do 
				{
                    h  = notificationHandler;
					newHandler = (EventHandler<NotifyEventArgs>)Delegate.Combine(h, value);
				} while (System.Threading.Interlocked.CompareExchange(ref notificationHandler, newHandler, h) != h);
			}
			remove
			{
				EventHandler<NotifyEventArgs>	h;
				EventHandler<NotifyEventArgs>	newHandler;

				do 
				{
                    h  = notificationHandler;
					newHandler = (EventHandler<NotifyEventArgs>)Delegate.Remove(h, value);
				} while (System.Threading.Interlocked.CompareExchange(ref notificationHandler, newHandler, h) != h);
			}
		}
        /// <summary>
        /// ClosedHandler
        /// </summary>
        public event EventHandler<EventArgs> ClosedHandler
        {
            add
            {
                EventHandler<EventArgs>	h;
                EventHandler<EventArgs>	newHandler;

                do 
                {
                    h  = closedHandler;
                    newHandler = (EventHandler<EventArgs>)Delegate.Combine(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref closedHandler, newHandler, h) != h);
            }
            remove
            {
                EventHandler<EventArgs>	h;
                EventHandler<EventArgs>	newHandler;

                do 
                {
                    h  = closedHandler;
                    newHandler = (EventHandler<EventArgs>)Delegate.Remove(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref closedHandler, newHandler, h) != h);
            }
        }
        /// <summary>
        /// StatisticsAdjust
        /// </summary>
        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust
        {
            add
            {
                EventHandler<ProtocolStatisticsNotification>	h;
                EventHandler<ProtocolStatisticsNotification>	newHandler;

                do 
                {
                    h  = statisticsAdjust;
                    newHandler = (EventHandler<ProtocolStatisticsNotification>)Delegate.Combine(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref statisticsAdjust, newHandler, h) != h);
            }
            remove
            {
                EventHandler<ProtocolStatisticsNotification>	h;
                EventHandler<ProtocolStatisticsNotification>	newHandler;

                do 
                {
                    h  = statisticsAdjust;
                    newHandler = (EventHandler<ProtocolStatisticsNotification>)Delegate.Remove(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref statisticsAdjust, newHandler, h) != h);
            }
        }
        /// <summary>
        /// DisconnectNeeded
        /// </summary>
        public event EventHandler<EventArgs> DisconnectNeeded
        {
            add
            {
                EventHandler<EventArgs>	h;
                EventHandler<EventArgs>	newHandler;

                do 
                {
                    h  = disconnectNeeded;
                    newHandler = (EventHandler<EventArgs>)Delegate.Combine(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref disconnectNeeded, newHandler, h) != h);
            }
            remove
            {
                EventHandler<EventArgs>	h;
                EventHandler<EventArgs>	newHandler;

                do 
                {
                    h  = disconnectNeeded;
                    newHandler = (EventHandler<EventArgs>)Delegate.Remove(h, value);
                } while (System.Threading.Interlocked.CompareExchange(ref disconnectNeeded, newHandler, h) != h);
            }
        }
        #endregion

        
        /// <summary>
        /// SetParameter
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetParameter(string parameter, object value)
        {
            // Forwarded unchanged to the data link, which must already exist.
            return DataLink.SetParameter(parameter, value);
        }
        /// <summary>
        /// Send
        /// 1. application send to self channel
        /// </summary>
        /// <param name="dlFunction"></param>
        /// <param name="typeId"></param>
        /// <param name="vsq"></param>
        /// <param name="cot"></param>
        /// <param name="cotOrigin"></param>
        /// <param name="coa"></param>
        /// <param name="applicationObjects"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool Send(DLFunction dlFunction, TypeIdentification typeId, Vsq vsq, Cot cot, byte cotOrigin, uint coa, IecAPObjectCollection applicationObjects, object context)
        {
            // The pending request is kept as clones, so later changes by the caller to vsq, cot or
            // the objects do not change what the handlers compare against.
            ApplicationIec          application  = new ApplicationIec(new DataLinkIec101(null, new IecDLControl(true, dlFunction)), typeId, (Vsq)vsq.Clone(), (Cot)cot.Clone(), cotOrigin, coa, (IecAPObjectCollection)applicationObjects.Clone());
            ProtocolDataCollection  userData     = null;

            // Only one transfer runs at a time. While a confirmation is still awaited, a new
            // request is not sent and false is returned.
            if (ApplicationState.ApplicationState != APState.Idle)
                return false;   // in progress

            // Stored as the pending request; the receive handler reads its Data to recognise the
            // RspAck that completes a confirmed send.
            ApplicationState.AsynchState = new AsynchState(application, 0, context);
            // The first ASDU; BuildNextApplication then yields the remaining ones from the same
            // builder until it returns null.
            userData = BuildApplication(typeId, vsq, cot, cotOrigin, coa, applicationObjects);
            // Each pass sends one ASDU, so a large object collection becomes several frames sent
            // in order.
            do
            {
                // Only activation and deactivation wait for a confirmation; set before sending so
                // the send-complete handler, which starts the timer only in AwaitConfirm, sees the
                // state.
                switch (cot.Cause)
                {
                    case Cause.Activation:
                    case Cause.Deactivation:
                        ApplicationState.ApplicationState = APState.AwaitConfirm;
                        break;
                }
                // IsClass1 picks the class from the type's attribute; the AsynchState goes along
                // as context and comes back in the data link events.
                if (SendDataLink(dlFunction, IsClass1(typeId), userData, ApplicationState.AsynchState) == false)
                {
                    // A failed send releases the await state so the next Send is not blocked;
                    // ASDUs already sent are not recalled.
                    ApplicationState.ApplicationState = APState.Idle;
                    return	(false);
                }
            }
            while ((userData = BuildNextApplication(typeId, vsq, cot, cotOrigin, coa, applicationObjects)) != null);
            return (true);
        }
        #region Data Link Layer101 event handlers
        /// <summary>
        /// Passed straight through; this layer keeps no state that needs clearing on close.
        /// </summary>
        private void DataLink101_ClosedHandler(object sender, EventArgs e)
        {
            RaiseClosed(this, e);
        }
        private void DataLink101_NotificationHandler(object sender, NotifyEventArgs e)
        {
            // Handles only Message and ErrorMessage that carry a DataLinkIec101 and a payload;
            // every other notification falls through to the final line unchanged.
            lock(this)
            {
                switch (e.NotificationType)
                {
                    case NotificationType.Message:
                    case NotificationType.ErrorMessage:
                        {
                            // for application layer statistics
                            DataLinkIec101          dataLink = e.Message as DataLinkIec101;

                            if (dataLink != null)
                            {
                                ProtocolDataCollection  applicationData = e.ProtocolDataCollection;

                                if (applicationData != null)
                                {
                                    // for application layer statistics
                                    if (dataLink.DLControl.Prm == false && dataLink.DLControl.Function == DLFunction.RspUserData)
                                    {
                                        // A secondary user-data reply carries an ASDU, so it is
                                        // parsed and reported with its application content.
                                        ApplicationIec  application = ParseApplication((DataLinkIec101)e.Message, applicationData);
                                        RaiseNotification(this, new NotifyEventArgs(e.NotificationType, dataLink.Frame.FrameData, e.StartTime, e.EndTime, e.MessageDirection, application, null));
                                        return;
                                    }
                                    // ignore sending status requests, etc
                                    if (dataLink.DLControl.Prm == true)
                                    {
                                        // Primary user data, confirmed or not, is parsed too; any
                                        // other frame with a payload is reported with a bare
                                        // ApplicationIec wrapping the link frame.
                                        switch (dataLink.DLControl.Function)
                                        {
                                            case DLFunction.ReqUserDataConfirm:
                                            case DLFunction.ReqUserData:
                                                {
                                                    ApplicationIec  application = ParseApplication((DataLinkIec101)e.Message, applicationData);
                                                    RaiseNotification(this, new NotifyEventArgs(e.NotificationType, dataLink.Frame.FrameData, e.StartTime, e.EndTime, e.MessageDirection, application, null));
                                                    return;
                                                }
                                        }
                                    }
                                    // unknown messages ignored
                                    RaiseNotification(this, new NotifyEventArgs(e.NotificationType, dataLink.Frame.FrameData, e.StartTime, e.EndTime, e.MessageDirection, new ApplicationIec(dataLink), null));
                                    return;
                                }
                                
                            }
                        }
                        // Leaving the switch here forwards the original event arguments untouched.
                        break;
                }
            }
            // ignore data
            RaiseNotification(this, e);
        }
        private void DataLink101_SendCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            // Only sends started with an AsynchState context are handled; events without one are
            // dropped silently.
            AsynchState  state = e.Context as AsynchState;

            if (state != null)
            {
                // A link-level timeout is reported as a send completion with no data and the
                // caller's context.
                if (e.Timeout == true)
                {
                    RaiseSendComplete(this, new ProtocolDataEventArgs((ProtocolDataCollection)null, e.StartTime, e.EndTime, state.Context, true));
                    return;
                }
                else
                {
                    ProtocolDataCollection  applicationData = e.ProtocolDataCollection;

                    if (applicationData != null)
                    {
                        DataLinkIec101  dataLink    = e.Message as DataLinkIec101;

                        if (dataLink != null)
                        {
                            // In balanced mode the Dir bit gives the direction, otherwise the Prm
                            // bit; true means master to slave in either case.
                            MessageDirection    direction = (DLIec101Options.Balanced ? dataLink.DLControl.Dir : dataLink.DLControl.Prm) ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster;
                            ApplicationIec      application = null;

                            // The frame just sent was primary: the confirmation timer starts now,
                            // once the command has actually gone out.
                            if (dataLink.DLControl.Prm) // primary
                            {
                                if (ApplicationState.ApplicationState == APState.AwaitConfirm)
                                    EnableTimer((int)ApplicationTimeout, ApplicationState.AsynchState);

                                switch (dataLink.DLControl.Function)
                                {
                                    #region ResetRemoteLink (Primary)
                                    // Unconfirmed user data is finished as soon as it is sent, so
                                    // completion is raised here and, if unbalanced, polling starts
                                    // with a class 2 request.
                                    case DLFunction.ReqUserData:
                                        application = ParseApplication(dataLink, applicationData);
                                        RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dataLink.Frame.FrameData, e.StartTime, e.EndTime, direction, application, null));
                                        RaiseSendComplete(this, new ProtocolDataEventArgs(applicationData, e.StartTime, e.EndTime, application, state.Context));
                                        if (DLIec101Options.Balanced == false)
                                        {
                                            Poll = true;
                                            SendDataLinkPoll(true, DLFunction.ReqClass2, null);
                                        }
                                        return;
                                    #endregion
                                    #region IdleStatus (Primary)
                                    // Confirmed user data only notifies here; its completion waits
                                    // for the RspAck seen by the receive handler.
                                    case DLFunction.ReqUserDataConfirm:
                                        application = ParseApplication(dataLink, applicationData);
                                        RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dataLink.Frame.FrameData, e.StartTime, e.EndTime, direction, application, null));
                                        return;
                                        #endregion
                                }
                            }
                            else // secondary
                            {
                                switch (dataLink.DLControl.Function)
                                {
                                    #region Ack
                                    // A sent secondary Ack releases a deferred received frame, if
                                    // one is held.
                                    case DLFunction.RspAck:
                                        // test deferred data; the receive handler raises a
                                        // confirmed frame at once and defers none
                                        if (ApplicationState.DeferredAsynchState != null)
                                        {
                                            // Deferred data is expected as an object array of the
                                            // reply address, then the application; any other shape
                                            // is ignored.
                                            object[]    deferredData = ApplicationState.DeferredAsynchState.Data as object[];

                                            if (deferredData != null)
                                            {
                                                ProtocolDataCollection  dlReplyAddress       = deferredData[0] as ProtocolDataCollection;
                                                ApplicationIec          deferredApplication  = deferredData[1] as ApplicationIec;

                                                if (dlReplyAddress != null && deferredApplication != null)
                                                {
                                                    // Only a deferred primary ReqUserDataConfirm is
                                                    // released here, and the deferred state is cleared
                                                    // before raising so it fires once.
                                                    if (((DataLinkIec101)deferredApplication.DataLink).DLControl.Prm)
                                                    {
                                                        switch (((DataLinkIec101)deferredApplication.DataLink).DLControl.Function)
                                                        {
                                                            case BaseData.Iec101.DLFunction.ReqUserDataConfirm:
                                                                ApplicationState.DeferredAsynchState = null;
                                                                RaiseReceiveComplete(this, new ProtocolDataEventArgs(dlReplyAddress, e.StartTime, e.EndTime, deferredApplication, state.Context));
                                                                return;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // no deferred (Timer_Elapsed timeout, etc)
                                        break;
                                        #endregion
                                    #region UserData
                                    // A secondary user-data reply completes the send with its
                                    // parsed ASDU.
                                    case DLFunction.RspUserData:
                                        application = ParseApplication(dataLink, applicationData);
                                        RaiseSendComplete(this, new ProtocolDataEventArgs(applicationData, e.StartTime, e.EndTime, application, state.Context));
                                        return;
                                        #endregion
                                }
                            }
                        }
                        // Fallback for all other frames with a payload: completion with a bare
                        // ApplicationIec built from the link frame.
                        RaiseSendComplete(this, new ProtocolDataEventArgs(applicationData, e.StartTime, e.EndTime, new ApplicationIec(dataLink), state.Context));
                    }
                }
            }
        }
        /// <summary>
        /// Secondary frames answer this side's requests and drive polling; primary frames are data
        /// sent by the peer and are reported as received.
        /// </summary>
        private void DataLink101_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            AsynchState  state = e.Context as AsynchState;

            if (state != null)
            {
                if (e.Timeout == true)
                {
                    RaiseReceiveComplete(this, new ProtocolDataEventArgs((ProtocolDataCollection)null, e.StartTime, e.EndTime, state.Context, true));
                    return;
                }
                // First use of a state: its Data becomes the read buffer and its Context is
                // replaced, so events raised later carry that new AsynchState.
                if (state.Data == null)
                {
                    state.Data    = new ProtocolDataCollection();
                    state.Context = new AsynchState(null, 0);
                }
                // Secondary replies report this buffer, while primary frames further down report
                // the frame's own payload.
                ProtocolDataCollection  readBuffer = state.Data as ProtocolDataCollection;

                ProtocolDataCollection  applicationData = e.ProtocolDataCollection;

                if (applicationData != null)
                {
                    DataLinkIec101  dataLink = e.Message as DataLinkIec101;

                    if (dataLink != null)
                    {
                        // for application layer statistics
                        MessageDirection  direction = (DLIec101Options.Balanced ? dataLink.DLControl.Dir : dataLink.DLControl.Prm) ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster;
                        ApplicationIec    application;

                        // Secondary replies: acknowledgements, no-data answers and user-data
                        // replies.
                        if (dataLink.DLControl.Prm == false) // Secondary
                        {
                            switch (dataLink.DLControl.Function)
                            {
                                #region Ack
                                // An Ack for a pending ReqUserDataConfirm completes the confirmed
                                // send started by Send.
                                case DLFunction.RspAck:
                                    {
                                        // handle deferred synch (application is OK)
                                        if (ApplicationState.AsynchState != null)
                                        {
                                            application = ApplicationState.AsynchState.Data as ApplicationIec;
                                            if (application != null)
                                            {
                                                if (((DataLinkIec101)application.DataLink).DLControl.Prm == true)
                                                {
                                                    switch (((DataLinkIec101)application.DataLink).DLControl.Function)
                                                    {
                                                        case BaseData.Iec101.DLFunction.ReqUserDataConfirm:
                                                            // Completion for a confirmed send is raised here
                                                            // because the send-complete handler only notified
                                                            // for it.
                                                            RaiseSendComplete(this, new ProtocolDataEventArgs(applicationData, e.StartTime, e.EndTime, application, state.Context));
                                                            if (DLIec101Options.Balanced == false)
                                                            {
                                                                Poll = true;
                                                                SendDataLinkPoll(true, DLFunction.ReqClass2, null);
                                                            }
                                                            // Set to zero on each path that consumes the reply.
                                                            e.MoreData = 0;
                                                            return;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    #endregion
                                    #region LinkStatusRequest
                                // An answer with no user data; in unbalanced mode polling
                                // continues while the peer sets Acd or this side still wants data.
                                case DLFunction.RspNoData:
                                    {
                                        if (DLIec101Options.Balanced == false)
                                        {
                                            if (dataLink.DLControl.Acd == true || Poll == true)
                                            {
                                                SendDataLinkPoll(true, DLFunction.ReqClass2, null);
                                            }
                                        }
                                        // Set to zero whether or not a new poll was sent.
                                        e.MoreData = 0;
                                        return;
                                    }
                                    #endregion
                                    #region UserDataConfirm
                                // User data answering a poll or a command.
                                case DLFunction.RspUserData:
                                    {
                                        // Parsed before the switch so the cause can end the await
                                        // state.
                                        application = ParseApplication(dataLink, applicationData);
                                        // check for an activation confirm
                                        if (application.TypeIdentifier != TypeIdentification.M_Not_Defined)
                                        {
                                            switch (application.Cot.Cause)
                                            {
                                                case Cause.ActivationConfirmation:
                                                case Cause.DeactivationConfirmation:
                                                case Cause.UnknownTypeIdentification: case Cause.UnknownCot: case Cause.UnknownCommonAddress: case Cause.UnknownIoa:
                                                    // A confirmation (or the negative answer 44 to 47)
                                                    // clears the await state only if a command is
                                                    // pending. Confirmations that arrive without a
                                                    // pending command or after a timeout change nothing.
                                                    if (ApplicationState.ApplicationState == APState.AwaitConfirm)
                                                    {
                                                        DisableTimer();
                                                        ApplicationState.ApplicationState = APState.Idle;
                                                    }
                                                break;
                                            }
                                        }
                                        // for application layer statistics
                                        RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dataLink.Frame.FrameData, e.StartTime, e.EndTime, direction, application, null));

                                        // Only ASDUs with a defined type are raised as received;
                                        // the rest appear only as the notification above.
                                        if (application.TypeIdentifier != TypeIdentification.M_Not_Defined)
                                        {
                                            RaiseReceiveComplete(this, new ProtocolDataEventArgs(readBuffer, e.StartTime, e.EndTime, application, state.Context));
                                            if (DLIec101Options.Balanced == false)
                                            {
                                                // PollEnabled decides from the cause and type
                                                // whether this reply ends the poll cycle, for
                                                // example a positive activation confirmation of a
                                                // select stops polling.
                                                Poll = PollEnabled(application);
                                                if (Poll == true)
                                                    SendDataLinkPoll(true, DLFunction.ReqClass2, null);
                                            }
                                        }
                                        return;
                                    }
                                    #endregion
                            }
                            // default
                            RaiseReceiveComplete(this, new ProtocolDataEventArgs(readBuffer, e.StartTime, e.EndTime, new ApplicationIec(dataLink), state.Context));
                        }
                        // Reached only for primary frames, because the secondary branch always
                        // returns or falls through with Prm false.
                        if (dataLink.DLControl.Prm == true) // Primary
                        {
                            switch (dataLink.DLControl.Function)
                            {
                                #region IdleStatus / ResetRemoteLink
                                // User data sent by the peer, confirmed or not, is treated like a
                                // secondary reply for the confirmation check.
                                case DLFunction.ReqUserDataConfirm:
                                case DLFunction.ReqUserData:
                                    {
                                        // Confirmation causes, including the negative answers 44
                                        // to 47, end a pending command just as in the secondary
                                        // branch.
                                        application = ParseApplication(dataLink, applicationData);

                                        if (application.TypeIdentifier != TypeIdentification.M_Not_Defined)
                                        {
                                            switch (application.Cot.Cause)
                                            {
                                                case Cause.ActivationConfirmation:
                                                case Cause.DeactivationConfirmation:
                                                case Cause.UnknownTypeIdentification: case Cause.UnknownCot: case Cause.UnknownCommonAddress: case Cause.UnknownIoa:
                                                    if (ApplicationState.ApplicationState == APState.AwaitConfirm)
                                                    {
                                                        DisableTimer();
                                                        ApplicationState.ApplicationState = APState.Idle;
                                                    }
                                                break;
                                            }
                                        }
                                        // for application layer statistics
                                        RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dataLink.Frame.FrameData, e.StartTime, e.EndTime, direction, application, null));

                                        // Only defined ASDUs are raised; a frame parsed to
                                        // M_Not_Defined is reported only by the notification
                                        // above.
                                        if (application.TypeIdentifier != TypeIdentification.M_Not_Defined)
                                        {
                                            // Raised at once, a confirmed frame too: the data
                                            // link has already sent its ack.
                                            RaiseReceiveComplete(this, new ProtocolDataEventArgs(applicationData, e.StartTime, e.EndTime, application, state.Context));  // SLAVE
                                        }
                                    }
                                    return;
                                    #endregion
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Runs when no confirmation arrived within ApplicationTimeout after the command was sent.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            // Stopped first so the timer does not fire again while the timeout is handled.
            DisableTimer();
            // Timer.Context is the AsynchState passed to EnableTimer by the send-complete handler.
            OnTimerElapsed(Timer.Context); 
        }
        /// <summary>
        /// ParseApplication
        /// </summary>
        /// <param name="applicationData"></param>
        /// <returns></returns>
        protected ApplicationIec ParseApplication(DataLink dataLink, ProtocolDataCollection applicationData)
        {
            // Returned unchanged when the header is too short, with only the link frame attached.
            ApplicationIec       application = new ApplicationIec(dataLink);
            int                  offset      = 0;

            // Header bytes: type and VSQ plus the COT and common address sizes; with COT 1 and CA
            // 2 that is 5 bytes, with COT 2 and CA 2 it is 6.
            if (applicationData.DataAvailable(offset + 1 + 1 + CauseOfTransmissionSize + CommonAddressSize) == false)
                return application;

            //typeID1
            application.TypeIdentifier = (TypeIdentification)applicationData.ParseUInt8Data(ref offset);
            // vsqq1
            application.Vsq = new Vsq(applicationData.ParseUInt8Data(ref offset));
            // cot
            application.Cot        = new Cot(applicationData.ParseUInt8Data(ref offset));
            // With a 2-byte COT the second byte is the originator address; otherwise CotOrigin is
            // forced to 0.
            if (CauseOfTransmissionSize == 2)
                application.CotOrigin = applicationData.ParseUInt8Data(ref offset);   // originator address
            else
                application.CotOrigin = 0;
            //ca1
            application.Coa        = (uint)applicationData.ParseData(ref offset, CommonAddressSize);

            // Cleared so the parsed objects replace, not extend, any objects already held.
            application.ApplicationObjects.Clear();
            AseObjectId objectId = new AseObjectId();
            objectId.GroupId = application.Coa;

            // The builder reads the information objects after the header, using the SQ bit and
            // object count from the VSQ.
            application.ApplicationObjects.AddRange(ObjectParseBuild.ParseInformationObjects(application.TypeIdentifier, application.Vsq.SQ, application.Vsq.Number, applicationData, offset));
            return application;
        }
        /// <summary>
        /// BuildApplication (Build First ASDU for application objct collection)
        /// 
        /// In the App Layer, Frames are based on application Service Data Units (ASDUs)
        /// 
        /// ASDU Structure = DataUnitIdentifier(DID type & Qualifier) + Information Object (element)
        /// DataUnitIdentifier = TypeIdentification(Data) + Variable Struct Qualifier(Size) + Cause Of Transmission(Size) + Common Address(Size)
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="vsq"></param>
        /// <param name="cot"></param>
        /// <param name="cotOrigin"></param>
        /// <param name="coa"></param>
        /// <param name="applicationObjects"></param>
        /// <returns></returns>
        protected ProtocolDataCollection BuildApplication(TypeIdentification typeId, Vsq vsq, Cot cot, byte cotOrigin, uint coa, IecAPObjectCollection applicationObjects)
        {
            // Header layout: type, VSQ, COT, optional originator, then the common address in
            // CommonAddressSize bytes.
            ProtocolDataCollection  applicationData = new ProtocolDataCollection();

            // ASDU : Data Unit Identifier        
            applicationData.BuildUInt8Data((byte)typeId);               // type 1
            // The caller's VSQ is only a placeholder here; its count byte is overwritten once the
            // objects are built.
            applicationData.BuildUInt8Data((byte)vsq);                  // Variable Struct Qualifier 1
            applicationData.BuildUInt8Data((byte)cot);                  // cot 1
            if (CauseOfTransmissionSize == 2)
                applicationData.BuildUInt8Data(cotOrigin); // cot origin
            applicationData.BuildData(coa, CommonAddressSize);          // ca


            // Room left for objects: AsduDataSize minus type, VSQ, COT and common address; with
            // 253, COT 1 and CA 2 that is 253 - 5 = 248 bytes.
            int available = AsduDataSize - (2 + CauseOfTransmissionSize + CommonAddressSize); 

            // Resetting starts from the first object; BuildNextApplication then continues without
            // a reset.
            ObjectParseBuild.Reset();
            // coaCount returns how many objects fit in this ASDU and replaces the count in the VSQ
            // byte at index 1.
            int  coaCount = 0;
            
            //ASDU : information object elements
            applicationData.AddRange(ObjectParseBuild.BuildInformationObjects(typeId, vsq.SQ, available, applicationObjects, out coaCount));
            // set actual coa (COA is build above)
            applicationData.BuildUInt8Data(1, (byte)new Vsq(vsq.SQ, (byte)coaCount));

            return applicationData;
        }
        /// <summary>
        /// Build the next ASDU, do this for nThe application objct collection Size!
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="vsq"></param>
        /// <param name="cot"></param>
        /// <param name="cotOrigin"></param>
        /// <param name="coa"></param>
        /// <param name="applicationObjects"></param>
        /// <returns></returns>
        protected ProtocolDataCollection BuildNextApplication(TypeIdentification typeId, Vsq vsq, Cot cot, byte cotOrigin, uint coa, IecAPObjectCollection applicationObjects)
        {
            // Returns null once the builder has no objects left, which ends the loop in Send.
            if (ObjectParseBuild.BuildNextAvailable(applicationObjects) == false)
                return (null);

            ProtocolDataCollection  applicationData = new ProtocolDataCollection();

            // ASDU : Data Unit Identifier        
            applicationData.BuildUInt8Data((byte)typeId);               // type 1
            applicationData.BuildUInt8Data((byte)vsq);                  // Variable Struct Qualifier 1
            applicationData.BuildUInt8Data((byte)cot);                  // cot 1
            if (CauseOfTransmissionSize == 2)
                applicationData.BuildUInt8Data(cotOrigin); // cot origin
            applicationData.BuildData(coa, CommonAddressSize);          // ca


            // Same room and header as BuildApplication; the builder continues from where the
            // previous ASDU stopped.
            int available = AsduDataSize - (2 + CauseOfTransmissionSize + CommonAddressSize); 
            int coaCount  = 0;
            
            //ASDU : information object elements
            applicationData.AddRange(ObjectParseBuild.BuildInformationObjects(typeId, vsq.SQ, available, applicationObjects, out coaCount));
            // set actual coa (COA is build above)
            applicationData.BuildUInt8Data(1, (byte)new Vsq(vsq.SQ, (byte)coaCount));

            return applicationData;
        }
        /// <summary>
        /// EnableTimer
        /// </summary>
        /// <param name="interval"></param>
        protected void EnableTimer(long interval, object context)
        {
            // Start and stop are serialised on the timer object so a start and a stop cannot
            // interleave.
            lock (Timer)
            {
                Timer.Start(interval, context);
            }
        }
        /// <summary>
        /// DisableTimer
        /// </summary>
        protected void DisableTimer()
        {
            // Called from several handlers and the timer's own event, so it must tolerate a timer
            // that is already stopped.
            lock(Timer)
            {
                Timer.Stop();
            }
        }
        /// <summary>
        /// SendDataLinkPoll
        /// </summary>
        /// <param name="prm"></param>
        /// <param name="function"></param>
        /// <param name="context"></param>
        private void SendDataLinkPoll(bool prm, DLFunction function, object context)
        {
                // Polls are dropped quietly when no data link exists, such as after disconnect.
                lock(LockObject)
                {
                    if (this.DataLink != null)
                        this.DataLink.Send(prm, function, context);
                }
          
        }
        /// <summary>
        /// SendDataLink
        /// </summary>
        /// <param name="userData"></param>
        /// <returns></returns>
        private bool SendDataLink(DLFunction function, bool class1, ProtocolDataCollection userData, object context)
        {
            
            // Reads DataLink under the same lock ConnectProtocol and DisconnectProtocol use to
            // replace it.
            lock(LockObject)
            {
                if(this.DataLink != null)
                    return	(this.DataLink.Send(function, class1, userData, context));
            }
            // No data link means the send fails, and Send then resets the await state.
            return	(false);
        }
        /// <summary>
        /// OnTimerElapsed
        /// </summary>
        /// <param name="context"></param>
        protected virtual void OnTimerElapsed(object context)
        {
            // Releasing the await state lets the next Send go ahead after a lost confirmation.
            if (ApplicationState.ApplicationState == APState.AwaitConfirm)
                ApplicationState.ApplicationState = APState.Idle;

            // Raised even when the context is not an AsynchState, so statistics always count the
            // timeout.
            RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, "No Confirm")); // for application layer statistics

            // The caller's context is recovered from the AsynchState that Send stored, and
            // reported as a receive completion marked as timed out.
            AsynchState  state = context as AsynchState;

            if (state != null)
                RaiseReceiveComplete(this, new ProtocolDataEventArgs((ProtocolDataCollection)null, new VelroNexType(), new VelroNexType(), new ApplicationIec((DataLink)null), state.Context, true));
        }
        /// <summary>
        /// PollEnabled
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        private bool PollEnabled(ApplicationIec application)
        {
            // Returns false when the reply ends the exchange; otherwise the current Poll value is
            // kept, so unlisted causes leave polling as it was.
            switch (application.Cot.Cause)
            {
                case Cause.ActivationConfirmation:     // 7
                    // Only positive confirmations are filtered; a negative one keeps the current
                    // Poll value.
                    if (application.Cot.PN == false)
                    {
                        switch (application.TypeIdentifier)
                        {
                            // 100,101
                            case TypeIdentification.C_IC_NA_1:  // 100
                            // Interrogation commands keep polling so the data they trigger is
                            // collected.
                            case TypeIdentification.C_CI_NA_1:  // 101
                                break;
                            // 45-50,58-63
                            case TypeIdentification.C_SC_NA_1:  // Single command                                        
                            case TypeIdentification.C_DC_NA_1:  // Double command                                       
                            case TypeIdentification.C_RC_NA_1:  // Reg step command                                     
                            case TypeIdentification.C_SE_NA_1:  // Set point command, nromalized value                  
                            case TypeIdentification.C_SE_NB_1:  // Set point command, scaled value                      
                            case TypeIdentification.C_SE_NC_1:  // Set point command, float                             
                            case TypeIdentification.C_SC_TA_1:  // Single command (with time tag)                       
                            case TypeIdentification.C_DC_TA_1:  // Double command (with time tag)                       
                            case TypeIdentification.C_RC_TA_1:  // Regulating step command (with time tag) 
                            case TypeIdentification.C_SE_TA_1:  // Set point command, normalized value (with time tag) 
                            case TypeIdentification.C_SE_TB_1:  // Set point command, scaled value (with time tag) 
                            case TypeIdentification.C_SE_TC_1:  // Set point command, float value (with time tag) 
                                // A confirmed select stops polling, since the execute step still
                                // has to follow; a confirmed execute keeps the current value.
                                if (IsSelect(application))
                                    return false;
                                break;
                            // Positive confirmations of any other type stop polling.
                            default:
                                return false;
                        }
                    }
                    break;
                // 5,9,10,13
                case Cause.Request:
                case Cause.DeactivationConfirmation:
                case Cause.ActivationTermination:
                case Cause.FileTransfer:
                // 44,45,46,47
                case Cause.UnknownTypeIdentification:
                case Cause.UnknownCot:
                case Cause.UnknownCommonAddress:
                case Cause.UnknownIoa:
                    return false;
                // 6,8,11,12
                case Cause.Activation:
                case Cause.Deactivation:
                case Cause.ReturnRemoteCommand:
                case Cause.ReturnLocalCommand:
                    break;
            }
            // Reached for the causes that break out above, and for any cause not listed.
            return Poll;
        }
        /// <summary>
        /// IsSelect
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        protected bool IsSelect(ApplicationIec application)
        {
            // Only command types can carry the select flag; every other type returns false.
            switch (application.TypeIdentifier)
            {
                case TypeIdentification.C_SC_NA_1:  // Single command                                        
                case TypeIdentification.C_DC_NA_1:  // Double command                                       
                case TypeIdentification.C_RC_NA_1:  // Reg step command                                     
                case TypeIdentification.C_SE_NA_1:  // Set point command, nromalized value                  
                case TypeIdentification.C_SE_NB_1:  // Set point command, scaled value                      
                case TypeIdentification.C_SE_NC_1:  // Set point command, float                             
                case TypeIdentification.C_SC_TA_1:  // Single command (with time tag)                       
                case TypeIdentification.C_DC_TA_1:  // Double command (with time tag)                       
                case TypeIdentification.C_RC_TA_1:  // Regulating step command (with time tag) 
                case TypeIdentification.C_SE_TA_1:  // Set point command, normalized value (with time tag) 
                case TypeIdentification.C_SE_TB_1:  // Set point command, scaled value (with time tag) 
                case TypeIdentification.C_SE_TC_1:  // Set point command, float value (with time tag) 
                foreach (IecAPObject  apObject in application.ApplicationObjects)
                {
                    // True as soon as any object has the top bit (0x80) of its DataQuality set.
                    if ((apObject.Data.DataQuality & (byte) '\x80') != 0)
                        return true;
                }
                break;
            }
            return false;
        }
        /// <summary>
        /// IsClass1
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        private bool IsClass1(TypeIdentification typeId)
        {
            // Looks up the class attribute on the enum member named for typeId; any class other
            // than Class1 counts as false.
            return Attributes.ClassAttribute(typeof(TypeIdentification), Enums.EnumName(typeof(TypeIdentification), (int)typeId)) == ClassType.Class1 ? true : false;
        }
        #region Raise Events
        /// <summary>
        /// RaiseReceiveComplete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RaiseReceiveComplete(object sender, ProtocolDataEventArgs e)
        {
            // The sender argument is not used; subscribers always receive this instance.
            if (receiveCompleteHandler != null)
                receiveCompleteHandler(this, e);
        }
        /// <summary>
        /// RaiseSendComplete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RaiseSendComplete(object sender, ProtocolDataEventArgs e)
        {
            // Same pattern as RaiseReceiveComplete: a null field means there are no subscribers
            // and nothing happens.
            if (sendCompleteHandler != null)
                sendCompleteHandler(this, e);
        }
        /// <summary>
        /// RaiseNotification
        /// </summary>
        /// <param name="e"></param>
        protected void RaiseNotification(object sender, NotifyEventArgs e)
        {
            // Called from the data link handlers and from OnTimerElapsed, so subscribers may run
            // on either thread.
            if (notificationHandler != null)
                notificationHandler(this, e);
        }
        /// <summary>
        /// RaiseClosed
        /// </summary>
        /// <param name="e"></param>
        protected void RaiseClosed(object sender, EventArgs e)
        {
            if (closedHandler != null)
                closedHandler(this, e);
        }
        /// <summary>
        /// RaiseStatisticsAdjust
        /// </summary>
        /// <param name="e"></param>
        protected void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            // Nothing in this class raises this event; subclasses can through this method.
            if (statisticsAdjust != null)
                statisticsAdjust(this, e);
        }
        /// <summary>
        /// RaiseDisconnectNeeded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RaiseDisconnectNeeded(object sender, EventArgs e)
        {
            // Raised by nothing in this class; subclasses can use it to ask the owner to
            // disconnect.
            if (disconnectNeeded != null)
                disconnectNeeded(this, e);
        }
        #endregion
    }
}
