/*
 * Waits for the Ack to a test-link frame, which carries the write FCB. An Ack toggles that FCB, so
 * the next frame carrying an FCB uses the other value, and returns the link to reset idle. Nack,
 * link status and NotSupported report a failure and drop to not-reset idle. Timeouts resend the
 * test frame until the retry limit is reached.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Created from template class PrimaryStateSentAlarmWait
	/// </summary>
	public class PrimaryStateTestLinkWait : PrimaryStateBase
	{
		#region Singleton 

		protected static PrimaryStateTestLinkWait instance = null;
		static internal PrimaryStateTestLinkWait Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new PrimaryStateTestLinkWait();
					}
					return instance;
				}
			}
		}

		#endregion

		public override bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			// The toggle happens only on an Ack, so an unacknowledged test frame leaves the stored
			// write FCB as it was.
			dataLink.ToggleWriteFcb();
			dataLink.CancelTimer();
			dataLink.ChangeState(PrimaryStateResetIdle.Instance);
			return true;
		}

		public override void ReceiveNack(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
		}

		public override bool ReceiveLinkStatus(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
			return false;
		}

		public override void ReceiveNotSupported(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
		}

		public override bool OnTimeout(Dnp3DataLink dataLink, object context)
		{
			if (dataLink.Retry())
			{
				dataLink.StartTimer();
				// Retries count against the limit from the last ResetRetry; neither this state nor
				// either idle state's SendTestLink resets it.
				dataLink.SendTestLink(dataLink.NextWriteFcb());
				return false;
			}
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			return true;
		}

		private void Failure(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
		{
			dataLink.CancelTimer();
			// The failure goes to DoNotifyFailure with null user data, since a test frame carries
			// none.
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			dataLink.DoNotifyFailure(dataLinkDnp, userData, startTime, endTime, context);
		}
	}
}
