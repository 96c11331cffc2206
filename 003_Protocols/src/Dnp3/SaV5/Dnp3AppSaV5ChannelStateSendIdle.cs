using System.Security.Cryptography;
using System.Net.Sockets;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    /// <summary>
    /// Send state for messages that need no authentication reply; a completed send returns the
    /// channel to idle.
    /// </summary>
    public class Dnp3AppSaV5ChannelStateSendIdle : Dnp3AppSaV5ChannelStateSendBase
    {
        static protected Dnp3AppSaV5ChannelStateSendIdle instance = null;

        public Dnp3AppSaV5ChannelStateSendIdle()
            : base()
        {
        }

        static internal Dnp3AppSaV5ChannelStateSendIdle Instance
        {
            get
            {
                // The lock makes concurrent first callers share one stateless instance.
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateSendIdle();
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
                // Every listed event ends the exchange here: the channel goes idle before success
                // is reported.
                case Dnp3AppSaV5StateEvent.Null:
                case Dnp3AppSaV5StateEvent.KeyStatusNotOk:
                case Dnp3AppSaV5StateEvent.KeyStatusOk:
                case Dnp3AppSaV5StateEvent.KeyStatusInvalid:
                case Dnp3AppSaV5StateEvent.ReplyOk:
                case Dnp3AppSaV5StateEvent.ReplyInvalid:
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeResponse:
                case Dnp3AppSaV5StateEvent.UpdateKeyChangeOk:
                case Dnp3AppSaV5StateEvent.UpdateKeyAuthOk:
                    // We sent something that doesn't require a response
                    // so now we're done.
                    channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;

                // A challenge arriving after a send that needs no response neither changes state
                // nor reports success.
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                    // We got a challenge in response to having sent something that
                    // does not require a response.
                    // We do nothing.
                    break;

                case Dnp3AppSaV5StateEvent.ChallengeInvalid:
                    // We got an invalid challenge in response to having sent something that
                    // does not require a response.
                    // We do nothing.
                    break;

                case Dnp3AppSaV5StateEvent.UpdateKeyChangeInvalid:
                    // We sent a "quiet" key change request and got back an invalid response.
                    // We do nothing.
                    break;

                // Unlisted events are ignored in the same way, keeping the send state.
                default:
                    break;
            }
        }
    }
}
