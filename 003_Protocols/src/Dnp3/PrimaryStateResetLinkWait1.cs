/*
 * Waits for the Ack to a reset-link frame sent on its own, with no user data held. An Ack resets
 * the write FCB and leaves the link in reset idle. Nack, link status and NotSupported cancel the
 * wait and report a failure. Timeouts resend the reset until retries run out, then fall back to
 * not-reset idle without a failure notice.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Created from template class PrimaryStateConnectWait
	/// </summary>
	public class PrimaryStateResetLinkWait1 : PrimaryStateBase
	{
		#region Singleton 

		protected static PrimaryStateResetLinkWait1 instance = null;
		static internal PrimaryStateResetLinkWait1 Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new PrimaryStateResetLinkWait1();
					}
					return instance;
				}
			}
		}

		#endregion

		public override bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			// After an acknowledged reset, the write FCB goes back to its reset value, just as the
			// secondary side calls ResetReadFcb when it acks a reset.
			dataLink.ResetWriteFcb();
			dataLink.CancelTimer();
			dataLink.ChangeState(PrimaryStateResetIdle.Instance);
			// Unlike the second reset wait, this reports no confirm and sends nothing further.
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
				// The resend leaves the state unchanged, so the next reply or timeout is handled
				// here again.
				dataLink.SendResetLinks();
				return false;
			}
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			return true;
		}

		private void Failure(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
		 {
			 // The timer is stopped before the link goes idle, and the failure is reported only
			 // after the state change.
			 dataLink.CancelTimer();
			 dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			 dataLink.DoNotifyFailure(dataLinkDnp, userData, startTime, endTime, context);
		 }
	}
}
