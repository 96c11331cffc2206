/*
 * Handles a channel that has sent a key change and is waiting for the key status that confirms it.
 * OnResponse acts on an event the caller has already classified. An OK status cancels the reply
 * timer, returns the channel to idle and applies the new key. A not-OK status, or a timeout,
 * starts over with a key status request. Challenges, critical ASDUs and invalid statuses are
 * answered with an authentication-failed error while the error count allows it.
 */
using System;

using BaseData;
using ErrorCode = BaseData.Dnp.ErrorCode;

namespace Protocols.Dnp3.SaV2
{
	/// <summary>
	/// Channel state waiting for a key change confirmation response.
	/// </summary>
	public class Dnp3AppSaV2ChannelStateWaitForKeyChangeConfirmResponse : Dnp3AppSaV2ChannelStateWaitForResponseBase
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public Dnp3AppSaV2ChannelStateWaitForKeyChangeConfirmResponse() {}

		#endregion

		#region Singleton Accessor

		/// <summary>
		/// The singleton instance.
		/// </summary>
		protected static Dnp3AppSaV2ChannelStateWaitForKeyChangeConfirmResponse instance;

		/// <summary>
		/// The single instance of this class.
		/// </summary>
		internal static Dnp3AppSaV2ChannelStateWaitForKeyChangeConfirmResponse Instance
		{
			get
			{
				// The lock makes the check and the creation one step, so callers racing on first
				// use all get the same object.
				lock(lockObject)
				{
					if( instance == null )
					{
						instance = new Dnp3AppSaV2ChannelStateWaitForKeyChangeConfirmResponse();
					}

					return instance;
				}
			}
		}

		#endregion

		#region Overrides

		public override void OnResponse (Dnp3AppSaV2Channel channel, Dnp3AppApdu apdu, TransportDnp3 transport, Dnp3AppSaV2StateEvent stateEvent, VelroNex startTime, VelroNex endTime, object context)
		{
			switch( stateEvent )
			{
				// A not-OK status means the change did not take effect. The status is recorded,
				// and the cycle restarts from a key status request, with the state switched before
				// the send.
				case Dnp3AppSaV2StateEvent.KeyStatusNotOk:
					channel.CancelReplyTimer();
					channel.DoProcessKeyStatus(apdu);
					channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
					channel.DoSendKeyStatusRequest();
					break;

				case Dnp3AppSaV2StateEvent.KeyStatusOk:
					channel.CancelReplyTimer();
					channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
					channel.DoProcessKeyStatus(apdu);
					channel.DoProcessKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV2Channel.GetUserKey(apdu));
					break;

				case Dnp3AppSaV2StateEvent.ChallengeOk:
				case Dnp3AppSaV2StateEvent.ChallengeInvalid:
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					// Errors are counted every time but are only sent while the count is within
					// MaxErrorMessagesSent. With a limit of 2, the first and second errors are
					// sent; the third and later are only counted.
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <= channel.Statistics.MaxErrorMessagesSent )
					{
						channel.DoSendError(Dnp3AppSaV2Channel.GetUserKey(apdu), channel.KeyChangeSequence, ErrorCode.AuthenticationFailed);
					}

					break;

				case Dnp3AppSaV2StateEvent.CriticalAsdu:
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <= channel.Statistics.MaxErrorMessagesSent )
					{
						channel.DoSendError(Dnp3AppSaV2Channel.GetUserKey(apdu), channel.KeyChangeSequence, ErrorCode.AuthenticationFailed);
					}

					break;

				case Dnp3AppSaV2StateEvent.KeyStatusInvalid:
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <= channel.Statistics.MaxErrorMessagesSent )
					{
						// The channel retries with a key status request only within the limit.
						// Beyond it, the channel stays in this state.
						channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
						channel.DoSendError(Dnp3AppSaV2Channel.GetUserKey(apdu), channel.KeyChangeSequence, ErrorCode.AuthenticationFailed);
						channel.DoSendKeyStatusRequest();
					}

					break;

				default:
					// Ignore
					break;
			}


		}

		public override void OnTimeout (Dnp3AppSaV2Channel channel, UInt16 rtuId, object context)
		{
			//
			//	did not receive response in time.
			//
			channel.DoTimeout(context);
			channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
			channel.DoSendKeyStatusRequest();
		}

		#endregion
	}
}
