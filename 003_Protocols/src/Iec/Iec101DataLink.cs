/*
 * Runs the IEC 60870-5-101 link-layer state machines over IecDataLink: Send turns a request into a
 * link control field and frame, and the frame-layer callbacks turn received frames back into
 * DataLinkIec101 objects. The primary side walks LinkNotReset through link status and reset to
 * LinkAvailable, waiting in one Execute or LinkBusy state per exchange; the secondary side answers
 * requests, checks the FCB and, unbalanced, answers class polls from queues. Requests not sendable
 * in the current state are queued and replayed by SendPending. SendAsynchState holds the
 * outstanding {function, user data} pair for retries and replays.
 */
using BaseData;
using BaseData.Iec101;
using Protocols.Communication;
using System;
using System.Collections.Generic;
using System.Timers;
namespace Protocols.Iec
{
    public class Iec101DataLink : IecDataLink
    {
        /// <summary>
        /// Link state of this station in its primary role, the sender of PRM=1 requests; only
        /// accessed through PrimaryStationState.
        /// </summary>
        Iec101StationState masterStationState;
        /// <summary>
        /// Link state of this station in its secondary role, answering PRM=1 requests; only
        /// accessed through SecondaryStationState.
        /// </summary>
        Iec101StationState secondaryStationState;

        /// <summary>
        /// Read on every send and receive for mode, station type, address, address size and timing,
        /// so replacing it while connected changes how the next frame is built and parsed.
        /// </summary>
        public Iec101DataLinkOptions Iec101Options
        {
            get;
            set;
        }

        private Iec101StationState PrimaryStationState
        {
            get { return masterStationState; }
            set { masterStationState = value; }
        }
        private Iec101StationState SecondaryStationState
        {
            get { return secondaryStationState; }
            set { secondaryStationState = value; }
        }

        /// <summary>
        /// Queued class 1 replies of an unbalanced secondary, each an AsynchState whose Data is
        /// {function, cloned user data}. While any entry is queued GetAcd reports ACD set, and
        /// SendPending always serves this list before PendingClass2Sends.
        /// </summary>
        private List<Communication.AsynchState> PendingClass1Sends 
        { 
            get; 
            set; 
        }
        /// <summary>
        /// Holds queued class 2 replies of an unbalanced secondary, plus every primary request the
        /// state builders refused in the current state; entries use the same {function, user data}
        /// layout as PendingClass1Sends.
        /// </summary>
        private List<Communication.AsynchState> PendingClass2Sends 
        { 
            get; 
            set; 
        }
        /// <summary>
        /// ACD bit of the most recent reply from the secondary;
        /// PrimaryUnbalancedSendMasterStationState uses it to send ReqClass1 instead of ReqClass2
        /// for the next class poll.
        /// </summary>
        private bool PreviousAcd 
        { 
            get; 
            set; 
        }


        /// <summary>
        /// Periodic class 2 poll timer for an unbalanced primary; with AutoReset true it keeps
        /// raising PollTimer_Elapsed every Interval milliseconds until stopped.
        /// </summary>
        private System.Timers.Timer PollTimer 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Taken by both Send overloads, by OnReceiveComplete around the balanced or unbalanced
        /// handler and by OnTimeout around PrimaryTimeoutMasterStationState, so those state-machine
        /// steps do not interleave. It is separate from the base LockObject, which guards the frame
        /// layer and response timer.
        /// </summary>
        private object Lock { get; set; }

        /// <summary>
        /// The poll timer is created and its handler attached here, but it does not run until
        /// EnablePollTimer starts it.
        /// </summary>
        public Iec101DataLink()
        {
            Iec101Options = new Iec101DataLinkOptions();
            PendingClass1Sends = new List<Communication.AsynchState>();
            PendingClass2Sends = new List<Communication.AsynchState>();
            PollTimer = new System.Timers.Timer();
            PollTimer.AutoReset = true;
            PollTimer.Elapsed += new ElapsedEventHandler(PollTimer_Elapsed);
            Lock = new object();
        }


        /// <summary>
        /// this() runs first so the queues, poll timer and Lock exist; the default options it
        /// created are then replaced by the caller's object.
        /// </summary>
        public Iec101DataLink(Iec101DataLinkOptions options) :
            this()
        {
            Iec101Options = options;
        }

#region IProtocolLayer

