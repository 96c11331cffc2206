/*
 * Send state entered after a key change request goes out; once the send completes it moves the
 * channel to waiting for the key change confirmation. The ok and the invalid key change events
 * both lead to the same wait state and both report send success. Any other event leaves the state
 * and the channel untouched, so the channel keeps waiting for a matching send completion.
 */
using System.Security.Cryptography;
using System.Net.Sockets;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateSendExpectKeyChangeConfirmResponse : Dnp3AppSaV5ChannelStateSendBase
    {
        static protected Dnp3AppSaV5ChannelStateSendExpectKeyChangeConfirmResponse instance = null;

        public Dnp3AppSaV5ChannelStateSendExpectKeyChangeConfirmResponse()
            : base()
        {
        }

        /// <summary>
        /// One shared instance is created lazily under the inherited lock. All per-channel data
        /// comes in through the channel argument, so every channel uses this same object.
        /// </summary>
        static internal Dnp3AppSaV5ChannelStateSendExpectKeyChangeConfirmResponse Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateSendExpectKeyChangeConfirmResponse();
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
                case Dnp3AppSaV5StateEvent.KeyChangeOk:
                    // The state is switched before DoSendSuccess is called, so the confirm wait is
                    // already set when success is reported.
                    channel.State = Dnp3AppSaV5ChannelStateWaitForKeyChangeConfirmResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;

                case Dnp3AppSaV5StateEvent.KeyChangeInvalid:
                    channel.State = Dnp3AppSaV5ChannelStateWaitForKeyChangeConfirmResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;

                default:
                    break;
            }
        }
    }
}
