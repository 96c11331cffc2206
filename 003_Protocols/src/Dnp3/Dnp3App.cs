/*
 * Acts as the DNP3 application layer between a caller and a Dnp3Transport. Outgoing APDUs get
 * their control flags and sequence numbers set here, then go to the solicited or unsolicited
 * channel, which raises events that build each fragment and put it on a send queue. Incoming
 * transport results are parsed into APDUs and routed to the channel that matches their function
 * and UNS bit. The channel events come back here as success, failure, timeout and confirm
 * callbacks, which this class turns into its own public events. Only one queued fragment is in
 * flight at a time, guarded by the Sending flag. Transport exists only between ConnectProtocol and
 * DisconnectProtocol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseData;
using BaseData.Messages;
using BaseData.Dnp;
using Dnp_SaV2 = Protocols.Dnp3.SaV2;
using Dnp_SaV5 = Protocols.Dnp3.SaV5;
using Protocols.Communication;
using Protocols.Iec;

namespace Protocols.Dnp3
{
    /// <summary>
    /// Owns two application channels, one solicited and one unsolicited, and one transport. It also
    /// holds three parsers and one builder, all of which share the same authentication state
    /// objects, so secure-authentication progress seen while parsing is visible when building.
    /// </summary>
    public class Dnp3App : IProtocolInterface, IProtocol, IDnp3
    {
        /// <summary>
        /// Backing field for DLOptions, so the setter can forward changes to a live transport.
        /// </summary>
        private Dnp3DataLinkOptions dlOptions = null;
        public Dnp3ApplicationOptions AppOptions { get; set; }
        public Dnp3ApplicationParameters AppParameters { get; set; }
        /// <summary>
        /// Assigning new options while connected also pushes them into the current Transport, so
        /// both layers keep reading the same options object.
        /// </summary>
        public Dnp3DataLinkOptions DLOptions { get { return dlOptions; } set { dlOptions = value;  if (Transport != null) Transport.DLOptions = value; } }
        public Dnp3Transport Transport { get; set; }
        public string RtuName { get; set; }
        public Dnp3SecureAuthenticationState AuthenticationState { get; set; }
        public Dnp3KeyStates AuthenticationKeyState { get; set; }
        public Dnp3AsymmetricKeys AuthenticationAsymmetricKeys { get; set; }
        public DnpSecureAuthenticationOptions AuthenticationOptions { get; set; }
        /// <summary>
        /// Parses fully received fragments in Transport_ReceiveCompleteHandler. The notification
        /// and data-link paths use their own parsers and never touch this one.
        /// </summary>
        private Dnp3GroupParser ObjectParser { get; set; }
        private Dnp3GroupBuilder ObjectBuilder { get; set; }
        /// <summary>
        /// Handles requests and responses that have the UNS bit clear. On a primary station it
        /// starts from AppOptions.InitialSequence.
        /// </summary>
        private Dnp3AppChannelSolicited SolicitedChannel { get; set; }
        private Dnp3AppChannelUnsolicited UnsolicitedChannel { get; set; }

        //Transmit/Receive
        private Dnp3GroupParser NotificationObjectParser { get; set; }
        /// <summary>
        /// Notification-path reassembly state. The APDU is created on a first (FIR) transport
        /// segment and cleared after a final (FIN) one. The data collection accumulates the bytes
        /// of every segment of the current fragment.
        /// </summary>
        private Dnp3AppApdu NotificationApdu { get; set; }
        private ProtocolDataCollection NotificationApplicationData { get; set; }
        private byte NotificationTransportSequence { get; set; }
        /// <summary>
        /// Data-link-request-path reassembly state, kept separate from the notification path so
        /// that the two streams of segments cannot overwrite each other's buffers.
        /// </summary>
        private Dnp3GroupParser DataLinkObjectParser { get; set; }
        private Dnp3AppApdu DataLinkApdu { get; set; }
        private ProtocolDataCollection DataLinkApplicationData { get; set; }
        private byte DataLinkTransportSequence { get; set; }
        /// <summary>
        /// Periodic timer that restarts itself on every tick. Its interval is
        /// AppOptions.ResponseTimeout, and each tick lets the solicited channel run its idle
        /// handling.
        /// </summary>
        private ProtocolTimerElement Timer { get; set; }
        /// <summary>
        /// True while one queued fragment has been handed to the transport and its completion has
        /// not yet been reported. CheckSend will not dequeue while this is set.
        /// </summary>
        private bool Sending { get; set; }
        /// <summary>
        /// APDU events waiting to be sent, in order. The queue object itself is also the lock for
        /// dequeuing and for setting Sending.
        /// </summary>
        private Queue<Dnp3AppApduEvent> SendQueue { get; set; }
        /// <summary>
        /// A single solicited Read that arrived while the unsolicited channel was busy. A newer
        /// deferred read replaces an older one. It is replayed in UnsolicitedChannel_SendQueue once
        /// the solicited channel is idle.
        /// </summary>
        private Dnp3DeferredRead DefferredRead { get; set; }
        /// <summary>
        /// The last sent event, per channel, that asked for an application confirm. The
        /// ConfirmResponse handlers pick it up when the confirm arrives, so it can finish or
        /// continue its multi-fragment transfer.
        /// </summary>
        private Dnp3AppApduEvent SolicitedConApduEvent { get; set; }
        private Dnp3AppApduEvent UnsolicitedConApduEvent { get; set; }
        /// <summary>
        /// Guards Transport: connect, disconnect and each transport send all take this lock, so
        /// Transport cannot be replaced or set to null in the middle of a send.
        /// </summary>
        private object LockObject {get; set; }
        /// <summary>
        /// Guards the reassembly state of both the notification path and the data-link-request
        /// path.
        /// </summary>
        private object Lock { get; set; }

        /// <summary>
        /// Builds every collaborator around fresh default authentication objects. Then it wires all
        /// channel events and calls Init(true). At that point Transport is still null, so Init only
        /// resets the channels and the authentication state.
        /// </summary>
        public Dnp3App(Dnp3DataLinkOptions dlOptions, Dnp3ApplicationOptions appOptions, string rtuName)
        {
            DLOptions = dlOptions;
            AppOptions = appOptions;
            AppParameters = new Dnp3ApplicationParameters();
            RtuName = rtuName;
            LockObject = new object();
            Lock = new object();
            //rcv/snd
            AuthenticationState = new Dnp3SecureAuthenticationState();
            AuthenticationOptions = new DnpSecureAuthenticationOptions();
            AuthenticationKeyState = new Dnp3KeyStates();
            AuthenticationAsymmetricKeys = new Dnp3AsymmetricKeys();
            // The parsers and the builder are given the same four authentication objects. The
            // overload that takes authentication settings rebuilds all of them after replacing
            // those objects.
            ObjectParser = new Dnp3GroupParser(DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);
            ObjectBuilder = new Dnp3GroupBuilder(appOptions.BuildUtcDateTime, DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);
            NotificationObjectParser = new Dnp3GroupParser(DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);
            NotificationApplicationData = new ProtocolDataCollection();
            DataLinkObjectParser = new Dnp3GroupParser(DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);
            DataLinkApplicationData = new ProtocolDataCollection();
            SendQueue = new Queue<Dnp3AppApduEvent>();

            Timer = new ProtocolTimerElement();
            Timer.Elapsed += Timer_Elapsed;

            // A primary station passes AppOptions.InitialSequence as the starting solicited
            // sequence; a secondary passes -1.
            SolicitedChannel = new Dnp3AppChannelSolicited(dlOptions.StationType == StationType.Primary ? (int)AppOptions.InitialSequence : -1, AppOptions, AppParameters);
            // The unsolicited channel is told whether this station is primary; OnConfirm relies on
            // the same station-type split.
            UnsolicitedChannel = new Dnp3AppChannelUnsolicited(AppOptions, AppParameters, DLOptions.StationType == StationType.Primary);

            //init
            SolicitedChannel.SendQueue += SolicitedChannel_SendQueue;
            SolicitedChannel.SendConfirm += SolicitedChannel_SendConfirm;
            SolicitedChannel.SendSuccess += SolicitedChannel_SendSuccess;
            SolicitedChannel.SendFailure += SolicitedChannel_SendFailure;
            SolicitedChannel.FinalResponse += SolicitedChannel_FinalResponse;
            SolicitedChannel.PartialResponse += SolicitedChannel_PartialResponse;
            SolicitedChannel.ResponseTimeout += SolicitedChannel_ResponseTimeout;
            SolicitedChannel.ConfirmResponse += SolicitedChannel_ConfirmResponse;
            SolicitedChannel.Request += SolicitedChannel_Request;
            SolicitedChannel.StatisticsAdjust += SolicitedChannel_StatisticsAdjust;

            UnsolicitedChannel.SendQueue += UnsolicitedChannel_SendQueue;
            UnsolicitedChannel.SendConfirm += UnsolicitedChannel_SendConfirm;
            UnsolicitedChannel.SendSuccess += UnsolicitedChannel_SendSuccess;
            UnsolicitedChannel.SendFailure += UnsolicitedChannel_SendFailure;
            UnsolicitedChannel.FinalResponse += UnsolicitedChannel_FinalResponse;
            UnsolicitedChannel.ResponseTimeout += UnsolicitedChannel_ResponseTimeout;
            UnsolicitedChannel.ConfirmResponse += UnsolicitedChannel_ConfirmResponse;

            // Called last, after every event is wired.
            Init(true);
        }

        /// <summary>
        /// Runs the basic constructor first, then replaces the authentication options, key state
        /// and asymmetric keys with the supplied ones. It also creates a new authentication state.
        /// The parsers and builder are rebuilt so they refer to these new objects instead of the
        /// defaults.
        /// </summary>
        public Dnp3App(Dnp3DataLinkOptions dlOptions, Dnp3ApplicationOptions appOptions, string rtuName, DnpSecureAuthenticationOptions authenticationOptions, Dnp3KeyStates authenticationKeyState, Dnp3AsymmetricKeys authenticationAsymmetricKeys)
            : this(dlOptions, appOptions, rtuName)
        {
            //rcv/snd
            AuthenticationOptions = authenticationOptions;
            AuthenticationKeyState = authenticationKeyState;
            AuthenticationAsymmetricKeys = authenticationAsymmetricKeys;
            AuthenticationState = new Dnp3SecureAuthenticationState();
            // The parsers and the builder must be rebuilt here: the ones made by the chained
            // constructor still hold the default authentication objects.
            ObjectParser = new Dnp3GroupParser(DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);
            ObjectBuilder = new Dnp3GroupBuilder(AppOptions.BuildUtcDateTime, DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);
            NotificationObjectParser = new Dnp3GroupParser(DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);
            DataLinkObjectParser = new Dnp3GroupParser(DLOptions.StationType, AuthenticationState, AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys);

            //sa
            switch (AuthenticationOptions.Version)
            {
                // With no authentication version, the channels keep whatever Dnp3AppSa they were
                // built with.
                case AuthenticationVersion.None: break;
                // One V2 handler instance is shared by both channels, so solicited and unsolicited
                // traffic use one authentication context.
                case AuthenticationVersion.V2:
                    {
                        Dnp_SaV2.Dnp3AppSaV2 dnp3SA = new Dnp_SaV2.Dnp3AppSaV2(DLOptions, AppOptions, AppParameters, 
                            AuthenticationOptions, AuthenticationKeyState, AuthenticationState);
                        SolicitedChannel.Dnp3AppSa = dnp3SA;
                        UnsolicitedChannel.Dnp3AppSa = dnp3SA;
                        break;
                    }
                // V5 also receives the asymmetric keys, which V2 does not. As with V2, a single
                // instance is shared by both channels.
                case AuthenticationVersion.V5:
                    {
                        Dnp_SaV5.Dnp3AppSaV5 dnp3SA = new Dnp_SaV5.Dnp3AppSaV5(DLOptions, AppOptions, AppParameters, 
                            AuthenticationOptions, AuthenticationKeyState, AuthenticationAsymmetricKeys, AuthenticationState);
                        SolicitedChannel.Dnp3AppSa = dnp3SA;
                        UnsolicitedChannel.Dnp3AppSa = dnp3SA;
                        break;
                    }
            }
        }

        #region Events

        public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;
        public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;
        public event EventHandler<NotifyEventArgs> NotificationHandler;
        public event EventHandler<EventArgs> ClosedHandler;
        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;
        public event EventHandler<ProtocolDataEventArgs> DatalinkConfirmReceivedHandler;
        public event EventHandler<ProtocolDataEventArgs> DatalinkRequestReceivedHandler;
        public event EventHandler<ProtocolDataEventArgs> DatalinkConfirmSentHandler;
        public event EventHandler<ProtocolDataEventArgs> TransportSegmentReceivedHandler;
        public event EventHandler<ProtocolDataEventArgs> ApplicationFragmentPartialResponse;
        public event EventHandler<ProtocolDataEventArgs> ApplicationConfirmReceivedHandler;
       
        #endregion

        #region Connection

        /// <summary>
        /// A new Dnp3Transport is created on every call. If its connection fails, Transport goes
        /// back to null and false is returned before any handler is attached or the timer is
        /// started.
        /// </summary>
        public bool ConnectProtocol(IProtocolInterface protocol)
        {
            lock (LockObject)
            {
                Transport = new Dnp3Transport(DLOptions);
                if (!Transport.ConnectProtocol(protocol))
                {
                    Transport = null;
                    return false;
                }

                // Handlers are attached only after a successful connect. DisconnectProtocol
                // detaches exactly this set.
                Transport.ReceiveCompleteHandler += Transport_ReceiveCompleteHandler;
                Transport.SendCompleteHandler += Transport_SendCompleteHandler;
                Transport.DatalinkConfirmReceivedHandler += Transport_DatalinkConfirmReceivedHandler;
                Transport.DatalinkRequestReceivedHandler += Transport_DatalinkRequestReceivedHandler;
                Transport.DatalinkConfirmSentHandler += Transport_DatalinkConfirmSentHandler;
                Transport.TransportSegmentReceivedHandler += Transport_TransportSegmentReceivedHandler;
                Transport.NotificationHandler += Transport_NotificationHandler;
                Transport.ClosedHandler += Transport_ClosedHandler;

                // The periodic idle check runs only while connected.
                StartTimer();
            }
            return true;
        }

        /// <summary>
        /// Tears down in order: stop the timer so no idle check runs mid-teardown, close both
        /// channels, then clear Sending and the queue. After that it detaches the transport
        /// handlers before disconnecting, so late transport events do not reach this object. The
        /// whole sequence runs under LockObject.
        /// </summary>
        public void DisconnectProtocol(IProtocolInterface protocol)
        {
            lock (LockObject)
            {
                CancelTimer();
                if (SolicitedChannel != null)
                    SolicitedChannel.Close();
                if (UnsolicitedChannel != null)
                    UnsolicitedChannel.Close();
                // Sending is cleared together with the queue so that a later CheckSend, after
                // reconnecting, is not blocked by a frame that will never complete.
                lock (SendQueue)
                {
                    Sending = false;
                    SendQueue.Clear();
                }

                if (Transport != null)
                {
                    Transport.ReceiveCompleteHandler -= Transport_ReceiveCompleteHandler;
                    Transport.SendCompleteHandler -= Transport_SendCompleteHandler;
                    Transport.DatalinkConfirmReceivedHandler -= Transport_DatalinkConfirmReceivedHandler;
                    Transport.DatalinkRequestReceivedHandler -= Transport_DatalinkRequestReceivedHandler;
                    Transport.DatalinkConfirmSentHandler -= Transport_DatalinkConfirmSentHandler;
                    Transport.TransportSegmentReceivedHandler -= Transport_TransportSegmentReceivedHandler;
                    Transport.NotificationHandler -= Transport_NotificationHandler;
                    Transport.ClosedHandler -= Transport_ClosedHandler;

                    Transport.DisconnectProtocol(protocol);
                    Transport = null;
                }
            }
        }

        /// <summary>
        /// With closed true, both channels are reset as well. The authentication state is reset in
        /// every case, and the transport gets the same flag if one exists.
        /// </summary>
        public void Init(bool closed)
        {
            if (closed)
            {
                if (SolicitedChannel != null)
                    SolicitedChannel.Reset();
                if (UnsolicitedChannel != null)
                    UnsolicitedChannel.Reset();
            }
            AuthenticationState.Reset();

            if (Transport != null)
                Transport.Init(closed);
        }

        #endregion

        #region Transmit

        /// <summary>
        /// The overload without indications is treated as a request to a slave and goes through
        /// SendRequest with a default APControl.
        /// </summary>
        public bool Send(BaseData.Iec101.DLFunction dlFunction, APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, Object context)
        {
            //request to slave
            return SendRequest(dlFunction, new Dnp3AppApdu(new APControl(), apFunction, applicationObjects), context);
        }


        /// <summary>
        /// The overload with indications is treated as a response, or as a request that carries
        /// indications, and goes through SendResponse.
        /// </summary>
        public bool Send(BaseData.Iec101.DLFunction dlFunction, APFunction apFunction, bool apConfirm, Indications indications, DnpApplicationGroupCollection applicationObjects, Object context)
        {
            //response or typed request(loss of comm)
            return SendResponse(dlFunction, apConfirm, new Dnp3AppApdu(new APControl(), apFunction, indications, applicationObjects), context);
        }

        /// <summary>
        /// Wraps the objects in a fresh APDU and sends it to the given broadcast address through
        /// SendBroadcast.
        /// </summary>
        public bool Broadcast(ushort address, BaseData.Iec101.DLFunction dlFunction, APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, Object context)
        {
            //broadcast
            return SendBroadcast(address, dlFunction, new Dnp3AppApdu(new APControl(), apFunction, applicationObjects), context);
        }

        /// <summary>
        /// A request is always sent as a first fragment, with UNS and CON clear. It uses the
        /// solicited sequence after SequenceAdjust has been applied, and the solicited channel
        /// decides when it is actually queued.
        /// </summary>
        public bool SendRequest(BaseData.Iec101.DLFunction dlFunction, Dnp3AppApdu apdu, Object context)
        {
            // APFunction.None means the fragment is already raw bytes. It bypasses both channels
            // and the queue and goes straight to the transport with the caller's context. This
            // path needs a connected Transport.
            if (apdu.ApplicationFunction == APFunction.None)
            {
                Transport.Send(dlFunction, apdu.ApplicationFragment, new AsynchState(new ProtocolDataCollection(), 0, context));
                return true;
            }

            // An integrity poll sent while the unsolicited channel is still in its startup state
            // moves that channel to the first-unsolicited state.
            if (UnsolicitedChannel.State is Dnp3AppChannelStateUnsolStartup && IntegrityPoll(apdu))
                UnsolicitedChannel.State = Dnp3AppChannelStateFirstUnsol.Instance;

            // The adjusted value is written back into the channel, so a nonzero SequenceAdjust
            // shifts every later request too. For example, sequence 15 with adjust 1 becomes 0.
            SolicitedChannel.Sequence = AdjustSequence(SolicitedChannel.Sequence, this.AppParameters.SequenceAdjust);

            // A new request always starts a fragment series, is never unsolicited, and never asks
            // for an application confirm.
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;
            apdu.ApplicationControl.Sequence = (byte)SolicitedChannel.Sequence;

            SolicitedChannel.Send(dlFunction, apdu, NumberRetries(apdu), context);
            return true;
        }

        /// <summary>
        /// Responses ask for a confirm when the caller requests one or when any object belongs to
        /// an event group. An unsolicited response always asks for a confirm and uses the
        /// unsolicited channel and its sequence.
        /// </summary>
        public bool SendResponse(BaseData.Iec101.DLFunction dlFunction, bool apConfirm, Dnp3AppApdu apdu, Object context)
        {
            if (apdu.ApplicationFunction == APFunction.None)
            {
                Transport.Send(dlFunction, apdu.ApplicationFragment, new AsynchState(new ProtocolDataCollection(), 0, context));
                return true;
            }

            apdu.ApplicationControl.Fir = true;
            // AreEventGroups returns false for an empty object list, so an empty response asks for
            // a confirm only if apConfirm is set.
            apdu.ApplicationControl.Con = apConfirm || AreEventGroups(apdu.ApplicationObjects);

            // Unsolicited responses override the CON value computed above: CON is forced true
            // whatever apConfirm was.
            if (apdu.ApplicationFunction == APFunction.Unsolicited)
            {
                apdu.ApplicationControl.Uns = true;
                apdu.ApplicationControl.Con = true;
                apdu.ApplicationControl.Sequence = (byte)UnsolicitedChannel.Sequence;

                UnsolicitedChannel.Send(dlFunction, apdu, NumberRetries(apdu), context);
            }
            else
            {
                apdu.ApplicationControl.Uns = false;
                apdu.ApplicationControl.Sequence = (byte)SolicitedChannel.Sequence;

                SolicitedChannel.Send(dlFunction, apdu, NumberRetries(apdu), context);
            }

            return true;
        }

        /// <summary>
        /// Same flag and sequence handling as SendRequest, but the solicited channel sends to the
        /// given address instead of the configured destination.
        /// </summary>
        public bool SendBroadcast(ushort address, BaseData.Iec101.DLFunction dlFunction, Dnp3AppApdu apdu, Object context)
        {
            if (apdu.ApplicationFunction == APFunction.None)
            {
                Transport.Broadcast(address, dlFunction, apdu.ApplicationFragment, new AsynchState(new ProtocolDataCollection(), 0, context));
                return true;
            }

            // As in SendRequest, the adjusted sequence is stored back into the solicited channel.
            SolicitedChannel.Sequence = AdjustSequence(SolicitedChannel.Sequence, this.AppParameters.SequenceAdjust);

            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;
            apdu.ApplicationControl.Sequence = (byte)SolicitedChannel.Sequence;

            SolicitedChannel.SendBroadcast(address, dlFunction, apdu, NumberRetries(apdu), context);
            return true;
        }

        #endregion

        #region Transport Parameters

        /// <summary>
        /// Names starting with "AP" are stored in AppParameters or act on the unsolicited channel;
        /// any other name is passed to Transport. Each value is unboxed to the exact type in its
        /// cast, for example a long for APDelayConfirm. A value boxed as a different type throws
        /// InvalidCastException.
        /// </summary>
        public bool SetParameter(string parameter, object value)
        {
            switch (parameter)
            {
                case "APNoResponseExpected":
                    AppParameters.NoResponseExpected = (bool)value;
                    return true;
                case "APMessageTag":
                    AppParameters.MessageTag = value;
                    return true;
                case "APSequenceAdjust":
                    AppParameters.SequenceAdjust = (int)value;
                    return true;
                case "APDisableConfirm":
                    AppParameters.DisableConfirm = (bool)value;
                    return true;
                case "APDelayConfirm":
                    AppParameters.DelayConfirm = (long)value;
                    return true;
                case "APDisableReply":
                    AppParameters.DisableReply = (bool)value;
                    return true;
                case "APUnsolicitedState":
                    // Only the value 4 has an effect. Any other int is accepted, changes nothing,
                    // and still returns true.
                    if ((int)value == 4)
                        UnsolicitedChannel.State = Dnp3AppChannelStateFirstUnsol.Instance;
                    return true;
                // Unknown names go to the transport, so a Transport must exist when one is set.
                default:
                    return Transport.SetParameter(parameter, value);
            }
        }

        #endregion

        #region Notification Receive Transport

        /// <summary>
        /// Raised with this object as the sender, so listeners see the application layer rather
        /// than the transport.
        /// </summary>
        private void Transport_ClosedHandler(object sender, EventArgs e)
        {
            RaiseClosed(this, e);
        }

        /// <summary>
        /// Turns transport message notifications into application-level notifications. A frame
        /// without transport control is reported as a bare data-link message. Segments that have
        /// transport control are reassembled into one fragment, and a notification is raised for
        /// every segment with the APDU parsed so far. Non-message notifications, and messages
        /// without a TransportDnp3 or without data, are forwarded unchanged.
        /// </summary>
        private void Transport_NotificationHandler(object sender, NotifyEventArgs e)
        {
            if (e.NotificationType == NotificationType.Message || e.NotificationType == NotificationType.ErrorMessage)
            {
                TransportDnp3 transport = e.Message as TransportDnp3;
                if (transport != null)
                {
                    ProtocolDataCollection applicationFragment = e.ProtocolDataCollection;
                    if (applicationFragment != null)
                    {
                        // A null TransportControl means the frame carried no transport or
                        // application layer, so only the data-link frame is reported.
                        if (transport.TransportControl == null)
                        {
                            //No Transport/App; send notification with data link frame only
                            RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, transport.DataLink.Frame.FrameData, e.StartTime, e.EndTime, e.MessageDirection, new ApplicationDnp3(transport), AppParameters.MessageTag));
                        }
                        else
                        {
                            ApplicationDnp3 message = null;
                            // Reassembly state is shared between calls, so every read and write of
                            // it happens under Lock. The event is raised only after the lock is
                            // released.
                            lock (Lock)
                            {
                                if (NotificationApdu != null)
                                    NotificationTransportSequence = transport.TransportControl.Sequence;

                                // messageDirection is set only from the header of a first segment.
                                // On a later segment it keeps its initial value, and groups are
                                // parsed only when it differs from MessageDirection.None.
                                BaseData.Messages.MessageDirection messageDirection = 0;
                                int applicationOffset = NotificationApplicationData.Count;
                                // A FIR segment starts a new fragment. The buffer is cleared and
                                // the application header is parsed out of this segment.
                                if (transport.TransportControl.Fir)
                                {
                                    NotificationApplicationData.Clear();

                                    ProtocolDataCollection parsedApplicationFragment = new ProtocolDataCollection();
                                    NotificationApdu = new Dnp3AppApdu();
                                    messageDirection = NotificationApdu.ParseApplicationHeader(applicationFragment, parsedApplicationFragment);

                                    // The offset is the number of header bytes consumed. For
                                    // example, a 20-byte segment that leaves 16 bytes after the
                                    // header gives offset 4. On a later segment the offset is the
                                    // buffer length before this segment is appended.
                                    applicationOffset = applicationFragment.Count - parsedApplicationFragment.Count;
                                }
                                // Segment bytes are appended even when no fragment is in progress.
                                // Such bytes only affect the offset of later segments until the
                                // next FIR clears the buffer.
                                NotificationApplicationData.AddRange(applicationFragment);
                                if (NotificationApdu != null)
                                {
                                    // Groups are parsed from the whole accumulated buffer,
                                    // starting at the computed offset, with the rtu id and source
                                    // address of this frame.
                                    if (messageDirection != MessageDirection.None)
                                        NotificationApdu.ParseApplicationGroups(NotificationObjectParser, NotificationApplicationData, applicationOffset, RtuName, transport.DataLink.RtuId(), AppOptions.NetworkConnection, AuthenticationOptions.Version, messageDirection, transport.DataLink.Source);

                                    // The message is built from NotificationApdu.Clone() rather
                                    // than from NotificationApdu itself, which the next segment of
                                    // the same fragment extends.
                                    Dnp3AppApdu apdu = (Dnp3AppApdu)NotificationApdu.Clone();
                                    message = new ApplicationDnp3(transport, apdu.ApplicationFunction, apdu.ApplicationControl, apdu.InternalIndications, apdu.ApplicationObjects);

                                    // FIN ends the fragment. Clearing the APDU means segments that
                                    // arrive before the next FIR produce no message.
                                    if (transport.TransportControl.Fin)
                                        NotificationApdu = null;
                                }
                            }
                            // No notification is raised for a segment that arrived outside any
                            // fragment.
                            if (message != null)
                                RaiseNotification(this, new NotifyEventArgs(e.NotificationType, transport.DataLink.Frame.FrameData, e.StartTime, e.EndTime, e.MessageDirection, message, AppParameters.MessageTag));
                        }
                        return;
                    }
                }
            }
            // Reached for non-message notifications and for messages that could not be handled
            // above.
            RaiseNotification(this, e);
        }

        /// <summary>
        /// Completion of a transport send. If Sending is false, the send did not come from the
        /// queue. In that case only a timeout or a bare data-link frame is reported, and any other
        /// such completion is dropped. For a queued send, Sending is cleared and the outcome is
        /// reported to the owning channel. The application event is recorded for a later confirm
        /// and for secure authentication, and then the next queued frame is started.
        /// </summary>
        private void Transport_SendCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            AsynchState state = e.Context as AsynchState;
            if (state != null)
            {
                TransportDnp3 transport = e.Message as TransportDnp3;
                // Raw sends made with APFunction.None carry the caller's context instead of a
                // Dnp3AppApduEvent and do not set Sending.
                if (!Sending)
                {
                    // A raw send that timed out is reported as a failed SendComplete.
                    if (e.Timeout)
                        RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, state.Context, true));

                    // A bare data-link frame is reported here, because no channel will report it.
                    // Then the queue is given a chance to move.
                    if (transport != null && transport.TransportControl == null)
                    {
                        //Not via Application Layer; invoke SendComplete now
                        RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, new ApplicationDnp3(transport), state.Context));
                        CheckSend();
                    }
                    return;
                }
                // The in-flight frame is finished, so the next CheckSend may dequeue again.
                Sending = false;

                // TransportSend put the Dnp3AppApduEvent in the AsynchState context, which is how
                // it is recovered here.
                Dnp3AppApduEvent apduEvent = state.Context as Dnp3AppApduEvent;
                if (apduEvent != null)
                {
                    // On a transport timeout, the channel chosen by the UNS bit is told the send
                    // failed, and this method returns without calling CheckSend.
                    if (e.Timeout)
                    {
                        if (apduEvent.Apdu.ApplicationControl.Uns)
                            UnsolicitedChannel.OnSendFailure(apduEvent.Apdu, transport, e.StartTime, e.EndTime, apduEvent.Context);
                        else
                            SolicitedChannel.OnSendFailure(apduEvent.Apdu, transport, e.StartTime, e.EndTime, apduEvent.Context);
                        return;
                    }

                    // A frame that asked for an application confirm is kept per channel, until the
                    // matching ConfirmResponse handler continues or completes it.
                    if (apduEvent.Apdu.ApplicationControl.Con)
                    {
                        if (apduEvent.Apdu.ApplicationControl.Uns)
                            UnsolicitedConApduEvent = apduEvent;
                        else
                            SolicitedConApduEvent = apduEvent;
                    }
                    #region Secure Authentication


                    // SentChallengeMessage is called once for each point in each authentication
                    // object of variation 1, each time with a clone of the sent fragment and the
                    // UNS bit.
                    foreach (DnpAPObject apObject in apduEvent.Apdu.ApplicationObjects)
                    {
                        if (apObject.GroupType == APObjectType.Authentication && apObject.Variation == 1)
                        {
                            foreach (AsePointData pointData in apObject.PointDataVector)
                            {
                                AuthenticationState.SentChallengeMessage(apduEvent.Apdu.ApplicationControl.Uns, (ProtocolDataCollection)apduEvent.Apdu.ApplicationFragment.Clone());
                            }
                        }
                    }

                    // Except for authentication requests and responses, every sent fragment is
                    // recorded as the one an authentication challenge would refer to.
                    switch (apduEvent.Apdu.ApplicationFunction)
                    {
                        case APFunction.AuthenticationRequest:
                        case APFunction.AuthenticationRequestNA:
                        case APFunction.AuthenticationResponse:
                            break;
                        default:
                            AuthenticationState.ChallengedFragment(apduEvent.Apdu.ApplicationControl.Uns, (ProtocolDataCollection)apduEvent.Apdu.ApplicationFragment.Clone());
                            break;
                    }

                    #endregion
                    // An application confirm has no follow-up in a channel, so its SendComplete is
                    // raised directly. Other functions are reported to the channel that matches
                    // the UNS bit.
                    if (apduEvent.Apdu.ApplicationFunction == APFunction.Confirm)
                    {
                        ApplicationDnp3 applicationMessage = new ApplicationDnp3(transport, apduEvent.Apdu.ApplicationFunction, apduEvent.Apdu.ApplicationControl, apduEvent.Apdu.InternalIndications, apduEvent.Apdu.ApplicationObjects);
                        RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, applicationMessage, apduEvent.Context));
                    }
                    else if (apduEvent.Apdu.ApplicationControl.Uns)
                        UnsolicitedChannel.OnSendSuccess(apduEvent.Apdu, transport, e.StartTime, e.EndTime, apduEvent.Context);
                    else
                        SolicitedChannel.OnSendSuccess(apduEvent.Apdu, transport, e.StartTime, e.EndTime, apduEvent.Context);
                }

                // Runs after both the success and the no-event paths, so the queue keeps draining.
                CheckSend();
            }
        }

        /// <summary>
        /// Completion of a receive. Timeouts are reported as failed receives. Frames without
        /// transport control are reported as-is. Only FIN segments are parsed, because a complete
        /// fragment then exists. A parsed fragment is dispatched by function: confirms, responses
        /// including unsolicited and authentication ones, and everything else treated as a request.
        /// </summary>
        private void Transport_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            AsynchState state = e.Context as AsynchState;
            if (state != null)
            {
                if (e.Timeout)
                {
                    RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, state.Context, true));
                    return;
                }

                // A missing Data collection is replaced by an empty one, so listeners always
                // receive a collection.
                if (state.Data == null)
                    state.Data = new ProtocolDataCollection();
                ProtocolDataCollection dataCollection = state.Data as ProtocolDataCollection;

                TransportDnp3 transport = e.Message as TransportDnp3;
                // A frame with no transport layer bypasses application parsing entirely.
                if (transport.TransportControl == null)
                {
                    //Not via Application Layer; invoke ReceiveComplete now
                    RaiseReceiveComplete(this, new ProtocolDataEventArgs(dataCollection, e.StartTime, e.EndTime, new ApplicationDnp3(transport), state.Context));
                }
                else
                {
                    // Non-final segments are ignored here.
                    if (transport.TransportControl.Fin)
                    {
                        ProtocolDataCollection applicationFragment = e.ProtocolDataCollection;
                        if (applicationFragment != null)
                        {
                            Dnp3AppApdu apdu = new Dnp3AppApdu();
                            // Parses with the station's main ObjectParser. The parse result
                            // decides between dispatching the fragment and reporting it as an
                            // error.
                            if (apdu.ParseApplication(ObjectParser, RtuName, transport.DataLink.RtuId(), AppOptions.NetworkConnection, AuthenticationOptions.Version, transport.DataLink.Source, applicationFragment))
                            {
                                switch (apdu.ApplicationFunction)
                                {
                                    case APFunction.Confirm:
                                        OnConfirm(apdu, transport, e.StartTime, e.EndTime, state.Context);
                                        break;
                                    case APFunction.Response:
                                    case APFunction.Unsolicited:
                                    case APFunction.AuthenticationResponse:
                                        OnResponse(apdu, transport, e.StartTime, e.EndTime, state.Context);
                                        break;
                                    default:
                                        // The request's source becomes the destination used by
                                        // later request and confirm builds in this class, so what
                                        // is sent next goes back to whoever sent the request.
                                        DLOptions.DestinationAddress = transport.DataLink.Source;
                                        OnRequest(apdu, transport, e.StartTime, e.EndTime, state.Context);
                                        break;
                                }
                            }
                            else
                            {
                                // A fragment that does not parse to its end is reported as an
                                // error and goes no further: it is neither run nor answered.
                                MessageDirection direction = DLOptions.StationType == StationType.Primary ? MessageDirection.SlaveMaster : MessageDirection.MasterSlave;
                                RaiseNotification(this, new NotifyEventArgs(NotificationType.ErrorMessage, apdu.ApplicationFragment, e.StartTime, e.EndTime, direction,
                                    new ApplicationDnp3(transport, apdu.ApplicationFunction, apdu.ApplicationControl, apdu.InternalIndications, apdu.ApplicationObjects), AppParameters.MessageTag));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each received transport segment is reported with an empty data collection and the
        /// segment wrapped as an application message. Frames that are not TransportDnp3 are
        /// dropped.
        /// </summary>
        private void Transport_TransportSegmentReceivedHandler(object sender, ProtocolDataEventArgs e)
        {
            AsynchState state = e.Context as AsynchState;
            if (state != null)
            {
                TransportDnp3 transport = e.Message as TransportDnp3;
                if (transport != null)
                    RaiseTransportSegmentReceived(this, new ProtocolDataEventArgs(new ProtocolDataCollection(), e.StartTime, e.EndTime, new ApplicationDnp3(transport), state.Context));
            }
        }

        /// <summary>
        /// Data-link confirms are reported only for frames without transport control. Confirms for
        /// application traffic are not passed up.
        /// </summary>
        private void Transport_DatalinkConfirmReceivedHandler(object sender, ProtocolDataEventArgs e)
        {
            AsynchState state = e.Context as AsynchState;
            if (state != null)
            {
                TransportDnp3 transport = e.Message as TransportDnp3;
                if (transport != null)
                {
                    if (transport.TransportControl == null)
                        RaiseDatalinkConfirmReceived(this, new ProtocolDataEventArgs(new ProtocolDataCollection(), e.StartTime, e.EndTime, new ApplicationDnp3(transport), state.Context));
                }
            }
        }

        /// <summary>
        /// Mirrors Transport_NotificationHandler, but uses the data-link reassembly buffers and
        /// parser and raises DatalinkRequestReceived. Frames without transport control are reported
        /// directly. Segmented ones are reassembled, and a message is raised for each segment that
        /// belongs to a fragment in progress.
        /// </summary>
        private void Transport_DatalinkRequestReceivedHandler(object sender, ProtocolDataEventArgs e)
        {
            AsynchState state = e.Context as AsynchState;
            if (state != null)
            {
                TransportDnp3 transport = e.Message as TransportDnp3;
                if (transport != null)
                {
                    ProtocolDataCollection applicationFragment = e.ProtocolDataCollection;
                    if (applicationFragment != null)
                    {
                        if (transport.TransportControl == null)
                            RaiseDatalinkRequestReceived(this, new ProtocolDataEventArgs(new ProtocolDataCollection(), e.StartTime, e.EndTime, new ApplicationDnp3(transport), state.Context));
                        else
                        {
                            ApplicationDnp3 message = null;
                            // Lock is the same lock the notification path uses, so the two paths
                            // also serialize with each other.
                            lock (Lock)
                            {
                                if (DataLinkApdu != null)
                                    DataLinkTransportSequence = transport.TransportControl.Sequence;

                                BaseData.Messages.MessageDirection messageDirection = 0;
                                int applicationOffset = DataLinkApplicationData.Count;
                                // FIR starts a new fragment: the buffer is cleared and the header
                                // is parsed. The offset works as in the notification path; for
                                // example, header bytes consumed equals segment length minus
                                // remaining length.
                                if (transport.TransportControl.Fir)
                                {
                                    DataLinkApplicationData.Clear();

                                    ProtocolDataCollection parsedApplicationFragment = new ProtocolDataCollection();
                                    DataLinkApdu = new Dnp3AppApdu();
                                    messageDirection = DataLinkApdu.ParseApplicationHeader(applicationFragment, parsedApplicationFragment);

                                    applicationOffset = applicationFragment.Count - parsedApplicationFragment.Count;
                                }
                                DataLinkApplicationData.AddRange(applicationFragment);
                                if (DataLinkApdu != null)
                                {
                                    if (messageDirection != MessageDirection.None)
                                        DataLinkApdu.ParseApplicationGroups(DataLinkObjectParser, DataLinkApplicationData, applicationOffset, RtuName, transport.DataLink.RtuId(), AppOptions.NetworkConnection, AuthenticationOptions.Version, messageDirection, transport.DataLink.Source);

                                    // The data-link message is built from DataLinkApdu.Clone()
                                    // rather than from DataLinkApdu itself, which the next segment
                                    // extends.
                                    Dnp3AppApdu apdu = (Dnp3AppApdu)DataLinkApdu.Clone();
                                    message = new ApplicationDnp3(transport, apdu.ApplicationFunction, apdu.ApplicationControl, apdu.InternalIndications, apdu.ApplicationObjects);

                                    if (transport.TransportControl.Fin)
                                        DataLinkApdu = null;
                                }
                            }
                            if (message != null)
                                RaiseDatalinkRequestReceived(this, new ProtocolDataEventArgs(new ProtocolDataCollection(), e.StartTime, e.EndTime, message, state.Context));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// As with received confirms, a sent data-link confirm is reported only for frames that
        /// carry no transport layer.
        /// </summary>
        private void Transport_DatalinkConfirmSentHandler(object sender, ProtocolDataEventArgs e)
        {
            AsynchState state = e.Context as AsynchState;
            if (state != null)
            {
                TransportDnp3 transport = e.Message as TransportDnp3;
                if (transport != null)
                {
                    if (transport.TransportControl == null)
                        RaiseDatalinkConfirmSent(this, new ProtocolDataEventArgs(new ProtocolDataCollection(), e.StartTime, e.EndTime, new ApplicationDnp3(transport), state.Context));
                }
            }
        }

        #endregion

        #region Solicited Channel State Events

        /// <summary>
        /// Builds the fragment bytes for an APDU the solicited channel wants to send, then queues
        /// it. Responses are built with the station's own source address. Everything else is built
        /// as a request to DLOptions.DestinationAddress.
        /// </summary>
        private void SolicitedChannel_SendQueue(object sender, Dnp3AppApduEvent e)
        {
            switch (e.Apdu.ApplicationFunction)
            {
                case APFunction.Response:
                case APFunction.AuthenticationResponse:
                    // Both address arguments are DLOptions.SourceAddress for a response.
                    e.Apdu.BuildApplicationResponse(ObjectBuilder, RtuName, DLOptions.SourceAddress, AppOptions.NetworkConnection, AuthenticationOptions.Version, DLOptions.SourceAddress, AppOptions.BuildUtcDateTime, AppOptions.FragmentSize);
                    break;
                default:
                    e.Apdu.BuildApplicationRequest(ObjectBuilder, RtuName, DLOptions.DestinationAddress, AppOptions.NetworkConnection, AuthenticationOptions.Version, DLOptions.SourceAddress, AppOptions.BuildUtcDateTime, AppOptions.FragmentSize);
                    break;
            }
            QueueFrame(e);
        }

        /// <summary>
        /// An application confirm from the solicited channel is built with an empty name and sent
        /// through TransportSend at once, skipping the queue. Then the solicited channel may go
        /// idle.
        /// </summary>
        private void SolicitedChannel_SendConfirm(object sender, Dnp3AppApduEvent e)
        {
            e.Apdu.BuildApplicationRequest(ObjectBuilder, "", DLOptions.DestinationAddress, AppOptions.NetworkConnection, AuthenticationOptions.Version, DLOptions.SourceAddress, AppOptions.BuildUtcDateTime, AppOptions.FragmentSize);
            // Because this bypasses CheckSend, the confirm can go out while a queued frame is
            // still in flight.
            TransportSend(e);
            CheckIdle();
        }

        /// <summary>
        /// With FIN set, the whole series is done, so SendComplete is raised and the queue
        /// advances. Without FIN and without CON, the next fragment is sent at once. Without FIN
        /// but with CON set, nothing happens here: SolicitedChannel_ConfirmResponse continues the
        /// series once the confirm arrives.
        /// </summary>
        private void SolicitedChannel_SendSuccess(object sender, Dnp3AppApduEvent e)
        {
            Dnp3AppApdu apdu = e.Apdu;
            if (apdu.ApplicationControl.Fin)
            {
                ApplicationDnp3 message = new ApplicationDnp3(e.Transport, apdu.ApplicationFunction, apdu.ApplicationControl, apdu.InternalIndications, apdu.ApplicationObjects);
                RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, message, e.Context));
                CheckSend();
            }
            else if (!apdu.ApplicationControl.Con)
            {
                // A continuation fragment is never first. It asks for a confirm only if it carries
                // event groups, and it takes the next solicited sequence number.
                apdu.ApplicationControl.Fir = false;
                apdu.ApplicationControl.Con = AreEventGroups(apdu.ApplicationObjects);
                apdu.ApplicationControl.Sequence = (byte)SolicitedChannel.IncrementSequence();

                SolicitedChannel.Send(e.DlFunction, e.Apdu, NumberRetries(e.Apdu), e.Context);
            }
        }

        /// <summary>
        /// Reports a failed send with the timeout flag set, then lets the queue continue.
        /// </summary>
        private void SolicitedChannel_SendFailure(object sender, Dnp3AppApduEvent e)
        {
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, message, e.Context, true));
            CheckSend();
        }

        /// <summary>
        /// When no response arrives in time, a Timeout notification is raised in the
        /// slave-to-master direction. A failed ReceiveComplete is raised with an empty message, and
        /// the solicited channel may then run its idle handling.
        /// </summary>
        private void SolicitedChannel_ResponseTimeout(object sender, Dnp3AppTimeoutEvent e)
        {
            RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, MessageDirection.SlaveMaster, null, AppParameters.MessageTag));
            // No frame exists for a timeout, so new VelroNex values are used for both times and
            // the message wraps null.
            RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, new VelroNex(), new VelroNex(), new ApplicationDnp3(null), e.Context, true));
            CheckIdle();
        }

        /// <summary>
        /// A request accepted by the solicited channel reaches the caller as a ReceiveComplete
        /// carrying the raw fragment.
        /// </summary>
        private void SolicitedChannel_Request(object sender, Dnp3AppApduEvent e)
        {
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            RaiseReceiveComplete(this, new ProtocolDataEventArgs(e.Apdu.ApplicationFragment, e.StartTime, e.EndTime, message, e.Context));
        }

        /// <summary>
        /// The last fragment of a solicited response is delivered as ReceiveComplete, after which
        /// the channel may go idle.
        /// </summary>
        private void SolicitedChannel_FinalResponse(object sender, Dnp3AppApduEvent e)
        {
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            RaiseReceiveComplete(this, new ProtocolDataEventArgs(e.Apdu.ApplicationFragment, e.StartTime, e.EndTime, message, e.Context));
            CheckIdle();
        }

        /// <summary>
        /// Non-final response fragments are delivered separately through
        /// ApplicationFragmentPartialResponse.
        /// </summary>
        private void SolicitedChannel_PartialResponse(object sender, Dnp3AppApduEvent e)
        {
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            RaiseApplicationPartialResponse(this, new ProtocolDataEventArgs(e.Apdu.ApplicationFragment, e.StartTime, e.EndTime, message, e.Context));
        }

        /// <summary>
        /// On a received confirm, the confirm is reported, and the event saved in
        /// Transport_SendCompleteHandler is pushed through SendSuccess. If that event was the final
        /// fragment, SendComplete is raised there. Otherwise the next fragment is sent from here.
        /// This relies on a confirm-requesting solicited frame having been sent first.
        /// </summary>
        private void SolicitedChannel_ConfirmResponse(object sender, Dnp3AppApduEvent e)
        {
            Dnp3AppApdu apdu = e.Apdu;
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, apdu.ApplicationControl, apdu.InternalIndications, apdu.ApplicationObjects);
            RaiseApplicationConfirmReceived(this, new ProtocolDataEventArgs(apdu.ApplicationFragment, e.StartTime, e.EndTime, message, e.Context));

            // The saved APDU still has CON set. So for a non-final fragment, SendSuccess does
            // nothing, and the continuation is handled just below.
            SolicitedChannel_SendSuccess(sender, SolicitedConApduEvent);
            // Unlike SolicitedChannel_SendSuccess, the sequence here is read without being
            // incremented.
            if (!SolicitedConApduEvent.Apdu.ApplicationControl.Fin)
            {
                SolicitedConApduEvent.Apdu.ApplicationControl.Fir = false;
                SolicitedConApduEvent.Apdu.ApplicationControl.Con = AreEventGroups(SolicitedConApduEvent.Apdu.ApplicationObjects);
                SolicitedConApduEvent.Apdu.ApplicationControl.Sequence = (byte)SolicitedChannel.Sequence;

                SolicitedChannel.Send(SolicitedConApduEvent.DlFunction, SolicitedConApduEvent.Apdu, NumberRetries(SolicitedConApduEvent.Apdu), SolicitedConApduEvent.Context);
            }
        }

        /// <summary>
        /// Statistics changes from either channel are forwarded unchanged.
        /// </summary>
        private void SolicitedChannel_StatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            RaiseStatisticsAdjust(this, e);
        }

        #endregion

        #region Unsolicited Channel State Events

        /// <summary>
        /// A read deferred while the unsolicited channel was busy is handed to the solicited
        /// channel as soon as it is idle. This happens before the new unsolicited frame is built
        /// and queued.
        /// </summary>
        private void UnsolicitedChannel_SendQueue(object sender, Dnp3AppApduEvent e)
        {
            if (SolicitedChannel.IsIdle() && DefferredRead != null)
            {
                SolicitedChannel.OnRequest(DefferredRead.Apdu, DefferredRead.Transport, DefferredRead.StartTime, DefferredRead.EndTime, DefferredRead.Context);
                DefferredRead = null;
            }

            // Unsolicited and authentication responses are built as responses from the station's
            // own address. Anything else is built as a request to the current destination.
            switch (e.Apdu.ApplicationFunction)
            {
                case APFunction.Unsolicited:
                case APFunction.AuthenticationResponse:
                    e.Apdu.BuildApplicationResponse(ObjectBuilder, RtuName, DLOptions.SourceAddress, AppOptions.NetworkConnection, AuthenticationOptions.Version, DLOptions.SourceAddress, AppOptions.BuildUtcDateTime, AppOptions.FragmentSize);
                    break;
                default:
                    e.Apdu.BuildApplicationRequest(ObjectBuilder, RtuName, DLOptions.DestinationAddress, AppOptions.NetworkConnection, AuthenticationOptions.Version, DLOptions.SourceAddress, AppOptions.BuildUtcDateTime, AppOptions.FragmentSize);
                    break;
            }
            QueueFrame(e);
        }

        /// <summary>
        /// Unlike the solicited confirm, an unsolicited-channel confirm goes through the send
        /// queue, so it waits behind any frame already in flight.
        /// </summary>
        private void UnsolicitedChannel_SendConfirm(object sender, Dnp3AppApduEvent e)
        {
            e.Apdu.BuildApplicationRequest(ObjectBuilder, "", DLOptions.DestinationAddress, AppOptions.NetworkConnection, AuthenticationOptions.Version, DLOptions.SourceAddress, AppOptions.BuildUtcDateTime, AppOptions.FragmentSize);

            QueueFrame(e);
            CheckIdle();
        }

        /// <summary>
        /// Same logic as SolicitedChannel_SendSuccess, except that every continuation fragment of
        /// an unsolicited series asks for a confirm.
        /// </summary>
        private void UnsolicitedChannel_SendSuccess(object sender, Dnp3AppApduEvent e)
        {
            Dnp3AppApdu apdu = e.Apdu;
            if (apdu.ApplicationControl.Fin)
            {
                ApplicationDnp3 message = new ApplicationDnp3(e.Transport, apdu.ApplicationFunction, apdu.ApplicationControl, apdu.InternalIndications, apdu.ApplicationObjects);
                RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, message, e.Context));
                CheckSend();
            }
            else if (!apdu.ApplicationControl.Con)
            {
                // Continuation fragments keep CON true and take the next unsolicited sequence
                // number.
                apdu.ApplicationControl.Fir = false;
                apdu.ApplicationControl.Con = true;
                apdu.ApplicationControl.Sequence = (byte)UnsolicitedChannel.IncrementSequence();

                UnsolicitedChannel.Send(e.DlFunction, apdu, NumberRetries(apdu), e.Context);
            }
        }

        /// <summary>
        /// Reports a failed unsolicited send with the timeout flag set and then advances the queue.
        /// </summary>
        private void UnsolicitedChannel_SendFailure(object sender, Dnp3AppApduEvent e)
        {
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, message, e.Context, true));
            CheckSend();
        }

        /// <summary>
        /// Same reporting as the solicited timeout, but CheckIdle is not called afterwards.
        /// </summary>
        private void UnsolicitedChannel_ResponseTimeout(object sender, Dnp3AppTimeoutEvent e)
        {
            RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, MessageDirection.SlaveMaster, null, AppParameters.MessageTag));
            RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, new VelroNex(), new VelroNex(), new ApplicationDnp3(null), e.Context, true));
        }

        /// <summary>
        /// A completed unsolicited response is delivered as ReceiveComplete, after which the
        /// solicited channel may run its idle handling.
        /// </summary>
        private void UnsolicitedChannel_FinalResponse(object sender, Dnp3AppApduEvent e)
        {
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, e.Apdu.ApplicationFunction, e.Apdu.ApplicationControl, e.Apdu.InternalIndications, e.Apdu.ApplicationObjects);
            RaiseReceiveComplete(this, new ProtocolDataEventArgs(e.Apdu.ApplicationFragment, e.StartTime, e.EndTime, message, e.Context));
            CheckIdle();
        }

        /// <summary>
        /// Counterpart of SolicitedChannel_ConfirmResponse for the unsolicited channel. It depends
        /// on UnsolicitedConApduEvent having been stored when a confirm-requesting unsolicited
        /// frame was sent.
        /// </summary>
        private void UnsolicitedChannel_ConfirmResponse(object sender, Dnp3AppApduEvent e)
        {
            Dnp3AppApdu apdu = e.Apdu;
            ApplicationDnp3 message = new ApplicationDnp3(e.Transport, apdu.ApplicationFunction, e.Apdu.ApplicationControl, apdu.InternalIndications, apdu.ApplicationObjects);
            RaiseApplicationConfirmReceived(this, new ProtocolDataEventArgs(apdu.ApplicationFragment, e.StartTime, e.EndTime, message, e.Context));

            // Since the saved APDU has CON set, SendSuccess only completes a final fragment. A
            // non-final one is continued below with CON forced true and the current unsolicited
            // sequence.
            UnsolicitedChannel_SendSuccess(sender, UnsolicitedConApduEvent);
            if (!UnsolicitedConApduEvent.Apdu.ApplicationControl.Fin)
            {
                UnsolicitedConApduEvent.Apdu.ApplicationControl.Fir = false;
                UnsolicitedConApduEvent.Apdu.ApplicationControl.Con = true;
                UnsolicitedConApduEvent.Apdu.ApplicationControl.Sequence = (byte)UnsolicitedChannel.Sequence;

                UnsolicitedChannel.Send(UnsolicitedConApduEvent.DlFunction, UnsolicitedConApduEvent.Apdu, NumberRetries(UnsolicitedConApduEvent.Apdu), UnsolicitedConApduEvent.Context);
            }
        }

        private void UnsolicitedChannel_StatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            RaiseStatisticsAdjust(this, e);
        }

        #endregion

        #region Timer

        /// <summary>
        /// Each tick runs the idle check and then starts the timer again, so the check repeats
        /// every ResponseTimeout until CancelTimer.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            CheckIdle();

            StartTimer();
        }

        #endregion

        #region Receive

        /// <summary>
        /// Unsolicited confirms are passed to the unsolicited channel only on a secondary station
        /// and are ignored on a primary. Solicited confirms always go to the solicited channel.
        /// </summary>
        private void OnConfirm(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context)
        {
            if (apdu.ApplicationControl.Uns)
            {
                if (DLOptions.StationType == StationType.Secondary)
                    UnsolicitedChannel.OnConfirm(apdu, transport, startTime, endTime, context);
            }
            else
                SolicitedChannel.OnConfirm(apdu, transport, startTime, endTime, context);
        }

        /// <summary>
        /// Responses are routed only by the UNS bit; the function code does not matter here.
        /// </summary>
        private void OnResponse(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context)
        {
            if (!apdu.ApplicationControl.Uns)
                SolicitedChannel.OnResponse(apdu, transport, startTime, endTime, context);
            else
                UnsolicitedChannel.OnUnsolResponse(apdu, transport, startTime, endTime, context);
        }

        /// <summary>
        /// Only single-fragment requests, with FIR and FIN both set, are passed on; any other
        /// request is dropped. A solicited Read that arrives while the unsolicited channel is busy
        /// is held in DefferredRead instead of being handled.
        /// </summary>
        private void OnRequest(Dnp3AppApdu apdu, TransportDnp3 transport, VelroNex startTime, VelroNex endTime, Object context)
        {
            if (!apdu.ApplicationControl.Uns)
            {
                if (apdu.ApplicationControl.Fir && apdu.ApplicationControl.Fin)
                {
                    // Only one read can wait at a time; a second one replaces the first.
                    if (!UnsolicitedChannel.IsIdle() && apdu.ApplicationFunction == APFunction.Read)
                        DefferredRead = new Dnp3DeferredRead(apdu, transport, startTime, endTime, context);
                    else
                        SolicitedChannel.OnRequest(apdu, transport, startTime, endTime, context);
                }
            }
            else
            {
                // Single-fragment requests with UNS set go to the unsolicited channel.
                if (apdu.ApplicationControl.Fir && apdu.ApplicationControl.Fin)
                    UnsolicitedChannel.OnRequest(apdu, transport, startTime, endTime, context);
            }
        }

        #endregion

        #region Auto Queue, Timer & Send

        /// <summary>
        /// Retry count for a send. Write, Direct, DirectNA, Response and AuthenticationResponse are
        /// never retried and get 0; every other function gets AppOptions.NumberRetries.
        /// </summary>
        private int NumberRetries(Dnp3AppApdu apdu)
        {
            switch (apdu.ApplicationFunction)
            {
                case APFunction.Write:
                case APFunction.Direct:
                case APFunction.DirectNA:
                case APFunction.Response:
                case APFunction.AuthenticationResponse:
                    return 0;
                default:
                    return AppOptions.NumberRetries;
            }
        }

        /// <summary>
        /// The enqueue is locked; CheckSend runs after the lock is released and takes it itself.
        /// </summary>
        private void QueueFrame(Dnp3AppApduEvent e)
        {
            lock (SendQueue)
                SendQueue.Enqueue(e);

            CheckSend();
        }

        /// <summary>
        /// Dequeues and sends at most one frame, and only when none is in flight. It returns false
        /// when a frame is already in flight or when TransportSend fails. It returns true when the
        /// queue was empty, when the dequeued event had no built fragment, or when the transport
        /// accepted the frame.
        /// </summary>
        private bool CheckSend()
        {
            if (!Sending)
            {
                Dnp3AppApduEvent apduEvent = null;
                lock (SendQueue)
                {
                    // Sending is checked again inside the lock, so two threads that both saw false
                    // cannot both dequeue.
                    if (Sending)
                        return false;
                    if (SendQueue.Count != 0)
                    {
                        // Sending is set while the lock is still held, which reserves the
                        // transport for this frame.
                        apduEvent = SendQueue.Dequeue();
                        Sending = true;
                    }
                }

                if (apduEvent != null)
                {
                    // An event whose fragment was never built is logged to the console and
                    // dropped, and Sending is cleared. The rest of the queue waits for the next
                    // CheckSend call.
                    if (apduEvent.Apdu.ApplicationFragment == null)
                    {
                        Console.WriteLine("ApplicationFragment not built {0}", apduEvent.Apdu.ApplicationFunction);
                        Sending = false;
                    }

                    if (apduEvent.Apdu.ApplicationFragment != null)
                    {
                        // The owning channel, chosen by the UNS bit, is told which frame is going
                        // out before the transport sees it.
                        if (apduEvent.Apdu.ApplicationControl.Uns)
                            UnsolicitedChannel.SendState(apduEvent.DlFunction, apduEvent.Apdu, apduEvent.NumRetries, apduEvent.Context);
                        else
                            SolicitedChannel.SendState(apduEvent.DlFunction, apduEvent.Apdu, apduEvent.NumRetries, apduEvent.Context);

                        // The frame is now handed to the transport.
                        return TransportSend(apduEvent);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Idle handling is run only for the solicited channel, and only when it reports itself
        /// idle.
        /// </summary>
        private void CheckIdle()
        {
            if (SolicitedChannel.IsIdle())
                SolicitedChannel.OnIdle();
        }

        /// <summary>
        /// Sends one fragment under LockObject. A nonzero address means a broadcast; zero means a
        /// normal send. The AsynchState carries the fragment, its length and the whole event, which
        /// Transport_SendCompleteHandler later recovers. It returns true only when the transport
        /// accepts the frame.
        /// </summary>
        private bool TransportSend(Dnp3AppApduEvent apduEvent)
        {
            // Holding LockObject keeps ConnectProtocol and DisconnectProtocol from swapping
            // Transport during the send.
            lock (LockObject)
            {
                if (Transport != null)
                {
                    Sending = true;
                    // Broadcast frames take this branch. If the transport rejects one, no channel
                    // is told; control simply falls through and Sending is cleared.
                    if (apduEvent.Address != 0)
                    {
                        if (Transport.Broadcast(apduEvent.Address, apduEvent.DlFunction, apduEvent.Apdu.ApplicationFragment, new AsynchState(apduEvent.Apdu.ApplicationFragment, apduEvent.Apdu.ApplicationFragment.Count, apduEvent)))
                            return true;
                    }
                    else
                    {
                        if (Transport.Send(apduEvent.DlFunction, apduEvent.Apdu.ApplicationFragment, new AsynchState(apduEvent.Apdu.ApplicationFragment, apduEvent.Apdu.ApplicationFragment.Count, apduEvent)))
                            return true;

                        // When a normal send is rejected, the owning channel gets OnSendFailure
                        // with the event's own times and context.
                        if (apduEvent.Apdu.ApplicationControl.Uns)
                            UnsolicitedChannel.OnSendFailure(apduEvent.Apdu, apduEvent.Transport, apduEvent.StartTime, apduEvent.EndTime, apduEvent.Context);
                        else
                            SolicitedChannel.OnSendFailure(apduEvent.Apdu, apduEvent.Transport, apduEvent.StartTime, apduEvent.EndTime, apduEvent.Context);
                    }
                }
                // Reached when there is no transport or the send was rejected, so the send slot is
                // freed again.
                Sending = false;
            }
            return false;
        }

        #endregion

        #region Timer

        /// <summary>
        /// The timer state is null; Timer_Elapsed does not use it.
        /// </summary>
        public void StartTimer()
        {
            Timer.Start(AppOptions.ResponseTimeout, null);
        }

        public void CancelTimer()
        {
            Timer.Stop();
        }

        #endregion

        #region Utility

        /// <summary>
        /// Adds the adjustment, truncates to a byte, and keeps the low four bits. For example,
        /// sequence 14 with adjust 3 gives 17, then 1. In the default unchecked context, sequence 0
        /// with adjust -1 gives -1, which becomes 255 as a byte and then 15.
        /// </summary>
        public static byte AdjustSequence(int sequence, int sequenceAdjust)
        {
            return (byte)(((byte)(sequence + sequenceAdjust)) % 16);   //must be in range 0..f
        }

        /// <summary>
        /// True only for a Read that contains a Class group object of variation 1 with the All
        /// qualifier. Every other function, and an empty object list, gives false.
        /// </summary>
        private static bool IntegrityPoll(Dnp3AppApdu apdu)
        {
            if (apdu.ApplicationFunction == APFunction.Read)
                foreach (DnpAPObject apObject in apdu.ApplicationObjects)
                    if (apObject.GroupType == APObjectType.Class && apObject.Variation == 1 && (byte)apObject.Qualifier == (byte)APQualifier.All)
                        return true;
            return false;
        }

        /// <summary>
        /// True as soon as one object's group type has the Event group-class attribute, looked up
        /// by the enum member name. An empty collection gives false.
        /// </summary>
        private static bool AreEventGroups(DnpApplicationGroupCollection applicationObjects)
        {
            foreach (DnpAPObject apObject in applicationObjects)
                if (BaseData.Attributes.GroupClassAttribute(typeof(BaseData.Dnp.APObjectType), apObject.GroupType.ToString()) == GroupClass.Event)
                    return true;
            return false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Each Raise method ignores its sender argument and raises the event with this object as
        /// the sender. Nothing is raised when no handler is attached.
        /// </summary>
        private void RaiseReceiveComplete(object sender, ProtocolDataEventArgs e)
        {
            if (ReceiveCompleteHandler != null)
                ReceiveCompleteHandler(this, e);
        }

        private void RaiseSendComplete(object sender, ProtocolDataEventArgs e)
        {
            if (SendCompleteHandler != null)
                SendCompleteHandler(this, e);
        }

        private void RaiseNotification(object sender, NotifyEventArgs e)
        {
            if (NotificationHandler != null)
                NotificationHandler(this, e);
        }

        private void RaiseClosed(object sender, EventArgs e)
        {
            if (ClosedHandler != null)
                ClosedHandler(this, e);
        }

        private void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            if (StatisticsAdjust != null)
                StatisticsAdjust(this, e);
        }

        private void RaiseApplicationPartialResponse(object sender, ProtocolDataEventArgs e)
        {
            if (ApplicationFragmentPartialResponse != null)
                ApplicationFragmentPartialResponse(this, e);
        }

        private void RaiseApplicationConfirmReceived(object sender, ProtocolDataEventArgs e)
        {
            if (ApplicationConfirmReceivedHandler != null)
                ApplicationConfirmReceivedHandler(this, e);
        }

        private void RaiseDatalinkConfirmReceived(object sender, ProtocolDataEventArgs e)
        {
            if (DatalinkConfirmReceivedHandler != null)
                DatalinkConfirmReceivedHandler(this, e);
        }

        private void RaiseDatalinkRequestReceived(object sender, ProtocolDataEventArgs e)
        {
            if (DatalinkRequestReceivedHandler != null)
                DatalinkRequestReceivedHandler(this, e);
        }

        private void RaiseDatalinkConfirmSent(object sender, ProtocolDataEventArgs e)
        {
            if (DatalinkConfirmSentHandler != null)
                DatalinkConfirmSentHandler(this, e);
        }

        private void RaiseTransportSegmentReceived(object sender, ProtocolDataEventArgs e)
        {
            if (TransportSegmentReceivedHandler != null)
                TransportSegmentReceivedHandler(this, e);
        }

        #endregion
    }
}