        /// <summary>
        /// connect protocol
        /// Setup the type of type of IDataLinkProcessor used to process the "Data Link Frame".
        /// </summary>
        /// <param name="IProtocolInterface"></param>
        /// <returns></returns>
        public override bool ConnectProtocol(IProtocolInterface IProtocolInterface)
        {
            // The frame layer is created with the configured AddressSize, which has to agree with
            // the address bytes BuildDataLink writes and ParseDataLink reads; on failure
            // ConnectPort has already cleared IecFrameType.
            if (!ConnectPort(new IecFrameType12(Iec101Options.AddressSize), IProtocolInterface) )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disconnect protocol from serial port or network port.
        /// Release all system resources that were used by these ports.
        /// </summary>
        /// <param name="protocol"></param>
        public override void DisconnectProtocol(IProtocolInterface protocol)
        {
            // The poll timer is stopped before the base class disposes the response timer and
            // releases the frame layer, so it starts no further class 2 polls; the timer object is
            // kept for a later connect.
            DisablePollTimer();
            base.DisconnectProtocol(protocol);
        }

        /// <summary>
        /// Set Parameter Not Used
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool SetParameter(string parameter, object value)
        {
            // Every parameter name is refused; settings can only be changed through Iec101Options.
            return false;
        }

        /// <summary>
        /// Formats The Data Link Header and Send The Packet.
        /// </summary>
        /// <param name="prm">Direction of Message</param>
        /// <param name="dlFunction">Data Link Function Code</param>
        /// <param name="context">Context Object for Send Complete Callback</param>
        /// <returns></returns>
        public bool Send(bool prm, DLFunction dlFunction, object context)
        {
            // Sends a request without payload: an empty collection stands in for user data, so
            // BuildDataLink adds only the control and address bytes. A balanced link always takes
            // the primary balanced path whatever StationType says; an unbalanced link whose
            // station type is neither Primary nor Secondary gets false.
            lock (Lock)
            {
                if (!Iec101Options.Balanced)
                {
                    switch (Iec101Options.StationType)
                    {
                        case StationType.Primary:
                            return PrimaryUnbalancedSend(dlFunction, new ProtocolDataCollection(), context);
                        case StationType.Secondary:
                            return SecondaryUnbalancedSend(dlFunction, false, new ProtocolDataCollection(), context);
                    }
                }
                else
                {
                    return PrimaryBalancedSend(dlFunction, new ProtocolDataCollection(), context);
                }
                return false;
            }
        }

        /// <summary>
        /// Formats The Data Link Header and Send The Packet.
        /// </summary>
        /// <param name="dlFunction">Data Link Function Code</param>
        /// <param name="userData">Application Data To be Sent.</param>
        /// <param name="context">Context Object for Send Complete Callback</param>
        /// <returns></returns>
        public bool Send(DLFunction dlFunction, bool class1, ProtocolDataCollection userData, object context)
        {
            // Same routing as the overload above, but with caller data; class1 matters only for an
            // unbalanced secondary, where it picks the queue a reply waits in until the matching
            // class poll arrives.
            lock (Lock)
            {
                if (!Iec101Options.Balanced)
                {
                    switch (Iec101Options.StationType)
                    {
                        case StationType.Primary:
                            return PrimaryUnbalancedSend(dlFunction, userData, context);
                        case StationType.Secondary:
                            return SecondaryUnbalancedSend(dlFunction, class1, userData, context);
                    }
                }
                else
                {
                    return PrimaryBalancedSend(dlFunction, userData, context);
                }
                return false;
            }
        }
        /// <summary>
        /// Process the Send Complete Event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal override void OnSendComplete(object sender, ProtocolDataEventArgs e)
        {
            // The context is the AsynchState passed to SendDataLink; completions with any other
            // context are not processed here.
            AsynchState asynchState = e.Context as AsynchState;
            if (asynchState == null)
            {
                return;
            }

            // On a send timeout the response timer is stopped and the primary side drops to
            // LinkNotReset, so the next request starts the link sequence again; the caller gets a
            // timeout notification and a send complete carrying its own context from
            // asynchState.Context.
            if (e.Timeout)
            {
                //Station has been disconnected.
                DisableTimer();
                PrimaryStationState = Iec101StationState.LinkNotReset;
                RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, "Request Timeout"));
                RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, asynchState.Context, true));
                return;
            }

            ProtocolDataCollection frameData = e.ProtocolDataCollection;
            if (frameData == null)
            {
                return;
            }
            // Only fixed, variable and single-character ack frames go on; any other frame type is
            // reported once as a frame error, the Handled flag stopping a second report of the
            // same event.
            Frame frame = e.Message as Frame;
            switch (frame.FrameType)
            {
                case FrameType.Fixed:
                case FrameType.Variable:
                case FrameType.Ack:                
                    break;
                default:
                    if (!e.Handled)
                    {
                        e.Handled = true;
                        RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));

                    }
                    return;
            }

            //Reference: Application Layer -> Send and Confirmed User Data
            //The Response timer shall not be enabled for the following confirm messages.
            //
            ProtocolDataCollection rawResponseData = new ProtocolDataCollection();
            // ParseDataLink copies everything after the control and address bytes into
            // rawResponseData; a frame for another address ends processing with no notification.
            DataLinkIec101 dataLink = ParseDataLink(rawResponseData, frame, frameData);
            if (dataLink == null || dataLink.Address != Iec101Options.Address)
            {
                return;
            }
            IecDLControl dlControl = dataLink.DLControl;
            if (dlControl == null)
            {
                RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));
                return;
            }

            // A PRM=1 frame is a request this station sent; asynchState.Data is then the
            // {function, user data} array built by the send methods, and slot 0 is the function
            // the caller asked for.
            if (dlControl.Prm)
            {
                object[] data = asynchState.Data as object[];
                DLFunction requestDlFunction = (DLFunction)data[0];
                ProtocolDataCollection requestUserData = data[1] as ProtocolDataCollection;
                // Every sent request except ReqUserData arms the response timer for
                // ResponseTimeout plus 2, with SendAsynchState as context so OnTimeout can repeat
                // that request; ReqUserData expects no answer, so no timer is armed.
                if (dlControl.Function != DLFunction.ReqUserData)
                {
                    //User data without reply is a special case. It is not a confirmation
                    //from the slave that the previous data was received.
                    EnableTimer(Iec101Options.ResponseTimeout + 2, SendAsynchState);
                }
                // When the function sent differs from the one requested, the frame was an
                // intermediate step and only a Message notification is raised. E.g.
                // ReqUserDataConfirm asked for while LinkNotReset goes out as ReqLinkStatus, and
                // the caller's send complete waits for the real request.
                if (dlControl.Function != requestDlFunction)
                {
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, rawResponseData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLink.DLControl), dataLink));
                }
                else
                {
                    // When the sent function matches, the caller gets its send complete; user-data
                    // requests skip the extra Message notification that other requests get.
                    if (UserData(dlControl))
                    {
                        // Setting contect here blocks the OnReceiveComplete from being called.
                        RaiseSendComplete(this, new ProtocolDataEventArgs(rawResponseData, e.StartTime, e.EndTime, dataLink, asynchState.Context));
                    }
                    else
                    {
                        RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, rawResponseData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLink.DLControl), dataLink));
                        RaiseSendComplete(this, new ProtocolDataEventArgs(rawResponseData, e.StartTime, e.EndTime, dataLink, asynchState.Context));
                    }
                }
            }
            else
            {
                // A PRM=0 frame is a reply or confirmation this station sent as secondary; it is
                // reported and completed at once, with no response timer.
                RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, rawResponseData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLink.DLControl), dataLink));
                RaiseSendComplete(this, new ProtocolDataEventArgs(rawResponseData, e.StartTime, e.EndTime, dataLink, asynchState.Context));

            }

        }

        /// <summary>
        /// Process the Data that was received.
        /// This method is called when there is user data to process and it will
        /// be called until the IDataLinkProcessor.ProcessReceivedData() method
        /// returns false. This is needed for protocols like Modbus that 
        /// needs to add responses for each request that is made to create one protocol response.
        /// There are two kinds of modbus protocol messages.
        ///      1. Request and Response
        ///      2. Multi Request and Single Response
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal override void OnReceiveComplete(object sender, ProtocolDataEventArgs e)
        {
            // Each frame that passes the type and address checks goes to the balanced or
            // unbalanced handler under Lock, and its payload is raised to the layer above only
            // when that handler returns true.
            AsynchState asynchState = e.Context as AsynchState;
            if (asynchState == null)
            {
                return;
            }

            ProtocolDataCollection frameData = e.ProtocolDataCollection;

            if (frameData == null)
            {
                return;
            }
            // A receive not started by a request of this station carries no Data; an empty
            // collection and a fresh AsynchState are filled in so the handlers below have a Data
            // and Context to work with.
            if (asynchState.Data == null)
            {
                asynchState.Data = new ProtocolDataCollection();
                asynchState.Context = new Communication.AsynchState(null, 0);
            }

            ProtocolDataCollection applicationData = new ProtocolDataCollection();
            Frame frame = e.Message as Frame;
            // Same frame-type filter as OnSendComplete; a rejected frame here also sets MoreData
            // to 0.
            switch (frame.FrameType)
            {
                case FrameType.Fixed:
                case FrameType.Variable:
                case FrameType.Ack:
                    break;
                default:
                    if (!e.Handled)
                    {
                        e.Handled = true;
                        RaiseNotification(this, new NotifyEventArgs(NotificationType.FrameError, frame.FrameData));
                        e.MoreData = 0;
                    }
                    return;
            }
            ProtocolDataCollection rawResponseData = new ProtocolDataCollection();
            DataLinkIec101 dataLink = ParseDataLink(rawResponseData, frame, frameData);
            // The broadcast check runs before the own-address check, so a broadcast frame goes
            // straight to ReceiveComplete without any state-machine step and without a reply.
            if (Broadcast(dataLink.Address))
            {
                e.MoreData = 0;
                RaiseReceiveComplete(this, new ProtocolDataEventArgs(rawResponseData, e.StartTime, e.EndTime, dataLink, asynchState.Context));
                return;
            }
            // A frame for another station is dropped without setting Handled.
            if (dataLink.Address != Iec101Options.Address)
            {
                // Not For Me
                e.MoreData = 0;
                return;
            }
            e.Handled = true;
            // A clone is used because the state machines overwrite dlControl through ref with the
            // reply to send, while dataLink.DLControl must keep the received control for
            // notifications and GetMessageDirection.
            IecDLControl dlControl = dataLink.DLControl.Clone() as IecDLControl;
            // A PRM=0 frame answers the outstanding request, so the response timer is stopped
            // before the state machine sees it; a received request leaves the timer running.
            if (!dlControl.Prm)
            {
                DisableTimer();
            }
            // A false result means the handler already raised its notifications, so nothing is
            // passed up.
            if (!Iec101Options.Balanced)
            {
                lock (Lock)
                {
                    if (!UnbalancedOnReceiveComplete(asynchState, frame, dlControl, dataLink, rawResponseData, e))
                    {
                        return;
                    }
                }
            }
            else
            {
                lock (Lock)
                {
                    if (!BalancedOnReceiveComplete(asynchState, frame, dlControl, dataLink, rawResponseData, e))
                    {
                        return;
                    }
                }
            }
            // Reached when a reply returned the primary side to LinkAvailable, or when a received
            // request carrying user data was accepted.
            RaiseReceiveComplete(this, new ProtocolDataEventArgs(rawResponseData, e.StartTime, e.EndTime, dataLink, asynchState.Context));
        }

        /// <summary>
        /// Runs when the response timer expires; e.Context is the context given to EnableTimer,
        /// normally SendAsynchState.
        /// </summary>
        internal override void OnTimeout(ProtocolDataEventArgs e)
        {
            AsynchState asynchState = e.Context as AsynchState;
            if (asynchState == null)
            {
                return;
            }
            RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, "No Data Link Response"));

            object[] data = asynchState.Data as object[];
            DLFunction dlFunction = (DLFunction)data[0];
            ProtocolDataCollection userData = data[1] as ProtocolDataCollection;
            IecDLControl dlControl = null;
            // Send Response or Confirmation
            lock (Lock)
            {
                // PrimaryTimeoutMasterStationState chooses between a repeat and giving up and
                // changes PrimaryStationState and RetryCount, hence Lock.
                dlControl = PrimaryTimeoutMasterStationState();
            }
            // A non-null control is repeated with the same user data and asynchState, so the
            // repeat is tracked as the same request; whether or not that send succeeds, nothing
            // else happens here. A null control (retries used up, or a state with no repeat rule)
            // returns the caller's context through a timeout ReceiveComplete.
            if (dlControl != null)
            {
                // Response or Confirmation; Some other
                // packet may be sent before this.
                if (SendDataLink(dlControl, userData, asynchState))
                {
                    return;
                }
            }
            else
            {
                //The Slave station is not communicating
                //Close the Connection so a new open can be used.
                RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, asynchState.Context, true));
                return;
            }
        }

        internal override void OnNotification(object sender, NotifyEventArgs e)
        {
            // Message and ErrorMessage notifications carrying an Iec.Frame and data are re-parsed
            // so subscribers see the link payload, a DataLinkIec101 and a direction; any other
            // notification, or one without frame or data, is passed on unchanged.
            switch (e.NotificationType)
            {
                case NotificationType.Message:
                case NotificationType.ErrorMessage:
                    Iec.Frame frame = e.Message as Iec.Frame;
                    if (frame != null)
                    {
                        ProtocolDataCollection applicationData = e.ProtocolDataCollection;
                        if (applicationData != null)
                        {
                            ProtocolDataCollection rawResponseData = new ProtocolDataCollection();
                            DataLinkIec101 dataLink = ParseDataLink(rawResponseData, frame, applicationData);

                            RaiseNotification(this, new NotifyEventArgs(e.NotificationType, rawResponseData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLink.DLControl), dataLink));
                            return;
                        }
                    }
                    break;
            }
            RaiseNotification(this, e);
        }
        /// <summary>
        /// Close is passed up with this link as sender.
        /// </summary>
        internal override void OnClosed(object sender, EventArgs e)
        {
            RaiseClosed(this, e);
        }

        #endregion IProtocolLayer

