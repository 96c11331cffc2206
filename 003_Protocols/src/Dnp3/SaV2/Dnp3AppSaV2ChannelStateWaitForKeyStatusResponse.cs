/*
 * Handles a channel that has sent a key status request and is waiting for the status. An OK status
 * and a not-OK status are both recorded and followed by a key change for the configured user, sent
 * after the state moves to wait for its confirmation. Only an OK status also clears the
 * error-message count. Other classified events count an error and send an authentication-failed
 * error while the count is within AuthenticationOptions.MaxErrorCount.
 */
using BaseData;
using ErrorCode = BaseData.Dnp.ErrorCode;

namespace Protocols.Dnp3.SaV2
{
	/// <summary>
	/// Channel state waiting for a key status response.
	/// </summary>
	public class Dnp3AppSaV2ChannelStateWaitForKeyStatusResponse : Dnp3AppSaV2ChannelStateWaitForResponseBase
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public Dnp3AppSaV2ChannelStateWaitForKeyStatusResponse() {}

		#endregion

		#region Singleton Accessor

		/// <summary>
		/// The singleton instance.
		/// </summary>
		protected static Dnp3AppSaV2ChannelStateWaitForKeyStatusResponse instance;

		/// <summary>
		/// The single instance of this class.
		/// </summary>
		internal static Dnp3AppSaV2ChannelStateWaitForKeyStatusResponse Instance
		{
			get
			{
				// The lock ensures that concurrent first calls create a single instance.
				lock(lockObject)
				{
					if( instance == null )
					{
						instance = new Dnp3AppSaV2ChannelStateWaitForKeyStatusResponse();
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

				case Dnp3AppSaV2StateEvent.KeyStatusNotOk:
					channel.CancelReplyTimer();
					channel.DoProcessKeyStatus(apdu);
					channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyChangeConfirmResponse.Instance;
					channel.DoSendKeyChange(channel.AuthenticationOptions.User);
					break;

				// Clearing the count here means a later run of errors starts counting again from
				// one.
				case Dnp3AppSaV2StateEvent.KeyStatusOk:
					channel.CancelReplyTimer();
					channel.DoStatisticsReset(Dnp3SecurityStatistics.ErrorMessagesSent);
					channel.DoProcessKeyStatus(apdu);
					channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyChangeConfirmResponse.Instance;
					channel.DoSendKeyChange(channel.AuthenticationOptions.User);
					break;

				case Dnp3AppSaV2StateEvent.ChallengeOk:
				case Dnp3AppSaV2StateEvent.ChallengeInvalid:
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					// With MaxErrorCount 3, counts 1 to 3 send an error, and count 4 onward is
					// only counted. Here the limit comes from the options, not from Statistics.
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <= channel.AuthenticationOptions.MaxErrorCount )
					{
						channel.DoSendError(Dnp3AppSaV2Channel.GetUserKey(apdu), channel.KeyChangeSequence, ErrorCode.AuthenticationFailed);
					}

					break;

				case Dnp3AppSaV2StateEvent.CriticalAsdu:
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <= channel.AuthenticationOptions.MaxErrorCount )
					{
						channel.DoSendError(Dnp3AppSaV2Channel.GetUserKey(apdu), channel.KeyChangeSequence, ErrorCode.AuthenticationFailed);
					}

					break;

				// Within the limit, an invalid status retries with a fresh key status request.
				// Beyond it, the channel keeps waiting in this state.
				case Dnp3AppSaV2StateEvent.KeyStatusInvalid:
					channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ErrorMessagesSent);
					if( channel.Statistics[(int)Dnp3SecurityStatistics.ErrorMessagesSent] <= channel.AuthenticationOptions.MaxErrorCount )
					{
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

		#endregion

	}
}
