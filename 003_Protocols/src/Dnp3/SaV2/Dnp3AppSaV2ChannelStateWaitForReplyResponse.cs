/*
 * Handles a channel that has challenged a message and is waiting for the authentication reply, on
 * requests, responses, unsolicited responses and timeouts. A critical ASDU is held back by
 * DoProcessDeferCritical and released by DoProcessDeferredCritical once a valid reply arrives.
 * Failure paths drop it with DoDiscardCriticalAsdu and cancel the reply timer. Failures count an
 * error message and pass the error code, user, challenge sequence and next state to the inherited
 * ProcessErrorCounter. Here the limit test is a strict less-than against MaxErrorCount.
 */
using System;

using BaseData;
using ErrorCode = BaseData.Dnp.ErrorCode;
using Dnp = BaseData.Dnp;

namespace Protocols.Dnp3.SaV2
{
	/// <summary>
	/// Channel state waiting for a reply to a sent challenge.
	/// </summary>
	public class Dnp3AppSaV2ChannelStateWaitForReplyResponse : Dnp3AppSaV2ChannelStateWaitForResponseBase
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public Dnp3AppSaV2ChannelStateWaitForReplyResponse() {}

		#endregion

		#region Singleton Accessor

		/// <summary>
		/// The singleton instance.
		/// </summary>
		protected static Dnp3AppSaV2ChannelStateWaitForReplyResponse instance;

		/// <summary>
		/// The single instance of this class.
		/// </summary>
		internal static Dnp3AppSaV2ChannelStateWaitForReplyResponse Instance
		{
			get
			{
				// The lock ensures that concurrent first calls share one created instance.
				lock(lockObject)
				{
					if( instance == null )
					{
						instance = new Dnp3AppSaV2ChannelStateWaitForReplyResponse();
					}

					return instance;
				}
			}
		}

		#endregion

		#region Overrides

		public override void OnRequest (Dnp3AppSaV2Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV2StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
		{
			switch( stateEvent )
			{
				// A plain request arriving instead of the reply abandons the challenge. The count
				// is read after the increment and compared with <. With MaxErrorCount 3, the first
				// and second such requests return to idle and are processed. The third goes to
				// ProcessErrorCounter with UnexpectedResponse and user 0.
				case Dnp3AppSaV2StateEvent.None:
				case Dnp3AppSaV2StateEvent.Null:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.AuthenticationOptions.MaxErrorCount )
					{
						channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
						channel.DoRequest(apdu, transport, startTime, endTime, context);
					}
					else
					{
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					break;

				// A new critical ASDU replaces the one being challenged. The old one is discarded
				// before the new one is deferred, so only the new one is held. The state moves to
				// expect a reply before the new challenge goes out.
				case Dnp3AppSaV2StateEvent.CriticalAsdu:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.AuthenticationOptions.MaxErrorCount )
					{
						channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);
						channel.State = Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance;
						channel.DoSendChallenge(apdu,1);
					}
					else
					{
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					break;

				// A valid reply clears the error count and sets idle before the held critical ASDU
				// is released, so that ASDU is processed with the channel no longer waiting.
				case Dnp3AppSaV2StateEvent.ReplyOk:
					channel.CancelReplyTimer();
					channel.DoStatisticsReset(Dnp3SecurityStatistics.ErrorMessagesSent);
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					channel.DoProcessDeferredCritical();
					break;

				// An invalid reply always goes to ProcessErrorCounter, with no limit check here.
				// It passes AuthenticationFailed, the configured user, and SendIdle as the next
				// state.
				case Dnp3AppSaV2StateEvent.ReplyInvalid:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateSendIdle.Instance, false, ErrorCode.AuthenticationFailed, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), channel.AuthenticationOptions.User);
					break;

				// An error from the other side ends the wait without counting or sending an error,
				// and the held ASDU is dropped.
				case Dnp3AppSaV2StateEvent.Error:
				case Dnp3AppSaV2StateEvent.AuthError:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					break;

				// An aggressive-mode request is accepted only when the options allow it.
				// Authentication-group objects of variation 3 or 9 are removed from the APDU
				// itself, so DoRequest sees only the remaining objects. When aggressive mode is
				// off, the message is refused with AggressiveModeNotSupported.
				case Dnp3AppSaV2StateEvent.AggressiveOk:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					if( channel.AuthenticationOptions.AggressiveMode ) 
					{
						apdu.ApplicationObjects.RemoveAll(delegate(DnpAPObject ap) { return (ap.GroupType == Dnp.APObjectType.Authentication ) && ( ap.Variation == 3 || ap.Variation == 9 ); });
						channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
						channel.DoRequest(apdu, transport, startTime, endTime, context);
					}
					else
					{
						channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.AggressiveModeNotSupported, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					break;


				// An invalid aggressive request is always counted. The error code is
				// UnexpectedResponse when aggressive mode is on and AggressiveModeNotSupported
				// when it is off.
				case Dnp3AppSaV2StateEvent.AggressiveInvalid:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.AuthenticationOptions.AggressiveMode ) 
					{
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					else
					{
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.AggressiveModeNotSupported, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					break;

				// A challenge from the other side while this side's challenge is still open is
				// treated as unexpected. Idle is set here and is also passed to
				// ProcessErrorCounter.
				case Dnp3AppSaV2StateEvent.ChallengeOk:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), channel.AuthenticationOptions.User);
					break;

