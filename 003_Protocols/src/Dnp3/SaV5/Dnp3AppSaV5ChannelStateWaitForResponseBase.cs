/*
 * Base for the wait states. A send made while waiting stores the retry count on the channel and
 * queues the APDU exactly as the send states do; response and timeout handling is left to the
 * subclasses.
 */
using System.Security.Cryptography;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateWaitForResponseBase : Dnp3AppSaV5ChannelStateBase
    {
        public Dnp3AppSaV5ChannelStateWaitForResponseBase()
            : base()
        {
        }

        public override void Send(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu, DLFunction dlFunction, 
            int numRetries, object context)
        {
            channel.NumberRetries = numRetries;
            channel.QueueSend(apdu, dlFunction, numRetries, context);
        }
    }
}
