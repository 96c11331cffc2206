/*
 * Handles test-link and confirmed-data frames once the secondary link has been reset, checking
 * each frame's FCB against NextReadFcb. A matching FCB is acknowledged, if IsSendAck allows, and
 * toggles the read FCB. The single instance is created lazily under the base class lock.
 */
using System;

using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Summary description for SecondaryStateIdle.
	/// </summary>
	public class SecondaryStateIdle : SecondaryStateBase
	{
		protected static SecondaryStateIdle instance = null;
		internal static SecondaryStateIdle Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new SecondaryStateIdle();
					}
					return instance;
				}
			}
		}

		public override void ReceiveTestLink(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, AsynchState asynchState)
		{
			if (dataLinkDnp.DLControl.Fcv)
			{
				// Example: if NextReadFcb gives true and the frame's FCB is true, the read FCB
				// toggles and an Ack is sent; a frame with FCB false only logs a message, and no
				// Ack goes back.
				if (dataLink.NextReadFcb() == dataLinkDnp.DLControl.Fcb)
				{
					if (dataLink.IsSendAck(dataLinkDnp))
					{
						dataLink.ToggleReadFcb();
						dataLink.SendAck(asynchState);
					}
				}
				else
				{
					Console.WriteLine("Unexpected TestLinkStatus with invalid FCB");
				}
			}
			else
			{
				// A test link must have FCV set; without it, the frame is reported as a failure
				// and no reply is sent.
				dataLink.DoNotifyFailure(dataLinkDnp, null, new VelroNex(), new VelroNex(), asynchState.Context);
			}
		}

		public override bool ReceiveConfirmedUserData(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, AsynchState asynchState)
		{
			if (dataLinkDnp.DLControl.Fcv)
			{
				if (dataLink.NextReadFcb() == dataLinkDnp.DLControl.Fcb)
				{
					if (dataLink.IsSendAck(dataLinkDnp))
					{
						dataLink.ToggleReadFcb();
						dataLink.SendAck(asynchState);
					}
					return true;
				}
				else
				{
					// A mismatched FCB is acknowledged again without toggling the read FCB.
					dataLink.SendAck(asynchState);
				}
			}

			// Reached for frames with FCV clear and for mismatched FCBs; both pass the data on
			// through DoRequestReceived and return false.
			dataLink.DoRequestReceived(dataLinkDnp, userData, startTime, endTime, asynchState.Context);
			return false;
		}
   }
}
