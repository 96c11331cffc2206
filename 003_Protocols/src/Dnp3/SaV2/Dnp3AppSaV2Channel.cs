/*
 * Runs one DNP3 application-layer link with secure authentication version 2. Every incoming event
 * (send, send outcome, request, response, unsolicited response, timeout, idle) goes to a swappable
 * state object, which calls back into the Do* methods to act. Before an APDU is handed to the
 * state, Send runs it through AddAggressiveGroups, which may add aggressive-mode, challenge and
 * MAC authentication objects and advances the challenge and key-change counters held in
 * AuthenticationState. The Do* builders assemble authentication APDUs (key status, key change,
 * challenge, reply, error) and hand them to QueueSend, which only raises the SendQueue event for a
 * subscriber to transmit. One reply timer, started by some builders and stopped on failure, reset
 * or close, feeds its expiry back into the current state.
 */
#define TRACE
#undef DEBUG

using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

#region BaseData
using BaseData;
#endregion

#region LegacyProtocols
using Protocols;
using Protocols.Communication;
using Protocols.Iec;
using Dnp = BaseData.Dnp;
using Iec101 = BaseData.Iec101;

#endregion

namespace Protocols.Dnp3.SaV2
{
    public class Dnp3AppSaV2Channel
    {
        #region Data Members
        /// <summary>
        /// Backing field for State. IsIdle compares it by reference with the Idle singleton, so
        /// state objects are expected to be shared Instance values.
        /// </summary>
        private Dnp3AppSaV2ChannelStateBase state;

        /// <summary>
        /// Raised on every assignment to State, even when the same state instance is assigned
        /// again.
        /// </summary>
        public event EventHandler<EventArgs> StateChanged;

        /// <summary>
        /// Raised by QueueSend with a new event that wraps the APDU, data link function, retry
        /// count and context. With no subscriber, queuing does nothing.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> SendQueue;

        /// <summary>
        /// Raised through DoSendSuccess, which the state objects call.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> SendSuccess;

        /// <summary>
        /// Raised through DoSendFailure, only after the reply timer has been stopped.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> SendFailure;

        /// <summary>
        /// Raised through DoTimeout with the context passed in.
        /// </summary>
        public event EventHandler<Dnp3AppTimeoutEvent> ResponseTimeout;

        /// <summary>
        /// Raised through DoResponse.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> Response;

        /// <summary>
        /// Raised through DoFinalResponse, including when a deferred Response or Unsolicited APDU
        /// is replayed by DoProcessDeferredCritical.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> FinalResponse;

        public event EventHandler<Dnp3AppApduEvent> ConfirmResponse;

        /// <summary>
        /// Raised through DoRequest, including when a deferred APDU of any other function is
        /// replayed.
        /// </summary>
        public event EventHandler<Dnp3AppApduEvent> Request;
        #endregion

        #region Properties
        /// <summary>
        /// Secondary versus any other value picks the function codes, the user numbers and whether
        /// key states are reset when the key exchange counter trips.
        /// </summary>
        public StationType StationType { get; set; }