				// A key status request ends the wait without counting an error and is answered at
				// once with a key status response for this RTU.
				case Dnp3AppSaV2StateEvent.KeyStatusRequest:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.State = Dnp3AppSaV2ChannelStateSendIdle.Instance;
					channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
					break;

				// A valid key change clears the error count and applies the new key for the RTU
				// and user in the message before the key status response is sent.
				case Dnp3AppSaV2StateEvent.KeyChangeOk:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsReset(Dnp3SecurityStatistics.ErrorMessagesSent);
					channel.DoProcessKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
					channel.State = Dnp3AppSaV2ChannelStateSendIdle.Instance;
					channel.DoSendKeyStatusResponse(transport.DataLink.RtuId(), apdu);
					break;

				// An invalid key change is ignored: the timer keeps running and the held critical
				// ASDU stays in place.
				case Dnp3AppSaV2StateEvent.KeyChangeInvalid:
					break;


				// Any other event is passed to DoRequest while the channel keeps waiting for the
				// reply.
				default:
					channel.DoRequest(apdu, transport, startTime, endTime, context);
					break;
			}


		}


		/// <summary>
		/// Follows OnRequest event for event, with DoFinalResponse in place of DoRequest.
		/// Aggressive-mode, key status and key change events have no case here, so they reach the
		/// default and are passed on.
		/// </summary>
		public override void OnResponse (Dnp3AppSaV2Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV2StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
		{
			switch( stateEvent )
			{
				case Dnp3AppSaV2StateEvent.None:
				case Dnp3AppSaV2StateEvent.Null:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.AuthenticationOptions.MaxErrorCount )
					{
						channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
						channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
					}
					else
					{
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					break;

				case Dnp3AppSaV2StateEvent.CriticalAsdu:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.AuthenticationOptions.MaxErrorCount )
					{
						channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);
						channel.State = Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance;
						channel.DoSendChallenge(apdu,1);
					}
					else
					{
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					break;

				case Dnp3AppSaV2StateEvent.ReplyOk:
					channel.CancelReplyTimer();
					channel.DoStatisticsReset(Dnp3SecurityStatistics.ErrorMessagesSent);
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					channel.DoProcessDeferredCritical();
					break;

				case Dnp3AppSaV2StateEvent.ReplyInvalid:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateSendIdle.Instance, false, ErrorCode.AuthenticationFailed, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), channel.AuthenticationOptions.User);
					break;

				case Dnp3AppSaV2StateEvent.Error:
				case Dnp3AppSaV2StateEvent.AuthError:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					break;

				case Dnp3AppSaV2StateEvent.ChallengeOk:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), channel.AuthenticationOptions.User);
					break;

				default:
					channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
					break;
			}


		}


		/// <summary>
		/// Non-critical unsolicited data is passed on and the wait for the outstanding reply continues;
		/// critical unsolicited data is held and challenged as on the solicited path.
		/// </summary>
		public override void OnUnsolResponse (Dnp3AppSaV2Channel channel, Dnp3AppSaV2Channel solicitedChannel, Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV2StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
		{
			switch( stateEvent )
			{
				// Non-critical unsolicited data is delivered without touching the timer or the
				// held ASDU.
				case Dnp3AppSaV2StateEvent.UnsolicitedNonCriticalAsdu:
					channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
					break;

				case Dnp3AppSaV2StateEvent.UnsolicitedCriticalAsdu:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] < channel.AuthenticationOptions.MaxErrorCount )
					{
						channel.DoProcessDeferCritical(apdu, transport, startTime, endTime, context);
						channel.State = Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance;
						channel.DoSendChallenge(apdu,1);
					}
					else
					{
						ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateSendExpectReplyResponse.Instance, false, ErrorCode.UnexpectedResponse, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), 0);
					}
					break;

				// A valid reply here cancels the timer, sets idle and releases the held critical
				// ASDU.
				case Dnp3AppSaV2StateEvent.ReplyOk:
					channel.CancelReplyTimer();
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					channel.DoProcessDeferredCritical();
					break;

				case Dnp3AppSaV2StateEvent.ReplyInvalid:
					channel.DoDiscardCriticalAsdu();
					channel.CancelReplyTimer();
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateSendIdle.Instance, false, ErrorCode.AuthenticationFailed, Dnp3AppSaV2Channel.GetUserKey(apdu), channel.GetChallengeSequence(apdu), transport.DataLink.RtuId(), channel.AuthenticationOptions.User);
					break;

				// Other unsolicited events are dropped, and the wait continues.
				default:
					break;
			}


		}

		public override void OnTimeout (Dnp3AppSaV2Channel channel, UInt16 rtuId, object context)
		{
			//
			//	did not receive response in time.
			//
			channel.DoTimeout(context);
			// After DoTimeout reports the missing reply, the held ASDU is dropped and an error is
			// counted. With no APDU to read, the configured user fills both user arguments, and
			// the sequence comes from AuthenticationState.SendChallengeSequence.
			channel.DoDiscardCriticalAsdu();
			channel.CancelReplyTimer();
			channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
			ProcessErrorCounter(channel, Dnp3AppSaV2ChannelStateIdle.Instance, false, ErrorCode.NoResponse, channel.AuthenticationOptions.User, channel.AuthenticationState.SendChallengeSequence, rtuId, channel.AuthenticationOptions.User);
		}

		#endregion

	}
}
