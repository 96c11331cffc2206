using System;
using System.Threading;

using BaseData;
using BaseData.Iec101;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Summary description for PrimaryStateBase
	/// </summary>
	public abstract class PrimaryStateBase
	{
		/// <summary>
		/// Every handler in this base logs and does nothing; states override only the events they
		/// expect, and a false return means the message is not yet finished.
		/// </summary>
		public virtual bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Ack");
			return false;
		}

		public virtual void ReceiveNack(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected Nack");
		}

		public virtual bool ReceiveLinkStatus(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected LinkStatus");
			return false;
		}

		public virtual void ReceiveNotSupported(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
		{
			Console.WriteLine("Unexpected NotSupported");
		}

		public virtual bool OnTimeout(Dnp3DataLink dataLink, object context)
		{
			Console.WriteLine("Unexpected Timeout");
			return false;
		}

		public virtual bool SendResetLink(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			Console.WriteLine("Unexpected ResetLink");
			return false;
		}

		public virtual bool SendTestLink(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			Console.WriteLine("Unexpected TestLink");
			return false;
		}

		public virtual bool SendConfirmed(Dnp3DataLink dataLink, ProtocolDataCollection userData, AsynchState asynchState)
		{
			Console.WriteLine("Unexpected SendConfirmed");
			return false;
		}
  
		public virtual bool SendUnconfirmed(Dnp3DataLink dataLink, ProtocolDataCollection userData, AsynchState asynchState)
		{
			Console.WriteLine("Unexpected SendUnconfirmed");
			return false;
		}
  
		public virtual bool SendLinkStatus(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			Console.WriteLine("Unexpected SendLinkStatus");
			return false;
		}

		/// <summary>
		/// Forces a move to the confirm-wait state from any state, with retries and the timer
		/// restarted, so the bad frame is retried and timed out like confirmed data.
		/// </summary>
		public virtual void SendBadFunction(Dnp3DataLink dataLink, IecDLControl dlControl, ProtocolDataCollection userData, AsynchState asynchState)
		{
			// Temporarily ignore state changes checking because of FCV override and just do the target state transition.
			dataLink.ResetRetry();
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentConfirmDataWait.Instance);
			// The state is changed before sending, so a reply that arrives at once is handled by
			// the confirm-wait state.
			dataLink.SendBadFunction(dlControl, userData, asynchState);
		}

		// Returns true if we have finished with the message. This is required to support the Sent Unconfirmed
		// messages when they do not update the read and write fcbs.
		public virtual bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime, VelroNex endTime, AsynchState asynchState)
		{
			// Default, don't do anything
			return false;
		}

		/// <summary>
		/// A single lock shared by every primary state singleton.
		/// </summary>
		protected static readonly object lockObject = new object();
	}
}
