/*
 * Handles frames received from the remote primary station, with the secondary-side link state
 * supplied by the Dnp3DataLink argument. Reset link, unconfirmed data, link-status requests and
 * disallowed functions are handled by non-virtual methods, the same in every state. Test link and
 * confirmed data depend on whether the link has been reset, so the idle and not-reset states
 * override them. A frame whose FCV bit does not fit its function gets a service-not-implemented
 * reply, if one is allowed, and is reported through DoNotifyFailure.
 */
using System;

using BaseData;
using BaseData.Iec101;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Summary description for SecondaryStateBase.
	/// </summary>
	public abstract class SecondaryStateBase
	{
		public void ReceiveResetLink(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, AsynchState asynchState)
		{
			// A reset-link frame must have FCV clear; if an Ack is to be sent, the read FCB is
			// reset, the Ack goes out and the secondary moves to idle, so FCB checking starts
			// afresh; otherwise nothing happens.
			if (!dataLinkDnp.DLControl.Fcv)
			{
				if (dataLink.IsSendAck(dataLinkDnp))
				{
					dataLink.ResetReadFcb();
					dataLink.SendAck(asynchState);
					dataLink.ChangeState(SecondaryStateIdle.Instance);
				}
			}
			else
			{
				if (dataLink.IsSendServiceNotImplemented())
					dataLink.SendServiceNotImplemented(asynchState);
				// Failures raised for received frames carry default-constructed VelroNex values as
				// the start and end times.
				dataLink.DoNotifyFailure(dataLinkDnp, null, new VelroNex(), new VelroNex(), asynchState.Context);
			}
		}

		public virtual void ReceiveTestLink(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, AsynchState asynchState)
		{
			Console.WriteLine("Unexpected TestLink");
		}

		public virtual bool ReceiveConfirmedUserData(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, AsynchState asynchState)
		{
			Console.WriteLine("Unexpected ConfirmedUserData");
			return false;
		}

		public bool ReceiveUnconfirmedUserData(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, AsynchState asynchState)
		{
			if (!dataLinkDnp.DLControl.Fcv)
				return true;

			dataLink.DoRequestReceived(dataLinkDnp, userData, startTime, endTime, asynchState.Context);
			return false;
		}

		public void ReceiveRequestLinkStatus(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, AsynchState asynchState)
		{
			// A link-status request needs FCV clear, and the reply is sent whether or not the link
			// has been reset.
			if (!dataLinkDnp.DLControl.Fcv)
			{
				dataLink.SendLinkStatusReply(asynchState);
			}
			else
			{
				if (dataLink.IsSendServiceNotImplemented())
					dataLink.SendServiceNotImplemented(asynchState);
				dataLink.DoNotifyFailure(dataLinkDnp, null, new VelroNex(), new VelroNex(), asynchState.Context);
			}
		}

		public void ReceiveNotAllowed(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, AsynchState asynchState)
		{
			// Service-not-implemented is sent only if IsSendServiceNotImplemented allows it, but
			// the failure is reported either way.
			if (dataLink.IsSendServiceNotImplemented())
				dataLink.SendServiceNotImplemented(asynchState);
			dataLink.DoNotifyFailure(dataLinkDnp, null, new VelroNex(), new VelroNex(), asynchState.Context);
		}

		public virtual void OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, AsynchState asynchState)
		{
			// Only frames this station sent as secondary, with PRM clear, are considered, and only
			// Ack and Nack responses raise DoConfirmSent; any other sent frame is ignored.
			if (!dataLinkDnp.DLControl.Prm)
			{
				switch (dataLinkDnp.DLControl.Function)
				{
					case DLFunction.RspAck:
					case DLFunction.RspNack:
						dataLink.DoConfirmSent(dataLinkDnp, null, startTime, endTime, asynchState.Context);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Every secondary singleton's Instance getter locks this one object, so their lazy
		/// creation is serialized.
		/// </summary>
		protected static readonly object lockObject = new object();
	}
}
