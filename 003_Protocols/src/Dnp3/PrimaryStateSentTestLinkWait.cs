/*
 * Primary state entered while a test-link frame is being sent. Once the transport reports success,
 * it moves to the state that waits for the test-link reply.
 */
using BaseData;
using Protocols.Communication;

 
namespace Protocols.Dnp3
{
    public class PrimaryStateSentTestLinkWait : PrimaryStateBase
    {
        protected static PrimaryStateSentTestLinkWait instance = null;
        public PrimaryStateSentTestLinkWait()
            : base()
        {
        }
        internal static PrimaryStateSentTestLinkWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateSentTestLinkWait();
                    return instance;
                }
            }
        }

        public override bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData,
            VelroNex startTime, VelroNex endTime, AsynchState asynchState)
        {
            // The test-link reply wait begins only after the frame has been sent.
            dataLink.ChangeState(PrimaryStateTestLinkWait.Instance);
            return true;
        }
    }
}
