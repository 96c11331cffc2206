/*
 * Shared base for the send states. A send is queued on the channel with its retry count. A failed
 * send either retries or sets the channel idle and reports the failure. A timeout always goes idle
 * and reports it. Subclasses add only the send-success step.
 */
using System;
using System.Security.Cryptography;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateSendBase : Dnp3AppSaV5ChannelStateBase
    {
        public Dnp3AppSaV5ChannelStateSendBase()
            : base()
        {
        }

        public override void Send(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, DLFunction dlFunction, 
            int numRetries, object context)
        {
            channel.NumberRetries = numRetries;
            channel.QueueSend(apdu, dlFunction, numRetries, context);
        }

        public override void OnSendFailure(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu,
            TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
            VelroNex endTime, object context)
        {
            // When Retry returns false, the channel is set idle before DoSendFailure is called, so
            // the failure is reported from the idle state.
            if (!channel.Retry(this))
            {
                channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                channel.DoSendFailure(apdu, transport, startTime, endTime, context);
            }
        }

        public override void OnTimeout(Dnp3AppSaV5Channel channel, UInt16 rtuId, object context)
        {
            channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
            channel.DoTimeout(context);
        }
    }
}