#region Event Handler And Unbalanced Methods

        /// <summary>
        /// This timer will periodically send a class 2 data request to the secondary station.
        /// It will only do so following a successful path to open the communications channel.
        /// Path is LinkNotReset -> ExecuteResetLink -> LinkAvailable -> PollTimer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread every PollInterval; a poll goes out only while the link is
            // LinkAvailable, so ticks during an exchange or before the reset are skipped. Send
            // takes Lock itself.
            if (PrimaryStationState == Iec101StationState.LinkAvailable)
            {
                //Send Class 2 Request
                Send(true, DLFunction.ReqClass2, null);
            }
        }

        /// <summary>
        /// Builds the control for an unbalanced primary request, sends it and records it in
        /// SendAsynchState. The state builder has already moved PrimaryStationState, so the saved
        /// state is put back when the frame cannot be sent.
        /// </summary>
        bool PrimaryUnbalancedSend(DLFunction dlFunction, ProtocolDataCollection userData, object context)
        {
            //Tentative State Change
            Iec101StationState savedStationState = PrimaryStationState;

            IecDLControl dlControl = PrimaryUnbalancedSendMasterStationState(dlFunction);
            // A null control means the request is not allowed in the current state, usually while
            // an exchange is still open. Class polls are then dropped and reported as success,
            // because the poll timer asks again; any other request waits in PendingClass2Sends,
            // holding the Clone of its data, until SendPending replays it.
            if (dlControl == null)
            {
                switch (dlFunction)
                {
                    case DLFunction.ReqClass1:
                    case DLFunction.ReqClass2:
                        //Not sent if there is any type of error or the station is reset.
                        return true;
                }
                object[] requestData = new object[] { dlFunction, userData == null ? null : userData.Clone() as ProtocolDataCollection };
                PendingClass2Sends.Add(new AsynchState(requestData, userData == null ? 0 : userData.Count, context));
                return true;
            }

            //If there is no other send complete context then
            //this is the send complete context. The Incoming user context will
            //be used to forward the user context on SendConfirm.
            if (dlControl != null)
            {
                // This array is the {function, user data} pair that OnSendComplete, OnTimeout and
                // PrimaryReceiveMasterStationState read back by index; the caller's own collection
                // is stored here, not a clone.
                object[] data = new object[] { dlFunction, userData };
                SendAsynchState = new AsynchState(data, userData == null ? 0 : userData.Count, context);
                // A successful send restarts the poll timer, so the next periodic class 2 poll
                // comes a full PollInterval after the latest request.
                if (SendDataLink(dlControl, userData, SendAsynchState))
                {
                    EnablePollTimer();
                    return true;
                }
            }

            //Disaster Recovery
            PrimaryStationState = savedStationState;

            return false;
        }
        IecDLControl PrimaryUnbalancedSendMasterStationState(DLFunction function)
        {
            // Maps a requested function to the control actually sent and moves the primary side
            // into the state that waits for its reply; RetryCount is cleared for each exchange
            // that can be repeated. Wait states and unlisted functions give null.
            switch (PrimaryStationState)
            {
                case Iec101StationState.LinkNotReset:
                    //Reference: IEC_60870-5-2 Transmission Procedures Figure 11 Page 36 Spec Method 1

                    //Except for the SetLink and RequestLinkStatus all requests must go through the
                    //reset link first after a new open occurs.
                    switch (function)
                    {
                        case DLFunction.ReqResetLink:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetLink);
                        case DLFunction.ReqLinkStatus:
                            PrimaryStationState = Iec101StationState.ExecuteRequestResponse;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                        case DLFunction.ReqResetUser:
                        case DLFunction.ReqUserDataConfirm:
                        case DLFunction.ReqUserData:
                        case DLFunction.ReqAccessDemand:
                        case DLFunction.ReqClass1:
                        case DLFunction.ReqClass2:
                            // Any data or poll request on a link not yet reset first sends
                            // ReqLinkStatus. Trace: ReqUserDataConfirm while LinkNotReset gives
                            // ReqLinkStatus and ExecuteStatusLink; RspLinkStatus with DFC clear
                            // leads to ReqResetLink; its RspAck sets LinkAvailable and FCB true,
                            // and the stored ReqUserDataConfirm is then rebuilt and sent with FCB
                            // true.
                            PrimaryStationState = Iec101StationState.ExecuteStatusLink;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                    }
                    return null;

                case Iec101StationState.LinkAvailable:
                    switch (function)
                    {
                        case DLFunction.ReqResetLink:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetLink);
                        case DLFunction.ReqResetUser:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetUser);
                        case DLFunction.ReqUserDataConfirm:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, true, MasterStationNextFcb, DLFunction.ReqUserDataConfirm);
                        // Send without reply stays in LinkAvailable and leaves RetryCount alone,
                        // since OnSendComplete arms no response timer for it.
                        case DLFunction.ReqUserData:
                            PrimaryStationState = Iec101StationState.LinkAvailable;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqUserData);
                        case DLFunction.ReqAccessDemand:
                            PrimaryStationState = Iec101StationState.ExecuteRequestResponse;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqAccessDemand);
                        case DLFunction.ReqLinkStatus:
                            PrimaryStationState = Iec101StationState.ExecuteRequestResponse;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                        case DLFunction.ReqClass1:
                            PrimaryStationState = Iec101StationState.ExecuteRequestResponse;
                            RetryCount = 0;
                            // The function sent follows PreviousAcd, not the one asked for: after
                            // a reply with ACD set either class of poll goes out as ReqClass1,
                            // otherwise as ReqClass2. Both carry FCV with MasterStationNextFcb as
                            // FCB.
                            return new IecDLControl(GetDirection(Iec101Options), true, true, MasterStationNextFcb, PreviousAcd ? DLFunction.ReqClass1 : DLFunction.ReqClass2);
                        case DLFunction.ReqClass2:
                            PrimaryStationState = Iec101StationState.ExecuteRequestResponse;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, true, MasterStationNextFcb, PreviousAcd ? DLFunction.ReqClass1 : DLFunction.ReqClass2);
                    }
                    // Only LinkNotReset and LinkAvailable accept new requests; every other state
                    // returns null and the caller queues or drops the request.
                    return null;
            }
            return null;
        }
        /// <summary>
        /// An unbalanced secondary transmits only in answer to a class poll, so a reply is sent at
        /// once only while the secondary is in WaitResponse; otherwise it is queued by class and
        /// sent later from SendPending when a poll arrives.
        /// </summary>
        bool SecondaryUnbalancedSend(DLFunction dlFunction, bool class1, ProtocolDataCollection userData, object context)
        {

            // Requests carrying data become RspUserData before queuing too, so queued entries
            // already hold the reply function.
            if (dlFunction == DLFunction.ReqUserData || dlFunction == DLFunction.ReqUserDataConfirm)
            {
                //User data is answered with the user data response.
                dlFunction = DLFunction.RspUserData;
            }
            //Tentative State Change
            Iec101StationState savedStationState = SecondaryStationState;
            IecDLControl dlControl = SecondaryUnbalancedSendSecondaryStationState(dlFunction);
            if (dlControl == null)
            {
                // class1 picks the queue; a queued class 1 entry makes GetAcd report ACD set on
                // later replies, telling the primary to poll class 1.
                if (class1)
                {
                    object[] requestData = new object[] { dlFunction, userData == null ? null : userData.Clone() as ProtocolDataCollection };
                    PendingClass1Sends.Add(new Communication.AsynchState(requestData, userData == null ? 0 : userData.Count, context));
                    return true;

                }
                else
                {
                    object[] requestData = new object[] { dlFunction, userData == null ? null : userData.Clone() as ProtocolDataCollection };
                    PendingClass2Sends.Add(new Communication.AsynchState(requestData, userData == null ? 0 : userData.Count, context));
                    return true;
                }

            }

            //If there is no other send complete context then
            //this is the send complete context. The Incoming user context will
            //be used to forward the user context on SendConfirm.
            if (dlControl != null)
            {
                // The reply stays in SendAsynchState after it is sent; when a poll repeats with
                // the old FCB, SecondaryUnbalancedReceiveSecondaryStationState rebuilds this reply
                // from it.
                object[] data = new object[] { dlFunction, userData };
                SendAsynchState = new AsynchState(data, userData == null ? 0 : userData.Count, context);
                if (SendDataLink(dlControl, userData, SendAsynchState))
                {
                    return true;
                }
            }

            //Disaster Recovery
            SecondaryStationState = savedStationState;

            return false;
        }
        /// <summary>
        /// Builds a reply only in WaitResponse and only for RspUserData or RspNoData; the state
        /// returns to LinkAvailable before the frame is sent, and ACD reflects the class 1 queue at
        /// this moment. E.g. with two class 1 replies queued, SendPending removes one first, so the
        /// one sent carries ACD set and the primary polls class 1 again.
        /// </summary>
        IecDLControl SecondaryUnbalancedSendSecondaryStationState(DLFunction function)
        {
            Iec101StationState savedStationState = SecondaryStationState;
            if (savedStationState == Iec101StationState.WaitResponse)
            {
                switch (function)
                {
                    case DLFunction.RspUserData:
                        SecondaryStationState = Iec101StationState.LinkAvailable;
                        return new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspUserData);
                    case DLFunction.RspNoData:
                        SecondaryStationState = Iec101StationState.LinkAvailable;
                        return new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspNoData);
                }
            }
            return null;
        }
        /// <summary>
        /// Handles one request received by an unbalanced secondary. On entry dlControl is the
        /// received control, on exit the reply to send or null. True means the request is new and
        /// accepted, so user data may go up; false means it was refused or repeated, and the caller
        /// still sends any non-null reply.
        /// </summary>
        bool SecondaryUnbalancedReceiveSecondaryStationState(ref IecDLControl dlControl)
        {          
            switch (SecondaryStationState)
            {
                // Before a reset only ReqResetLink and ReqLinkStatus without FCV are accepted; any
                // other function gets no reply and leaves the state at LinkNotReset.
                case Iec101StationState.LinkNotReset:
                    switch (dlControl.Function)
                    {
                        // A reset makes the link available and expects FCB true on the first FCV
                        // frame, matching the primary's MasterStationNextFcb after its reset ack.
                        case DLFunction.ReqResetLink:
                            if (!dlControl.Fcv)
                            {
                                SecondaryStationState = Iec101StationState.LinkAvailable;
                                SecondaryStationReset = true;
                                SecondaryStationExpectedFcb = true;
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspAck);
                                return true;
                            }
                            // ServiceNotImpemented gives a not-implemented reply only when
                            // AllowNotImplementedResponse is set, otherwise null, so nothing is
                            // sent.
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        case DLFunction.ReqLinkStatus:
                            if (!dlControl.Fcv)
                            {
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspLinkStatus);
                                return true;
                            } 
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                    }
                    dlControl = null;
                    return false;
                case Iec101StationState.LinkAvailable:
                    switch (dlControl.Function)
                    {
                        case DLFunction.ReqResetLink:
                              if (!dlControl.Fcv)
                              {
                                  SecondaryStationState = Iec101StationState.LinkAvailable;
                                  SecondaryStationReset = true;
                                  SecondaryStationExpectedFcb = true;
                                  dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspAck);
                                  return true;
                              }
                              dlControl = ServiceNotImpemented(Iec101Options);
                              return false;
                        case DLFunction.ReqLinkStatus:
                            if (!dlControl.Fcv)
                            {
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspLinkStatus);
                                return true;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        case DLFunction.ReqUserDataConfirm:
                            if (dlControl.Fcv)
                            {
                                // FCB equal to the expected value marks a new frame: the expected
                                // value flips and the ack is accepted. Any other FCB marks a
                                // repeat of a frame already taken; it is acked again, but false
                                // keeps its data from going up twice. Trace: after reset expected
                                // is true; FCB true is accepted and expected becomes false; a
                                // resend with FCB true is acked and refused.
                                if (SecondaryStationExpectedFcb == dlControl.Fcb)
                                {
                                    SecondaryStationExpectedFcb = !SecondaryStationExpectedFcb;
                                    dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspAck);
                                    return true;
                                }
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspAck);
                                return false;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        case DLFunction.ReqUserData:
                            if (!dlControl.Fcv)
                            {

                                //No confirmation is sent.
                                dlControl = null;
                                return true;
                            }
                            // ReqUserData with FCV set breaks out of the switch and ends below,
                            // dropping the secondary to LinkNotReset.
                            break;
                        case DLFunction.ReqClass1:
                        case DLFunction.ReqClass2:
                            if (dlControl.Fcv)
                            {
                                // A poll with the old FCB repeats the previous poll, so the last
                                // reply in SendAsynchState is rebuilt and sent again with the
                                // current ACD; dlControl is cleared and false returned so the
                                // caller sends nothing more.
                                if (SecondaryStationExpectedFcb != dlControl.Fcb && SendAsynchState != null)
                                {
                                    object[] data = SendAsynchState.Data as object[];
                                    DLFunction dlFunction = (DLFunction)data[0];
                                    ProtocolDataCollection userData = data[1] as ProtocolDataCollection;

                                    // The reply is built only in WaitResponse, as for a new poll.
                                    SecondaryStationState = Iec101StationState.WaitResponse;
                                    dlControl = SecondaryUnbalancedSendSecondaryStationState(dlFunction);
                                    if (dlControl != null)
                                    {
                                        SendDataLink(dlControl, userData, SendAsynchState);
                                    }
                                    dlControl = null;
                                    return false;
                                }
                                // A new poll: the state is set to WaitResponse so a queued reply
                                // sent from SendPending can be built. acd is true for a class 1
                                // poll, which draws only on the class 1 queue; a class 2 poll
                                // takes class 1 first, then class 2.
                                SecondaryStationState = Iec101StationState.WaitResponse;
                                bool acd = dlControl.Function == DLFunction.ReqClass1;
                                dlControl = null;
                                // With nothing queued, or only a not-implemented entry, RspNoData
                                // is returned for the caller to send and recorded as the last
                                // reply.
                                if (!SendPending(acd))
                                {
                                    dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, GetAcd(), DLFunction.RspNoData);
                                    // Kept as the last reply, which a repeated poll gets again.
                                    SendAsynchState = new AsynchState(new object[] { DLFunction.RspNoData, null }, 0, null);
                                }
                                // State and expected FCB advance whatever was sent, so the next
                                // poll must carry the other FCB to count as new.
                                SecondaryStationState = Iec101StationState.LinkAvailable;
                                SecondaryStationExpectedFcb = !SecondaryStationExpectedFcb;
                                return true;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        // Any other function on an available link is answered as not implemented,
                        // or not at all.
                        default:
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                    }
                    break;
                // A request arriving while a reply is being built gets no answer.
                case Iec101StationState.WaitResponse:
                    dlControl = null;
                    return false;
            }
            // Reached by ReqUserData with FCV or by a state not handled above; the secondary link
            // drops to LinkNotReset and must be reset again by the primary.
            SecondaryStationState = Iec101StationState.LinkNotReset;
            SecondaryStationReset = false;
            dlControl = null;
            return false;
        }

        
        /// <summary>
        /// ACD is set on every secondary reply while at least one class 1 reply is queued.
        /// </summary>
        bool GetAcd()
        {
            return PendingClass1Sends.Count != 0;
        }
        #endregion Event Handler And Unbalanced Methods

        #region Balanced Methods

        /// <summary>
        /// Balanced counterpart of PrimaryUnbalancedSend: any request the state builder refuses,
        /// class polls included, waits in PendingClass2Sends, and a successful send does not start
        /// the poll timer.
        /// </summary>
        private bool PrimaryBalancedSend(DLFunction dlFunction, ProtocolDataCollection userData, object context)
        {

            //Tentative State Change
            Iec101StationState savedStationState = PrimaryStationState;

            IecDLControl dlControl = PrimaryBalancedSendMasterStationState(dlFunction);
            if (dlControl == null)
            {
                object[] requestData = new object[] { dlFunction, userData == null ? null : userData.Clone() as ProtocolDataCollection };
                PendingClass2Sends.Add(new AsynchState(requestData, userData == null ? 0 : userData.Count, context));
                return true;
            }

            //If there is no other send complete context then
            //this is the send complete context. The Incoming user context will
            //be used to forward the user context on SendConfirm.
            if (dlControl != null)
            {
                object[] data = new object[] { dlFunction, userData };
                SendAsynchState = new AsynchState(data, userData == null ? 0 : userData.Count, context);
                if (SendDataLink(dlControl, userData, SendAsynchState))
                {
                    return true;
                }
            }

            //Disaster Recovery
            PrimaryStationState = savedStationState;
            return false;
        }
        /// <summary>
        /// Balanced request builder; unlike the unbalanced one, any function other than reset or
        /// status on a link not yet reset is routed through ReqLinkStatus, ReqTest is accepted, and
        /// class polls are refused.
        /// </summary>
        IecDLControl PrimaryBalancedSendMasterStationState(DLFunction function)
        {
            switch (PrimaryStationState)
            {
                case Iec101StationState.LinkNotReset:
                    //Reference: IEC_60870-5-2 Transmission Procedures Figure 11 Page 36 Spec Method 1

                    //Except for the SetLink and RequestLinkStatus all requests must go through the
                    //reset link first after a new open occurs.
                    switch (function)
                    {
                        case DLFunction.ReqResetLink:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetLink);
                        case DLFunction.ReqLinkStatus:
                            PrimaryStationState = Iec101StationState.ExecuteRequestResponse;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                        default: 
                            PrimaryStationState = Iec101StationState.ExecuteStatusLink;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                    }

                case Iec101StationState.LinkAvailable:
                    switch (function)
                    {
                        case DLFunction.ReqResetLink:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetLink);
                        case DLFunction.ReqResetUser:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetUser);
                        // ReqTest waits in ExecuteSendConfirm like a confirmed send, so its plain
                        // ack also flips MasterStationNextFcb.
                        case DLFunction.ReqTest:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqTest);
                        case DLFunction.ReqUserDataConfirm:
                            PrimaryStationState = Iec101StationState.ExecuteSendConfirm;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, true, MasterStationNextFcb, DLFunction.ReqUserDataConfirm);
                        case DLFunction.ReqUserData:
                            PrimaryStationState = Iec101StationState.LinkAvailable;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqUserData);
                        case DLFunction.ReqLinkStatus:
                            PrimaryStationState = Iec101StationState.ExecuteRequestResponse;
                            RetryCount = 0;
                            return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                    }
                    // Wait states, and functions such as ReqClass1 or ReqClass2, return null and
                    // are queued by PrimaryBalancedSend.
                    return null;

            }
            return null;
        }


        //Must return false if Received Response is not what was requested. Otherwise infinite retry.
        bool SecondaryBalancedReceiveSecondaryStationState(ref IecDLControl dlControl)
        {  
            // Same ref and return contract as the unbalanced secondary handler; replies use the
            // four-argument control without an ACD value, and there is no class poll case.
            switch (SecondaryStationState)
            {
                case Iec101StationState.LinkNotReset:
                    switch (dlControl.Function)
                    {
                        case DLFunction.ReqResetLink:
                            if (!dlControl.Fcv)
                            {
                                SecondaryStationState = Iec101StationState.LinkAvailable;
                                SecondaryStationReset = true;
                                SecondaryStationExpectedFcb = true;
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, DLFunction.RspAck);
                                return true;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        case DLFunction.ReqLinkStatus:
                            if (!dlControl.Fcv)
                            {
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, DLFunction.RspLinkStatus);
                                return true;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                    }
                    dlControl = null;
                    return false;
                case Iec101StationState.LinkAvailable:
                    switch (dlControl.Function)
                    {
                        // A reset from the far primary on a running link also sets this station's
                        // own primary side to LinkNotReset, so its next request goes through link
                        // status and reset again.
                        case DLFunction.ReqResetLink:
                            if (!dlControl.Fcv)
                            {
                                //Reset Operating Station User Secondaries!
                                PrimaryStationState = Iec101StationState.LinkNotReset;
                                  SecondaryStationState = Iec101StationState.LinkAvailable;
                                  SecondaryStationReset = true;
                                  SecondaryStationExpectedFcb = true;
                                  dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, DLFunction.RspAck);
                                  return true;
                              }
                              dlControl = ServiceNotImpemented(Iec101Options);
                              return false;
                        case DLFunction.ReqLinkStatus:
                            if (!dlControl.Fcv)
                            {
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, DLFunction.RspLinkStatus);
                                return true;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        // ReqTest is acked only with FCV set, and its FCB is not checked against
                        // SecondaryStationExpectedFcb.
                        case DLFunction.ReqTest:
                            if (dlControl.Fcv)
                            {
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, DLFunction.RspAck);
                                return true;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        case DLFunction.ReqUserDataConfirm:
                            if (dlControl.Fcv)
                            {
                                if (SecondaryStationExpectedFcb == dlControl.Fcb)
                                {
                                    SecondaryStationExpectedFcb = !SecondaryStationExpectedFcb;
                                    dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, DLFunction.RspAck);
                                    return true;
                                }
                                dlControl = new IecDLControl(GetDirection(Iec101Options), false, false, DLFunction.RspAck);
                                return false;
                            }
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                        case DLFunction.ReqUserData:
                            if (!dlControl.Fcv)
                            {

                                //No confirmation is sent.
                                dlControl = null;
                                return true;
                            }
                            break;
                        // Class polls and other functions land here and get a not-implemented
                        // reply or none.
                        default:
                            dlControl = ServiceNotImpemented(Iec101Options);
                            return false;
                    }
                    break;
                case Iec101StationState.WaitResponse:
                    dlControl = null;
                    return false;
            }
            // ReqUserData with FCV set ends here and resets the secondary link.
            SecondaryStationState = Iec101StationState.LinkNotReset;
            SecondaryStationReset = false;
            dlControl = null;
            return false;
        }
        #endregion Balanced Methods

        #region Receive Methods

        /// <summary>
        /// Called from OnReceiveComplete() - All Secondary requests are received here in Primary Unbalanced.
        /// </summary>
        /// <param name="asynchState"></param>
        /// <param name="frame"></param>
        /// <param name="dlControl"></param>
        /// <param name="dataLinkIec"></param>
        /// <param name="applicationData"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool UnbalancedOnReceiveComplete(AsynchState asynchState, Frame frame, IecDLControl dlControl, DataLinkIec dataLinkIec, ProtocolDataCollection applicationData, ProtocolDataEventArgs e)
        {
            ProtocolDataCollection requestUserData = asynchState.Data as ProtocolDataCollection;
            int length = asynchState.Length;

            // Secondary -----------------------------------(RESP)--------------->Primary
            if (!dlControl.Prm)
            {
                // In unbalanced mode one handler serves both roles; a PRM=0 frame answers this
                // station's request and goes to the primary machine. A false result means the
                // reply did not fit the waiting state: it is still reported as a Message,
                // InvalidResponse follows unless monitoring, and nothing is passed up.
                if (!PrimaryReceiveMasterStationState(frame, ref dlControl))
                {
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    // A monitor's own primary state never sent the request, so that is no fault.
                    if (!Iec101Options.Monitor)
                        RaiseNotification(this, new NotifyEventArgs(NotificationType.InvalidResponse, null));
                    e.MoreData = 0;
                    return false;
                }
                // A control returned by the primary machine is the next request it wants sent:
                // another link status, a reset, or the original request rebuilt after the reset
                // ack. It goes out with SendAsynchState's data and context, keeping that request
                // outstanding.
                if (dlControl != null)
                {
                    //Send Confirmation
                    object[] data = SendAsynchState.Data as object[];
                    requestUserData = data[1] as ProtocolDataCollection;
                    SendDataLink(dlControl, requestUserData, SendAsynchState);
                    
                }
                // Back in LinkAvailable the exchange is over: non-data replies are reported here,
                // since a data reply reaches the layer above through ReceiveComplete, and
                // SendPending(false) replays the first queued request.
                if (IdleState(PrimaryStationState))
                {
                    if (!UserData(dataLinkIec.DLControl))
                    {
                        RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    }
                    SendPending(false);
                    return true;
                }
                else
                {
                    // Still waiting in a state such as ExecuteResetLink, so only a Message
                    // notification is raised.
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    e.MoreData = 0;
                }
            }
            // Secondary Station received Request
            //
            // Primary ------------------(Req)------>Secondary   
            //
            else if (!SecondaryUnbalancedReceiveSecondaryStationState(ref dlControl))
            {
                // A PRM=1 frame is a request to this station as secondary; a refused or repeated
                // request is reported as InvalidRequest and not passed up.
                RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                RaiseNotification(this, new NotifyEventArgs(NotificationType.InvalidRequest, frame.FrameData));
                // A frame not passed up may still have a reply: the ack of a repeated frame.
                if (dlControl != null)
                    SendDataLink(dlControl, new ProtocolDataCollection(), new AsynchState(new object[] { dlControl.Function, null }, 0, asynchState));
                e.MoreData = 0;
                return false;
            }
            else
            {
                // An accepted user-data request returns true so its payload goes up through
                // ReceiveComplete; any other accepted request is reported here instead.
                bool userData = UserData(dataLinkIec.DLControl);
                if (!userData)
                {
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    e.MoreData = 0;
                }
                //
                //Primary Station
                //Send Response
                //Secondary ------------------(Resp)------>Primary   
                //
                if (dlControl != null)
                {
                    // The reply (ack, link status or RspNoData) goes out with an empty collection
                    // and the received asynchState as context; a queued data reply has already
                    // been sent from SendPending inside the state machine.
                    ProtocolDataCollection rawData = new ProtocolDataCollection();
                    SendDataLink(dlControl, rawData, new AsynchState(new object[] { dlControl.Function, rawData }, rawData.Count, asynchState)  );
                }
                return userData;
            }
            return false;
        }

        /// <summary>
        /// Balanced counterpart of UnbalancedOnReceiveComplete; it differs in that every reply
        /// completing an exchange is also reported as a Message, and for accepted requests the
        /// reply is sent before the notification.
        /// </summary>
        private bool BalancedOnReceiveComplete(AsynchState asynchState, Frame frame, IecDLControl dlControl, DataLinkIec dataLinkIec, ProtocolDataCollection applicationData, ProtocolDataEventArgs e)
        {
            ProtocolDataCollection requestUserData = asynchState.Data as ProtocolDataCollection;
            int length = asynchState.Length;

            // Secondary -----------------------------------(RESP)--------------->Primary
            if (!dlControl.Prm)
            {
                if (!PrimaryReceiveMasterStationState(frame, ref dlControl))
                {
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    // A monitor's own primary state never sent the request, so that is no fault.
                    if (!Iec101Options.Monitor)
                        RaiseNotification(this, new NotifyEventArgs(NotificationType.InvalidResponse, null));
                    e.MoreData = 0;
                    return false;
                }
                if (dlControl != null)
                {
                    //Send Confirmation
                    object[] data = SendAsynchState.Data as object[];
                    requestUserData = data[1] as ProtocolDataCollection;
                    SendDataLink(dlControl, requestUserData, SendAsynchState);

                }
                if (IdleState(PrimaryStationState))
                {
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    SendPending(false);
                    return true;
                }
                else
                {
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    e.MoreData = 0;
                }
            }
            // Secondary Station received Request
            //
            // Primary ------------------(Req)------>Secondary   
            //
            else if (!SecondaryBalancedReceiveSecondaryStationState(ref dlControl))
            {
                RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                RaiseNotification(this, new NotifyEventArgs(NotificationType.InvalidRequest, frame.FrameData));
                if (dlControl != null)
                    SendDataLink(dlControl, new ProtocolDataCollection(), new AsynchState(new object[] { dlControl.Function, null }, 0, asynchState));
                e.MoreData = 0;
                return false;
            }
            else
            {
                //
                //Primary Station
                //Send Response
                //Secondary ------------------(Resp)------>Primary   
                //
                ProtocolDataCollection rawData;
                if (dlControl != null)
                {
                    rawData = new ProtocolDataCollection();
                    SendDataLink(dlControl, rawData, new AsynchState(new object[] { dlControl.Function, rawData }, rawData.Count, asynchState));
                    
                }
                bool userData = UserData(dataLinkIec.DLControl);
                if (!userData)
                {
                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, applicationData, e.StartTime, e.EndTime, GetMessageDirection(Iec101Options, dataLinkIec.DLControl), dataLinkIec));
                    e.MoreData = 0;
                }
                return userData;
            }
            return false;
        }

        /// <summary>
        /// Handles a reply in the primary role. On entry dlControl is the received control, on exit
        /// the next request to send or null. True means the reply fits the waiting state; false
        /// means it did not, and most states then drop to LinkNotReset with MasterStationReset
        /// cleared.
        /// </summary>
        bool PrimaryReceiveMasterStationState(Frame frame, ref IecDLControl dlControl)
        {
            //Store Last PREM ACD Value.
            // The last ACD is needed to know
            // is RequestClass1 or RequestClass2 is sent
            // in the case where a re-transmit is needed
            // because a confirm was not received.
            //
            //The ACD=1 may not be received while the PFC>1 is ignored.
            //
            // PREM -- PSEC -->  PREM -- PSEC -->
            // 1                 0
            //output 3           11
            //input  next 11
            
            if (!dlControl.Prm)
            {
                // PreviousAcd is refreshed from every reply, whatever the state, so the next class
                // poll follows the secondary's latest ACD.
                PreviousAcd = dlControl.Acd;
            }

            switch (PrimaryStationState)
            {
                case Iec101StationState.ExecuteStatusLink:
                    if (!dlControl.Prm)
                    {
                        switch (dlControl.Function)
                        {
                            case DLFunction.RspLinkStatus:
                                // DFC set keeps asking for link status; DFC clear moves on to
                                // resetting the link.
                                if (dlControl.Dfc)
                                {
                                    dlControl = new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                                    return true;
                                }
                                else
                                {
                                    ///Request Reset process
                                    PrimaryStationState = Iec101StationState.ExecuteResetLink;    
                                    dlControl = new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetLink);
                                    return true;
                                }
                            
                            // While the link is being checked these replies just repeat the status
                            // request.
                            case DLFunction.RspLinkServiceNotFunctioning:
                            case DLFunction.RspLinkServiceNotImplemented:
                                //Repeat the request in the hope that the client will 
                                //wake up and send the real response.
                                dlControl = new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                                return true;
                        }
                    }

                    // Back to Start from ANY state
                    // 
                    PrimaryStationState = Iec101StationState.LinkNotReset;
                    // Any other reply here abandons the exchange and returns false.
                    MasterStationReset = false;
                    break;
                case Iec101StationState.ExecuteResetLink:
                    if (!dlControl.Prm)
                    {
                        switch (dlControl.Function)
                        {
                            // The reset ack makes the link available with FCB true; if a request
                            // is outstanding its function is rebuilt through the balanced or
                            // unbalanced builder, which sets the next state and returns the
                            // control the caller sends. E.g. an outstanding ReqClass2 with
                            // PreviousAcd clear comes back as ReqClass2 with FCV and FCB true in
                            // ExecuteRequestResponse.
                            case DLFunction.RspAck: 
                                PrimaryStationState = Iec101StationState.LinkAvailable;
                                MasterStationReset = true;
                                MasterStationNextFcb = true;
                                dlControl = null;
                                if (SendAsynchState != null)
                                {
                                    object[] data = SendAsynchState.Data as object[];
                                    if (Iec101Options.Balanced)
                                    {
                                        dlControl = PrimaryBalancedSendMasterStationState((DLFunction)data[0]);
                                    }
                                    else
                                    {
                                        dlControl = PrimaryUnbalancedSendMasterStationState((DLFunction)data[0]);
                                    }
                                }
                                return true;
                            // A refused or failed reset is repeated and the state stays
                            // ExecuteResetLink; no retry count applies here.
                            case DLFunction.RspNack:        
                            case DLFunction.RspLinkServiceNotFunctioning:
                            case DLFunction.RspLinkServiceNotImplemented:
                                //Repeat State
                                dlControl = new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetLink);
                                return true;
                        }
                    }

                    // Back to Start from ANY state
                    // 
                    PrimaryStationState = Iec101StationState.LinkNotReset;
                    MasterStationReset = false;
                    break;
                
                /*****************************************************************/
                /****** UnBalanced Functions (Application/Dataforms/x.doc) *******/
                /*****************************************************************/
                

                case Iec101StationState.ExecuteSendConfirm:
                    if (!dlControl.Prm)
                    {
                        switch (dlControl.Function)
                        {
                            case DLFunction.RspAck:
                                // An ack with DFC set means the secondary cannot take more data
                                // yet: the link goes to LinkBusy and polls status, and
                                // MasterStationNextFcb is not flipped on this path.
                                if (dlControl.Dfc)
                                {
                                    PrimaryStationState = Iec101StationState.LinkBusy;
                                    dlControl = new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                                    return true;
                                }
                                //Toggle the Master Station Value
                                MasterStationNextFcb = !MasterStationNextFcb;
                                PrimaryStationState = Iec101StationState.LinkAvailable;
                                dlControl = null;
                                return true;
                            // A Nack is handled like a busy ack: LinkBusy and a status poll.
                            case DLFunction.RspNack:
                                PrimaryStationState = Iec101StationState.LinkBusy; 
                                dlControl = new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                                return true;
                            case DLFunction.RspLinkServiceNotFunctioning:
                            case DLFunction.RspLinkServiceNotImplemented:
                                //Toggle the Master Station Value
                                //The station has been reset and the
                                //FCB starts at false.
                                MasterStationNextFcb = !MasterStationNextFcb;
                                PrimaryStationState = Iec101StationState.LinkAvailable;
                                dlControl = null;
                                return true;
                        }
                    }

                    // Back to Start from ANY state
                    // 
                    PrimaryStationState = Iec101StationState.LinkNotReset;
                    MasterStationReset = false;
                    break;
                case Iec101StationState.ExecuteRequestResponse:
                    if (!dlControl.Prm)
                    {
                        DLFunction function = dlControl.Function;
                        // ParseDataLink turns a single-character ack frame into RspAck; here it
                        // counts as RspNoData, so it ends the exchange like an empty reply and
                        // flips the FCB.
                        if (frame.FrameType == FrameType.Ack)
                        {
                            //All Requests should receive a data response.
                            //It would take a special case not to but these Requests are in
                            //the protocol for including optional responses.
                            function = DLFunction.RspNoData;
                        }
                        switch (function)
                        {
                            // A data or empty reply completes the exchange and flips
                            // MasterStationNextFcb for the next FCV frame; status and
                            // not-available replies complete it without flipping.
                            case DLFunction.RspUserData:
                            case DLFunction.RspNoData:
                                MasterStationNextFcb = !MasterStationNextFcb;
                                PrimaryStationState = Iec101StationState.LinkAvailable;

                                dlControl = null;
                                return true;
                            case DLFunction.RspLinkStatus:
                            case DLFunction.RspLinkServiceNotFunctioning:
                            case DLFunction.RspLinkServiceNotImplemented:
                                PrimaryStationState = Iec101StationState.LinkAvailable;

                                dlControl = null;
                                return true;
                        }
                    }

                    // Back to Start from ANY state
                    // 
                    PrimaryStationState = Iec101StationState.LinkNotReset;
                    MasterStationReset = false;
                    break;

                /*****************************************************************/
                /****** End UnBalanced (Application/Dataforms/x.doc)   ***********/
                /*****************************************************************/

                case Iec101StationState.LinkBusy:
                    // LinkBusy keeps polling while DFC is set and returns to LinkAvailable once it
                    // clears; any other reply returns false but, unlike the states above, leaves
                    // the state unchanged.
                    if (!dlControl.Prm)
                    {
                        switch (dlControl.Function)
                        {
                            case DLFunction.RspLinkStatus:
                                if (dlControl.Dfc)
                                {
                                    dlControl = new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                                    return true;
                                }
                                PrimaryStationState = Iec101StationState.LinkAvailable;
                                dlControl = null;
                                return true; 
                        }
                    }
                    break;
            }
            // LinkAvailable, LinkNotReset and any other state expect no reply, so any reply is
            // refused.
            dlControl = null;
            return false;
        }

