/*
 * Runs the idle state of a DNP3 security channel. The channel holds this one shared state object
 * and calls into it for each outgoing send, each send result, each incoming request, solicited or
 * unsolicited response, timeout and idle tick. Incoming apdus arrive already classified by a
 * Dnp3AppSaV5StateEvent. Per event, the handlers choose which security counters change, whether
 * the apdu goes up through DoRequest or DoFinalResponse, and whether an answer goes out: a
 * challenge, reply, key status, confirm or error. Before most answers the handler moves
 * channel.State to a send state, so later events are handled there. The ErrorMessagesSent counter
 * caps how many error replies go out.
 */
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using Protocols.Iec;

namespace Protocols.Dnp3.SaV5
{
    /// <summary>
    /// Holds no per-channel data; everything it reads or changes lives on the Dnp3AppSaV5Channel
    /// passed into each call, which is why a single static instance can serve any channel that is
    /// idle.
    /// </summary>
    public class Dnp3AppSaV5ChannelStateIdle : Dnp3AppSaV5ChannelStateBase
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read of Instance creates the
        /// object.
        /// </summary>
        protected static Dnp3AppSaV5ChannelStateIdle instance = null;

        internal static Dnp3AppSaV5ChannelStateIdle Instance
        {
            get
            {
                // lockObject is not declared in this class. Holding it around both the null check
                // and the creation means two threads reading Instance at the same moment still get
                // one shared object, never two.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateIdle();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Idle does not transmit directly. The retry count is stored on the channel, and the apdu,
        /// data link function, count and context are handed to the channel's send queue; the state
        /// is left unchanged.
        /// </summary>
        public override void Send(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu,
            DLFunction dlFunction, int numRetries, object context)
        {
            channel.NumberRetries = numRetries;
            channel.QueueSend(apdu, dlFunction, numRetries, context);
        }

        /// <summary>
        /// A finished send is forwarded to the channel as is. The stateEvent is not examined, and
        /// channel.State is not changed, so the channel stays idle afterwards.
        /// </summary>
        public override void OnSendSuccess(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
        }

        /// <summary>
        /// A failed send is forwarded the same way as a successful one; no retry is started and no
        /// state change is made here.
        /// </summary>
        public override void OnSendFailure(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            channel.DoSendFailure(apdu, transport, startTime, endTime, context);
        }

        /// <summary>
        /// Dispatches an incoming request by its event. Plain events and events not listed pass the
        /// apdu up through DoRequest. Security events update counters and may record keys,
        /// challenges, user status, certificates or update keys before answering. With StationType
        /// None, counters still change and some hand-offs still happen, but every answer this
        /// method would send is suppressed.
        /// </summary>
        public override void OnRequest(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            switch (stateEvent)
            {
                // None and Null carry nothing for the security layer to check, so only the station
                // type decides whether the apdu goes up.
                case Dnp3AppSaV5StateEvent.None:
                case Dnp3AppSaV5StateEvent.Null:
                    {
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoRequest(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // A critical request is counted and deferred through DoProcessDeferCritical, then
                // a challenge goes out for AuthenticationOptions.User. The state is switched to
                // the expect-reply state before the challenge is sent, so the peer's reply is
                // handled there and not by idle.
                case Dnp3AppSaV5StateEvent.CriticalAsdu:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.CriticalMessagesReceived);
                        channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);
                        if (channel.StationType != StationType.None)
                        {
                            channel.State = Dnp3AppSaV5ChannelStateSendExpectReplyResponse.Instance;
                            channel.DoSendChallenge(apdu, channel.AuthenticationOptions.User);
                        }
                        break;
                    }
                // A reply arriving while idle answers no challenge sent from this state, so it is
                // counted as both unexpected and discarded; even so, the apdu is still passed up
                // as an ordinary request.
                case Dnp3AppSaV5StateEvent.ReplyOk:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.StationType != StationType.None)
                        {
                            channel.DoRequest(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // Handled exactly like ReplyOk. In this state the result of checking the reply
                // does not change what is counted or whether the apdu goes up.
                case Dnp3AppSaV5StateEvent.ReplyInvalid:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.StationType != StationType.None)
                        {
                            channel.DoRequest(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // Error and AuthError from the peer are only counted in ErrorMessagesReceived; no
                // error is sent back and the apdu still goes up.
                case Dnp3AppSaV5StateEvent.Error:
                case Dnp3AppSaV5StateEvent.AuthError:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesReceived);

                        if (channel.StationType != StationType.None)
                        {
                            channel.DoRequest(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // A key status request is answered only if UserValid accepts it for the RTU id of
                // this transport's data link. A valid one resets RekeysRestarts and gets a key
                // status response from the SendIdle state. An invalid one gets no key status
                // answer: it is counted as unexpected and discarded and then passed up as a plain
                // request.
                case Dnp3AppSaV5StateEvent.KeyStatusRequest:
                    {
                        if (channel.UserValid(transport.DataLink.RtuId(), apdu))
                        {
                            channel.DoStatisticsReset(Dnp3SecurityStatistics.RekeysRestarts);

                            if (channel.StationType != StationType.None)
                            {
                                channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                                channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
                            }
                        }
                        else 
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                            if (channel.StationType != StationType.None)
                            {
                                channel.DoRequest(apdu, transport, startTime, endTime, context);
                            }
                        }
                        break;
                    }
                // Only accepted when AuthenticationOptions.AggressiveMode is on. The apdu is first
                // processed by DoProcessAggressive and counted as a successful authentication,
                // then DoProcessUserRoles checks the RTU name and user key read from the apdu.
                // Only if that check passes does the request go up.
                case Dnp3AppSaV5StateEvent.AggressiveOk:
                    {
                        if (channel.AuthenticationOptions.AggressiveMode)
                        {
                            channel.DoProcessAggressive(apdu);
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);

                            if (channel.StationType != StationType.None)
                            {
                                if (channel.DoProcessUserRoles(Dnp3AppSaV5Channel.GetRtuName(apdu), Dnp3AppSaV5Channel.GetUserKey(apdu), apdu))
                                { 
                                    // Objects of group 120 with variation 3 or 9 are taken out of
                                    // the apdu before it goes up, so DoRequest sees only the
                                    // remaining objects. The group is given as a number, hence the
                                    // cast to APObjectType.
                                    apdu.ApplicationObjects.RemoveAll(ap => (ap.GroupType == (APObjectType) 120) && ((ap.Variation == 3) || (ap.Variation == 9)));

                                    channel.DoRequest(apdu, transport, startTime, endTime, context);
                                }
                                else
                                {
                                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthorizationFailures);
                                    // Error replies are capped. With MaxErrorMessagesSent 3 and 3
                                    // already sent, 3 < 3 fails, so the authorization failure is
                                    // counted but no error goes out. Within this class only
                                    // KeyChangeOk resets ErrorMessagesSent and so reopens the cap.
                                    if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                                    {
                                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                        // turn around and reply
                                        channel.State = Instance;
                                        // The first argument is false on the request and solicited
                                        // response paths and true on the unsolicited path. The
                                        // sequence passed is read from the rejected apdu by
                                        // GetChallengeSequence.
                                        channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                            channel.GetChallengeSequence(apdu), ErrorCode.AuthorizationFailed);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With aggressive mode off, the apdu is counted as unexpected and
                            // discarded, and it is never passed up; the only possible reaction is
                            // an AggressiveModeNotSupported error.
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                            // The cap and the station type are tested together here, so with
                            // StationType None ErrorMessagesSent is not advanced. In OnResponse
                            // the counter is advanced before the station type is checked, so there
                            // it grows even when nothing is sent.
                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent &&
                                channel.StationType != StationType.None)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                // turn around and reply
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetChallengeSequence(apdu), ErrorCode.AggressiveModeNotSupported);
                            }
                        }
                        break;

                    }
                // A failed aggressive check never passes the apdu up. With the mode on it is
                // counted as an authentication failure and answered with AuthenticationFailed;
                // with the mode off it is handled like any aggressive message the channel does not
                // accept.
                case Dnp3AppSaV5StateEvent.AggressiveInvalid:
                    {
                        if (channel.AuthenticationOptions.AggressiveMode)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);

                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent &&
                                channel.StationType != StationType.None)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                                // turn around and reply
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetChallengeSequence(apdu), ErrorCode.AuthenticationFailed);
                            }
                        }
                        else
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent &&
                                channel.StationType != StationType.None)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                                // turn around and reply
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetChallengeSequence(apdu), ErrorCode.AggressiveModeNotSupported);
                            }
                        }
                        break;
                    }
                // A good key change bumps SessionKeyChanges and resets both ErrorMessagesSent and
                // RekeysAuthenticationFailure, so after it the error cap starts again from zero.
                // The key is then recorded for this RTU id and the apdu's user, and a key status
                // response is sent from SendIdle. The apdu is not passed up.
                case Dnp3AppSaV5StateEvent.KeyChangeOk:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SessionKeyChanges);
                        channel.DoStatisticsReset(Dnp3SecurityStatistics.ErrorMessagesSent);
                        channel.DoStatisticsReset(Dnp3SecurityStatistics.RekeysAuthenticationFailure);
                        
                        // The RTU id comes from the transport's data link and the user from the
                        // apdu; the same pair is used by the key status response that follows.
                        channel.DoProcessKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));

                        if (channel.StationType != StationType.None)
                        {
                            // do status response
                            channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                            channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
                        }
                        break;
                    }
                case Dnp3AppSaV5StateEvent.KeyChangeInvalid:
                    {
                        // The invalid key change is counted and recorded, and a key status response
                        // is still sent, so the peer learns the key was not accepted.
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.FailedSessionKeyChanges);
                        // Uses the same RTU id and user lookup as the valid case; only the
                        // recording method differs, and no counter is reset.
                        channel.DoProcessInvalidKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));

                        if (channel.StationType != StationType.None)
                        {
                            // do status response
                            channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                            channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
                        }
                        break;
                    }
                // The challenge is processed, and DoRequest runs whatever the station type is.
                // Unless AppParameters.DisableReply is set or the station type is None, a reply
                // goes out from SendIdle. Example: DisableReply false and StationType Primary give
                // processing, hand-off and reply; DisableReply true gives processing and hand-off
                // only.
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                    {
                        channel.DoProcessChallenge(apdu);
                        channel.DoRequest(apdu, transport, startTime, endTime, context);

                        if (!channel.AppParameters.DisableReply && channel.StationType != StationType.None)
                        {
                            channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                            channel.DoSendReply(apdu);
                        }
                        break;
                    }

                // A valid user status change is stored for this RTU id and passed up, then
                // acknowledged with a null response unless replies are disabled or the station
                // type is None.
                case Dnp3AppSaV5StateEvent.UserStatusChangeOk:
                    {
                        channel.DoProcessUserStatusChange(transport.DataLink.RtuId(), apdu);
                        channel.DoRequest(apdu, transport, startTime, endTime, context);

                        if (!channel.AppParameters.DisableReply && channel.StationType != StationType.None)
                        {
                            channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                            channel.DoSendNullResponse(apdu);
                        }
                        break;
                    }
                // An invalid status change is counted as discarded and never reaches DoRequest.
                // While under the cap an InvalidSignature error goes out, carrying the sequence
                // read by GetStatusChangeSequence. Here ErrorMessagesSent advances before the
                // station type is checked.
                case Dnp3AppSaV5StateEvent.UserStatusChangeInvalid:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // do status response
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetStatusChangeSequence(apdu), ErrorCode.InvalidSignature);
                            }
                        }

                        break;
                    }
                // A valid user certificate is recorded for this RTU id and passed up, then
                // acknowledged with a null response under the same DisableReply and station type
                // conditions as a user status change.
                case Dnp3AppSaV5StateEvent.UserCertificateOk:
                    {
                        channel.DoProcessUserCertificate(transport.DataLink.RtuId(), apdu);
                        channel.DoRequest(apdu, transport, startTime, endTime, context);

                        if (!channel.AppParameters.DisableReply && channel.StationType != StationType.None)
                        {
                            channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                            channel.DoSendNullResponse(apdu);
                        }
                        break;
                    }
                // An invalid certificate is dropped and counted as discarded. The error sent while
                // under the cap uses InvalidCertificationData together with the status change
                // sequence.
                case Dnp3AppSaV5StateEvent.UserCertificateInvalid:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // do status response
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetStatusChangeSequence(apdu), ErrorCode.InvalidCertificationData);
                            }
                        }

                        break;

                    }
                // The result of DoProcessUpdateKeyChangeRequest picks the branch. False drops the
                // request and may send AuthenticationFailed with the sequence from
                // GetKeyChangeSequence. True passes the request up and, unless replies are
                // disabled, answers with an update key change response from SendIdle.
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeRequest:
                    {
                        if (!channel.DoProcessUpdateKeyChangeRequest(apdu))
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                if (channel.StationType != StationType.None)
                                {
                                    // do status response
                                    channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                        channel.GetKeyChangeSequence(apdu), ErrorCode.AuthenticationFailed);
                                }
                            }
                        }
                        else
                        {
                            channel.DoRequest(apdu, transport, startTime, endTime, context);

                            if (!channel.AppParameters.DisableReply && channel.StationType != StationType.None)
                            {
                                channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                                channel.DoSendUpdateKeyChangeResponse(apdu);
                            }
                        }
                        break;
                    }
                // Counted both as a successful authentication and as an update key change. The
                // update key is processed before the request goes up, and a confirm follows unless
                // replies are disabled.
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeOk:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UpdateKeyChanges);

                        channel.DoProcessUpdateKeyChange(apdu);
                        channel.DoRequest(apdu, transport, startTime, endTime, context);

                        if (!channel.AppParameters.DisableReply && channel.StationType != StationType.None)
                        {
                            channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                            channel.DoSendUpdateKeyConfirm(apdu);
                        }
                        break;
                    }
                // Dropped without a hand-off. While under the cap an AuthenticationFailed error
                // goes out with the key change sequence.
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeInvalid:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // do status response
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetKeyChangeSequence(apdu), ErrorCode.AuthenticationFailed);
                            }
                        }

                        break;

                    }
                // Only SuccessfulAuthentication is bumped; no key is processed here before the
                // request goes up and a confirm is sent.
                case Dnp3AppSaV5StateEvent.UpdateKeyAuthOk:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);
                        channel.DoRequest(apdu, transport, startTime, endTime, context);

                        if (!channel.AppParameters.DisableReply && channel.StationType != StationType.None)
                        {
                            channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                            channel.DoSendUpdateKeyConfirm(apdu);
                        }
                        break;
                    }
                // Same handling as UpdateKeyChangeInvalid: counted as discarded, not passed up,
                // and answered with AuthenticationFailed while under the cap.
                case Dnp3AppSaV5StateEvent.UpdateKeyAuthInvalid:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // do status response
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetKeyChangeSequence(apdu), ErrorCode.AuthenticationFailed);
                            }
                        }

                        break;

                    }
                // An invalid challenge is answered with AuthenticationFailed, using the challenge's
                // sequence.
                case Dnp3AppSaV5StateEvent.ChallengeInvalid:
                    {
                        // Counted as discarded and never passed up; ErrorMessagesSent advances
                        // before the station type is checked.
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // do status response
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetChallengeSequence(apdu), ErrorCode.AuthenticationFailed);
                            }
                        }
                        break;
                    }
                // TransportDropped and every event without its own case, such as the key status
                // results or the unsolicited events, fall back to a plain hand-off.
                case Dnp3AppSaV5StateEvent.TransportDropped:
                default:
                    {
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoRequest(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles solicited responses the way OnRequest handles requests, but data goes up through
        /// DoFinalResponse. Key status results have their own cases here. Key change, user status,
        /// certificate and update key events have none, so they reach the default and are passed up
        /// unchecked.
        /// </summary>
        public override void OnResponse(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport,
            Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
        {
            switch (stateEvent)
            {
                // Plain responses are passed up as final, gated only by the station type.
                case Dnp3AppSaV5StateEvent.None:
                case Dnp3AppSaV5StateEvent.Null:
                    {
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // A critical response is deferred and challenged only if the station is Secondary
                // or the update key status for this RTU id and AuthenticationOptions.User is OK.
                // The challenge here is for user 1, not the configured user. Example: a Primary
                // station whose key status is NotInit skips the challenge and instead sends a key
                // status request; this response is not processed further here.
                case Dnp3AppSaV5StateEvent.CriticalAsdu:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.CriticalMessagesReceived);
                        if (channel.StationType == StationType.Secondary ||
                            channel.AuthenticationKeyState.GetKeyStatus(transport.DataLink.RtuId(), channel.AuthenticationOptions.User) == UpdateKeyStatus.OK)
                        {
                            channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);

                            if (channel.StationType != StationType.None)
                            {
                                channel.State = Dnp3AppSaV5ChannelStateSendExpectReplyResponse.Instance;
                                channel.DoSendChallenge(apdu, 1u);
                            }
                        }
                        else if (channel.StationType != StationType.None)
                        {
                            // The expect-key-status state is set before the request goes out, so
                            // the key status response is handled by that state.
                            channel.State = Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse.Instance;
                            channel.DoSendKeyStatusRequest();
                        }

                        break;
                    }
                // As with requests, a reply in idle is counted as unexpected and discarded but is
                // still passed up as final.
                case Dnp3AppSaV5StateEvent.ReplyOk:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                     
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                case Dnp3AppSaV5StateEvent.ReplyInvalid:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.StationType != StationType.None)
                        {
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // Error objects in a response are only counted; the response is still passed up as
                // final.
                case Dnp3AppSaV5StateEvent.Error:
                case Dnp3AppSaV5StateEvent.AuthError:
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesReceived);

                        if (channel.StationType != StationType.None)
                        {
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // The same checks as aggressive requests, ending in DoFinalResponse instead of
                // DoRequest; the group 120 variation 3 and 9 objects are removed first in the same
                // way.
                case Dnp3AppSaV5StateEvent.AggressiveOk:
                    {
                        if (channel.AuthenticationOptions.AggressiveMode)
                        {
                            channel.DoProcessAggressive(apdu);
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);

                            if (channel.StationType != StationType.None)
                            {
                                if (channel.DoProcessUserRoles(Dnp3AppSaV5Channel.GetRtuName(apdu), Dnp3AppSaV5Channel.GetUserKey(apdu), apdu))
                                {
                                    apdu.ApplicationObjects.RemoveAll(ap => (ap.GroupType == (APObjectType) 120) && ((ap.Variation == 3) || (ap.Variation == 9)));

                                    channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                                }
                                else
                                {
                                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthorizationFailures);
                                    if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                                    {
                                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                        // turn around and reply
                                        channel.State = Instance;
                                        channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                            channel.GetChallengeSequence(apdu), ErrorCode.AuthorizationFailed);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With aggressive mode off nothing is passed up. The counters change,
                            // and ErrorMessagesSent also advances while under the cap even if
                            // StationType None then stops the send.
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                if (channel.StationType != StationType.None)
                                {
                                    // turn around and reply
                                    channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                        channel.GetChallengeSequence(apdu), ErrorCode.AggressiveModeNotSupported);
                                }
                            }
                        }
                        break;
                    }
                // Same split as for requests, but each branch advances ErrorMessagesSent before
                // the station type is checked.
                case Dnp3AppSaV5StateEvent.AggressiveInvalid:
                    {
                        if (channel.AuthenticationOptions.AggressiveMode)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);

                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                if (channel.StationType != StationType.None)
                                {
                                    // turn around and reply
                                    channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                        channel.GetChallengeSequence(apdu), ErrorCode.AuthenticationFailed);
                                }
                            }
                        }
                        else
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                if (channel.StationType != StationType.None)
                                {
                                    // turn around and reply
                                    channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                        channel.GetChallengeSequence(apdu), ErrorCode.AggressiveModeNotSupported);
                                }
                            }
                        }
                        break;
                    }
                // The challenge is processed first. Then, if the apdu's Con bit is clear and
                // replies are enabled, the data goes up through DoResponse, not DoFinalResponse,
                // and a reply is sent from SendIdle. Otherwise it is treated as final. Example:
                // Con false and DisableReply false give DoResponse plus a reply; Con true gives
                // DoFinalResponse and no reply.
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                    {
                        channel.DoProcessChallenge(apdu);
                        if (channel.StationType != StationType.None)
                        {
                            if (!apdu.ApplicationControl.Con && !channel.AppParameters.DisableReply)
                            {
                                channel.DoResponse(apdu, transport, startTime, endTime, context);

                                channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                                channel.DoSendReply(apdu);
                            }
                            else
                            {
                                channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                            }
                        }
                        break;
                    }
                // Key status results only record the outcome for this RTU id and user and pass the
                // response up as final; the channel stays idle.
                case Dnp3AppSaV5StateEvent.KeyStatusNotOk:
                    {
                        // Log that the key is new but not updated
                        channel.DoProcessInvalidKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                case Dnp3AppSaV5StateEvent.KeyStatusOk:
                    {
                        // Log that the key has been updated
                        channel.DoProcessKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
                // TransportDropped and every event without its own case pass the response up as
                // final, gated only by the station type.
                case Dnp3AppSaV5StateEvent.TransportDropped:
                default:
                    {
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles unsolicited responses for five events. Any other event matches no case, so the
        /// apdu is neither counted nor passed up. Error replies on this path pass true as the first
        /// argument of DoSendError, whereas OnRequest and OnResponse pass false.
        /// </summary>
        public override void OnUnsolResponse(Dnp3AppSaV5Channel channel, Dnp3AppSaV5Channel solChannel,
            Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent, 
            VelroNex startTime, VelroNex endTime, object context)
        {
            switch (stateEvent)
            {
                // A non-critical unsolicited response needs no authentication and goes up as
                // final.
                case Dnp3AppSaV5StateEvent.UnsolicitedNonCriticalAsdu:
                {
                    if (channel.StationType != StationType.None)
                    {
                        channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    }
                    break;
                }
                // Uses the same gate as a critical solicited response, again challenging for user
                // 1. There is no key status fallback: if the station is not Secondary and the key
                // status is not OK, the message is counted in CriticalMessagesReceived and nothing
                // else happens.
                case Dnp3AppSaV5StateEvent.UnsolicitedCriticalAsdu:
                {
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.CriticalMessagesReceived);
                    if (channel.StationType == StationType.Secondary ||
                        channel.AuthenticationKeyState.GetKeyStatus(transport.DataLink.RtuId(), channel.AuthenticationOptions.User) == UpdateKeyStatus.OK)
                    {
                        channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);

                        if (channel.StationType != StationType.None)
                        {
                            channel.State = Dnp3AppSaV5ChannelStateSendExpectReplyResponse.Instance;
                            channel.DoSendChallenge(apdu, 1u);
                        }
                    }

                    break;
                }
                // Matches the aggressive handling in OnResponse, apart from the true flag passed
                // to DoSendError when aggressive mode is off.
                case Dnp3AppSaV5StateEvent.AggressiveOk:
                {
                    if (channel.AuthenticationOptions.AggressiveMode)
                    {
                        channel.DoProcessAggressive(apdu);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);

                        if (channel.StationType != StationType.None)
                        {
                            if (channel.DoProcessUserRoles(Dnp3AppSaV5Channel.GetRtuName(apdu), Dnp3AppSaV5Channel.GetUserKey(apdu), apdu))
                            {
                                apdu.ApplicationObjects.RemoveAll(ap => (ap.GroupType == (APObjectType)120) && ((ap.Variation == 3) || (ap.Variation == 9)));

                                channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                            }
                            else
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthorizationFailures);
                                if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                                {
                                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                                    // turn around and reply
                                    channel.State = Instance;
                                    channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                        channel.GetChallengeSequence(apdu), ErrorCode.AuthorizationFailed);
                                }
                            }
                        }
                    }
                    else
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // turn around and reply
                                channel.DoSendError(true, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetChallengeSequence(apdu), ErrorCode.AggressiveModeNotSupported);
                            }
                        }
                    }
                    break;
                }
                // Matches OnResponse, except that both error paths pass true to DoSendError.
                case Dnp3AppSaV5StateEvent.AggressiveInvalid:
                {
                    if (channel.AuthenticationOptions.AggressiveMode)
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // turn around and reply
                                channel.DoSendError(true, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetChallengeSequence(apdu), ErrorCode.AuthenticationFailed);
                            }
                        }
                    }
                    else
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);

                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);

                            if (channel.StationType != StationType.None)
                            {
                                // turn around and reply
                                channel.DoSendError(true, Dnp3AppSaV5Channel.GetUserKey(apdu),
                                    channel.GetChallengeSequence(apdu), ErrorCode.AggressiveModeNotSupported);
                            }
                        }
                    }
                    break;
                }
                // The challenge is processed regardless of the other conditions. The data goes up
                // only when replies are enabled, the station type is set and the Con bit is set;
                // with Con clear nothing is passed up and no reply is sent.
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                {
                    channel.DoProcessChallenge(apdu);
                    if (!channel.AppParameters.DisableReply && channel.StationType != StationType.None && apdu.ApplicationControl.Con)
                    {
                        channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    }
                    break;
                }
           }
        }

        /// <summary>
        /// Forwards only the context to DoTimeout, unless StationType is None; channel.State is not
        /// changed.
        /// </summary>
        public override void OnTimeout(Dnp3AppSaV5Channel channel, ushort rtuId, object context)
        {
            if (channel.StationType != StationType.None)
            {
                channel.DoTimeout(context);
            }
        }

        // should be called periodically when idle
        public override void OnIdle(ushort rtuId, Dnp3AppSaV5Channel channel)
        {
            // A key sync starts on an idle tick only when TestNoKeyChange is off, the station is
            // Primary, and the update key status for this RTU id and the configured user is
            // NotInit. Then RekeysRestarts is reset and a key status request goes out from the
            // expect-key-status state. Any other status, such as OK, leaves the channel idle, so
            // repeated ticks send nothing.
            if (!channel.AuthenticationOptions.TestNoKeyChange)
            {
                if (channel.StationType == StationType.Primary)
                {
                    if (channel.AuthenticationKeyState.GetKeyStatus(rtuId, channel.AuthenticationOptions.User) == UpdateKeyStatus.NotInit)
                    {
                        // start the  key change request
                        // stop  any data  traffic until we sync keys
                        if (channel.StationType != StationType.None)
                        {
                            channel.DoStatisticsReset(Dnp3SecurityStatistics.RekeysRestarts);
        
                            channel.State = Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse.Instance;
                            channel.DoSendKeyStatusRequest();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns the idle instance whatever the function code or confirm flag; neither argument
        /// nor the channel is read.
        /// </summary>
        Dnp3AppSaV5ChannelStateBase NextState(Dnp3AppSaV5Channel channel, APFunction apFunction, bool confirm)
        {
            return Instance;
        }

    }
}
