/*
 * Handles primary requests after the link has been reset, when frames carrying an FCB can be sent.
 * Each request sets up retries and the timer where a reply is due, switches to the matching wait
 * state, and only then sends. Unlike in not-reset idle, confirmed data goes out at once with the
 * next write FCB instead of after a reset.
 */
using BaseData;
using BaseData.Iec101;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Created from template class PrimaryStateIdle
	/// </summary>
	public class PrimaryStateResetIdle : PrimaryStateBase
	{
		#region Singleton 

		protected static PrimaryStateResetIdle instance = null;
		static internal PrimaryStateResetIdle Instance
		{
			get
			{
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new PrimaryStateResetIdle();
					}
					return instance;
				}
			}
		}

		#endregion

		public override bool SendResetLink(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			dataLink.ResetRetry();
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentResetLinkWait1.Instance);
			return dataLink.SendResetLinks();
		}

		public override bool SendTestLink(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			// There is no ResetRetry here, unlike the other sends: the test link keeps whatever
			// retry count the link already holds.
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentTestLinkWait.Instance);
			// The wait state toggles the write FCB only when the Ack arrives; the send just takes
			// the value from NextWriteFcb.
			return dataLink.SendTestLink(dataLink.NextWriteFcb());
		}

		public override bool SendConfirmed(Dnp3DataLink dataLink, ProtocolDataCollection userData, AsynchState asynchState)
		{
			dataLink.ResetRetry();
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentConfirmDataWait.Instance);
			// The data is stored before sending so that timeouts in the confirm wait can resend it
			// through SendDelayedConfirmedUserData.
			dataLink.SetDelayedConfirmedUserData(userData, asynchState);
			return dataLink.SendDelayedConfirmedUserData(dataLink.NextWriteFcb());
		}

		public override bool SendUnconfirmed(Dnp3DataLink dataLink, ProtocolDataCollection userData, AsynchState asynchState)
		{
			if (dataLink.IsSendWrongFcv())
			{
				dataLink.ResetRetry();
				dataLink.StartTimer();
				dataLink.ChangeState(PrimaryStateSentConfirmDataWait.Instance);
			}
			else
			{
				// Without wrong-FCV, the unconfirmed frame needs no reply, so no timer or retry
				// count is set.
				dataLink.ChangeState(PrimaryStateSentResetUnconfirmedDataWait.Instance);
			}
			return dataLink.SendUnconfirmedUserData(userData, asynchState);
		}

		public override bool SendLinkStatus(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			dataLink.ResetRetry();
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentResetLinkStatusWait.Instance);
			return dataLink.SendLinkStatus();
		}
	}
}
