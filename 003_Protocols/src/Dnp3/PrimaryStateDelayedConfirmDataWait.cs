/*
 * A primary-station state, shared as one lazily created instance, that handles an ACK to a
 * confirmed data frame while further confirmed data is waiting to go out. The ACK flips the write
 * FCB, restarts the reply timer with a fresh retry count and moves to the sent-confirm wait. It
 * then reports the confirmation and sends the delayed data with the next FCB.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
    public class PrimaryStateDelayedConfirmDataWait : PrimaryStateConfirmDataWait
    {
        protected static PrimaryStateDelayedConfirmDataWait instance = null;
        public PrimaryStateDelayedConfirmDataWait() : base()
        {
        }
        /// <summary>
        /// Declared new, so it hides the base Instance and callers must name this class to reach
        /// this state.
        /// </summary>
        internal new static PrimaryStateDelayedConfirmDataWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateDelayedConfirmDataWait();
                    return instance;
                }
            }
        }

        public override bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
        {
            dataLink.ToggleWriteFcb();
            dataLink.CancelTimer();
            dataLink.ResetRetry();
            dataLink.StartTimer();
            // The state changes before the confirmation is reported and the delayed frame is sent,
            // so both run with the link already in the sent-confirm wait.
            dataLink.ChangeState(PrimaryStateSentConfirmDataWait.Instance);
            dataLink.DoConfirmReceived(dataLinkDnp, null, startTime, endTime, context);
            dataLink.SendDelayedConfirmedUserData(dataLink.NextWriteFcb());
            return false;
        }
    }
}
