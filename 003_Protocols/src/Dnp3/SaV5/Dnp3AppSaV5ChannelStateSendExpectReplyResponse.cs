/*
 * Send state used when a reply to a challenge is expected. A send success tagged ChallengeOk,
 * ChallengeInvalid or Error moves the channel to waiting for the reply response and reports
 * success. Any other event is dropped without changing the state.
 */
using System.Security.Cryptography;
using System.Net.Sockets;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateSendExpectReplyResponse : Dnp3AppSaV5ChannelStateSendBase
    {
        static protected Dnp3AppSaV5ChannelStateSendExpectReplyResponse instance = null;

        public Dnp3AppSaV5ChannelStateSendExpectReplyResponse()
            : base()
        {
        }

        /// <summary>
        /// Created once, lazily, under the inherited lock, and shared by all channels.
        /// </summary>
        static internal Dnp3AppSaV5ChannelStateSendExpectReplyResponse Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateSendExpectReplyResponse();
                    }
                    return (instance);
                }
            }
        }

        public override void OnSendSuccess(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu,
            TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
            VelroNex endTime, object context)
        {
            switch (stateEvent)
            {
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                    channel.State = Dnp3AppSaV5ChannelStateWaitForReplyResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;

                case Dnp3AppSaV5StateEvent.ChallengeInvalid:
                    channel.State = Dnp3AppSaV5ChannelStateWaitForReplyResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;

                // An Error event that arrives with a send success is still treated as a completed
                // send. The channel then waits for the reply, while failed sends go through the
                // base OnSendFailure instead.
                case Dnp3AppSaV5StateEvent.Error:
                    channel.State = Dnp3AppSaV5ChannelStateWaitForReplyResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;

                default:
                    break;
            }
        }
    }
}
