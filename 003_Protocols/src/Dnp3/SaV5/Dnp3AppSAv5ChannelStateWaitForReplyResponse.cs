/*
 * Runs one state of a channel's authentication state machine: the state entered while the channel
 * waits for an authentication reply. The channel classifies each incoming request, response or
 * unsolicited response as a state event and calls the matching handler here; the handler updates
 * the channel's security statistics counters, cancels the reply timer, keeps or drops the deferred
 * critical ASDU, and may move the channel to the Idle or SendIdle state or send an error. A single
 * shared instance serves every channel, so the handlers keep no state of their own and work only
 * through the channel passed in. Where a handler changes state, it sets channel.State before it
 * processes deferred data, forwards a message or sends an error, so that work runs with the new
 * state already in place.
 */
using System;
using BaseData;
using BaseData.Dnp;

namespace Protocols.Dnp3.SaV5
{
    /// <summary>
    /// Stateless handler reached through Instance; all per-channel data such as counters, timers
    /// and the deferred critical ASDU lives on the channel argument.
    /// </summary>
    public class Dnp3AppSaV5ChannelStateWaitForReplyResponse : Dnp3AppSaV5ChannelStateWaitForResponseBase
    {
        /// <summary>
        /// Shared by all channels; stays null until Instance is first read.
        /// </summary>
        protected static Dnp3AppSaV5ChannelStateWaitForReplyResponse instance = null;
        /// <summary>
        /// The constructor is public, so other instances can be built, but the channel states are
        /// reached through Instance.
        /// </summary>
        public Dnp3AppSaV5ChannelStateWaitForReplyResponse()
        {
        }
        /// <summary>
        /// The new modifier hides the base class Instance, so code typed to this class gets this
        /// singleton. Creation is locked on the base class lockObject, which other states share, so
        /// concurrent first reads still create one instance.
        /// </summary>
        internal new static Dnp3AppSaV5ChannelStateWaitForReplyResponse Instance
        {
            get
            {
                lock (Dnp3AppSaV5ChannelStateBase.lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateWaitForReplyResponse();
                    }
                    return instance;
                }
            }
        }