        /// <summary>
        /// Current protocol state. All On* entry points forward to it, and it replaces itself by
        /// assigning this property.
        /// </summary>
        public Dnp3AppSaV2ChannelStateBase State
        {
            get
            {
                return state;
            }
            set
            {
                // Assign first, so StateChanged subscribers already see the new state.
                state = value;

                // With no subscriber the event field is null, and invoking it would throw.
                if (StateChanged != null)
                {
                    StateChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Passed to State.OnTimeout when the reply timer fires, because the timer carries no RTU
        /// of its own.
        /// </summary>
        private ushort RtuId { get; set; }
        /// <summary>
        /// Chooses whether Reset puts the channel in the Idle state or the Init state.
        /// </summary>
        private bool InitialStateIdle { get; set; }
        /// <summary>
        /// Holds a critical APDU, with its transport, times and context, while an authentication
        /// challenge is outstanding. DoProcessDeferredCritical replays it, and
        /// DoDiscardCriticalAsdu drops it.
        /// </summary>
        private Dnp3AppApduEvent DeferredRequest { get; set; }
        /// <summary>
        /// Set only by Send, after the authentication groups are added. Retry resends it, and
        /// DoSendReply reads its user on a Primary.
        /// </summary>
        private Dnp3AppApduEvent SendEvent { get; set; }
        /// <summary>
        /// One timer for the whole channel. Starting it again reuses the same element, so there is
        /// only ever one pending reply timeout.
        /// </summary>
        private ProtocolTimerElement ReplyTimer { get; set; }

        public Dnp3ApplicationOptions AppOptions { get; set; }
        
        public Dnp3ApplicationParameters AppParameters { get; set; }
        
        public Dnp3SecureAuthenticationState AuthenticationState { get; set; }
        
        public DnpSecureAuthenticationOptions AuthenticationOptions { get; set; }
        
        public Dnp3KeyStates AuthenticationKeyState { get; set; }
        
        public Dnp3SaStatistics Statistics { get; set; }

        /// <summary>
        /// Increment() returning true is the trigger that makes a Secondary reset all key states to
        /// NotInit. The same check is repeated after every step that consumes a challenge.
        /// </summary>
        private Dnp3AppSaKeyExchange AuthenticationKeyExchange { get; set; }
      
        /// <summary>
        /// Zeroed by Reset, taken from received key status by DoProcessKeyStatus, sent in
        /// DoSendKeyChange and incremented by DoSendKeyStatusResponse before each status reply.
        /// </summary>
        public uint KeyChangeSequence { get; set; }
        
        /// <summary>
        /// Not set by the constructor, so it stays 0 and Retry returns false until a caller assigns
        /// it.
        /// </summary>
        public int NumberRetries { get; set; }
        #endregion

        #region Constructors
        public Dnp3AppSaV2Channel(
            StationType stationType,
            ushort rtuId,
            Dnp3ApplicationOptions    appOptions,
            Dnp3ApplicationParameters appParameters,
            bool initialStateIdle,
            Dnp3SaStatistics          statistics,
            Dnp3AppSaKeyExchange      authenticationKeyExchange,
            Dnp3KeyStates             authenticationKeyState,
            DnpSecureAuthenticationOptions authenticationOptions,
            Dnp3SecureAuthenticationState authenticationState)        
        {
            // Every field is assigned before Reset runs, because Reset dereferences
            // AuthenticationKeyExchange and the reply timer.
            InitialStateIdle             = initialStateIdle;
            StationType                  = stationType;
            RtuId                        = rtuId;
            Statistics                   = statistics;
            AuthenticationKeyExchange    = authenticationKeyExchange;
            AuthenticationState          = authenticationState;
            AuthenticationKeyState       = authenticationKeyState;
            AuthenticationOptions        = authenticationOptions;
            AppOptions                   = appOptions;
            AppParameters                = appParameters;

            // The timer must exist before Reset, which calls CancelReplyTimer.
            ReplyTimer = new ProtocolTimerElement();
            // Expiry is routed into the current state through ReplyTimer_Elapsed rather than
            // raised directly.
            ReplyTimer.Elapsed += new EventHandler(ReplyTimer_Elapsed);

            // Puts the channel into its starting state and clears timers and the key change
            // sequence, exactly as a later Reset would.
            Reset();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the channel to Init or Idle, depending on InitialStateIdle, then stops both
        /// timers and clears KeyChangeSequence. Challenge sequences in AuthenticationState are left
        /// as they are.
        /// </summary>
        public void Reset()
        {
            if (InitialStateIdle)
            {
                // Assigning through State raises StateChanged even during construction, before any
                // handler can be attached.
                State = Dnp3AppSaV2ChannelStateIdle.Instance;
            }
            else
            {
                State = Dnp3AppSaV2ChannelStateInit.Instance;
            }
            // The session key timer belongs to the key exchange object. Cancelling it stops a
            // session key expiry from arriving after the reset.
            AuthenticationKeyExchange.CancelSessionKeyTimer();
            CancelReplyTimer();
            KeyChangeSequence = 0;
        }

        /// <summary>
        /// Stops both timers but leaves the state and the sequence numbers as they are, unlike
        /// Reset.
        /// </summary>
        public void Close()
        {
            AuthenticationKeyExchange.CancelSessionKeyTimer();
            CancelReplyTimer();
        }

        /// <summary>
        /// Reference equality with the Idle singleton. Any other state, including Init, counts as
        /// busy.
        /// </summary>
        public bool IsIdle()
        {
            return state == Dnp3AppSaV2ChannelStateIdle.Instance;
        }

        /// <summary>
        /// Adds the authentication groups to the APDU in place, records it in SendEvent and lets
        /// the current state decide whether to queue it, defer it or challenge first.
        /// </summary>
        public void Send(
            Iec101.DLFunction dlFunction,
            ushort rtuId,
            Dnp3AppApdu apdu,
            int numRetries,
            object context)
        {
            // AddAggressiveGroups always returns the APDU's own function code, so this assignment
            // keeps the function. The effect that matters is the objects inserted into
            // ApplicationObjects.
            apdu.ApplicationFunction = AddAggressiveGroups(rtuId, apdu);
            // SendEvent is built after the groups are added, so Retry resends the same augmented
            // objects without running AddAggressiveGroups again.
            SendEvent = new Dnp3AppApduEvent(apdu, dlFunction, numRetries, context);
            State.Send(this, apdu, dlFunction, numRetries, context);
        }

        /// <summary>
        /// Only adds the authentication groups to the given APDU. State, SendEvent and the send
        /// queue are not touched here.
        /// </summary>
        public void SendConfirm(
            ushort rtuId,
            Dnp3AppApdu apdu)
        {
            apdu.ApplicationFunction = AddAggressiveGroups(rtuId, apdu);
        }

        /// <summary>
        /// Called when a lower layer reports that an APDU was sent. For a Confirm, it first removes
        /// the authentication groups that SendConfirm or Send added.
        /// </summary>
        public void OnSendSuccess(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            Dnp3AppSaV2StateEvent stateEvent,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            if (apdu.ApplicationFunction == Dnp.APFunction.Confirm)
            {
                // Removes every authentication object of variation Aggressive or Mac from the
                // caller's APDU in place, before the state sees it. Other authentication
                // variations stay.
                apdu.ApplicationObjects.RemoveAll(delegate(DnpAPObject ap)
                {
                    return ap.GroupType == Dnp.APObjectType.Authentication && 
                         (ap.Variation == (byte)Dnp.APObj120Var.Aggressive ||
                          ap.Variation == (byte)Dnp.APObj120Var.Mac);
                });
            }
            // The state receives the APDU after the groups are removed.
            State.OnSendSuccess(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        /// <summary>
        /// Forwards the failure unchanged. The state decides whether to Retry or to call
        /// DoSendFailure.
        /// </summary>
        public void OnSendFailure(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            Dnp3AppSaV2StateEvent stateEvent,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            State.OnSendFailure(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        /// <summary>
        /// Forwards an incoming request unchanged. The state decides whether to challenge it, defer
        /// it or pass it on through DoRequest.
        /// </summary>
        public void OnRequest(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            Dnp3AppSaV2StateEvent stateEvent,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            State.OnRequest(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        /// <summary>
        /// Forwards a solicited response unchanged to the current state.
        /// </summary>
        public void OnResponse(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            Dnp3AppSaV2StateEvent stateEvent,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            State.OnResponse(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        /// <summary>
        /// Passes both this channel and the solicited channel, so the state can act on the
        /// unsolicited one while consulting the other.
        /// </summary>
        public void OnUnsolResponse(
            Dnp3AppSaV2Channel solicitedChannel,
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            Dnp3AppSaV2StateEvent stateEvent,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            State.OnUnsolResponse(this, solicitedChannel, apdu, transport, stateEvent, startTime, endTime, context);
        }

        /// <summary>
        /// External timeout entry point. The internal reply timer takes the same path through
        /// ReplyTimer_Elapsed.
        /// </summary>
        public void OnTimeout(
            ushort rtuId,
            object context)
        {
            State.OnTimeout(this, rtuId, context);
        }

        /// <summary>
        /// Ignored unless the channel is Idle. Note that the state call takes rtuId first and the
        /// channel second, unlike the other forwarders.
        /// </summary>
        public void OnIdle(
            ushort rtuId)
        {
            if (IsIdle())
            {
                State.OnIdle(rtuId, this);
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Only raises SendQueue. It does not update SendEvent or the timer, so authentication
        /// messages queued here are never what Retry resends.
        /// </summary>
        public void QueueSend(
            Dnp3AppApdu apdu,
            Iec101.DLFunction dlFunction,
            int numRetries,
            object context)
        {
            RaiseSendQueue(
                apdu,
                dlFunction,
                numRetries,
                context);
        }

        /// <summary>
        /// Resends SendEvent while the retry budget lasts and switches to the given state. For
        /// example, NumberRetries 2 allows two calls returning true, and the third returns false.
        /// </summary>
        public bool Retry(
            Dnp3AppSaV2ChannelStateBase state)
        {
            // At zero or below, nothing is sent and the state is left unchanged.
            if (NumberRetries > 0)
            {
                NumberRetries -= 1;
                // The state changes before the resend is queued, so a synchronous SendQueue
                // subscriber already sees the new state.
                State = state;
                // SendEvent.NumRetries is passed on as stored. The countdown uses NumberRetries,
                // not this value.
                QueueSend(
                        SendEvent.Apdu, 
                        SendEvent.DlFunction, 
                        SendEvent.NumRetries, 
                        SendEvent.Context);
                return true;
            }
            return false;
        }

        public void DoSendSuccess(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            RaiseSendSuccess(apdu, transport, startTime, endTime, context);
        }
        
        /// <summary>
        /// Stops the reply timer before reporting, so a timeout cannot follow a failure that has
        /// already been reported.
        /// </summary>
        public void DoSendFailure(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            CancelReplyTimer();
            RaiseSendFailure(apdu, transport, startTime, endTime, context);
        }

        public void DoResponse(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            RaiseResponse(apdu, transport, startTime, endTime, context);
        }

        public void DoFinalResponse(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            RaiseFinalResponse(apdu, transport, startTime, endTime, context);
        }

        public void DoRequest(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            RaiseRequest(apdu, transport, startTime, endTime, context);
        }

        /// <summary>
        /// Forwards the counter increment to the shared statistics object.
        /// </summary>
        public void DoStatisticsIncrement(Dnp3SecurityStatistics statisticId)
        {
            Statistics.Increment(statisticId);
        }

        public void DoStatisticsReset(Dnp3SecurityStatistics statisticId)
        {
            Statistics.Reset(statisticId);
        }

        /// <summary>
        /// Takes the sequence number from every point of every object, whatever its group. The last
        /// one wins: points with 5 then 7 leave 7. An APDU with no points leaves KeyChangeSequence
        /// unchanged.
        /// </summary>
        public void DoProcessKeyStatus(Dnp3AppApdu apduRsp)
        {
            foreach (DnpAPObject apObject in apduRsp.ApplicationObjects)
            {
                foreach (AsePointData pointData in apObject.PointDataVector)
                {
                    KeyChangeSequence = pointData.PointAuthentication.SequenceNumber;
                }
            }
        }

        /// <summary>
        /// Accepts a session key change: restarts the exchange counter, marks the user's key OK for
        /// this RTU and starts the session key timer.
        /// </summary>
        public void DoProcessKeyChange(ushort rtuId, uint user)
        {
            AuthenticationKeyExchange.Reset();
            AuthenticationKeyState.SetKeyState(rtuId, user, Dnp.UpdateKeyStatus.OK);
            AuthenticationKeyExchange.StartSessionKeyTimer();
        }

        /// <summary>
        /// Rejects a session key change: restarts the exchange counter, marks the key AuthFail and
        /// stops the session key timer, so no session key expiry follows.
        /// </summary>
        public void DoProcessInvalidKeyChange(ushort rtuId, uint user)
        {
            AuthenticationKeyExchange.Reset();
            AuthenticationKeyState.SetKeyState(rtuId, user, Dnp.UpdateKeyStatus.AuthFail);
            AuthenticationKeyExchange.CancelSessionKeyTimer();
        }

        /// <summary>
        /// Parks a critical APDU while it is being challenged and records its raw fragment for the
        /// authentication state.
        /// </summary>
        public void DoProcessDeferCritical(
            Dnp3AppApdu   apdu,
            TransportDnp3 transport,
            VelroNex   startTime,
            VelroNex   endTime, 
            object        context)
        {
            // Overwrites any earlier deferred APDU. Only one critical message can wait at a time.
            DeferredRequest = new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context);

            // Stores a clone rather than the fragment itself, keyed by the APDU's UNS bit, so
            // unsolicited and solicited challenges are kept apart.
            AuthenticationState.ChallengedFragment(
                apdu.ApplicationControl.Uns, (ProtocolDataCollection)apdu.ApplicationFragment.Clone());
            // When Increment reports that the counter has tripped, a Secondary resets every key
            // state to NotInit and sizes the keys from the configured key wrap algorithm. A
            // Primary keeps its key states.
            if (AuthenticationKeyExchange.Increment())
            {
                if (StationType == StationType.Secondary)
                {
                    AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit, 
                        Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                }
            }
        }

        /// <summary>
        /// Drops the parked critical APDU without raising any event.
        /// </summary>
        public void DoDiscardCriticalAsdu()
        {
            DeferredRequest = null;
        }

        /// <summary>
        /// Delivers the parked critical APDU once authentication succeeds. Responses and
        /// unsolicited responses go to FinalResponse, and any other function goes to Request.
        /// </summary>
        public void DoProcessDeferredCritical()
        {
            // Nothing is parked, so nothing is delivered.
            if (DeferredRequest != null)
            {
                // DeferredRequest is not cleared here. It stays until DoDiscardCriticalAsdu or a
                // new deferral replaces it.
                switch (DeferredRequest.Apdu.ApplicationFunction)
                {
                    case Dnp.APFunction.Response:
                    case Dnp.APFunction.Unsolicited:
                        DoFinalResponse(DeferredRequest.Apdu, DeferredRequest.Transport, DeferredRequest.StartTime, DeferredRequest.EndTime, DeferredRequest.Context);
                        break;
                    default:
                        DoRequest(DeferredRequest.Apdu, DeferredRequest.Transport, DeferredRequest.StartTime, DeferredRequest.EndTime, DeferredRequest.Context);
                        break;
                }
            }
        }

        /// <summary>
        /// Advances SendChallengeSequence to the highest sequence found in aggressive-mode
        /// authentication objects, accepting a wrap to 0.
        /// </summary>
        public void DoProcessAggressive(Dnp3AppApdu challengeApdu)
        {
            foreach (DnpAPObject apObject in challengeApdu.ApplicationObjects)
            {
                if (apObject.GroupType == Dnp.APObjectType.Authentication)
                {
                    if (apObject.Variation == (byte)Dnp.APObj120Var.Aggressive)
                    {
                        foreach (AsePointData pointData in apObject.PointDataVector)
                        {
                            // Only moves forward. With the current value 10, an incoming 12 gives
                            // 12, while an incoming 8 leaves 10.
                            if (pointData.PointAuthentication.SequenceNumber > AuthenticationState.SendChallengeSequence)
                            {
                                AuthenticationState.SendChallengeSequence = pointData.PointAuthentication.SequenceNumber;
                            }
                            // Wrap-around case: with the current value uint.MaxValue (4294967295),
                            // an incoming 0 is taken as the next value and resets the sequence to
                            // 0.
                            if (pointData.PointAuthentication.SequenceNumber == 0 &&
                                AuthenticationState.SendChallengeSequence == uint.MaxValue)
                            {
                                AuthenticationState.SendChallengeSequence = pointData.PointAuthentication.SequenceNumber;
                            }
                        }
                    }
                }
            }
            // A received aggressive request consumes a challenge, so it advances the key exchange
            // counter like the other challenge paths.
            if (AuthenticationKeyExchange.Increment())
            {
                if (StationType == StationType.Secondary)
                {
                    AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit, 
                        Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                }
            }    
        }

        /// <summary>
        /// Records a received challenge: the raw fragment, keyed by UNS, then the sequence and MAC
        /// algorithm from each challenge object.
        /// </summary>
        public void DoProcessChallenge(Dnp3AppApdu challengeApdu)
        {
            // Store the received challenge data
            AuthenticationState.ReceiveChallengeMessage(
                challengeApdu.ApplicationControl.Uns, 
                (ProtocolDataCollection)challengeApdu.ApplicationFragment.Clone());

            // The received challenge sequence will be used by Primary for its response
            foreach (DnpAPObject apObject in challengeApdu.ApplicationObjects)
            {
                // Only variation Challenge counts. MAC or aggressive objects in the same APDU are
                // skipped.
                if (apObject.GroupType == Dnp.APObjectType.Authentication &&
                    apObject.Variation == (byte)Dnp.APObj120Var.Challenge)
                {
                    foreach (AsePointData pointData in apObject.PointDataVector)
                    {
                        // Written once for each point, so with several challenge points the last
                        // one sets both the sequence and the MAC algorithm for this UNS value.
                        AuthenticationState.ReceiveChallengeSequence = pointData.PointAuthentication.SequenceNumber;
                        AuthenticationState.ChallengeMacAlgorithm(
                            challengeApdu.ApplicationControl.Uns, 
                            pointData.PointAuthentication.HmacAlgorithm);
                    }
                }
            }

            // Receiving a challenge advances the key exchange counter and, on a Secondary, may
            // force all keys back to NotInit.
            if (AuthenticationKeyExchange.Increment())
            {
                if (StationType == StationType.Secondary)
                {
                    AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit, 
                        Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                }
            }
        }

        /// <summary>
        /// Marks keys AuthFail once too many authentication errors have occurred. This has effect
        /// only on a Secondary, and a Primary's key states are untouched.
        /// </summary>
        public void DoMaxErrorsExceeded(ushort rtuId, uint user)
        {
            if (StationType == StationType.Secondary)
            {
                // User 0 marks every key belonging to this RTU as failed, not just one user's key.
                if (user == 0)
                {
                    List<Dnp3KeyState> keyStates = AuthenticationKeyState.FindAll(delegate(Dnp3KeyState ks) { return ks.UpdateKey.RtuId == rtuId; });
                    foreach (Dnp3KeyState keyState in keyStates)
                    {
                        keyState.KeyStatus = Dnp.UpdateKeyStatus.AuthFail;
                    }
                }
                // Marks the named user's key, if one exists. With user 0 this may also hit an
                // entry stored under user 0. A missing entry is ignored.
                Dnp3KeyState state = AuthenticationKeyState.GetKeyState(rtuId, user);
                if (state != null)
                {
                    state.KeyStatus = Dnp.UpdateKeyStatus.AuthFail;
                }
            }
        }

        /// <summary>
        /// Raises ResponseTimeout with the context supplied by the state.
        /// </summary>
        public void DoTimeout(object context)
        {
            RaiseResponseTimout(context);
        }

        /// <summary>
        /// Builds a single-fragment key status request for the configured user and queues it with
        /// no retries, starting the reply timer first.
        /// </summary>
        public void DoSendKeyStatusRequest()
        {
            DnpAuthentication authentication = new DnpAuthentication();
            // The configured user is cast to 16 bits, so values above 65535 are truncated.
            authentication.UserNumber = (ushort)AuthenticationOptions.User;

            DnpApplicationGroupCollection AppObjects = new DnpApplicationGroupCollection();
            // One session request object holding a single point. Its data is carried by the
            // DnpAuthentication attached to the point.
            AppObjects.Add(new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.SessionRequest, 
                Dnp.APQualifier.SF08, 1, 0));
            AppObjects[0].PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));

            Dnp3AppApdu RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, AppObjects);
            // FIR and FIN are both set, so the request travels as a single fragment. UNS and CON
            // are cleared because the request is solicited and needs no confirm.
            RequestApdu.ApplicationControl.Fir = true;
            RequestApdu.ApplicationControl.Fin = true;
            RequestApdu.ApplicationControl.Uns = false;
            RequestApdu.ApplicationControl.Con = false;
            // From here a missing reply reaches State.OnTimeout through ReplyTimer_Elapsed after
            // AppOptions.ResponseTimeout.
            StartReplyTimer();
            QueueSend(
                RequestApdu, 
                Iec101.DLFunction.ReqUserData,
                0,
                new AsynchState());
        }

        /// <summary>
        /// Sends a session key change for the given user, carrying the KeyChangeSequence last
        /// learned from key status. The reply timer guards the answer.
        /// </summary>
        public void DoSendKeyChange(uint user)
        {
            DnpAuthentication authentication = new DnpAuthentication();
            authentication.UserNumber = (ushort)user;
            // Uses KeyChangeSequence without incrementing it, unlike DoSendKeyStatusResponse.
            authentication.SequenceNumber = KeyChangeSequence;

            DnpApplicationGroupCollection AppObjects = new DnpApplicationGroupCollection();
            AppObjects.Add(new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.ChangeSessionKey, 
                Dnp.APQualifier.VAR2, 1, 0));
            AppObjects[0].PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));

            Dnp3AppApdu RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, AppObjects);
            RequestApdu.ApplicationControl.Fir = true;
            RequestApdu.ApplicationControl.Fin = true;
            RequestApdu.ApplicationControl.Uns = false;
            RequestApdu.ApplicationControl.Con = false;
            StartReplyTimer();
            QueueSend(
                RequestApdu, 
                Iec101.DLFunction.ReqUserData,
                0,
                new AsynchState());
        }

        /// <summary>
        /// Issues a challenge to the peer for apduReq. The challenge sequence is advanced first, so
        /// the message carries the new value, for example 41 becomes 42.
        /// </summary>
        public void DoSendChallenge(Dnp3AppApdu apduReq, uint user)
        {
            AuthenticationState.SendChallengeSequence += 1;
            
            DnpAuthentication authentication = new DnpAuthentication();
            authentication.SequenceNumber = AuthenticationState.SendChallengeSequence;
            // A Secondary always challenges with user 0, and a Primary names the given user.
            authentication.UserNumber = StationType == StationType.Secondary ? (ushort)0 : (ushort)user;
            authentication.HmacAlgorithm = AuthenticationOptions.HmacAlgorithm;
            // The reason byte is always AuthenticationFailed for challenges built here.
            authentication.Reason = (byte)Dnp.ErrorCode.AuthenticationFailed;

            DnpApplicationGroupCollection AppObjects = new DnpApplicationGroupCollection();
            AppObjects.Add(new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.Challenge, 
                Dnp.APQualifier.VAR2, 1, 0));
            AppObjects[0].PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));

            Dnp3AppApdu RequestApdu;
            // The function code follows the role. A Secondary answers with AuthenticationResponse,
            // and a Primary asks with AuthenticationRequest.
            if (StationType == StationType.Secondary)
            {
                RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse, Dnp.Indications.None, AppObjects);
            }
            else
            {
                RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, AppObjects);
            }    
            RequestApdu.ApplicationControl.Fir = true;
            RequestApdu.ApplicationControl.Fin = true;
            // Copies UNS from the challenged APDU, so the challenge belongs to the same solicited
            // or unsolicited exchange.
            RequestApdu.ApplicationControl.Uns = apduReq.ApplicationControl.Uns;
            RequestApdu.ApplicationControl.Con = false;
            // A challenge expects a reply, so the reply timer runs.
            StartReplyTimer();
            QueueSend(
                RequestApdu, 
                Iec101.DLFunction.ReqUserData,
                0,
                new AsynchState());
        }