#endregion Receive Methods

        /// <summary>
        /// Handle Timeout Retries. 
        /// When receive state machine is finished release
        /// the sender thread.
        /// </summary>
        /// <returns></returns>
        IecDLControl PrimaryTimeoutMasterStationState()
        {
            // Chooses what to send when the response timer expires in the primary role; called
            // under Lock from OnTimeout. Link status and reset repeat without limit; the other
            // states count RetryCount up to MaxRetries, then drop to LinkNotReset and return null.
            // Trace with MaxRetries 3: the first two timeouts give RetryCount 1 and 2 and a repeat
            // each, the third reaches 3 and gives up, so the request went out three times.
            switch (PrimaryStationState)
            {
                case Iec101StationState.ExecuteStatusLink:
                    MasterStationReset = false;
                    return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);
                case Iec101StationState.ExecuteResetLink:
                    // A timeout during reset sends the Reset again and stays in ExecuteResetLink,
                    // so its ack is judged by the reset rules.
                    MasterStationReset = false;               
                    return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqResetLink);

                case Iec101StationState.ExecuteSendConfirm:
                    // ExecuteSendConfirm repeats ReqUserDataConfirm with the unflipped FCB, which
                    // the secondary's FCB check treats as a repeat if the first copy arrived.
                    if (++RetryCount >= Iec101Options.MaxRetries)
                    {
                        PrimaryStationState = Iec101StationState.LinkNotReset;
                        return null;
                    }
                    return new IecDLControl(GetDirection(Iec101Options), true, true, MasterStationNextFcb, DLFunction.ReqUserDataConfirm);

                case Iec101StationState.ExecuteRequestResponse:
                    if (++RetryCount >= Iec101Options.MaxRetries)
                    {
                        PrimaryStationState = Iec101StationState.LinkNotReset;
                        return null;
                    }
                    // ExecuteRequestResponse repeats the function stored in SendAsynchState slot
                    // 0, not the class-adjusted control built on the first attempt. A class poll
                    // keeps FCV and the same FCB, so the secondary sees the repeat.
                    object[] data = SendAsynchState.Data as object[];
                    DLFunction function = (DLFunction)data[0];
                    bool fcv = function == DLFunction.ReqClass1 || function == DLFunction.ReqClass2;
                    return new IecDLControl(GetDirection(Iec101Options), true, fcv, fcv && MasterStationNextFcb, function);

                // LinkBusy keeps asking for link status until MaxRetries is reached.
                case Iec101StationState.LinkBusy:
                    if (++RetryCount >= Iec101Options.MaxRetries)
                    {
                        PrimaryStationState = Iec101StationState.LinkNotReset;
                        return null;
                    }
                    return new IecDLControl(GetDirection(Iec101Options), true, false, false, DLFunction.ReqLinkStatus);

            }
            return null;
        }
        /// <summary>
        /// Lays out the link bytes: one control byte, then the own Address low byte first over
        /// AddressSize bytes, then user data only for PRM=1 ReqUserData or ReqUserDataConfirm and
        /// PRM=0 RspUserData. E.g. Address 0x1234 with AddressSize 2 gives 0x34, 0x12 after the
        /// control byte; with AddressSize 1 only 0x34 is written.
        /// </summary>
        private ProtocolDataCollection BuildDataLink(IecDLControl dlControl, ProtocolDataCollection userData)
        {
            ProtocolDataCollection rawData = new ProtocolDataCollection();
            rawData.Add(new ProtocolData((byte)dlControl));
            for (int i = 0; i < Iec101Options.AddressSize; i++)
            {
                rawData.Add(new ProtocolData((byte)(Iec101Options.Address >> (i * 8))));
            }

            if (dlControl.Prm)
            {
                switch (dlControl.Function)
                {
                    case DLFunction.ReqUserData:    // SendDataNoReply
                    case DLFunction.ReqUserDataConfirm: // SendDataConfirm
                        if (userData != null)
                        {
                            // Data Link Layer Message
                            for (int i = 0; i < userData.Count; i++)
                            {
                                rawData.Add(userData[i]);
                            }
                        }
                        break;
                }
            }
            else
            {
                switch (dlControl.Function)
                {
                    case DLFunction.RspUserData:    // User Data Response
                        if (userData != null)
                        {
                            // Data Link Layer Message
                            for (int i = 0; i < userData.Count; i++)
                            {
                                rawData.Add(userData[i]);
                            }
                        }
                        break;
                }
            }
            return rawData;
        }

        /// <summary>
        /// This method converts the IEC 101 Frame in byte form to an Iec101DataLink packet form.
        /// It also parses the "Data Link" header and produces the raw entire packet data in the ProtocolDataCollection.
        /// </summary>
        /// <param name="dataCollection">The raw packet data.</param>
        /// <param name="frame">The frame that needs to be parsed.</param>
        /// <param name="dataLinkData"></param>
        /// <returns></returns>
        private DataLinkIec101 ParseDataLink(ProtocolDataCollection dataCollection, Frame frame, ProtocolDataCollection dataLinkData)
        {
            // Reverses BuildDataLink. Fixed and variable frames yield the control byte and an
            // address assembled low byte first, and the remaining entries go into dataCollection;
            // e.g. entries C, 0x34, 0x12, a, b with AddressSize 2 give Address 0x1234 and payload
            // a, b. Other frame types consume nothing, so every entry counts as payload.
            DataLinkIec101 dataLink = new DataLinkIec101(frame);
            // Parse the message
            int i = 0;
            switch (frame.FrameType)
            {
                case FrameType.Fixed:
                case FrameType.Variable:
                    // Only the low 8 bits of each entry's WordData are used, through the byte
                    // cast.
                    dataLink.DLControl = new IecDLControl((byte)dataLinkData[i++].WordData);
                    for (int k = 0; k < Iec101Options.AddressSize; k++)
                    {
                        dataLink.Address |= (uint)(byte)dataLinkData[i++].WordData << (k * 8);
                    }
                    break;
                // A single-character ack has no control or address bytes, so an RspAck control is
                // made up with the DIR argument opposite to this station's, and the own address is
                // filled in so the callers' address checks accept it.
                case FrameType.Ack:
                    // Reverse the sense of the Prm that was received in the confirm.
                    dataLink.DLControl = new IecDLControl(!GetDirection(Iec101Options), false, false, DLFunction.RspAck);
                    dataLink.Address = Iec101Options.Address;
                    // All link status (PRE_LINK) and all confirms in balanced mode are in a single character ACCII message.
                    break;
            }

            if (dataCollection != null)
            {
                // Data Link Layer Message
                while (i < dataLinkData.Count)
                {
                    dataCollection.Add(dataLinkData[i++]);
                }
            }

            return dataLink;
        }


        /// <summary>
        /// Builds the bytes and picks the frame type: variable for functions that can carry user
        /// data, fixed otherwise; no single-character ack is ever sent from here. The context given
        /// to IecFrameType.Send is expected back as an AsynchState in the completion callbacks.
        /// </summary>
        private bool SendDataLink(IecDLControl dlControl, ProtocolDataCollection userData, object context)
        {
            ProtocolDataCollection rawData = BuildDataLink(dlControl, userData);

            FrameType frameType = FrameType.Fixed;

            if (dlControl.Prm)
            {
                if (dlControl.Function == DLFunction.ReqUserData ||
                    dlControl.Function == DLFunction.ReqUserDataConfirm)
                {
                    frameType = FrameType.Variable;
                }
            }
            else
            {
                if (dlControl.Function == DLFunction.RspUserData)
                {
                    frameType = FrameType.Variable;
                }
            }


            // A monitor never transmits and gets false, as does a link with no frame layer; the
            // send runs under LockObject so a disconnect cannot clear IecFrameType between the
            // check and the call.
            if (!Iec101Options.Monitor)
            {
                lock (LockObject)
                {
                    if (IecFrameType != null)
                    {
                        return IecFrameType.Send(frameType, rawData, rawData.Count, context);
                    }
                }
            }
            return false;
        }



        /// <summary>
        /// Only LinkAvailable counts as idle; every Execute state and LinkBusy still waits for a
        /// reply.
        /// </summary>
        static bool IdleState(Iec101StationState stationState)
        {
            return stationState == Iec101StationState.LinkAvailable;
        }

        /// <summary>
        /// Checks if the address is the broadcast address for the configured address size.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        bool Broadcast(uint address)
        {
            // The broadcast address is all ones for the configured size: 0xFF for one byte, 0xFFFF
            // for two; other sizes have none.
            switch (Iec101Options.AddressSize)
            {
                case 1:
                    return address == 0xFF;
                case 2:
                    return address == 0xFFFF;
            }
            return false;
        }


        /// <summary>
        /// Send Any Pending Messages.
        /// </summary>
        /// <param name="class1"></param>
        /// <returns></returns>
        bool SendPending(bool class1)
        {
            // The class 1 queue is always served first; class 2 entries are only taken when class1
            // is false. E.g. a class 1 poll with only class 2 entries queued sends nothing and
            // returns false, so the secondary answers RspNoData.
            if (PendingClass1Sends.Count != 0)
            {
                return SendPending(PendingClass1Sends, true);
            }
            if (!class1)
            {
                if (PendingClass2Sends.Count != 0)
                {
                    return SendPending(PendingClass2Sends, false);
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the first entry of a queue and replays it through the send path for the current
        /// mode with its original caller context. The entry is removed before sending, so if the
        /// state still refuses it the send method appends it again; true is returned once an entry
        /// was taken, whether or not its send succeeded.
        /// </summary>
        bool SendPending(List<Communication.AsynchState> pendingSends, bool class1)
        {
            if (pendingSends.Count != 0)
            {
                AsynchState asynchState = pendingSends[0];
                pendingSends.Remove(asynchState);
                object[] data = asynchState.Data as object[];
                DLFunction dlFunction = (DLFunction)data[0];
                ProtocolDataCollection userData = data[1] as ProtocolDataCollection;
                // An entry holding RspLinkServiceNotImplemented is discarded without sending and
                // reported as nothing sent.
                if ((int)dlFunction == (int)DLFunction.RspLinkServiceNotImplemented) // Special Case
                {
                    return false;
                }
                if (Iec101Options.Balanced)
                {
                    PrimaryBalancedSend(dlFunction, userData, asynchState.Context);
                }
                else
                {
                    switch (Iec101Options.StationType)
                    {
                        case StationType.Primary:
                            PrimaryUnbalancedSend(dlFunction, userData, asynchState.Context);
                            break;
                        case StationType.Secondary:
                            SecondaryUnbalancedSend(dlFunction, class1, userData, asynchState.Context);
                            break;
                    }
                }

                //if no Sent something must be wrong with this datalink - Should Never Happen.
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for class 1 and class 2 polls sent by a primary.
        /// </summary>
        protected static bool ClassScanData(IecDLControl dlControl)
        {
            //Sent from Primary - Primary reads User Data from secondary.
            if (dlControl.Prm)
            {
                switch (dlControl.Function)
                {
                    case DLFunction.ReqClass1:
                    case DLFunction.ReqClass2:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Enable or Disable a single always on timer.
        /// When a station is Available all requests will
        /// be rescheduled back to the default poll interval.
        /// </summary>
        private void EnablePollTimer()
        {
            // The timer is stopped before the interval is set so the countdown restarts from the
            // full PollInterval. A PollInterval of 0 turns the periodic poll off.
            PollTimer.Stop();
            // Negative values also leave the timer off. With AutoReset set the timer then fires
            // every PollInterval milliseconds until the next Stop.
            if (Iec101Options.PollInterval <= 0)
                return;
            PollTimer.Interval = Iec101Options.PollInterval;
            PollTimer.Start();
        }
        /// <summary>
        /// The timer is only stopped, not disposed, so a later send can start it again.
        /// </summary>
        private void DisablePollTimer()
        {
            PollTimer.Stop();
        }
    }
}
