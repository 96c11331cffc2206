/*
 * Answers test-link and confirmed-data frames that arrive before the secondary link has been
 * reset. With FCV set the reply is a Nack, and with FCV clear it is service-not-implemented, each
 * only if its IsSend check allows. In both cases the frame is reported through DoNotifyFailure;
 * confirmed data is first passed on through DoRequestReceived.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Summary description for SecondaryStateNotReset.
	/// </summary>
	public class SecondaryStateNotReset : SecondaryStateBase
	{
		protected static SecondaryStateNotReset instance = null;
		internal static SecondaryStateNotReset Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new SecondaryStateNotReset();
					}
					return instance;
				}
			}
		}

		public override void ReceiveTestLink(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, AsynchState asynchState)
		{
			if (dataLinkDnp.DLControl.Fcv)
			{
				if (dataLink.IsSendNack())
					dataLink.SendNack(asynchState);
			}
			else
			{
				if (dataLink.IsSendServiceNotImplemented())
					dataLink.SendServiceNotImplemented(asynchState);
			}
			dataLink.DoNotifyFailure(dataLinkDnp, null, new VelroNex(), new VelroNex(), asynchState.Context);
		}

		public override bool ReceiveConfirmedUserData(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, AsynchState asynchState)
		{
			if (dataLinkDnp.DLControl.Fcv)
			{
				if (dataLink.IsSendNack())
					dataLink.SendNack(asynchState);
			}
			else
			{
				if (dataLink.IsSendServiceNotImplemented())
					dataLink.SendServiceNotImplemented(asynchState);
			}

			// DoRequestReceived runs before DoNotifyFailure, so the data is delivered first and
			// the failure reported after, with the same times and context.
			dataLink.DoRequestReceived(dataLinkDnp, userData, startTime, endTime, asynchState.Context);
			dataLink.DoNotifyFailure(dataLinkDnp, userData, startTime, endTime, asynchState.Context);
			return false;
		}
	}
}
