/*
 * Primary state that waits for a link status reply after the link was reset. A status reply stops
 * the timer and returns to reset idle. ACK, NACK or not-supported replies also go back to reset
 * idle but report a failure. On timeout it resends the status request while Retry allows, and once
 * retries run out it falls back to not-reset idle.
 */
using BaseData;
using Protocols.Communication;
using Protocols.Iec;

namespace Protocols.Dnp3
{
    public class PrimaryStateResetLinkStatusWait : PrimaryStateBase
    {
        protected static PrimaryStateResetLinkStatusWait instance = null;
        public PrimaryStateResetLinkStatusWait() : base() 
        {
        }
        /// <summary>
        /// Created on first use under lockObject, so concurrent callers all get the same shared
        /// instance.
        /// </summary>
        internal static PrimaryStateResetLinkStatusWait Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new PrimaryStateResetLinkStatusWait();
                    return instance;
                }
            }
        }

        public override bool ReceiveLinkStatus(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
        {
            // A link status reply ends the wait: the reply timer stops and the link returns to
            // reset idle.
            dataLink.CancelTimer();
            dataLink.ChangeState(PrimaryStateResetIdle.Instance);
            return true;
        }

        public override bool ReceiveAck(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
        {
            // An ACK is not a status reply, so it goes down the same failure path as NACK and
            // not-supported.
            Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
            return false;
        }

        public override void ReceiveNack(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
        {
            Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
        }

        public override void ReceiveNotSupported(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, VelroNex startTime, VelroNex endTime, object context)
        {
            Failure(dataLink, dataLinkDnp, null, startTime, endTime, context);
        }

        public override bool OnTimeout(Dnp3DataLink dataLink, object context)
        {
            // The timer restarts before the resend, so a reply to the repeated request is already
            // covered by a running timeout.
            if (dataLink.Retry())
            {
                dataLink.StartTimer();
                dataLink.SendLinkStatus();
                return false;
            }
            // Retries are used up, so the link is no longer treated as reset; this path returns
            // true, while the resend path returns false.
            dataLink.ChangeState(PrimaryStateNotResetIdle.Instance);
            return true;
        }

        private void Failure(Dnp3DataLink dataLink, DataLinkDnp dataLinkDnp, ProtocolDataCollection userData, VelroNex startTime,
            VelroNex endTime, object context)
        {
            // Timer cancel and state change come before DoNotifyFailure, so the failure is
            // reported with the link already in reset idle.
            dataLink.CancelTimer();
            dataLink.ChangeState(PrimaryStateResetIdle.Instance);
            dataLink.DoNotifyFailure(dataLinkDnp, userData, startTime, endTime, context);
        }
    }
}
