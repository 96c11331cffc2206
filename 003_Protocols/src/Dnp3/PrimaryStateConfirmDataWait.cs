using BaseData;
using BaseData.Iec101;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Created from template class PrimaryStateSingleObjectWait
	/// </summary>
	public class PrimaryStateConfirmDataWait : PrimaryStateBase
	{
		#region Singleton 

		protected static PrimaryStateConfirmDataWait instance = null;
		static internal PrimaryStateConfirmDataWait Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new PrimaryStateConfirmDataWait();
					}
					return instance;
				}
			}
		}

		#endregion

		/// <summary>
		/// The FCB toggles only on the Ack; false is returned because completion is reported
		/// through DoConfirmReceived.
		/// </summary>
		public override bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			dataLink.ToggleWriteFcb();
			dataLink.CancelTimer();
			dataLink.ChangeState(PrimaryStateResetIdle.Instance);
			dataLink.DoConfirmReceived(dataLinkDnp, null, startTime, endTime, context);
			return false;
		}

		public override void ReceiveNack(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			// A Nack without DFC (the secondary is not busy) allows one reset-and-resend when
			// resets are enabled; with DFC set, or resets disabled, it is a failure.
			if (!dataLinkDnp.DLControl.Dfc && dataLink.IsSendResetLink())
			{
				dataLink.ResetRetry();
				dataLink.StartTimer();
				dataLink.ChangeState(PrimaryStateResetLinkWait2.Instance);
				// A Nack confirms nothing: the held data is resent once the second reset wait
				// receives its Ack, and that data's own Ack is its confirm.
				dataLink.SendResetLinks();
			}
			else
			{
				Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
			}
		}

		public override bool ReceiveLinkStatus(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
			return false;
		}

		public override void ReceiveNotSupported(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			// We assume that the only way we should receive a NotSupported for Unconfirmed user data is if it has been sent to a non DNP device, e.g.
			// IEC 101. The protocol specifies that the confirm should not be taken to indicate successful delivery, although this is normal practice. So
			// we then go ahead and treat this like a confirm received.
			if (dataLinkDnp.DLControl.Function == DLFunction.ReqUserData)
			{
				ReceiveAck(dataLink, dataLinkDnp, startTime, endTime, context);
			}
			else
				Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
		}

		/// <summary>
		/// New confirmed data arriving while waiting replaces the held data and moves to a delayed
		/// state instead of sending now.
		/// </summary>
		public override bool SendConfirmed(Dnp3DataLink dataLink, ProtocolDataCollection userData, AsynchState asynchState)
		{
			dataLink.SetDelayedConfirmedUserData(userData, asynchState);
			dataLink.ChangeState(PrimaryStateDelayedConfirmDataWait.Instance);
			return true;
		}

		/// <summary>
		/// A retry resends the held data with the same unsent-toggle FCB, so the secondary can spot
		/// it as a duplicate.
		/// </summary>
		public override bool OnTimeout(Dnp3DataLink dataLink, object context)
		{
			if (dataLink.Retry())
			{
				dataLink.StartTimer();
				dataLink.SendDelayedConfirmedUserData(dataLink.NextWriteFcb());
				return false;
			}
			dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			return true;
		}

		 /// <summary>
		 /// Cancels the timer first so no retry can fire after the link has dropped to not-reset.
		 /// </summary>
		 private void Failure(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, object context)
		 {
			 dataLink.CancelTimer();
			 dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
			 dataLink.DoNotifyFailure(dataLinkDnp, userData, startTime, endTime, context);
		 }
	}
}
