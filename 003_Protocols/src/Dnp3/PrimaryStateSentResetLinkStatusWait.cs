/*
 * Primary state entered while a link status request is being sent on a reset link. A successful
 * send moves the link into the reset status wait, which handles the reply, the timeout and its
 * retries.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
    public class PrimaryStateSentResetLinkStatusWait : PrimaryStateBase
    {
        protected static PrimaryStateSentResetLinkStatusWait instance = null;
        public PrimaryStateSentResetLinkStatusWait() : base() 
        {
        }
        internal static PrimaryStateSentResetLinkStatusWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateSentResetLinkStatusWait();
                    return instance;
                }
            }
        }

        public override bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, 
            VelroNex startTime, VelroNex endTime, AsynchState asynchState)
        {
            // This is the state whose timeout resends the status request.
            dataLink.ChangeState(PrimaryStateResetLinkStatusWait.Instance);
            return true;
        }
    }
}
