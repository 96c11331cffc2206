/*
 * Send state used while a key status request is going out. Only a send success tagged
 * KeyStatusRequest moves the channel to waiting for the key status response and reports success;
 * every other event is ignored. The timeouts of both key wait states set this state before they
 * send a new key status request.
 */
using System.Security.Cryptography;
using System.Net.Sockets;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse : Dnp3AppSaV5ChannelStateSendBase
    {
        static protected Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse instance = null;

        public Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse()
            : base()
        {
        }

        /// <summary>
        /// Lazily created under the inherited lock; the same instance serves every channel.
        /// </summary>
        static internal Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse();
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
                case Dnp3AppSaV5StateEvent.KeyStatusRequest:
                    // The state changes before DoSendSuccess, so the key status wait is in force
                    // by the time success is reported.
                    channel.State = Dnp3AppSaV5ChannelStateWaitForKeyStatusResponse.Instance;
                    channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
                    break;

                default:
                    break;
            }
        }
    }
}
