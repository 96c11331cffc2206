/*
 * Primary state entered while a link status request is being sent on a link that is not reset.
 * When the transport reports success, it moves to the matching status wait, which handles the
 * reply and any timeout.
 */
using BaseData;
using Protocols.Communication;

namespace Protocols.Dnp3
{
    public class PrimaryStateSentNotResetLinkStatusWait : PrimaryStateBase
    {
        protected static PrimaryStateSentNotResetLinkStatusWait instance = null;
        public PrimaryStateSentNotResetLinkStatusWait() : base() 
        {
        }
        internal static PrimaryStateSentNotResetLinkStatusWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateSentNotResetLinkStatusWait();
                    return instance;
                }
            }
        }

        public override bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData,
            VelroNex startTime, VelroNex endTime, AsynchState asynchState)
        {
            // The status wait is entered only after the request has gone out.
            dataLink.ChangeState(PrimaryStateNotResetLinkStatusWait.Instance);
            return true;
        }
    }
}
