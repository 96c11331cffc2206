using BaseData;

namespace Protocols.Dnp3.SaV2
{
    /// <summary>
    /// Channel state when awaiting transmit to complete a Challenge Reply transmit operation.
    /// </summary>
    public class Dnp3AppSaV2ChannelStateSendExpectReplyResponse : Dnp3AppSaV2ChannelStateSendBase
    {
        #region Data Members

        protected static Dnp3AppSaV2ChannelStateSendExpectReplyResponse instance;

        #endregion

        #region Construction

        public Dnp3AppSaV2ChannelStateSendExpectReplyResponse()
        { 
        }

        #endregion

        #region Properties

        #region Instance

        /// <summary>
        /// Singleton instance for this class.
        /// </summary>
        internal static Dnp3AppSaV2ChannelStateSendExpectReplyResponse Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV2ChannelStateSendExpectReplyResponse();
                    }

                    return instance;
                }
            }
        }

        #endregion

        #endregion

        #region Operations

        /// <summary>
        /// Handle successful transport send notification.
        /// </summary>
        /// <param name="channel">The channel for this operation.</param>
        /// <param name="apdu">The APDU sent.</param>
        /// <param name="transport">The transport containing the data link information.</param>
        /// <param name="stateEvent">The event that started the data link send.</param>
        /// <param name="startTime">The APDU creation time.</param>
        /// <param name="endTime">The transmit completion time.</param>
        /// <param name="context">User context.</param>
        public override void OnSendSuccess(
            Dnp3AppSaV2Channel channel, 
            Dnp3AppApdu apdu,
            TransportDnp3 transport,
            Dnp3AppSaV2StateEvent stateEvent,
            VelroNex startTime,
            VelroNex endTime,
            object context)
        {
            // A challenge, an invalid challenge or an error send all lead to waiting for the
            // reply; any other event leaves the channel in this send state.
            switch (stateEvent)
            {
                case Dnp3AppSaV2StateEvent.ChallengeOk:
                    channel.State = Dnp3AppSaV2ChannelStateWaitForReplyResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;
                case Dnp3AppSaV2StateEvent.ChallengeInvalid:
                    channel.State = Dnp3AppSaV2ChannelStateWaitForReplyResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;
                case Dnp3AppSaV2StateEvent.Error:
                    channel.State = Dnp3AppSaV2ChannelStateWaitForReplyResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;
            }
        }

        #endregion
    }
}
