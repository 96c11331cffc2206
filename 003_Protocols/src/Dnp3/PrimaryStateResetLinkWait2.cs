/*
 * Waits for the Ack to a reset-link frame sent ahead of confirmed user data, which not-reset idle
 * stored before sending the reset. Once the reset is acknowledged, the stored data is sent with
 * the next write FCB and the link moves to the confirm-data wait, which then handles that data's
 * Ack, retries and failures. Any other reply ends the wait as a failure and drops to not-reset
 * idle.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Created from template class PrimaryStateConnectWait
	/// </summary>
	public class PrimaryStateResetLinkWait2 : PrimaryStateBase
	{
		#region Singleton 

		protected static PrimaryStateResetLinkWait2 instance = null;
		static internal PrimaryStateResetLinkWait2 Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new PrimaryStateResetLinkWait2();
					}
					return instance;
				}
			}
		}

		#endregion

		public override bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			dataLink.ResetWriteFcb();
			dataLink.CancelTimer();
			// Cancelling and restarting gives the data frame a full timeout of its own, and the
			// state changes before the send so that the data's reply is handled by the confirm
			// wait.
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentConfirmDataWait.Instance);
			// DoConfirmReceived is called here for the reset Ack itself, with null user data,
			// before the data frame goes out.
			dataLink.DoConfirmReceived(dataLinkDnp, null, startTime, endTime, context);
			dataLink.SendDelayedConfirmedUserData(dataLink.NextWriteFcb());
			return false;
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

		/// <summary>
		/// As in the first reset wait, exhausted retries here return true.
		/// </summary>
		public override bool OnTimeout(Dnp3DataLink dataLink, object context)
		{
			if (dataLink.Retry())
			{
				dataLink.StartTimer();
				// Each retry resends the reset, not the stored data, which stays held until a
				// reset Ack arrives.
				dataLink.SendResetLinks();
				return false;
			}
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			return true;
		}

		private void Failure(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
		{
			// Same order as the other wait states: stop the timer, go to not-reset idle, then
			// report.
			dataLink.CancelTimer();
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			dataLink.DoNotifyFailure(dataLinkDnp, userData, startTime, endTime, context);
		}
	}
}
