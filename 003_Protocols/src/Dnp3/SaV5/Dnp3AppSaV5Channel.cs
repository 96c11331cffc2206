/*
 * Adds DNP3 Secure Authentication version 5 handling to one application-layer channel, working
 * either as a Secondary station or as the other end. The public On... entry points take sends,
 * send results, requests, responses, timeouts and idle notices. After small adjustments, such as
 * adding aggressive-mode objects or counting messages, they pass each one to the state object held
 * in State. That state calls back into the Do... methods to read group 120 authentication objects,
 * update sequence numbers, key states and the user list, and build authentication messages. Every
 * message built here leaves through the SendQueue event, and results reach the owner through the
 * SendSuccess, SendFailure, Response, FinalResponse, Request and ResponseTimeout events. Shared
 * state includes the challenge counters in AuthenticationState, KeyChangeSequence, the last sent
 * message in SendEvent and one deferred critical message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaseData;
using BaseData.Iec101;
using Protocols.Communication;
using Protocols.Iec;
using TestSet6000.BouncyCastle;
using Dnp = BaseData.Dnp;

namespace Protocols.Dnp3.SaV5
{
    /// <summary>
    /// Each instance is the context object handed to every state call. States move the channel on
    /// by assigning State and do their work through the public Do... methods, so the names and
    /// effects of those methods are the contract the state classes rely on.
    /// </summary>
    public class Dnp3AppSaV5Channel
    {
        #region Private Data
        /// <summary>
        /// Backing field for State. In this class it is only written through the State setter, so
        /// every transition raises StateChanged.
        /// </summary>
        private Dnp3AppSaV5ChannelStateBase state;
        #endregion

        #region Events
        /// <summary>
        /// Raised with empty EventArgs after every assignment to State. This includes assigning the
        /// state that is already current, and the assignment Reset makes during construction,
        /// before any subscriber can be attached.
        /// </summary>
        public event System.EventHandler<System.EventArgs> StateChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Selects Secondary behaviour in several places. On a Secondary station the
        /// aggressive-mode user is 1, challenges, replies and errors use AuthenticationResponse,
        /// and a true result from the key exchange counter resets every key state to NotInit.
        /// </summary>
        public StationType StationType { get; set; }
        /// <summary>
        /// Station id stored once at construction; only ReplyTimer_Elapsed uses it, while the other
        /// methods take the station id as a parameter.
        /// </summary>
        private UInt16 RtuId { get; set; }
        /// <summary>
        /// Supplies ResponseTimeout for the reply timer, BuildUtcDateTime for the timestamps of
        /// error objects, and NetworkConnection for sizing MAC objects.
        /// </summary>
        private Dnp3ApplicationOptions AppOptions { get; set; }
        public Dnp3ApplicationParameters AppParameters { get; set; }
        /// <summary>
        /// Holds the send and receive challenge sequence numbers, the MAC algorithm agreed for each
        /// direction (looked up by the Uns flag), the challenged fragments, the user name and the
        /// key change counter.
        /// </summary>
        public Dnp3SecureAuthenticationState AuthenticationState { get; set; }
        public DnpSecureAuthenticationOptions AuthenticationOptions { get; set; }
        /// <summary>
        /// Per station and user update-key status. Aggressive objects are added only when the
        /// status is OK, and outstation processing can set it to AuthFail or reset it to NotInit.
        /// </summary>
        public Dnp3KeyStates AuthenticationKeyState { get; set; }
        /// <summary>
        /// Its Users list is the user table that ChangeUserRole edits and that
        /// DoProcessUpdateKeyChangeRequest and DoProcessUserRoles search by RTU name and user name
        /// or number.
        /// </summary>
        public Dnp3AsymmetricKeys AuthenticationAsymmetricKeys { get; set; }
        public Dnp3SaStatistics Statistics { get; set; }
        /// <summary>
        /// Owns the session key timer and a counter. Increment is called after each challenge,
        /// aggressive message and aggressive object. When it returns true on a Secondary station,
        /// every key state is reset to NotInit with the key size of the configured key wrap
        /// algorithm.
        /// </summary>
        private Dnp3AppSaKeyExchange AuthenticationKeyExchange { get; set; }

        public Dnp3AppSaV5ChannelStateBase State
        {
            get { return state; }
            // Setting the property is the only way states change the channel's state, and
            // subscribers are told synchronously before the setter returns.
            set 
            { 
                state = value;
                if (StateChanged != null)
                {
                    StateChanged(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// Key change sequence number. Reset sets it to 0, received key status and update key
        /// change request objects overwrite it, and responses increment it before sending. For
        /// example, after a request carrying 7, DoSendKeyStatusResponse sends 8.
        /// </summary>
        public uint KeyChangeSequence { get; set; }
        /// <summary>
        /// Retry budget that Retry consumes; a value of 0 or less makes Retry return false without
        /// sending.
        /// </summary>
        public int NumberRetries { get; set; }
        /// <summary>
        /// Chooses between the Idle and Init states each time Reset runs.
        /// </summary>
        private bool InitialStateIdle { get; set; }

        /// <summary>
        /// Critical message held while its challenge is outstanding. DoProcessDeferredCritical
        /// replays it, DoDiscardCriticalAsdu clears it, and DoProcessDeferrredUserRoles checks its
        /// function against the user's role.
        /// </summary>
        private Dnp3AppApduEvent DeferredRequest { get; set; }
        /// <summary>
        /// Last message given to Send. Retry resends it, and the master-side user number in
        /// DoProcessChallenge and DoSendReply is read from its APDU, so those methods rely on Send
        /// having run at least once.
        /// </summary>
        private Dnp3AppApduEvent SendEvent { get; set; }
        /// <summary>
        /// Single timer shared by every request that waits for a reply; its expiry is routed to the
        /// current state's OnTimeout.
        /// </summary>
        private ProtocolTimerElement ReplyTimer { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the shared authentication objects without copying them and wires the reply timer.
        /// It then calls Reset, so the initial state is set before the constructor returns. The key
        /// exchange object must be non-null because Reset cancels its timer.
        /// </summary>
        public Dnp3AppSaV5Channel(StationType stationType, UInt16 rtuId, Dnp3ApplicationOptions appOptions,
            Dnp3ApplicationParameters appParameters, bool initialStateIdle, Dnp3SaStatistics statistics,
            Dnp3AppSaKeyExchange authenticationKeyExchange, Dnp3KeyStates authenticationKeyState,
            Dnp3AsymmetricKeys authenticationAsymmetricKeys, DnpSecureAuthenticationOptions authenticationOptions,
            Dnp3SecureAuthenticationState authenticationState)
        {
            this.InitialStateIdle = initialStateIdle;
            this.StationType = stationType;
            this.RtuId = rtuId;
            this.Statistics = statistics;
            this.AuthenticationKeyExchange = authenticationKeyExchange;
            this.AuthenticationState = authenticationState;
            this.AuthenticationKeyState = authenticationKeyState;
            this.AuthenticationAsymmetricKeys = authenticationAsymmetricKeys;
            this.AuthenticationOptions = authenticationOptions;
            this.AppOptions = appOptions;
            this.AppParameters = appParameters;

            // The timer must exist before Reset runs, because Reset stops it.
            this.ReplyTimer = new ProtocolTimerElement();
            this.ReplyTimer.Elapsed += new System.EventHandler(ReplyTimer_Elapsed);

            Reset();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns to the configured initial state, stops the session key and reply timers, and
        /// restarts the key change sequence at 0. DeferredRequest, SendEvent, NumberRetries and the
        /// counters in AuthenticationState are left as they are.
        /// </summary>
        public void Reset()
        {
            if (this.InitialStateIdle)
            {
                this.State = Dnp3AppSaV5ChannelStateIdle.Instance;
            }
            else
            {
                this.State = Dnp3AppSaV5ChannelStateInit.Instance;
            }

            this.AuthenticationKeyExchange.CancelSessionKeyTimer();
            CancelReplyTimer();
            this.KeyChangeSequence = 0;
        }

        /// <summary>
        /// Stops both timers but keeps the current state and all sequence numbers, unlike Reset.
        /// </summary>
        public void Close()
        {
            this.AuthenticationKeyExchange.CancelSessionKeyTimer();
            CancelReplyTimer();
        }

        public bool IsIdle()
        {
            return this.State == Dnp3AppSaV5ChannelStateIdle.Instance;
        }

        /// <summary>
        /// The APDU gets its aggressive-mode objects and final function code before it is recorded
        /// in SendEvent and handed to the state, so the state, any retry and later user-number
        /// lookups all see the augmented message.
        /// </summary>
        public void Send(DLFunction dlFunction, UInt16 rtuId, Dnp3AppApdu apdu, int numRetries, object context)
        {
            apdu.ApplicationFunction = AddAggressiveGroups(rtuId, apdu);
            this.SendEvent = new Dnp3AppApduEvent(apdu, dlFunction, numRetries, context);
            this.State.Send(this, apdu, dlFunction, numRetries, context);
        }

        /// <summary>
        /// Only adds the aggressive and MAC objects to a confirm and sets its function code. It
        /// neither queues the APDU nor involves the state, so the caller sends it.
        /// </summary>
        public void SendConfirm(UInt16 rtuId, Dnp3AppApdu apdu)
        {
            apdu.ApplicationFunction = AddAggressiveGroups(rtuId, apdu);
        }

        public void OnSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            // The aggressive and MAC objects that SendConfirm added to a Confirm are stripped
            // again, so the state and the event subscribers get the confirm with only its original
            // objects.
            if (apdu.ApplicationFunction == Dnp.APFunction.Confirm)
            {
                apdu.ApplicationObjects.RemoveAll(
                    ap => ap.GroupType == Dnp.APObjectType.Authentication
                        && (ap.Variation == (byte)Dnp.APObj120Var.Aggressive
                        || ap.Variation == (byte)Dnp.APObj120Var.Mac));
            }

            // Every successful send is counted, confirms included, before the state sees the
            // result.
            DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesSent);

            this.State.OnSendSuccess(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        public void OnSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            // Failures are not counted; the state decides whether to retry or to report through
            // DoSendFailure.
            this.State.OnSendFailure(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        public void OnRequest(Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            // Only incoming requests are counted as received messages here; responses and
            // unsolicited responses reach the state uncounted.
            DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);

            this.State.OnRequest(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        public void OnResponse(Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            this.State.OnResponse(this, apdu, transport, stateEvent, startTime, endTime, context);
        }

        /// <summary>
        /// The solicited channel is passed on so the state handling an unsolicited response can
        /// consult or update the other channel.
        /// </summary>
        public void OnUnsolResponse(Dnp3AppSaV5Channel solChannel, Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            this.State.OnUnsolResponse(this, solChannel, apdu, transport, stateEvent, startTime, endTime, context);
        }

        public void OnTimeout(UInt16 rtuId, object context)
        {
            this.State.OnTimeout(this, rtuId, context);
        }

        /// <summary>
        /// Idle notices are dropped unless the channel is in the Idle state.
        /// </summary>
        public void OnIdle(UInt16 rtuId)
        {
            if (IsIdle())
            {
                this.State.OnIdle(rtuId, this);
            }
        }

        /// <summary>
        /// Single exit for outgoing messages. It raises SendQueue synchronously, and with no
        /// subscriber the message goes nowhere.
        /// </summary>
        public void QueueSend(Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
        {
            RaiseSendQueue(apdu, dlFunction, numRetries, context);
        }

        /// <summary>
        /// Resends the message stored in SendEvent with its original retry count, after switching
        /// to the given state so that results of the resend reach that state. For example,
        /// NumberRetries 2 allows two resends; the third call returns false and leaves State
        /// unchanged.
        /// </summary>
        public bool Retry(Dnp3AppSaV5ChannelStateBase state)
        {
            if (this.NumberRetries > 0)
            {
                this.NumberRetries--;
                this.State = state;
                QueueSend(this.SendEvent.Apdu, this.SendEvent.DlFunction, this.SendEvent.NumRetries, this.SendEvent.Context);
                return true;
            }

            return false;
        }

        public void DoSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            RaiseSendSuccess(apdu, transport, startTime, endTime, context);
        }

        /// <summary>
        /// The reply timer is stopped before the failure is reported, so no timeout follows a
        /// failure that has already been reported.
        /// </summary>
        public void DoSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            CancelReplyTimer();
            RaiseSendFailure(apdu, transport, startTime, endTime, context);
        }

        public void DoResponse(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            RaiseResponse(apdu, transport, startTime, endTime, context);
        }

        /// <summary>
        /// Raises FinalResponse rather than Response. The deferred replay uses it for responses and
        /// unsolicited responses that have passed authentication.
        /// </summary>
        public void DoFinalResponse(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            RaiseFinalResponse(apdu, transport, startTime, endTime, context);
        }

        public void DoRequest(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            RaiseRequest(apdu, transport, startTime, endTime, context);
        }

        #endregion

        #region DoStatistics...

        public void DoStatisticsIncrement(Dnp3SecurityStatistics statisticId)
        {
            this.Statistics.Increment(statisticId);
        }

        /// <summary>
        /// The statistic id doubles as an index into the configured ProtocolStatistics list, which
        /// gives the threshold to reset with. Ids at or past the end of the list are ignored, so
        /// nothing is reset.
        /// </summary>
        public void DoStatisticsReset(Dnp3SecurityStatistics statisticId)
        {
            if ((int)statisticId < this.AuthenticationOptions.ProtocolStatistics.Count)
            {
                TSProtocolStatistic pstat = this.AuthenticationOptions.ProtocolStatistics[(int)statisticId];
                this.Statistics.Reset(statisticId, pstat.Threshold);
            }
        }

        #endregion

        #region DoProcess...

        /// <summary>
        /// The sequence number of the last point in the response wins, and a response with no
        /// points leaves KeyChangeSequence unchanged.
        /// </summary>
        public void DoProcessKeyStatus(Dnp3AppApdu apduRsp)
        {
            foreach (DnpAPObject ap in apduRsp.ApplicationObjects)
            {
                foreach (AsePointData pd in ap.PointDataVector)
                {
                    // Get key change sequence value from the key status response object
                    this.KeyChangeSequence = pd.PointAuthentication.SequenceNumber;
                }
            }
        }

        /// <summary>
        /// Called after a successful session key change. The exchange counter is reset, the user's
        /// key status is marked OK, and only then is the session key timer started again for the
        /// new keys.
        /// </summary>
        public void DoProcessKeyChange(UInt16 rtuId, UInt32 user)
        {
            this.AuthenticationKeyExchange.Reset();
            this.AuthenticationKeyState.SetKeyState(rtuId, user, Dnp.UpdateKeyStatus.OK);
            this.AuthenticationKeyExchange.StartSessionKeyTimer();
        }

        /// <summary>
        /// Called after a failed key change. The user is marked AuthFail and the session key timer
        /// is stopped, so the timer does not run with keys that failed.
        /// </summary>
        public void DoProcessInvalidKeyChange(UInt16 rtuId, UInt32 user)
        {
            this.AuthenticationKeyExchange.Reset();
            this.AuthenticationKeyState.SetKeyState(rtuId, user, Dnp.UpdateKeyStatus.AuthFail);
            this.AuthenticationKeyExchange.CancelSessionKeyTimer();
        }

        /// <summary>
        /// Only the exchange counter is reset after a reply timeout; the key statuses and timers
        /// stay as they were.
        /// </summary>
        public void DoProcessReplyTimeoutKeyChange()
        {
            this.AuthenticationKeyExchange.Reset();
        }

        /// <summary>
        /// Keeps the whole critical message and its timing so that DoProcessDeferredCritical can
        /// raise it later exactly as received. The fragment goes to AuthenticationState along with
        /// the message's Uns flag, so the later reply can be checked against the challenged bytes
        /// for that direction.
        /// </summary>
        public void DoProcessDeferCritical(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            this.DeferredRequest = new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context);

            this.AuthenticationState.ChallengedFragment(apdu.ApplicationControl.Uns,
                (ProtocolDataCollection)apdu.ApplicationFragment.Clone());

            // Each challenged message advances the key exchange counter. When Increment returns
            // true on a Secondary station, every key state drops to NotInit.
            if (this.AuthenticationKeyExchange.Increment())
            {
                switch (this.StationType)
                {
                    case Protocols.Iec.StationType.Secondary:
                        this.AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit,
                            Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                        break;
                }
            }
        }

        /// <summary>
        /// Drops the held critical message, for example after its challenge fails, so a later
        /// DoProcessDeferredCritical raises nothing.
        /// </summary>
        public void DoDiscardCriticalAsdu()
        {
            this.DeferredRequest = null;
        }

        /// <summary>
        /// Replays the held message after its challenge succeeds. DeferredRequest is not cleared
        /// here, so a second call would raise it again until DoDiscardCriticalAsdu runs.
        /// </summary>
        public void DoProcessDeferredCritical()
        {
            if (this.DeferredRequest != null)
            {
                // Responses and unsolicited responses go to FinalResponse; any other function,
                // such as a write or operate request, goes to Request.
                switch (this.DeferredRequest.Apdu.ApplicationFunction)
                {
                    case Dnp.APFunction.Response:
                    case Dnp.APFunction.Unsolicited:
                        DoFinalResponse(DeferredRequest.Apdu, DeferredRequest.Transport,
                            DeferredRequest.StartTime, DeferredRequest.EndTime, DeferredRequest.Context);
                        break;
                    default:
                        DoRequest(DeferredRequest.Apdu, DeferredRequest.Transport,
                            DeferredRequest.StartTime, DeferredRequest.EndTime, DeferredRequest.Context);
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the challenge sequence number from received aggressive objects so the next
        /// challenge continues from the peer's count, then advances the key exchange counter as
        /// DoProcessChallenge does.
        /// </summary>
        public void DoProcessAggressive(Dnp3AppApdu challengeApdu)
        {
            // The aggressive message will have an updated challenge sequence number.
            foreach (DnpAPObject ap in challengeApdu.ApplicationObjects)
            {
                if(ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    switch((Dnp.APObj120Var)ap.Variation)
                    {
                        case Dnp.APObj120Var.Aggressive:
                            foreach (AsePointData pd in ap.PointDataVector)
                            {
                                // A number is adopted if it is larger, or if it is 0 while the
                                // stored value is uint.MaxValue, which covers wraparound. For
                                // example, stored 4294967295 and received 0 gives 0, while stored
                                // 10 and received 9 keeps 10.
                                if (pd.PointAuthentication.SequenceNumber > this.AuthenticationState.SendChallengeSequence
                                    || (pd.PointAuthentication.SequenceNumber == 0 && this.AuthenticationState.SendChallengeSequence == uint.MaxValue))
                                {
                                    this.AuthenticationState.SendChallengeSequence = pd.PointAuthentication.SequenceNumber;
                                }
                            }
                            break;
                    }
                }
            }

            if (this.AuthenticationKeyExchange.Increment())
            {
                switch (this.StationType)
                {
                    case Protocols.Iec.StationType.Secondary:
                        this.AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit,
                            Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                        break;
                }
            }
        }

        /// <summary>
        /// Records the challenge message and its fragment for the direction given by Uns. Then, for
        /// each challenge point, it stores the sequence number and MAC algorithm that the reply
        /// must use.
        /// </summary>
        public void DoProcessChallenge(Dnp3AppApdu challengeApdu)
        {
            this.AuthenticationState.ReceiveChallengeMessage(challengeApdu.ApplicationControl.Uns,
                (ProtocolDataCollection)challengeApdu.ApplicationFragment.Clone());

            foreach (DnpAPObject ap in challengeApdu.ApplicationObjects)
            {
                if(ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    switch((Dnp.APObj120Var)ap.Variation)
                    {
                        case Dnp.APObj120Var.Challenge:
                            foreach (AsePointData pd in ap.PointDataVector)
                            {
                                // The user number on the received challenge is overwritten with
                                // the user of the message last passed to Send, so SendEvent must
                                // be set before a challenge arrives.
                                pd.PointAuthentication.UserNumber = UserNumber(SendEvent.Apdu);
                                this.AuthenticationState.ReceiveChallengeSequence = pd.PointAuthentication.SequenceNumber;
                                // The MAC algorithm is stored per Uns flag. AddAggressiveGroups
                                // and AddMacObject later look it up with the same flag, and
                                // MacAlgorithm.None there disables aggressive mode for that
                                // direction.
                                this.AuthenticationState.ChallengeMacAlgorithm(
                                        challengeApdu.ApplicationControl.Uns, pd.PointAuthentication.HmacAlgorithm);
                            }
                            break;
                    }
                }
            }

            if (this.AuthenticationKeyExchange.Increment())
            {
                switch (this.StationType)
                {
                    case Protocols.Iec.StationType.Secondary:
                        this.AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit,
                            Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                        break;
                }
            }
        }

        /// <summary>
        /// Has an effect only on a Secondary station. User 0 marks every key state of the station
        /// as AuthFail. In every case, a key state for the exact station and user is also marked if
        /// one exists.
        /// </summary>
        public void DoSetKeyStatusFailed(UInt16 rtuId, uint user)
        {
            if (this.StationType == Iec.StationType.Secondary)
            {
                if (user == 0)
                {
                    List<Dnp3KeyState> keyStates = this.AuthenticationKeyState.FindAll(ks => ks.UpdateKey.RtuId == rtuId);
                    foreach (Dnp3KeyState ks in keyStates)
                    {
                        ks.KeyStatus = Dnp.UpdateKeyStatus.AuthFail;
                    }
                }

                Dnp3KeyState keyState = this.AuthenticationKeyState.GetKeyState(rtuId, user);
                if (keyState != null)
                {
                    keyState.KeyStatus = Dnp.UpdateKeyStatus.AuthFail;
                }
            }
        }

        /// <summary>
        /// Decodes each point's certificate into role entries and applies each one through
        /// ChangeUserRole. The point's UserNumber ends up as the number returned for the last
        /// entry. The first exception of any kind returns false, and entries already applied stay
        /// applied.
        /// </summary>
        public bool DoProcessUserCertificate(UInt16 rtuId, Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                foreach (AsePointData pd in ap.PointDataVector)
                {
                    try
                    {
                        List<UserRoleInfo> userRoleInfo =
                            Certificate.DecodeSelfSignedCertificate(
                            (Dnp.CertificateType)pd.PointAuthentication.UserRoleInfo.CertificateType,
                            pd.PointAuthentication.UserRoleInfo.Certificate.Items.ToArray());

                        foreach (UserRoleInfo uri in userRoleInfo)
                        {
                            pd.PointAuthentication.UserNumber =
                                ChangeUserRole(pd.PointAuthentication.UserRoleInfo.RtuName, rtuId, uri);
                        }
                    }
                    catch (System.InvalidOperationException)
                    {
                        return false;
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        return false;
                    }
                    catch (System.Exception e)
                    {
                        // Exceptions other than the two caught above are written to the console
                        // before returning false.
                        Console.WriteLine(e.Message);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the role information already inside each user status change point, without
        /// decoding a certificate. Any exception stops processing and returns false, and earlier
        /// points stay applied.
        /// </summary>
        public bool DoProcessUserStatusChange(UInt16 rtuId, Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                foreach (AsePointData pd in ap.PointDataVector)
                {
                    try
                    {
                        pd.PointAuthentication.UserNumber =
                            ChangeUserRole(pd.PointAuthentication.UserRoleInfo.RtuName, rtuId,
                            pd.PointAuthentication.UserRoleInfo);
                    }
                    catch (System.InvalidOperationException)
                    {
                        return false;
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        return false;
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Takes the key change sequence from each point and looks up the user by RTU name and by
        /// the user name decoded from UTF-8 with NUL characters removed. For example, bytes "op1\0"
        /// match user name "op1".
        /// </summary>
        public bool DoProcessUpdateKeyChangeRequest(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                foreach (AsePointData pd in ap.PointDataVector)
                {
                    this.KeyChangeSequence = pd.PointAuthentication.SequenceNumber;

                    string rtuName = pd.PointAuthentication.UserRoleInfo.RtuName;
                    string userName = Encoding.UTF8.GetString(
                        pd.PointAuthentication.UserRoleInfo.Name.Items.ToArray()).Replace("\0", "");

                    foreach (Dnp3SAV5User user in AuthenticationAsymmetricKeys.Users)
                    {
                        if (user.RtuName == rtuName && user.UserName == userName)
                        {
                            // An expired matching user rejects the whole request at once. A
                            // request naming no known user leaves UserNumber as received and still
                            // returns true.
                            if (user.UserExpiry < DateTime.Now)
                            {
                                return false;
                            }

                            pd.PointAuthentication.UserNumber = user.User;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts the update key change only if every point's AuthenticationValid flag is set. A
        /// message with no points is accepted.
        /// </summary>
        public bool DoProcessUpdateKeyChange(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                foreach (AsePointData pd in ap.PointDataVector)
                {
                    if (!pd.PointAuthentication.AuthenticationValid)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Role checks apply only when a key change method is configured. Write, Select, Operate
        /// and Direct are allowed only for Operator or SingleUser roles, and any other function
        /// passes. The check repeats once per object, so an APDU with no objects is accepted even
        /// for Write.
        /// </summary>
        public bool DoProcessUserRoles(string rtuName, uint userId, Dnp3AppApdu apdu)
        {
            if (this.AuthenticationOptions.KeyChangeMethod != Dnp.KeyChangeMethod.None)
            {
                // The user is matched by RTU name and user number. A null result makes
                // user?.UserRole null, which falls to the default case.
                Dnp3SAV5User user = AuthenticationAsymmetricKeys.Users.Find(u => u.RtuName == rtuName && u.User == userId);
                foreach (DnpAPObject ap in apdu.ApplicationObjects)
                {
                    switch (apdu.ApplicationFunction)
                    {
                        case Dnp.APFunction.Write:
                        case Dnp.APFunction.Select:
                        case Dnp.APFunction.Operate:
                        case Dnp.APFunction.Direct:
                            // A user missing from the list has no role and is refused.
                            switch (user?.UserRole)
                            {
                                case Dnp.UserRole.Operator:
                                case Dnp.UserRole.SingleUser:
                                    break;
                                default:
                                    return false;
                            }
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when no critical message is held, so nothing is authorised without a
        /// deferred request.
        /// </summary>
        public bool DoProcessDeferrredUserRoles(string rtuName, uint userId)
        {
            return this.DeferredRequest != null
                ? DoProcessUserRoles(rtuName, userId, this.DeferredRequest.Apdu)
                : false;
        }

        /// <summary>
        /// Used by states when they give up waiting. It only raises ResponseTimeout with the given
        /// context; the timer is not touched here.
        /// </summary>
        public void DoTimeout(object context)
        {
            RaiseResponseTimout(context);
        }

        #endregion

        #region DoSend...

        /// <summary>
        /// Builds a single-fragment, solicited, unconfirmed AuthenticationRequest carrying one
        /// SessionRequest object for the configured user. It is queued with no retries after
        /// starting the reply timer, so a missing key status reply reaches the state as a timeout.
        /// </summary>
        public void DoSendKeyStatusRequest()
        {
            DnpAuthentication auth = new DnpAuthentication();
            auth.UserNumber = (UInt16)this.AuthenticationOptions.User;

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.SessionRequest, Dnp.APQualifier.SF08, 1, 0));
            group[0].PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            Dnp3AppApdu apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, group);
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;

            StartReplyTimer();
            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// Sends the key change sequence as it stands, normally the value just copied from the key
        /// status response by DoProcessKeyStatus, and waits for the reply under the reply timer.
        /// </summary>
        public void DoSendKeyChange(uint user)
        {
            DnpAuthentication auth = new DnpAuthentication();
            auth.UserNumber = (UInt16)user;
            auth.SequenceNumber = this.KeyChangeSequence;

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.ChangeSessionKey, Dnp.APQualifier.VAR2, 1, 0));
            group[0].PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            Dnp3AppApdu apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, group);
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;

            StartReplyTimer();
            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// SendChallengeSequence is incremented before it is copied, so each challenge carries a
        /// new number. For example, 41 becomes 42 and the challenge carries 42. A Secondary station
        /// sends user 0 as an AuthenticationResponse with zero indications; the other side uses the
        /// given user in an AuthenticationRequest.
        /// </summary>
        public void DoSendChallenge(Dnp3AppApdu apduReq, uint user)
        {
            this.AuthenticationState.SendChallengeSequence++;

            DnpAuthentication auth = new DnpAuthentication();
            auth.SequenceNumber = this.AuthenticationState.SendChallengeSequence;
            auth.UserNumber = this.StationType == Iec.StationType.Secondary ? (ushort)0 : (ushort)user;
            auth.HmacAlgorithm = this.AuthenticationOptions.HmacAlgorithm;
            auth.Reason = (byte)Dnp.ReasonCode.INITIAL;

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.Challenge, Dnp.APQualifier.VAR2, 1, 0));
            group[0].PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            Dnp3AppApdu apdu;
            if (this.StationType == Iec.StationType.Secondary)
            {
                apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse,  0, group);
            }
            else
            {
                apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, group);
            }

            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            // The Uns flag is copied from the message being challenged, so the challenge travels
            // in the same solicited or unsolicited direction.
            apdu.ApplicationControl.Uns = apduReq.ApplicationControl.Uns;
            apdu.ApplicationControl.Con = false;

            StartReplyTimer();
            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// Increments the key change sequence before reporting it, so each status response carries
        /// a new value. The user comes from the request's first authentication point, or 0 when it
        /// has none, and the key status is read for that station and user.
        /// </summary>
        public void DoSendKeyStatusResponse(UInt16 rtuId, Dnp3AppApdu apduReq)
        {
            this.KeyChangeSequence++;

            DnpAuthentication auth = new DnpAuthentication();
            auth.SequenceNumber = this.KeyChangeSequence;
            auth.UserNumber = (ushort)GetUserKey(apduReq);
            auth.KeyWrapAlgorithm = AuthenticationOptions.KeyWrapAlgorithm;
            auth.KeyStatus = this.AuthenticationKeyState.GetKeyStatus(rtuId, auth.UserNumber);
            auth.HmacAlgorithm = AuthenticationOptions.HmacAlgorithm;

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.SessionStatus, Dnp.APQualifier.VAR2, 1, 0));
            group[0].PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            Dnp3AppApdu apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse,
                (Dnp.Indications)0, group);
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;

            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// Answers a challenge using the challenge's own sequence number, or this channel's
        /// SendChallengeSequence if the request has no challenge, reply or aggressive point. A
        /// Secondary station takes the user from the request; the other side takes it from the last
        /// sent message.
        /// </summary>
        public void DoSendReply(Dnp3AppApdu apduReq)
        {
            DnpAuthentication auth = new DnpAuthentication();
            auth.SequenceNumber = GetChallengeSequence(apduReq);
            auth.UserNumber = (ushort)(this.StationType == Iec.StationType.Secondary ? GetUserKey(apduReq) : UserNumber(this.SendEvent.Apdu));

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.Reply, Dnp.APQualifier.VAR2, 1, 0));
            group[0].PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            Dnp3AppApdu apdu;
            if(StationType == Iec.StationType.Secondary)
            {
                apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse, 0, group);
            }
            else
            {
                apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationRequest, group);
            }

            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = apduReq.ApplicationControl.Uns;
            apdu.ApplicationControl.Con = false;

            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// Builds an AuthenticationResponse with no objects, zero indications and single-fragment
        /// solicited control flags.
        /// </summary>
        public void DoSendNullResponse(Dnp3AppApdu apduReq)
        {
            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            Dnp3AppApdu apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse,
                (Dnp.Indications)0, group);
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;

            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// Increments the key change sequence, then copies the key change method and user number
        /// from the request. When the request has several points, the last one wins.
        /// </summary>
        public void DoSendUpdateKeyChangeResponse(Dnp3AppApdu apduReq)
        {
            this.KeyChangeSequence++;

            DnpAuthentication auth = new DnpAuthentication();
            auth.SequenceNumber = this.KeyChangeSequence;

            foreach (DnpAPObject ap in apduReq.ApplicationObjects)
            {
                foreach (AsePointData pd in ap.PointDataVector)
                {
                    auth.KeyChangeMethod = pd.PointAuthentication.KeyChangeMethod;
                    auth.UserNumber = pd.PointAuthentication.UserNumber;
                }
            }

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.UpdateKeyChangeReply, Dnp.APQualifier.VAR2, 1, 0));
            group[0].PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            Dnp3AppApdu apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse,
                (Dnp.Indications)0, group);
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;

            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// The confirmation carries only the user name held in AuthenticationState.
        /// </summary>
        public void DoSendUpdateKeyConfirm(Dnp3AppApdu apduReq)
        {
            DnpAuthentication auth = new DnpAuthentication();
            auth.UserRoleInfo.Name = this.AuthenticationState.UserName;

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.UpdateKeyChangeConfirmation, Dnp.APQualifier.VAR2, 1, 0));
            group[0].PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            Dnp3AppApdu apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse,
                (Dnp.Indications)0, group);
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = false;
            apdu.ApplicationControl.Con = false;

            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        /// <summary>
        /// Builds an error object with the given user, sequence number and reason, plus a timestamp
        /// from AppOptions.BuildUtcDateTime. A Secondary station sends it as an
        /// AuthenticationResponse and the other side as a Response, with the caller's Uns flag
        /// choosing the direction.
        /// </summary>
        public void DoSendError(bool uns, uint user, uint sequenceNumber, Dnp.ErrorCode reason)
        {
            DnpAuthentication auth = new DnpAuthentication();
            auth.UserNumber = (ushort)user;
            auth.SequenceNumber = sequenceNumber;
            auth.Reason = (byte)reason;

            DnpApplicationGroupCollection group = new DnpApplicationGroupCollection();
            group.Add(new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.Error, Dnp.APQualifier.VAR2, 1, 0));

            AsePointData pd = new AsePointData(new AseObjectId(), PointType.Unknown, auth);
            pd.PointData = new AseTypeData(string.Empty);
            pd.PointData.Timestamp = new VelroNex(AppOptions.BuildUtcDateTime);

            group[0].PointDataVector.Add(pd);

            Dnp3AppApdu apdu;
            if(this.StationType == Iec.StationType.Secondary)
            {
                apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.AuthenticationResponse,
                (Dnp.Indications)0, group);
            }
            else
            {
                apdu = new Dnp3AppApdu(new Dnp.APControl(), Dnp.APFunction.Response,
                (Dnp.Indications)0, group);
            }
            
            apdu.ApplicationControl.Fir = true;
            apdu.ApplicationControl.Fin = true;
            apdu.ApplicationControl.Uns = uns;
            apdu.ApplicationControl.Con = false;

            QueueSend(apdu, DLFunction.ReqUserData, 0, new AsynchState());
        }

        #endregion

        #region Timers

        /// <summary>
        /// Each start uses AppOptions.ResponseTimeout. Expiry calls ReplyTimer_Elapsed, which hands
        /// the timeout to the current state.
        /// </summary>
        public void StartReplyTimer()
        {
            this.ReplyTimer.Start(this.AppOptions.ResponseTimeout, null);
        }

        public void CancelReplyTimer()
        {
            this.ReplyTimer.Stop();
        }

        #endregion

        #region GetSequenceNumbers

        /// <summary>
        /// Returns the sequence number of the first point of the first Challenge, Reply or
        /// Aggressive object. A matching object with no points is skipped, and with no match the
        /// current SendChallengeSequence is returned.
        /// </summary>
        public uint GetChallengeSequence(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                if (ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    switch ((Dnp.APObj120Var)ap.Variation)
                    {
                        case Dnp.APObj120Var.Challenge:
                        case Dnp.APObj120Var.Reply:
                        case Dnp.APObj120Var.Aggressive:
                            foreach (AsePointData pd in ap.PointDataVector)
                            {
                                return pd.PointAuthentication.SequenceNumber;
                            }
                            break;
                    }
                }
            }

            return this.AuthenticationState.SendChallengeSequence;
        }

        /// <summary>
        /// Same search over key status, session key change and update key change variations,
        /// falling back to the current KeyChangeSequence.
        /// </summary>
        public uint GetKeyChangeSequence(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                if (ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    switch ((Dnp.APObj120Var)ap.Variation)
                    {
                        case Dnp.APObj120Var.SessionStatus:
                        case Dnp.APObj120Var.ChangeSessionKey:
                        case Dnp.APObj120Var.UpdateKeyChangeReply:
                        case Dnp.APObj120Var.UpdateKeyChange:
                            foreach (AsePointData pd in ap.PointDataVector)
                            {
                                return pd.PointAuthentication.SequenceNumber;
                            }
                            break;
                    }
                }
            }

            return this.KeyChangeSequence;
        }

        /// <summary>
        /// Returns 0 when the message has no user status change point.
        /// </summary>
        public uint GetStatusChangeSequence(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                if (ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    switch ((Dnp.APObj120Var)ap.Variation)
                    {
                        case Dnp.APObj120Var.UserStatusChange:
                            foreach (AsePointData pd in ap.PointDataVector)
                            {
                                return pd.PointAuthentication.SequenceNumber;
                            }
                            break;
                    }
                }
            }

            return 0;
        }
        #endregion

        #region GetInformation
        /// <summary>
        /// Takes the user number from the first point of the first authentication object of any
        /// variation, or 0 when there is none.
        /// </summary>
        public static uint GetUserKey(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                if (ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    foreach (AsePointData pd in ap.PointDataVector)
                    {
                        return pd.PointAuthentication.UserNumber;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns null when the message has no authentication point.
        /// </summary>
        public static string GetRtuName(Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                if (ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    foreach (AsePointData pd in ap.PointDataVector)
                    {
                        return pd.PointAuthentication.UserRoleInfo.RtuName;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only the first authentication point is checked. It is valid when a key state exists for
        /// the station and that point's user, and a message without authentication points is
        /// invalid.
        /// </summary>
        public bool UserValid(UInt16 rtuId, Dnp3AppApdu apdu)
        {
            foreach (DnpAPObject ap in apdu.ApplicationObjects)
            {
                if (ap.GroupType == Dnp.APObjectType.Authentication)
                {
                    foreach (AsePointData pd in ap.PointDataVector)
                    {
                        Dnp3KeyState keyState = this.AuthenticationKeyState.GetKeyState(rtuId, pd.PointAuthentication.UserNumber);
                        return keyState == null ? false : true;
                    }
                }
            }

            return false;
        }

        #endregion

        #region Timers

        /// <summary>
        /// Timer expiry is reported with the station id given at construction and the timer's
        /// stored context.
        /// </summary>
        private void ReplyTimer_Elapsed(object sender, System.EventArgs e)
        {
            this.State.OnTimeout(this, this.RtuId, this.ReplyTimer.Context);
        }

        #endregion

        #region Events

        /// <summary>
        /// Owners subscribe here. SendQueue receives every outgoing message built by this class,
        /// and the other events carry results and incoming messages passed on by the states.
        /// </summary>
        public event System.EventHandler<Dnp3AppApduEvent> SendQueue;
        public event System.EventHandler<Dnp3AppApduEvent> SendSuccess;
        public event System.EventHandler<Dnp3AppApduEvent> SendFailure;
        public event System.EventHandler<Dnp3AppTimeoutEvent> ResponseTimeout;
        public event System.EventHandler<Dnp3AppApduEvent> Response;
        public event System.EventHandler<Dnp3AppApduEvent> FinalResponse;
        public event System.EventHandler<Dnp3AppApduEvent> ConfirmResponse;
        public event System.EventHandler<Dnp3AppApduEvent> Request;

        #endregion

        #region AGGRESSIVE MODE

        /// <summary>
        /// Returns the function code to send and may add authentication objects to the APDU. The
        /// aggressive object is inserted at index 0 before the MAC object is added, because the MAC
        /// reads its sequence number from ApplicationObjects[0]; a challenge, when added, goes
        /// between them. User is 1 on a Secondary station, otherwise taken from the APDU.
        /// </summary>
        private Dnp.APFunction AddAggressiveGroups(UInt16 rtuId, Dnp3AppApdu apdu)
        {
            uint user = (uint) (this.StationType == Protocols.Iec.StationType.Secondary ? 1 : UserNumber(apdu));
            switch (apdu.ApplicationFunction)
            {
                case Dnp.APFunction.Response:

                    // A response gets objects only when it asks for confirmation and Confirm is
                    // configured as an optional function code; otherwise it falls through to the
                    // general aggressive-mode check below.
                    if (apdu.ApplicationControl.Con)
                    {
                        if (this.AuthenticationOptions.OptionalFunctionCodes.Contains(Dnp.APFunction.Confirm))
                        {
                            if (this.AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction)
                                && this.AuthenticationOptions.AggressiveMode)
                            {
                                // Without a MAC algorithm for this direction, aggressive mode
                                // cannot sign the response, so it is sent unchanged. For example,
                                // with ReceiveChallengeSequence 5 the aggressive object and MAC
                                // both carry 6.
                                if (this.AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) != BaseData.Dnp.MacAlgorithm.None)
                                {
                                    apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, 1));
                                    apdu.ApplicationObjects.Add(AddChallengeObject(0));
                                    apdu.ApplicationObjects.Add(AddMacObject(apdu.ApplicationControl.Uns, 1,
                                        apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                                }
                                else
                                {
                                    return apdu.ApplicationFunction;
                                }
                            }
                            else
                            {
                                // When aggressive mode does not apply, a challenge with user 0 is
                                // still appended, so the confirm that comes back can be
                                // authenticated.
                                apdu.ApplicationObjects.Add(AddChallengeObject(0));
                            }

                            return Dnp.APFunction.Response;
                        }
                    }

                    break;

                case Dnp.APFunction.Unsolicited:
                    // Unsolicited responses are handled only when the user's key status is OK.
                    // Empty ones, such as a startup null message, are returned unchanged, and the
                    // rest follow the same rules as solicited responses.
                    if (this.AuthenticationKeyState.GetKeyStatus(rtuId, (UInt16)user) == Dnp.UpdateKeyStatus.OK)
                    {
                        if (apdu.ApplicationObjects.Count == 0)
                        {
                            return apdu.ApplicationFunction;
                        }

                        if (apdu.ApplicationControl.Con)
                        {
                            if (this.AuthenticationOptions.OptionalFunctionCodes.Contains(Dnp.APFunction.Confirm))
                            {
                                if (this.AuthenticationOptions.OptionalFunctionCodes.Contains(apdu.ApplicationFunction)
                                    && this.AuthenticationOptions.AggressiveMode)
                                {
                                    if (this.AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) != BaseData.Dnp.MacAlgorithm.None)
                                    {
                                        apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, 1));
                                        apdu.ApplicationObjects.Add(AddChallengeObject(0));
                                        apdu.ApplicationObjects.Add(AddMacObject(apdu.ApplicationControl.Uns, 1,
                                            apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                                    }
                                    else
                                    {
                                        return apdu.ApplicationFunction;
                                    }
                                }
                                else
                                {
                                    apdu.ApplicationObjects.Add(AddChallengeObject(0));
                                }

                                return Dnp.APFunction.Unsolicited;
                            }
                        }
                    }
                    break;

                // Confirms always use user 1. They get an aggressive object that reuses the
                // current challenge sequence number and a MAC object, but only with a known MAC
                // algorithm and an OK key.
                case Dnp.APFunction.Confirm:
                    user = 1;
                    if (this.AuthenticationOptions.OptionalFunctionCodes.Contains(Dnp.APFunction.Confirm)
                        && this.AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) != BaseData.Dnp.MacAlgorithm.None
                        && this.AuthenticationKeyState.GetKeyStatus(rtuId, (UInt16)user) == Dnp.UpdateKeyStatus.OK)
                    {
                        apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, (UInt16)user));
                        apdu.ApplicationObjects.Add(AddMacObject(apdu.ApplicationControl.Uns, (UInt16)user,
                            apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                    }

                    return Dnp.APFunction.Confirm;
            }

            // Requests, and responses not handled above, get aggressive and MAC objects only in
            // aggressive mode, and only if the message is classed as a critical ASDU, a MAC
            // algorithm is known and the key is OK.
            if (this.AuthenticationOptions.AggressiveMode)
            {
                if (this.AuthenticationState.ParseApplicationMessage(this.AuthenticationKeyState,
                    apdu.ApplicationFunction, apdu.ApplicationObjects,
                    this.AuthenticationOptions.OptionalFunctionCodes) == SecureAuthenticationType.CriticalAsdu)
                {
                    if (this.AuthenticationState.ChallengeMacAlgorithm(apdu.ApplicationControl.Uns) != BaseData.Dnp.MacAlgorithm.None
                        && this.AuthenticationKeyState.GetKeyStatus(rtuId, (UInt16)user) == Dnp.UpdateKeyStatus.OK)
                    {
                        apdu.ApplicationObjects.Insert(0, AddAgressiveObject(apdu.ApplicationFunction, (UInt16)user));
                        apdu.ApplicationObjects.Add(AddMacObject(apdu.ApplicationControl.Uns, (UInt16)user,
                            apdu.ApplicationObjects[0].PointDataVector[0].PointAuthentication.SequenceNumber));
                    }
                }
            }

            return apdu.ApplicationFunction;
        }

        /// <summary>
        /// For anything but a confirm, ReceiveChallengeSequence is incremented first, so the object
        /// carries the new number; a confirm reuses the current one. Each increment also advances
        /// the key exchange counter, with the same NotInit reset on a Secondary station.
        /// </summary>
        private DnpAPObject AddAgressiveObject(Dnp.APFunction apFunction, UInt16 user)
        {
            // Only increment the sequence number if the message is a critical function.
            // Confirmation messages contain the challenge sequence number for
            // the message being confirmed.
            if (apFunction != Dnp.APFunction.Confirm)
            {
                this.AuthenticationState.ReceiveChallengeSequence += 1;

                if (this.AuthenticationKeyExchange.Increment())
                {
                    switch (this.StationType)
                    {
                        case Protocols.Iec.StationType.Secondary:
                            this.AuthenticationKeyState.Reset(Dnp.UpdateKeyStatus.NotInit,
                                Dnp3GroupParserBuilder.KeySize(AuthenticationOptions.KeyWrapAlgorithm));
                            break;
                    }
                }
            }

            DnpAuthentication auth = new DnpAuthentication();
            auth.SequenceNumber = AuthenticationState.ReceiveChallengeSequence;
            auth.UserNumber = user;

            DnpAPObject ap = new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.Aggressive, Dnp.APQualifier.SF08, 1, 0);
            ap.PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            return ap;
        }

        /// <summary>
        /// The MAC value is a zero-filled placeholder sized for the MAC algorithm of this
        /// direction, the network connection and version 5. Each MAC object built also increments
        /// KeyChangeCounter.
        /// </summary>
        private BaseData.DnpAPObject AddMacObject(bool uns, ushort user, uint sequence)
        {
            ByteVector bv = new ByteVector(new byte[Dnp3GroupParserBuilder.MacSize(AuthenticationState.ChallengeMacAlgorithm(uns),
                AppOptions.NetworkConnection, Dnp.AuthenticationVersion.V5)]);
            AseTypeData ptr = new AseTypeData(bv); 

            DnpAuthentication auth = new DnpAuthentication();
            auth.SequenceNumber = sequence;
            auth.UserNumber = user;

            DnpAPObject ap = new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.Mac, Dnp.APQualifier.VAR2, 1, 0);
            ap.PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            ap.PointDataVector[0].PointData = ptr;

            this.AuthenticationState.KeyChangeCounter += 1;

            return ap;
        }

        private DnpAPObject AddChallengeObject(ushort user)
        {
            // The counter is incremented before use, so challenges from here and from
            // DoSendChallenge share one increasing series.
            AuthenticationState.SendChallengeSequence += 1;

            DnpAuthentication auth = new DnpAuthentication();
            auth.SequenceNumber = AuthenticationState.SendChallengeSequence;
            auth.UserNumber = user;
            auth.HmacAlgorithm = AuthenticationOptions.HmacAlgorithm;
            auth.Reason = (byte)Dnp.ReasonCode.INITIAL;

            DnpAPObject ap = new DnpAPObject(Dnp.APObjectType.Authentication,
                (byte)Dnp.APObj120Var.Challenge, Dnp.APQualifier.VAR2, 1, 0);
            ap.PointDataVector.Add(
                new AsePointData(new AseObjectId(), PointType.Unknown, auth));

            return ap;
        }

        #endregion Aggressive mode

        #region User Roles

        /// <summary>
        /// Removes the named key from the configured CNG storage provider when it exists. Empty
        /// names are ignored, and CryptographicException is swallowed so that a key that cannot be
        /// removed does not stop the user change.
        /// </summary>
        private void DeletePrivateKey(string keyName)
        {
            try
            {
                if (!String.IsNullOrEmpty(keyName))
                {
                    System.Security.Cryptography.CngProvider provider = new System.Security.Cryptography.CngProvider(this.AuthenticationOptions.KeyStorageProvider);
                    if (System.Security.Cryptography.CngKey.Exists(keyName, provider))
                    {
                        System.Security.Cryptography.CngKey key = System.Security.Cryptography.CngKey.Open(keyName, provider);
                        if (key != null)
                        {
                            key.Delete();
                            key.Dispose();
                        }
                    }
                }
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
            }
        }

        /// <summary>
        /// Returns the lowest user number from 2 upward not used for this RTU name. For example,
        /// with 2, 3 and 5 taken the result is 4. Numbers 0 and 1 are not handed out here, and
        /// 65535 comes back when 2 to 65534 are all taken.
        /// </summary>
        private UInt16 NextUser(string rtuName)
        {
            UInt16 user;
            for (user = 2; user < UInt16.MaxValue; user++)
            {
                IEnumerable<Dnp3SAV5User> filter = AuthenticationAsymmetricKeys.Users.Where(s => s.RtuName == rtuName && s.User == user);
                if (filter.Count<Dnp3SAV5User>() == 0)
                {
                    return user;
                }
            }

            return UInt16.MaxValue;
        }

        /// <summary>
        /// Applies one add, change or delete to the user table, matching users by RTU name and by
        /// the UTF-8 user name with NULs removed. It returns the user number affected, or 0 when
        /// nothing matched. An empty RoleIds list makes First throw InvalidOperationException,
        /// which the callers turn into false.
        /// </summary>
        private ushort ChangeUserRole(string rtuName, ushort rtuId, BaseData.UserRoleInfo userInfo)
        {
            ushort user = 0;

            string userName = Encoding.UTF8.GetString(userInfo.Name.Items.ToArray()).Replace("\0", "");

            switch (userInfo.Operation)
            {
                // Key state and private key are removed only for matches that have a key state,
                // and only those set the returned number. Every match is then removed from the
                // list after the loop, because the list cannot be changed while foreach walks it.
                case Dnp.UserStatusOperation.Delete:
                    foreach (Dnp3SAV5User u in AuthenticationAsymmetricKeys.Users)
                    {
                        if (u.RtuName == rtuName && u.UserName == userName)
                        {
                            Dnp3KeyState keyState = AuthenticationKeyState.GetKeyState(rtuId, u.User);
                            if (keyState != null)
                            {
                                AuthenticationKeyState.Remove(keyState);

                                DeletePrivateKey(u.PrivateKeyName);

                                user = u.User;
                            }
                        }
                    }
                    AuthenticationAsymmetricKeys.Users.RemoveAll(s => s.RtuName == rtuName && s.UserName == userName);
                    break;
                case Dnp.UserStatusOperation.Add:
                    foreach (Dnp3SAV5User u in AuthenticationAsymmetricKeys.Users)
                    {
                        if (u.RtuName == rtuName && u.UserName == userName)
                        {
                            DeletePrivateKey(u.PrivateKeyName);
                            // Expiry counts days from now; the four-argument TimeSpan takes days
                            // first. For example, Expiry 30 gives now plus 30 days.
                            u.UserExpiry = DateTime.Now + new TimeSpan((int)userInfo.Expiry, 0, 0, 0);
                            u.UserRole = userInfo.RoleIds.First();
                            u.UserAor = userInfo.AreaOfResponsibility;
                            u.PublicKey = Certificate.SubjectPublicDsaKeyInfo(userInfo.PublicKey.Items.ToArray());
                            user = u.User;
                        }
                    }

                    // If no entry matched, a new user is added under the next free number for the
                    // RTU; otherwise the existing entry was updated in place above.
                    IEnumerable<Dnp3SAV5User> filter = AuthenticationAsymmetricKeys.Users.Where(s => s.RtuName == rtuName && s.UserName == userName);
                    if (filter.Count<Dnp3SAV5User>() == 0)
                    {
                        user = NextUser(rtuName);
                        AuthenticationAsymmetricKeys.Users.Add(new Dnp3SAV5User(rtuName, user, userName,
                            userInfo.Expiry, userInfo.RoleIds.First(), userInfo.AreaOfResponsibility,
                            Certificate.SubjectPublicDsaKeyInfo(userInfo.PublicKey.Items.ToArray())));
                    }

                    break;
                // Change updates only existing users: expiry, first role and, when the certificate
                // yields a non-empty key, the public key. The area of responsibility is not
                // touched, and an unknown user returns 0.
                case Dnp.UserStatusOperation.Change:
                    foreach (Dnp3SAV5User u in AuthenticationAsymmetricKeys.Users)
                    {
                        if (u.RtuName == rtuName && u.UserName == userName)
                        {
                            DeletePrivateKey(u.PrivateKeyName);
                            u.UserExpiry = DateTime.Now + new TimeSpan((int)userInfo.Expiry, 0, 0, 0);
                            u.UserRole = userInfo.RoleIds.First();
                            string newPublicKey = Certificate.SubjectPublicDsaKeyInfo(userInfo.PublicKey.Items.ToArray());
                            if (!String.IsNullOrEmpty(newPublicKey))
                            {
                                u.PublicKey = newPublicKey;
                            }
                            user = u.User;
                        }
                    }
                    break;
            }

            return user;
        }

        /// <summary>
        /// For critical functions, the first point's user number is used when it is non-zero.
        /// Otherwise, and for non-critical functions or messages without points, the configured
        /// user applies.
        /// </summary>
        private ushort UserNumber(Dnp3AppApdu apdu)
        {
            if (IsCritical(apdu.ApplicationFunction, this.AuthenticationOptions.OptionalFunctionCodes))
            {
                foreach (DnpAPObject ap in apdu.ApplicationObjects)
                {
                    foreach (AsePointData pd in ap.PointDataVector)
                    {
                        return pd.PointAuthentication.UserNumber != 0 ? pd.PointAuthentication.UserNumber : (ushort)this.AuthenticationOptions.User;
                    }
                }
            }

            return (ushort)this.AuthenticationOptions.User;
        }

        /// <summary>
        /// A function is critical unless its authentication class attribute says Optional. Optional
        /// functions become critical too when they appear in the configured optional function
        /// codes. For example, an Optional-class function in that list counts as critical.
        /// </summary>
        private bool IsCritical(Dnp.APFunction function, ListCollection<Dnp.APFunction> optionalFunctionCodes)
        {
            return (Attributes.AuthenticationClassAttribute(typeof(Dnp.APFunction), function.ToString())
                            != Dnp.AuthenticationClass.Optional
                || optionalFunctionCodes.Contains(function));
        }

        #endregion User Roles

        #region Raise Events

        /// <summary>
        /// Each raise method checks for subscribers and then calls them synchronously on the
        /// caller's thread, wrapping the data in a new event args object.
        /// </summary>
        private void RaiseSendQueue(Dnp3AppApdu apdu, DLFunction dlFunction, int numRetries, object context)
        {
            if (this.SendQueue != null)
            {
                SendQueue(this, new Dnp3AppApduEvent(apdu, dlFunction, numRetries, context));
            }
        }

        protected void RaiseSendSuccess(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            if (this.SendSuccess != null)
            {
                SendSuccess(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        protected void RaiseSendFailure(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            if (this.SendFailure != null)
            {
                SendFailure(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        protected void RaiseResponseTimout(object context)
        {
            if (this.ResponseTimeout != null)
            {
                ResponseTimeout(this, new Dnp3AppTimeoutEvent(context));
            }
        }

        private void RaiseResponse(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            if (this.Response != null)
            {
                Response(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        private void RaiseFinalResponse(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            if (this.FinalResponse != null)
            {
                FinalResponse(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        private void RaiseConfirmResponse(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            if (this.ConfirmResponse != null)
            {
                ConfirmResponse(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        private void RaiseRequest(Dnp3AppApdu apdu, TransportDnp3 transport,
            VelroNex startTime, VelroNex endTime, object context)
        {
            if (this.Request != null)
            {
                Request(this, new Dnp3AppApduEvent(apdu, transport, startTime, endTime, context));
            }
        }

        #endregion Raise Events
    }
}
