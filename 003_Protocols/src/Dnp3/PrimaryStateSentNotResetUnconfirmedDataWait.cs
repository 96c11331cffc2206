/*
 * Primary state entered while unconfirmed user data is sent on a link that is not reset. No reply
 * is expected for such data, so a successful send returns the link straight to not-reset idle.
 */
using BaseData;
using Protocols.Communication;
using Protocols.Iec;

namespace Protocols.Dnp3
{
    public class PrimaryStateSentNotResetUnconfirmedDataWait : PrimaryStateBase
    {
        protected static PrimaryStateSentNotResetUnconfirmedDataWait instance = null;
        public PrimaryStateSentNotResetUnconfirmedDataWait() : base() 
        {
        }
        internal static PrimaryStateSentNotResetUnconfirmedDataWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateSentNotResetUnconfirmedDataWait();
                    return instance;
                }
            }
        }

        public override bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData,
            VelroNex startTime, VelroNex endTime, AsynchState asynchState)
        {
            // No timer is started or retry kept here, since unconfirmed data gets no ACK to wait
            // for.
            dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
            return true;
        }
    }
}
