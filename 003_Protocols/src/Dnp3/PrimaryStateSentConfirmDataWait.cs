/*
 * Primary state entered while a confirmed data frame is being sent. Once the transport reports
 * success it moves to the state that waits for the confirmation; no other event is overridden
 * here.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
    public class PrimaryStateSentConfirmDataWait : PrimaryStateBase
    {
        protected static PrimaryStateSentConfirmDataWait instance = null;
        public PrimaryStateSentConfirmDataWait() : base()
        {
        }
        internal static PrimaryStateSentConfirmDataWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateSentConfirmDataWait();
                    return instance;
                }
            }
        }

        public override bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData,
            VelroNex startTime, VelroNex endTime, AsynchState asynchState)
        {
            // The wait for the confirmation begins only after the frame has actually been sent.
            dataLink.ChangeState(PrimaryStateConfirmDataWait.Instance);
            return true;
        }
    }
}
