/*
 * Handles requests the primary station makes while its link has not been reset: each starts the
 * reply timer where a reply is due, moves the link to a waiting state, and then sends. One shared
 * instance is created lazily; all per-link state, such as retries, the timer and the FCBs, lives
 * in the Dnp3DataLink passed to each call, so that one instance can serve every link. Confirmed
 * data is held back and sent only after a reset completes.
 */
using BaseData;
using BaseData.Iec101;
using Protocols.Communication;

namespace Protocols.Dnp3
{
	/// <summary>
	/// Created from template class PrimaryStateNotConnectedIdle
	/// </summary>
	public class PrimaryStateNotResetIdle : PrimaryStateBase
	{
		#region Singleton 

		protected static PrimaryStateNotResetIdle instance = null;
		static internal PrimaryStateNotResetIdle Instance
		{
			get
			{
				// Every primary state's Instance getter locks the same lockObject from
				// PrimaryStateBase, so first-time creation of all these singletons goes through
				// one lock.
				lock(lockObject)
				{
					if (instance == null) 
					{
						instance = new PrimaryStateNotResetIdle();
					}
					return instance;
				}
			}
		}

		#endregion

		public override bool SendResetLink(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			// The retry count and timer are set before the state change and the send, so the wait
			// state starts with a fresh count and a running timer.
			dataLink.ResetRetry();
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentResetLinkWait1.Instance);
			return dataLink.SendResetLinks();
		}

		public override bool SendTestLink(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			// Without the wrong-FCV option, a test link is not allowed here, and the base class
			// logs it and returns false.
			if (dataLink.IsSendWrongFcv())
			{
				dataLink.StartTimer();
				dataLink.ChangeState(PrimaryStateSentTestLinkWait.Instance);
				return dataLink.SendTestLink(dataLink.NextWriteFcb());
			}
			else
			{
				return base.SendTestLink(dataLink, asynchState);
			}
		}

		public override bool SendConfirmed(Dnp3DataLink dataLink, ProtocolDataCollection userData, AsynchState asynchState)
		{
			dataLink.ResetRetry();
			dataLink.StartTimer();
			// The user data is not sent yet: SetDelayedConfirmedUserData stores it and a
			// reset-link frame goes out first, and the second reset wait sends the stored data
			// once the reset is acknowledged.
			dataLink.ChangeState(PrimaryStateResetLinkWait2.Instance);
			dataLink.SetDelayedConfirmedUserData(userData, asynchState);
			return dataLink.SendResetLinks();
		}

		public override bool SendUnconfirmed(Dnp3DataLink dataLink, ProtocolDataCollection userData, AsynchState asynchState)
		{
			// The wrong-FCV option sends the unconfirmed frame as if it needed confirming, so it
			// sets up retries and a timer; otherwise no timer is started.
			if (dataLink.IsSendWrongFcv())
			{
				dataLink.ResetRetry();
				dataLink.StartTimer();
				dataLink.ChangeState(PrimaryStateSentConfirmDataWait.Instance);
			}
			else
			{
				dataLink.ChangeState(PrimaryStateSentNotResetUnconfirmedDataWait.Instance);
			}
			return dataLink.SendUnconfirmedUserData(userData, asynchState);
		}

		public override bool SendLinkStatus(Dnp3DataLink dataLink, AsynchState asynchState)
		{
			dataLink.ResetRetry();
			dataLink.StartTimer();
			dataLink.ChangeState(PrimaryStateSentNotResetLinkStatusWait.Instance);
			return dataLink.SendLinkStatus();
		}
	}
}