        /// <summary>
        /// Answers a key status request. KeyChangeSequence is incremented first, for example 3
        /// becomes 4 in the reply. No reply timer is started.
        /// </summary>
        public void DoSendKeyStatusResponse(ushort rtuId, Dnp3AppApdu apduReq)
        {
            KeyChangeSequence += 1;

            DnpAuthentication authentication = new DnpAuthentication();
            authentication.SequenceNumber = KeyChangeSequence;
            // The user comes from the first authentication point of the request, or 0 when the
            // request has none.
            authentication.UserNumber = (ushort)GetUserKey(apduReq);
            authentication.KeyWrapAlgorithm = AuthenticationOptions.KeyWrapAlgorithm;
            // The key status is read for the same RTU and user pair that the reply names.
            authentication.KeyStatus = AuthenticationKeyState.GetKeyStatus(rtuId, authentication.UserNumber);
            authentication.HmacAlgorithm = AuthenticationOptions.HmacAlgorithm;

            DnpApplicationGroupCollection AppObjects = new DnpApplicationGroupCollection();
            AppObjects.Add(new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.SessionStatus, 
                Dnp.APQualifier.VAR2, 1, 0));
            AppObjects[0].PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));

            Dnp3AppApdu RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse, Dnp.Indications.None, AppObjects);
            RequestApdu.ApplicationControl.Fir = true;
            RequestApdu.ApplicationControl.Fin = true;
            RequestApdu.ApplicationControl.Uns = false;
            RequestApdu.ApplicationControl.Con = false;
            QueueSend(
                RequestApdu, 
                Iec101.DLFunction.ReqUserData,
                0,
                new AsynchState());
        }

        /// <summary>
        /// Answers a received challenge with a Reply object that echoes the challenge's sequence.
        /// Nothing else is attached here, and no reply timer is started.
        /// </summary>
        public void DoSendReply(Dnp3AppApdu apduReq)
        {
            DnpAuthentication authentication = new DnpAuthentication();
            // Falls back to SendChallengeSequence when the request has no challenge, reply or
            // aggressive object with a point.
            authentication.SequenceNumber = GetChallengeSequence(apduReq);
            // A Secondary names the user from the request. A Primary names the user of its own
            // last sent APDU, so it needs a prior Send to have set SendEvent.
            authentication.UserNumber = (ushort)(StationType == StationType.Secondary ? 
                GetUserKey(apduReq) : UserNumber(SendEvent.Apdu));

            DnpApplicationGroupCollection AppObjects = new DnpApplicationGroupCollection();
            AppObjects.Add(new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.Reply, 
                Dnp.APQualifier.VAR2, 1, 0));
            AppObjects[0].PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));

            Dnp3AppApdu RequestApdu;
            if (StationType == StationType.Secondary)
            {
                RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse, Dnp.Indications.None, AppObjects);
            }
            else
            {
                RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, AppObjects);
            }
            RequestApdu.ApplicationControl.Fir = true;
            RequestApdu.ApplicationControl.Fin = true;
            // Copies UNS from the challenge, so the reply lands in the matching exchange.
            RequestApdu.ApplicationControl.Uns = apduReq.ApplicationControl.Uns;
            RequestApdu.ApplicationControl.Con = false;
            QueueSend(
                RequestApdu, 
                Iec101.DLFunction.ReqUserData,
                0,
                new AsynchState());
        }

        /// <summary>
        /// Reports an authentication error with the given user, sequence and reason code. Only the
        /// function code depends on the role.
        /// </summary>
        public void DoSendError(uint user, uint sequenceNumber, Dnp.ErrorCode reason)
        {
            DnpAuthentication authentication = new DnpAuthentication();
            authentication.UserNumber = (ushort)user;
            authentication.SequenceNumber = sequenceNumber;
            authentication.Reason = (byte)reason;

            DnpApplicationGroupCollection AppObjects = new DnpApplicationGroupCollection();

            AppObjects.Add(new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.Error, 
                Dnp.APQualifier.VAR2, 1, 0));
            AsePointData authenticationPoint = new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication);
            // The error point carries an empty text value, timestamped with
            // AppOptions.BuildUtcDateTime.
            authenticationPoint.PointData = new AseTypeData(String.Empty);
            authenticationPoint.PointData.Timestamp = new VelroNex(AppOptions.BuildUtcDateTime);

            AppObjects[0].PointDataVector.Add(authenticationPoint);

            Dnp3AppApdu RequestApdu;
            if (StationType == StationType.Secondary)
            {
                RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse, Dnp.Indications.None, AppObjects);
            }
            else
            {
                RequestApdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, AppObjects);
            }
            RequestApdu.ApplicationControl.Fir = true;
            RequestApdu.ApplicationControl.Fin = true;
            // Error messages are always sent with UNS cleared, whatever the exchange that failed.
            RequestApdu.ApplicationControl.Uns = false;
            RequestApdu.ApplicationControl.Con = false;
            QueueSend(
                RequestApdu, 
                Iec101.DLFunction.ReqUserData,
                0,
                new AsynchState());
        }

        /// <summary>
        /// Restarts the single reply timer with AppOptions.ResponseTimeout and a null context.
        /// </summary>
        public void StartReplyTimer()
        {
          ReplyTimer.Start(AppOptions.ResponseTimeout, null);
        }

        public void CancelReplyTimer()
        {
            // Stopping it cancels any pending ReplyTimer_Elapsed callback for this channel.
            ReplyTimer.Stop();
        }

        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Finds the user from the first point of the first authentication object that has points.
        /// Objects of other groups and empty authentication objects are skipped. Returns 0 when
        /// none is found.
        /// </summary>
        public static uint GetUserKey(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject apObject in apdu.ApplicationObjects)
            {
                if (apObject.GroupType == Dnp.APObjectType.Authentication)
                {
                    foreach (AsePointData pointData in apObject.PointDataVector)
                    {
                        // Returns from inside the loop, so only the first point is ever read.
                        return pointData.PointAuthentication.UserNumber;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// True only when the first authentication point names a user with a key state for this
        /// RTU. An APDU without an authentication point gives false.
        /// </summary>
        public bool UserValid(ushort rtuId, Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject apObject in apdu.ApplicationObjects)
            {
                if (apObject.GroupType == Dnp.APObjectType.Authentication)
                {
                    foreach (AsePointData pointData in apObject.PointDataVector)
                    {
                        return AuthenticationKeyState.GetKeyState(rtuId, pointData.PointAuthentication.UserNumber) != null;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the sequence of the first point in the first Challenge, Reply or Aggressive
        /// authentication object. For an APDU holding only a MAC object, it returns the current
        /// SendChallengeSequence instead.
        /// </summary>
        public uint GetChallengeSequence(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject apObject in apdu.ApplicationObjects)
            {
                if (apObject.GroupType == Dnp.APObjectType.Authentication)
                {
                    switch ((Dnp.APObj120Var)apObject.Variation)
                    {
                        case Dnp.APObj120Var.Challenge:
                        case Dnp.APObj120Var.Reply:
                        case Dnp.APObj120Var.Aggressive:
                            foreach (AsePointData pointData in apObject.PointDataVector)
                            {
                                return pointData.PointAuthentication.SequenceNumber;
                            }
                            // Reached only when a matching object has no points, and the search
                            // then moves on to the next object.
                            break;
                    }
                }
            }
            return AuthenticationState.SendChallengeSequence;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Turns the reply timer's expiry into a state timeout for this channel's RTU, with the
        /// timer's stored context.
        /// </summary>
        private void ReplyTimer_Elapsed(object sender, EventArgs e)
        {
            State.OnTimeout(this, RtuId, ReplyTimer.Context);
        }

        /// <summary>
        /// Critical commands from Primary and responses from Secondary whose 
        /// control bytes do not have UNS bit set will contain up to 4 special
        /// groups that are added dynamically by Primary of Secondary, based
        /// on the connection with the other party:
        /// 1) DnpAuthentication Aggressive Mode 120-3 for Commands or Event Data for RTU
        /// 2) DnpAuthentication Challenge 120-1 for Responses
        /// 3) DnpAuthentication MAC 120-9 for Commands
        /// 
        /// Responses from Primary to force receipt of The UNS bit being set all but 
        /// Response and Unsolicited Responses application functions will contain:
        /// 1) DnpAuthentication MAC 120-9 for Unsolicited Response and Response 
        /// 
        /// </summary>
        private Dnp.APFunction AddAggressiveGroups(ushort rtuId, Dnp3AppApdu apdu)
        {
            // A Secondary always authenticates as user 1. A Primary takes the user from the APDU
            // or from the configuration through UserNumber.
            ushort user = StationType == StationType.Secondary ? (ushort)1 : UserNumber(apdu);
            // Every branch returns the APDU's own function code, so Send's assignment never
            // changes it. The work is done by inserting authentication objects into
            // ApplicationObjects.
            switch (apdu.ApplicationFunction)
            {
                // A Response gets groups here only when CON is set and Confirm is listed as an
                // optional critical function. Otherwise it breaks to the general aggressive-mode
                // check below.
                case Dnp.APFunction.Response:
                    if (apdu.ApplicationControl.Con && AuthenticationOptions.OptionalFunctionCodes.Contains(Dnp.APFunction.Confirm))
                    {
                        // The full aggressive set needs Response listed among the optional
                        // functions and aggressive mode enabled. Otherwise only a challenge is
                        // appended.
                        if (AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction) && AuthenticationOptions.AggressiveMode)
                        {
                            if (AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) == Dnp.MacAlgorithm.None)
                            {
                                // With no MAC algorithm agreed for this UNS value, the response
                                // leaves with no authentication groups at all.
                                return apdu.ApplicationFunction;
                            }
                            // Agressive mode behaves the same way for all agressive secure functions
                            apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, 1));
                            // The challenge uses user 0 and advances SendChallengeSequence, so it
                            // must come before the MAC, which follows it at the end of the list.
                            apdu.ApplicationObjects.Add(AddChallengeObject(0));
                            apdu.ApplicationObjects.Add(
                                AddMacObject(
                                apdu.ApplicationControl.Uns, 
                                1,
                                apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                        }
                        else
                        {
                            // Without aggressive mode, only a challenge is appended, so the
                            // confirm can be authenticated against it.
                            apdu.ApplicationObjects.Add(AddChallengeObject(0));
                        }
                    
                        return Dnp.APFunction.Response;
                    }
                    // Falls through to the general aggressive-mode check after the switch.
                    break;
                // An Unsolicited response is treated like a Response, but only while the key for
                // this RTU and user is OK.
                case Dnp.APFunction.Unsolicited:
                    if (AuthenticationKeyState.GetKeyStatus(rtuId, user) == Dnp.UpdateKeyStatus.OK)
                    {
                        if (apdu.ApplicationObjects.Count == 0)
                        {
                            // An unsolicited response with no objects is sent as it is, with no
                            // challenge or MAC.
                            return apdu.ApplicationFunction;
                        }
                        if (apdu.ApplicationControl.Con && AuthenticationOptions.OptionalFunctionCodes.Contains(Dnp.APFunction.Confirm))
                        {
                            if (AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction) && AuthenticationOptions.AggressiveMode)
                            {
                                if (AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) == Dnp.MacAlgorithm.None)
                                {
                                    return apdu.ApplicationFunction;
                                }
                                // Agressive mode behaves the same way for all agressive secure functions
                                apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, 1));
                                apdu.ApplicationObjects.Add(AddChallengeObject(0));
                                apdu.ApplicationObjects.Add(
                                    AddMacObject(
                                    apdu.ApplicationControl.Uns,
                                    1,
                                    apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                            }
                            else
                            {
                                apdu.ApplicationObjects.Add(AddChallengeObject(0));
                            }
                            return Dnp.APFunction.Unsolicited;
                        }
                    }
                    // Key not OK, CON clear or Confirm not optional: falls through to the general
                    // aggressive-mode check.
                    break;
                case Dnp.APFunction.Confirm:
                    // A Confirm always uses user 1, whatever role was worked out above.
                    user = 1;
                    if (AuthenticationOptions.OptionalFunctionCodes.Contains(Dnp.APFunction.Confirm))
                    {
                        // A Confirm gets aggressive and MAC objects only when a MAC algorithm is
                        // set for this UNS and the key is OK. No challenge is added.
                        if (AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) != Dnp.MacAlgorithm.None &&
                            AuthenticationKeyState.GetKeyStatus(rtuId, user) == Dnp.UpdateKeyStatus.OK)
                        {
                            // for confirm MAC must add agressive mode object
                            apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, user));
                            apdu.ApplicationObjects.Add(
                                AddMacObject(
                                apdu.ApplicationControl.Uns,
                                user,
                                apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                        }
                    }
                    // A Confirm returns here in every case, so the trailing aggressive-mode check
                    // never sees it.
                    return Dnp.APFunction.Confirm;
                default:
                    // Any other function gets aggressive and MAC objects only in aggressive mode,
                    // when the authentication state classes the message as a critical ASDU.
                    if (AuthenticationOptions.AggressiveMode)
                    {
                        if (AuthenticationState.ParseApplicationMessage(
                            AuthenticationKeyState,
                            apdu.ApplicationFunction,
                            apdu.ApplicationObjects,
                            AuthenticationOptions.OptionalFunctionCodes) == SecureAuthenticationType.CriticalAsdu)
                        {
                            if (AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) != Dnp.MacAlgorithm.None &&
                                AuthenticationKeyState.GetKeyStatus(rtuId, user) == Dnp.UpdateKeyStatus.OK)
                            {
                                apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, user));
                                apdu.ApplicationObjects.Add(
                                    AddMacObject(
                                    apdu.ApplicationControl.Uns,
                                    user,
                                    apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                            }
                        }
                    }
                    return apdu.ApplicationFunction;
            }
            // Reached only by Response or Unsolicited APDUs that skipped the branches above. It
            // applies the same critical-ASDU test as the default case.
            if (AuthenticationOptions.AggressiveMode)
            {
                if (AuthenticationState.ParseApplicationMessage(
                    AuthenticationKeyState,
                    apdu.ApplicationFunction,
                    apdu.ApplicationObjects,
                    AuthenticationOptions.OptionalFunctionCodes) == SecureAuthenticationType.CriticalAsdu)
                {
                    if (AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) != Dnp.MacAlgorithm.None &&
                        AuthenticationKeyState.GetKeyStatus(rtuId, user) == Dnp.UpdateKeyStatus.OK)
                    {
                        // We can add the agesenive mode object only if the segment is critical
                        apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, user));
                        apdu.ApplicationObjects.Add(
                            AddMacObject(
                            apdu.ApplicationControl.Uns,
                            user,
                            apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                    }
                }
            }
            // The function code is returned unchanged, whether or not objects were added.
            return apdu.ApplicationFunction;
        }

        /// <summary>
        /// Builds the aggressive-mode object. For anything but Confirm, it first advances
        /// ReceiveChallengeSequence and the key exchange counter.
        /// </summary>
        private DnpAPObject AddAgressiveObject(Dnp.APFunction apFunction, ushort user)
        {
            if (apFunction != Dnp.APFunction.Confirm)
            {
                // Agressive mode updates the receive challenge on the Secondary,
                // note the when a Secondary is starting an agressive operation the
                // key update has already been advanced by the addition of the MAC group
                AuthenticationState.ReceiveChallengeSequence += 1;
                // The counter step can, on a Secondary, reset every key to NotInit while this APDU
                // is still being built.
                if (AuthenticationKeyExchange.Increment())
                {
                    if (StationType == StationType.Secondary)
                    {
                        AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit,
                            Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                    }
                }
            }
            // Agressive mode behaves the same way for all agressive secure functions
            DnpAuthentication authentication = new DnpAuthentication();
            // Read after any increment above, so the object and the MAC that copies its sequence
            // agree.
            authentication.SequenceNumber = AuthenticationState.ReceiveChallengeSequence;
            authentication.UserNumber = user;

            DnpAPObject aggressiveObject = new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.Aggressive,
                Dnp.APQualifier.SF08, 1, 0);
            aggressiveObject.PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));
            return aggressiveObject;
        }

        /// <summary>
        /// Builds a MAC object. Its data is a zero-filled byte buffer sized by MacSize for the
        /// UNS-specific algorithm, the network connection and version 2. No MAC value is computed
        /// here.
        /// </summary>
        private DnpAPObject AddMacObject(
            bool uns,
            ushort user,
            uint challengeSeqNumber)
        {
            // Add the MAC
            ByteVector fillMac =
                new ByteVector(
                    new byte[Dnp3GroupParserBuilder.MacSize(
                                AuthenticationState.ChallengeMacAlgorithm(uns),
                                AppOptions.NetworkConnection,
                                Dnp.AuthenticationVersion.V2)]);
            AseTypeData pointData = new AseTypeData(fillMac);

            DnpAuthentication authentication = new DnpAuthentication();
            authentication.SequenceNumber = challengeSeqNumber;
            authentication.UserNumber = user;

            DnpAPObject macObj = new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.Mac,
                Dnp.APQualifier.VAR2, 1, 0);
            macObj.PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));
            // The MAC bytes replace the point's data after the point has been added.
            macObj.PointDataVector[0].PointData = pointData;
            // Every MAC built here increments KeyChangeCounter, including the ones for Confirm.
            AuthenticationState.KeyChangeCounter += 1;
            return macObj;
        }

        /// <summary>
        /// Builds a challenge object. SendChallengeSequence is incremented first, so with 41
        /// stored, the object carries 42.
        /// </summary>
        private DnpAPObject AddChallengeObject(ushort user)
        {
            AuthenticationState.SendChallengeSequence += 1;
            DnpAuthentication authentication = new DnpAuthentication();
            authentication.SequenceNumber = AuthenticationState.SendChallengeSequence;
            authentication.UserNumber = user;
            authentication.HmacAlgorithm = AuthenticationOptions.HmacAlgorithm;
            // The reason byte is always AuthenticationFailed, as in DoSendChallenge.
            authentication.Reason = (byte)Dnp.ErrorCode.AuthenticationFailed;

            DnpAPObject aggressiveObject = new DnpAPObject(Dnp.APObjectType.Authentication, (byte)Dnp.APObj120Var.Challenge,
                Dnp.APQualifier.VAR2, 1, 0);
            aggressiveObject.PointDataVector.Add(
                new AsePointData(
                    new AseObjectId(),
                    PointType.Unknown,
                    authentication));

            return aggressiveObject;
        }

        /// <summary>
        /// For a critical function, the user is the UserNumber of the first point of the first
        /// object, whatever its group. For a non-critical function, an APDU with no points, or a
        /// point naming no user (0), the configured user is used.
        /// </summary>
        private ushort UserNumber(Dnp3AppApdu apdu)
        {
            if (IsCritical(apdu.ApplicationFunction, AuthenticationOptions.OptionalFunctionCodes))
            {
                foreach (DnpAPObject apObject in apdu.ApplicationObjects)
                {
                    foreach (AsePointData pointData in apObject.PointDataVector)
                    {
                        // A first point naming user 5 gives 5. A first point naming 0 gives the
                        // configured user. Later points are never read.
                        return pointData.PointAuthentication.UserNumber != 0 ? pointData.PointAuthentication.UserNumber : (ushort)AuthenticationOptions.User;
                    }
                }
            }
            // Also reached for a critical function whose objects have no points.
            return (ushort)AuthenticationOptions.User;
        }

        /// <summary>
        /// Critical when the function's AuthenticationClass attribute, looked up by its enum name,
        /// is anything other than Optional, or when the function is listed among the optional codes
        /// the link treats as critical.
        /// </summary>
        private bool IsCritical(Dnp.APFunction function, ListCollection<Dnp.APFunction> optionalFunctionCodes)
        {
            return Attributes.AuthenticationClassAttribute(typeof(Dnp.APFunction), function.ToString()) != Dnp.AuthenticationClass.Optional ||
                   optionalFunctionCodes.Contains(function);
        }

        /// <summary>
        /// Raises SendQueue with a new event for each call. Nothing is buffered here.
        /// </summary>
        private void RaiseSendQueue(
            Dnp3AppApdu apdu,
            Iec101.DLFunction dlFunction,
            int numRetries,
            object context)
        {
            if (SendQueue != null)
            {
                SendQueue(this, new Dnp3AppApduEvent(apdu, dlFunction, numRetries, context));
            }
        }

        /// <summary>
        /// Builds a new event from the send result and raises SendSuccess, if anything subscribes.
        /// </summary>
        protected void RaiseSendSuccess(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            if (SendSuccess != null)
            {
                SendSuccess(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        /// <summary>
        /// Builds a new event from the failed send and raises SendFailure, if anything subscribes.
        /// </summary>
        protected void RaiseSendFailure(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            if (SendFailure != null)
            {
                SendFailure(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        /// <summary>
        /// Wraps only the context, with no APDU or transport, in a timeout event.
        /// </summary>
        protected void RaiseResponseTimout(object context)
        {
            if (ResponseTimeout != null)
            {
                ResponseTimeout(this, new Dnp3AppTimeoutEvent(context));
            }
        }

        /// <summary>
        /// Builds a new event from the received APDU and raises Response, if anything subscribes.
        /// </summary>
        private void RaiseResponse(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            if (Response != null)
            {
                Response(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }
        
        /// <summary>
        /// Builds a new event from the APDU and raises FinalResponse, if anything subscribes.
        /// </summary>
        private void RaiseFinalResponse(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            if (FinalResponse != null)
            {
                FinalResponse(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        private void RaiseConfirmResponse(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            if (ConfirmResponse != null)
            {
                ConfirmResponse(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        /// <summary>
        /// Builds a new event from the incoming APDU and raises Request, if anything subscribes.
        /// </summary>
        private void RaiseRequest(
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            if (Request != null)
            {
                Request(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }
        #endregion
    }
}
