/*
 * Primary state entered while unconfirmed user data is sent on a reset link. No reply follows
 * unconfirmed data, so a successful send returns the link directly to reset idle.
 */
using BaseData;
using Protocols.Communication;
using Protocols.Iec;

namespace Protocols.Dnp3
{
    public class PrimaryStateSentResetUnconfirmedDataWait : PrimaryStateBase
    {
        protected static PrimaryStateSentResetUnconfirmedDataWait instance = null;
        public PrimaryStateSentResetUnconfirmedDataWait()
            : base()
        {
        }
        internal static PrimaryStateSentResetUnconfirmedDataWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateSentResetUnconfirmedDataWait();
                    return instance;
                }
            }
        }

        public override bool OnSendSuccess(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData,
            VelroNex startTime, VelroNex endTime, AsynchState asynchState)
        {
            // The link stays reset after unconfirmed data, unlike the not-reset path, which
            // returns to not-reset idle.
            dataLink.ChangeState(PrimaryStateResetIdle.Instance);
            return true;
        }
    }
}
