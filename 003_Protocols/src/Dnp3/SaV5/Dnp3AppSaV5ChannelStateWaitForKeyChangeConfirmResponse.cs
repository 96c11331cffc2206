/*
 * Wait state after a key change request has been sent. It decides what each incoming message or a
 * timeout means for the session key change. A good key status completes the change: statistics are
 * updated, the reply timer is cancelled, the channel goes idle and the new key is processed.
 * Challenges, critical ASDUs and invalid key statuses are counted as unexpected and discarded. A
 * timeout either restarts the exchange with a fresh key status request or, once past the limit,
 * records a failed key change and goes idle.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateWaitForKeyChangeConfirmResponse : Dnp3AppSaV5ChannelStateWaitForResponseBase
    {
        static protected Dnp3AppSaV5ChannelStateWaitForKeyChangeConfirmResponse instance = null;

        public Dnp3AppSaV5ChannelStateWaitForKeyChangeConfirmResponse()
            : base()
        {
        }

        static internal Dnp3AppSaV5ChannelStateWaitForKeyChangeConfirmResponse Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateWaitForKeyChangeConfirmResponse();
                    }
                    return (instance);
                }
            }
        }

        public override void OnResponse(Dnp3AppSaV5Channel channel, Dnp3AppApdu apdu,
            TransportDnp3 transport, Dnp3AppSaV5StateEvent stateEvent, VelroNex startTime,
            VelroNex endTime, object context)
        {
            switch (stateEvent)
            {
                // A not-ok key status is processed and counted, but the timer and the state stay
                // as they are. The channel therefore keeps waiting for a confirming status or a
                // timeout.
                case Dnp3AppSaV5StateEvent.KeyStatusNotOk:
                    channel.DoProcessKeyStatus(apdu);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    break;

                case Dnp3AppSaV5StateEvent.KeyStatusOk:
                    // On success the session key change count is raised while the unexpected
                    // message and rekey-due-to-failure counters are reset. The timer is then
                    // cancelled and the channel goes idle before the new key is applied.
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.SessionKeyChanges);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.UnexpectedMessages);
                    channel.DoStatisticsReset(Dnp3SecurityStatistics.RekeysAuthenticationFailure);
                    channel.CancelReplyTimer();
                    channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                    channel.DoProcessKeyStatus(apdu);
                    // The key change uses the RTU id from the transport's data link and the user
                    // key read from this response APDU.
                    channel.DoProcessKeyChange(transport.DataLink.RtuId(), Dnp3AppSaV5Channel.GetUserKey(apdu));
                    break;

                // These messages are not part of the key change exchange, so they are only counted
                // and dropped; the state and timer are unchanged.
                case Dnp3AppSaV5StateEvent.ChallengeOk:
                case Dnp3AppSaV5StateEvent.ChallengeInvalid:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;

                case Dnp3AppSaV5StateEvent.CriticalAsdu:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;

                case Dnp3AppSaV5StateEvent.KeyStatusInvalid:
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.TotalMessagesReceived);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;

                default:
                    break;
            }
        }

        public override void OnTimeout(Dnp3AppSaV5Channel channel, UInt16 rtuId, object context)
        {
            // DoTimeout is reported on every timeout, whether or not the exchange is retried.
            channel.DoTimeout(context);
            // The counter is checked before it is raised. With MaxReplyTimeouts of 2, the counts
            // 0, 1 and 2 each allow a retry. The fourth timeout, at count 3, fails the key change.
            if (channel.Statistics[(int)Dnp3SecurityStatistics.ReplyTimeouts] <= channel.Statistics.MaxReplyTimeouts)
            {
                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ReplyTimeouts);

                // The state moves to the key status send state before the request goes out, so
                // that state handles the send completion.
                channel.State = Dnp3AppSaV5ChannelStateSendExpectKeyStatusResponse.Instance;
                channel.DoSendKeyStatusRequest();
            }
            else
            {
                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.FailedSessionKeyChanges);

                channel.State = Dnp3AppSaV5ChannelStateIdle.Instance;
                channel.DoProcessReplyTimeoutKeyChange();
            }
        }
    }
}
