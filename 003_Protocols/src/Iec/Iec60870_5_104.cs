/*
 * Sits between the IEC 101 application base and an Iec104DataLink. It builds outgoing ASDUs,
 * fragments them when needed and sends them, and turns data link events into parsed ApplicationIec
 * notifications and send or receive completions. ConnectProtocol creates the link and subscribes
 * the five handlers, and DisconnectProtocol removes them and drops the link. Init and Send depend
 * on a link made by ConnectProtocol. ApplicationState and the application timer carry the confirm
 * cycle: Send sets AwaitConfirm for activation or deactivation, send completion starts the timer,
 * and a received confirmation or a send timeout returns the state to Idle.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO.Ports;
using Protocols;
using Protocols.Communication;
using BaseData;
using BaseData.Messages;
using BaseData.Iec101;
using BaseData.Iec104;

namespace Protocols.Iec
{
    // This is the IEC-60870-5-104 network level application layer (below IEC101 Application) and implements everything but the transport
    // and data link layers.
    class Iec60870_5_104 : Iec60870_5_101
    {
        #region Properties
        // Only present to handle 104 specifics
        private Iec104DataLink dataLink;
        /// <summary>
        /// Null until ConnectProtocol succeeds, and set back to null on a failed connect or on
        /// disconnect; the private DataLinkSend overloads check for that.
        /// </summary>
        public Iec104DataLink DataLink104 { get { return dataLink; } set { dataLink = value; } }

        // Options
        private Iec104DataLinkOptions dlOptions;
        /// <summary>
        /// The same options object is handed to each new link in ConnectProtocol.
        /// </summary>
        public Iec104DataLinkOptions DLIec104Options
        {
            get
            {
                return dlOptions;
            }
            set
            {
                // Assigning options while connected also pushes them into the live link, so the
                // change applies to the current connection.
                dlOptions = value;
                if (DataLink104 != null)
                {
                    DataLink104.Iec104Options = DLIec104Options;
                }
            }
        }

        // Tcp does not have any limitation on application or any other sizes. 
        // Apdu is <= 253, asdu is <= 249
        protected override int AsduDataSize { get { return 0xF9; } }
        #endregion
        #region Constructor
        /// <summary>
        /// Default frame layout: common address 1 byte, object address 3 bytes, cause of
        /// transmission 1 byte. No link exists yet, so the options setter only stores the value.
        /// </summary>
        public Iec60870_5_104(int applicationTimeout)
            : base(applicationTimeout)
        {
            DLIec104Options = new Iec104DataLinkOptions();

            CommonAddressSize = 1;
            ObjectAddressSize = 3;
            CauseOfTransmissionSize = 1;
        }

        // timeouts and options are locked at the time of creation
        public Iec60870_5_104(Iec104DataLinkOptions dlOptions, int applicationTimeout, int causeOfTransmissionSize,
            int commonAddressSize, int objectAddressSize, bool buildUtcDateTime)
            : this(applicationTimeout)
        {
            // Set the required frame components
            DLIec104Options = dlOptions;
            // These run after the chained constructor, so they replace its default sizes before
            // the parse/build helper is created from ObjectAddressSize.
            CommonAddressSize = commonAddressSize;
            ObjectAddressSize = objectAddressSize;
            CauseOfTransmissionSize = causeOfTransmissionSize;

            // Create the special build/parse helpers
            ObjectParseBuild = new Iec60870_5_ParseBuild(ObjectAddressSize, buildUtcDateTime);
        }
        #endregion

        #region IProtocol Members
        public override bool ConnectProtocol(IProtocolInterface protocol)
        {
            lock (LockObject)
            {
                // we have to handle the network control codes at this level, since that is the abstract application layer
                // for both 104, 101, CDC1 and CDC2
                DataLink104 = new Iec104DataLink(DLIec104Options);

                // On failure the new link is discarded before any handler is attached, so a failed
                // connect leaves no subscriptions behind.
                if (!DataLink104.ConnectProtocol(protocol))
                {
                    DataLink104 = null;
                    return false;
                }

                // Handlers are attached inside the lock, so a concurrent DisconnectProtocol cannot
                // detach them half way.
                DataLink104.ReceiveCompleteHandler += new EventHandler<ProtocolDataEventArgs>(DataLink104_ReceiveCompleteHandler);
                DataLink104.SendCompleteHandler += new EventHandler<ProtocolDataEventArgs>(DataLink104_SendCompleteHandler);
                DataLink104.NotificationHandler += new EventHandler<NotifyEventArgs>(DataLink104_NotificationHandler);
                DataLink104.ClosedHandler += new EventHandler<EventArgs>(DataLink104_ClosedHandler);
                DataLink104.DisconnectNeeded += new EventHandler<IEC104DisconnectEventArgs>(DataLink104_DisconnectNeeded);
            }

            return true;
        }

        public override void DisconnectProtocol(IProtocolInterface protocol)
        {
            // Stopped before taking the lock, so a pending confirm timer is cancelled even when no
            // link is present.
            DisableTimer();

            lock (LockObject)
            {
                if (DataLink104 != null)
                {
                    // Removing with new delegate instances works because C# delegate equality
                    // compares the target and method.
                    DataLink104.ReceiveCompleteHandler -= new EventHandler<ProtocolDataEventArgs>(DataLink104_ReceiveCompleteHandler);
                    DataLink104.SendCompleteHandler -= new EventHandler<ProtocolDataEventArgs>(DataLink104_SendCompleteHandler);
                    DataLink104.NotificationHandler -= new EventHandler<NotifyEventArgs>(DataLink104_NotificationHandler);
                    DataLink104.ClosedHandler -= new EventHandler<EventArgs>(DataLink104_ClosedHandler);
                    DataLink104.DisconnectNeeded -= new EventHandler<IEC104DisconnectEventArgs>(DataLink104_DisconnectNeeded);

                    DataLink104.DisconnectProtocol(protocol);
                    DataLink104 = null;
                }
            }
        }
        #endregion

        #region Utility Methods
        public override void Init(bool closed)
        {
            // IEC104 supports a closed transition for startact/stopact
            DataLink104.Init(closed);
        }

        /// <summary>
        /// Returns false without sending while a previous activation or deactivation still awaits
        /// its confirm. The M_Not_Defined case skips that check.
        /// </summary>
        public bool Send(UFormatTypes type, TypeIdentification typeId, Vsq vsq, Cot cot, byte cotOrigin, uint coa, IecAPObjectCollection applicationObjects,
            object context)
        {
            // Do not see how this is possible but keep as a global test case.
            // also used when testing to disconnect the link from the upper layers
            if (typeId == TypeIdentification.M_Not_Defined)
            {
                // Sends a bare U-format frame with an empty data collection, bypassing the idle
                // check and fragmenting.
                ApplicationState.AsynchState = new AsynchState(new ProtocolDataCollection(), 0, context);
                return DataLinkSend(type, ApplicationState.AsynchState);
            }

            // Cannot send if not idle
            if (ApplicationState.ApplicationState != APState.Idle)
            {
                return false;
            }

            // Must start at the application because of fragmenting needs.
            ApplicationIec apFrag = new ApplicationIec(null, typeId, (Vsq)vsq.Clone(), (Cot)cot.Clone(), cotOrigin, coa, (IecAPObjectCollection)applicationObjects.Clone());
            // Deep copies of vsq, cot and the object collection are kept as the in-flight request,
            // so later changes by the caller do not alter it.
            ApplicationState.AsynchState = new AsynchState(apFrag, 0, context);

            // Build the outgoing application layer data
            ProtocolDataCollection msg = BuildApplication(typeId, vsq, cot, cotOrigin, coa, applicationObjects);

            // BuildApplication yields the first fragment and BuildNextApplication each following
            // one, until it returns null. For example, objects needing three 249-byte ASDUs give
            // three passes.
            do
            {
                // Set before each fragment is sent, so the send-complete handler sees AwaitConfirm
                // and starts the timer.
                if (cot.Cause == Cause.Activation || cot.Cause == Cause.Deactivation)
                {
                    ApplicationState.ApplicationState = APState.AwaitConfirm;
                }

                // A failed fragment ends the request as Idle, but fragments already handed to the
                // link stay sent.
                if (!DataLinkSend(msg, ApplicationState.AsynchState))
                {
                    ApplicationState.ApplicationState = APState.Idle;
                    return false;
                }
                msg = BuildNextApplication(typeId, vsq, cot, cotOrigin, coa, applicationObjects);
            } while (msg != null);

            return true;
        }

        void DataLink104_ClosedHandler(object sender, EventArgs e)
        {
            RaiseClosed(this, e);
        }

        void DataLink104_NotificationHandler(object sender, NotifyEventArgs e)
        {
            // Locks on the instance rather than LockObject, so it does not wait on connect,
            // disconnect or send.
            lock (this)
            {
                switch (e.NotificationType)
                {
                    case NotificationType.Message:
                    case NotificationType.ErrorMessage:
                        DataLinkIec104 dl = e.Message as DataLinkIec104;
                        if (dl != null)
                        {
                            if (e.ProtocolDataCollection != null)
                            {
                                switch (dl.ControlType)
                                {
                                    case ControlFormat.SFormat:
                                    case ControlFormat.UFormat:
                                        RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dl.Frame.FrameData, e.StartTime, e.EndTime, e.MessageDirection,
                                            new ApplicationIec(dl), null));
                                        break;
                                    case ControlFormat.IFormat:
                                        // I've seen instances where packets are being broken up, so must attempt to
                                        // reassemble several to build a full packet
                                        ApplicationIec ap = ParseApplication(dl, e.ProtocolDataCollection);
                                        RaiseNotification(this, new NotifyEventArgs(e.NotificationType, dl.Frame.FrameData, e.StartTime, e.EndTime, e.MessageDirection,
                                            ap, null));
                                        break;
                                }
                                // A handled data link message returns here; everything else is
                                // forwarded unchanged below, outside the lock.
                                return;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            RaiseNotification(this, e);
        }

        void DataLink104_SendCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            // Completions whose context is not an AsynchState are ignored.
            AsynchState state = e.Context as AsynchState;

            if (state != null)
            {
                if (e.Timeout)
                {
                    // A send timeout ends a pending confirm wait, so the next Send is accepted.
                    if (ApplicationState.ApplicationState == APState.AwaitConfirm)
                    {
                        ApplicationState.ApplicationState = APState.Idle;
                    }
                    RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, state.Context, true));
                    return;
                }
                else
                {
                    ProtocolDataCollection msg = e.ProtocolDataCollection;
                    if (msg != null)
                    {
                        DataLinkIec104 link = e.Message as DataLinkIec104;
                        if (link != null)
                        {
                            // Build the link states
                            if (ApplicationState.ApplicationState == APState.AwaitConfirm)
                            {
                                // The confirm timeout starts when the frame has actually been
                                // sent, not when Send was called.
                                EnableTimer(ApplicationTimeout, ApplicationState.AsynchState);
                            }

                            // Sent frames are marked master-to-slave on a primary station and
                            // slave-to-master otherwise, the reverse of the receive handler.
                            MessageDirection direction = (DLIec104Options.StationType == StationType.Primary) ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster;
                            // S-format sends fall through with no notification or completion.
                            switch (link.ControlType)
                            {
                                case ControlFormat.IFormat:
                                    ApplicationIec ap = ParseApplication(link, msg);
                                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, link.Frame.FrameData, e.StartTime, e.EndTime, direction,
                                        ap, null));
                                    RaiseSendComplete(this, new ProtocolDataEventArgs(msg, e.StartTime, e.EndTime, ap, state.Context));
                                    break;
                                case ControlFormat.UFormat:
                                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, link.Frame.FrameData, e.StartTime, e.EndTime, direction,
                                        new ApplicationIec(link), null));
                                    RaiseSendComplete(this, new ProtocolDataEventArgs(msg, e.StartTime, e.EndTime, new ApplicationIec(link), state.Context));
                                    break;
                            }
                        }
                    }
                }
            }
        }

        void DataLink104_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            // Receives without an AsynchState context are dropped.
            AsynchState state = e.Context as AsynchState;

            if (state != null)
            {
                ProtocolDataCollection msg = e.ProtocolDataCollection;
                if (e.Timeout)
                {
                    RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, state.Context, true));
                    return;
                }
                else
                {
                    // Set up our applicationstate asynch so we have a persistent storage place
                    if (state.Data == null)
                    {
                        // A first receive gives the state a fresh data collection and swaps its
                        // context for a new AsynchState, so later completions carry that object
                        // instead of any earlier context.
                        state.Data = new ProtocolDataCollection();
                        state.Context = new AsynchState(null, 0);
                    }

                    if (msg != null)
                    {
                        DataLinkIec104 link = e.Message as DataLinkIec104;
                        if (link != null)
                        {
                            // A monitor takes the direction its port heard the frame in.
                            MessageDirection direction = DLIec104Options.Monitor ? e.Direction : (DLIec104Options.StationType == StationType.Primary) ? MessageDirection.SlaveMaster : MessageDirection.MasterSlave;
                            switch (link.ControlType)
                            {
                                case ControlFormat.IFormat:
                                    // I've seen instances where packets are being broken up, so must attempt to
                                    // reassemble several to build a full packet
                                    ApplicationIec ap = ParseApplication(link, msg);
                                    // Frames that parse to M_Not_Defined never change the confirm
                                    // state.
                                    if (ap.TypeIdentifier != TypeIdentification.M_Not_Defined)
                                    {
                                        // Only the cause and the P/N bit are checked; the type and
                                        // address are not compared with the pending request.
                                        if (ap.Cot.Cause == Cause.ActivationConfirmation || ap.Cot.Cause == Cause.DeactivationConfirmation || ap.Cot.PN)
                                        {
                                            if (ApplicationState.ApplicationState == APState.AwaitConfirm)
                                            {
                                                // A matching confirm, or a negative answer (P/N, as
                                                // for an unknown address), stops the timer and frees
                                                // the layer for the next Send.
                                                DisableTimer();
                                                ApplicationState.ApplicationState = APState.Idle;
                                            }
                                        }
                                    }

                                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, link.Frame.FrameData, e.StartTime, e.EndTime, direction,
                                        ap, null));
                                    if (ap.TypeIdentifier != TypeIdentification.M_Not_Defined)
                                    {
                                        RaiseReceiveComplete(this, new ProtocolDataEventArgs(msg, e.StartTime, e.EndTime, ap, state.Context));
                                    }
                                    break;
                                case ControlFormat.UFormat:
                                    RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, link.Frame.FrameData, e.StartTime, e.EndTime, direction,
                                        new ApplicationIec(link), null));
                                    // U frames carry no ASDU, so the ApplicationIec is built
                                    // straight from the link frame, with no parsing.
                                    RaiseReceiveComplete(this, new ProtocolDataEventArgs(msg, e.StartTime, e.EndTime, new ApplicationIec(link), state.Context));
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwarded without locking, since whoever handles it may call DisconnectProtocol, which
        /// takes LockObject.
        /// </summary>
        void DataLink104_DisconnectNeeded(object sender, IEC104DisconnectEventArgs e)
        {
            // don't lock here, since we're supposed to disconnect
            RaiseDisconnectNeeded(this, e);
        }

        private bool DataLinkSend(ProtocolDataCollection userData, object context)
        {
            // Held so DataLink104 cannot be replaced or nulled between the check and the call;
            // returns false when disconnected.
            lock (LockObject)
            {
                if (DataLink104 != null)
                {
                    return DataLink104.Send(userData, context);
                }
                return false;
            }
        }

        /// <summary>
        /// Same rule as the data overload, for bare U-format control frames.
        /// </summary>
        private bool DataLinkSend(UFormatTypes type, object context)
        {
            lock (LockObject)
            {
                if (DataLink104 != null)
                    return DataLink104.Send(type, context);
                return false;
            }
        }
        #endregion
    }
}
