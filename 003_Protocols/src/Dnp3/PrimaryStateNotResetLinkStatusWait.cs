/*
 * Waits for the reply to a link-status request sent while the link is not reset. A status reply,
 * or running out of retries, returns the link to not-reset idle. An Ack, Nack or NotSupported ends
 * the wait as a failure reported through DoNotifyFailure. Each timeout within the retry limit
 * restarts the timer and resends the request.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Created from template class PrimaryStateConnectWait
	/// </summary>
	public class PrimaryStateNotResetLinkStatusWait : PrimaryStateBase
	{
		#region Singleton 

		protected static PrimaryStateNotResetLinkStatusWait instance = null;
		static internal PrimaryStateNotResetLinkStatusWait Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new PrimaryStateNotResetLinkStatusWait();
					}
					return instance;
				}
			}
		}

		#endregion

		/// <summary>
		/// The status reply stops the reply timer and brings the link back to not-reset idle.
		/// </summary>
		public override bool ReceiveLinkStatus(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			dataLink.CancelTimer();
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			// This returns true, whereas the failure paths return false.
			return true;
		}

		public override bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
			return false;
		}

		public override void ReceiveNack(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
		}

		public override void ReceiveNotSupported(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
		}

		public override bool OnTimeout(Dnp3DataLink dataLink, object context)
		{
			// Retry decides whether another attempt is left. If one is, the request is resent with
			// a new timer and false is returned; once retries run out, the state drops to
			// not-reset idle and returns true without calling DoNotifyFailure.
			if (dataLink.Retry())
			{
				dataLink.StartTimer();
				dataLink.SendLinkStatus();
				return false;
			}
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			return true;
		}

		private void Failure(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
		{
			// The timer is cancelled before the state change so that the finished wait leaves no
			// timer running; the failure is reported last, once the link is already idle.
			dataLink.CancelTimer();
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			dataLink.DoNotifyFailure(dataLinkDnp, userData, startTime, endTime, context);
		}
	}
}
