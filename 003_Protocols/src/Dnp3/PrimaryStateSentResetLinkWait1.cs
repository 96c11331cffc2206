/*
 * Primary state entered while a reset-link request is being sent. When the transport reports the
 * send succeeded, the link moves to the state that waits for the reset reply.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
    public class PrimaryStateSentResetLinkWait1 : PrimaryStateBase
    {
        protected static PrimaryStateSentResetLinkWait1 instance = null;
        public PrimaryStateSentResetLinkWait1() : base() 
        {
        }
        internal static PrimaryStateSentResetLinkWait1 Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateSentResetLinkWait1();
                    return instance;
                }
            }
        }

        public override bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData,
            VelroNex startTime, VelroNex endTime, AsynchState asynchState)
        {
            // Only a completed send starts the wait for the reset reply.
            dataLink.ChangeState(PrimaryStateResetLinkWait1.Instance);
            return true;
        }
    }
}