        public override void OnRequest(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, Object context)
        {
            // Each case updates counters and decides whether the request reaches DoRequest; events
            // not listed go to the default case and are forwarded without counting.
            switch (stateEvent)
            {
                // These key and user management events are counted as received and discarded, yet
                // the APDU is still handed to DoRequest and the state does not change.
                case Dnp3AppSaV5StateEvent.None:
                case Dnp3AppSaV5StateEvent.Null:
                case Dnp3AppSaV5StateEvent.UserCertificateOk:
                case Dnp3AppSaV5StateEvent.UserCertificateInvalid:
                case Dnp3AppSaV5StateEvent.UserStatusChangeOk:
                case Dnp3AppSaV5StateEvent.UserStatusChangeInvalid:
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeRequest:
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeOk:
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeInvalid:
                case Dnp3AppSaV5StateEvent.UpdateKeyAuthOk:
                case Dnp3AppSaV5StateEvent.UpdateKeyAuthInvalid:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoRequest(apdu, transport, startTime, endTime, context);
                    break;
                // A critical ASDU arriving here is counted and discarded: it was not challenged,
                // so it is never acted on.
                case Dnp3AppSaV5StateEvent.CriticalAsdu:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.CriticalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;
                // A valid reply ends the wait: the success is counted, the timeout count restarts
                // and the timer is stopped before the deferred user roles are checked for the RTU
                // name and user key taken from the reply.
                case Dnp3AppSaV5StateEvent.ReplyOk:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    channel.CancelReplyTimer();
                    if (channel.DoProcessDeferrredUserRoles(Dnp3AppSaV5Channel.GetRtuName(apdu), Dnp3AppSaV5Channel.GetUserKey(apdu)) == true)
                    {
                        // Idle is set before DoProcessDeferredCritical so the deferred critical
                        // ASDU runs outside the waiting state.
                        channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                        channel.DoProcessDeferredCritical();
                    }
                    else
                    {
                        // On a failed role check the deferred ASDU is dropped. An error goes out
                        // only while ErrorMessagesSent is below MaxErrorMessagesSent; for example,
                        // with a maximum of 2 and 2 already sent, no error is sent and the channel
                        // stays in this state, because State is changed only inside the if.
                        channel.DoDiscardCriticalAsdu();
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <
                            channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                            channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                            channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AuthorizationFailed);
                        }
                    }
                    break;
                // An invalid reply counts a failure, drops the deferred ASDU and stops the timer;
                // an AuthenticationFailed error is sent under the same error budget as above.
                case Dnp3AppSaV5StateEvent.ReplyInvalid:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    channel.DoDiscardCriticalAsdu();
                    channel.CancelReplyTimer();
                    if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                    {
                        channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                        channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AuthenticationFailed);
                    }
                    // This test reads AuthenticationFailures after the increment above, so with a
                    // maximum of 5 and a counter starting at 0, ProcessAuthenticationError runs
                    // for failures 1 to 4 and not from the fifth on.
                    if (channel.Statistics[(int)Dnp3SecurityStatistics.AuthenticationFailures] < channel.Statistics.MaxAuthenticationFailures)
                    {
                        ProcessAuthenticationError(channel, (UInt16)transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
                    }
                    break;
                // Any error message received ends the wait without a reply: the deferred ASDU is
                // dropped, the timer is stopped and the channel returns to Idle, with no error
                // sent back.
                case Dnp3AppSaV5StateEvent.Error:
                case Dnp3AppSaV5StateEvent.AuthError:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesReceived);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    channel.DoDiscardCriticalAsdu();
                    channel.CancelReplyTimer();
                    channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                    break;
                // Counted and dropped, with no state change; the wait and its timer continue.
                case Dnp3AppSaV5StateEvent.KeyStatusRequest:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;
                // An aggressive mode request is acted on only when the channel's AggressiveMode
                // option is set; otherwise it is answered with AggressiveModeNotSupported.
                case Dnp3AppSaV5StateEvent.AggressiveOk:
                    if (channel.AuthenticationOptions.AggressiveMode == true)
                    {
                        channel.DoProcessAggressive(apdu);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);
                        channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                        // The deferred critical ASDU and the reply timer are dropped here, even
                        // though the aggressive request itself goes on to DoRequest below.
                        channel.DoDiscardCriticalAsdu();
                        channel.CancelReplyTimer();
                        // Unlike the deferred check used on ReplyOk, this role check is given the
                        // APDU itself.
                        if (channel.DoProcessUserRoles(Dnp3AppSaV5Channel.GetRtuName(apdu), Dnp3AppSaV5Channel.GetUserKey(apdu), apdu) == true)
                        {
                            // The authentication objects of variations 3 and 9 are removed from
                            // the APDU, so DoRequest gets the request without them.
                            apdu.ApplicationObjects.RemoveAll(
                                delegate(DnpAPObject ap)
                                {
                                    return ((ap.GroupType == APObjectType.Authentication) &&
                                        ((ap.Variation == 3) || (ap.Variation == 9)));
                                });
                            // Idle is set before DoRequest so the forwarded request is handled
                            // outside the waiting state.
                            channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                            channel.DoRequest(apdu, transport, startTime, endTime, context);
                        }
                        else
                        {
                            // A failed role check counts a failure and, within the error budget,
                            // sends AuthorizationFailed; past the budget nothing is sent and the
                            // state is unchanged.
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                            if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <
                                channel.Statistics.MaxErrorMessagesSent)
                            {
                                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                                channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                                channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AuthorizationFailed);
                            }
                        }
                    }
                    else
                    {
                        // With aggressive mode off, the message is counted as received and
                        // discarded; only within the error budget are the deferred ASDU dropped,
                        // the timeout count restarted and the channel moved to Idle before the
                        // error is sent.
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                            channel.DoDiscardCriticalAsdu();
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                            channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                            channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                            channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AggressiveModeNotSupported);
                        }
                    }
                    break;
                // An invalid aggressive request is only counted and dropped; it adds to
                // AuthenticationFailures only when aggressive mode is enabled, and it never
                // changes state or sends an error.
                case Dnp3AppSaV5StateEvent.AggressiveInvalid:
                    if (channel.AuthenticationOptions.AggressiveMode == false)
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    }
                    else
                    {
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    }
                    break;
                // A valid key change restarts the timeout, error and failure counters, so the
                // limits checked elsewhere start again from zero under the new session key.
                case Dnp3AppSaV5StateEvent.KeyChangeOk:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SessionKeyChanges);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ErrorMessagesSent);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.AuthenticationFailures);
                    channel.DoDiscardCriticalAsdu();
                    channel.CancelReplyTimer();
                    // The key change is applied for the link's RTU id before the status response
                    // is sent, and SendIdle is set before that send.
                    channel.DoProcessKeyChange((UInt16)transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
                    channel.State = Dnp3AppSaV5ChannelStateSendIdle.Instance;
                    channel.DoSendKeyStatusResponse((UInt16)transport.DataLink.RtuId(), apdu);
                    break;
                // Counted and dropped; the wait and its timer continue.
                case Dnp3AppSaV5StateEvent.KeyChangeInvalid:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;
                // A challenge arriving while this channel already waits for a reply is counted and
                // dropped.
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;
                // Events with no case, such as UnsolicitedCriticalAsdu, reach DoRequest unchanged
                // and without counting.
                default:
                    channel.DoRequest(apdu, transport, startTime, endTime, context);
                    break;
            }
        }

        /// <summary>
        /// Mirrors OnRequest, but forwards to DoFinalResponse; aggressive mode, key change and key
        /// status events have no case here and are forwarded by the default case.
        /// </summary>
        public override void OnResponse(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, Object context)
        {
            switch (stateEvent)
            {
                // Counted as received and discarded, but still passed on to DoFinalResponse.
                case Dnp3AppSaV5StateEvent.None:
                case Dnp3AppSaV5StateEvent.Null:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    break;
                // Unlike OnRequest, a critical ASDU in a response is counted as discarded and
                // still passed to DoFinalResponse.
                case Dnp3AppSaV5StateEvent.CriticalAsdu:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.CriticalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    break;
                // Same handling as ReplyOk in OnRequest, including the error budget check that
                // leaves the state unchanged once MaxErrorMessagesSent is reached.
                case Dnp3AppSaV5StateEvent.ReplyOk:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);
                    channel.CancelReplyTimer();
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    if (channel.DoProcessDeferrredUserRoles(Dnp3AppSaV5Channel.GetRtuName(apdu), Dnp3AppSaV5Channel.GetUserKey(apdu)) == true)
                    {
                        channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                        channel.DoProcessDeferredCritical();
                    }
                    else
                    {
                        channel.DoDiscardCriticalAsdu();
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                            channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                            channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AuthorizationFailed);
                        }
                    }
                    break;
                // Same handling as ReplyInvalid in OnRequest: the error goes out with false as its
                // first argument, and ProcessAuthenticationError runs while the counter, after its
                // increment, is below MaxAuthenticationFailures.
                case Dnp3AppSaV5StateEvent.ReplyInvalid:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    channel.DoDiscardCriticalAsdu();
                    channel.CancelReplyTimer();
                    if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                    {
                        channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                        channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AuthenticationFailed);
                    }
                    if (channel.Statistics[(int)Dnp3SecurityStatistics.AuthenticationFailures] < channel.Statistics.MaxAuthenticationFailures)
                    {
                        ProcessAuthenticationError(channel, (UInt16)transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
                    }
                    break;
                // As in OnRequest, a received error ends the wait and returns the channel to Idle
                // without sending anything.
                case Dnp3AppSaV5StateEvent.Error:
                case Dnp3AppSaV5StateEvent.AuthError:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesReceived);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    channel.DoDiscardCriticalAsdu();
                    channel.CancelReplyTimer();
                    channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                    break;
                // Counted and dropped; no other response event is consumed without forwarding.
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;
                default:
                    channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    break;
            }
        }

        /// <summary>
        /// Only the four listed events are handled; with no default case, any other event does
        /// nothing: no counters, no forwarding and no state change.
        /// </summary>
        public override void OnUnsolResponse(Dnp3AppSaV5Channel channel, Dnp3AppSaV5Channel solChannel, Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime, VelroNex endTime, Object context)
        {
            switch (stateEvent)
            {
                // A non-critical unsolicited ASDU is forwarded at once and not counted.
                case Dnp3AppSaV5StateEvent.UnsolicitedNonCriticalAsdu:
                    channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    break;
                // A critical unsolicited ASDU is counted as discarded yet still forwarded to
                // DoFinalResponse.
                case Dnp3AppSaV5StateEvent.UnsolicitedCriticalAsdu:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.CriticalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
                    break;
                // Same handling as ReplyOk in OnRequest.
                case Dnp3AppSaV5StateEvent.ReplyOk:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SuccessfulAuthentication);
                    channel.CancelReplyTimer();
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    if (channel.DoProcessDeferrredUserRoles(Dnp3AppSaV5Channel.GetRtuName(apdu), Dnp3AppSaV5Channel.GetUserKey(apdu)) == true)
                    {
                        channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                        channel.DoProcessDeferredCritical();
                    }
                    else
                    {
                        channel.DoDiscardCriticalAsdu();
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                        if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                        {
                            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                            channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                            channel.DoSendError(false, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AuthorizationFailed);
                        }
                    }
                    break;
                // Same counting and limits as ReplyInvalid in OnRequest.
                case Dnp3AppSaV5StateEvent.ReplyInvalid:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.AuthenticationFailures);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.ReplyTimeouts);
                    channel.DoDiscardCriticalAsdu();
                    channel.CancelReplyTimer();
                    if (channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.Statistics.MaxErrorMessagesSent)
                    {
                        channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                        channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
                        // Unlike the request and response paths, which pass false, this path
                        // passes true as the first argument to DoSendError.
                        channel.DoSendError(true, Dnp3AppSaV5Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), ErrorCode.AuthenticationFailed);
                    }
                    if (channel.Statistics[(int)Dnp3SecurityStatistics.AuthenticationFailures] < channel.Statistics.MaxAuthenticationFailures)
                    {
                        ProcessAuthenticationError(channel, (UInt16)transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
                    }
                    break;
            }
        }

        /// <summary>
        /// The timer firing ends the wait: the channel goes to Idle and the deferred critical ASDU
        /// is dropped without an error being sent. ReplyTimeouts goes up here and is reset by each
        /// reply, error or key change handled above, so it counts timeouts in a row.
        /// </summary>
        public override void OnTimeout(Dnp3AppSaV5Channel channel, UInt16 rtuId, Object context)
        {
            channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ReplyTimeouts);
            channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
            channel.DoDiscardCriticalAsdu();
            channel.CancelReplyTimer();
        }
    }
}
