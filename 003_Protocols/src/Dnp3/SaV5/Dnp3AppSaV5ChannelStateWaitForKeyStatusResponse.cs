/*
 * Wait state after a key status request has been sent. Any parsed key status, ok or not ok,
 * cancels the reply timer and is processed. It then leads straight to sending a key change for the
 * configured user, with the channel moved to the state that waits for that send to finish.
 * Challenges, critical ASDUs and invalid key statuses are only counted and dropped. Timeouts
 * follow the same retry-or-fail rule as the key change confirm wait, resending a key status
 * request until the timeout limit is passed.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using BaseData;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV5
{
    public class Dnp3AppSaV5ChannelStateWaitForKeyStatusResponse : Dnp3AppSaV5ChannelStateWaitForResponseBase
    {
        static protected Dnp3AppSaV5ChannelStateWaitForKeyStatusResponse instance = null;

        public Dnp3AppSaV5ChannelStateWaitForKeyStatusResponse()
            : base()
        {
        }

        static internal Dnp3AppSaV5ChannelStateWaitForKeyStatusResponse Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV5ChannelStateWaitForKeyStatusResponse();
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
                case Dnp3AppSaV5StateEvent.KeyStatusNotOk:
                    // The reply timer is cancelled before the state changes, because this response
                    // ends the wait it guarded.
                    channel.CancelReplyTimer();
                    channel.DoProcessKeyStatus(apdu);
        
                    // A not-ok status still leads to a key change, just as an ok one does below;
                    // both cases run the same steps in the same order.
                    channel.State = Dnp3AppSaV5ChannelStateSendExpectKeyChangeConfirmResponse.Instance;
                    channel.DoSendKeyChange(channel.AuthenticationOptions.User);
                    break;

                case Dnp3AppSaV5StateEvent.KeyStatusOk:
                    channel.CancelReplyTimer();
                    channel.DoProcessKeyStatus(apdu);
                    
                    channel.State = Dnp3AppSaV5ChannelStateSendExpectKeyChangeConfirmResponse.Instance;
                    channel.DoSendKeyChange(channel.AuthenticationOptions.User);
                    break;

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
                    // An invalid key status is counted as unexpected and discarded, but it is not
                    // added to TotalMessagesReceived here.
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.UnexpectedMessages);
                    channel.DoStatisticsIncrement(Dnp3SecurityStatistics.DiscardedMessages);
                    break;

                default:
                    break;
            }
        }

        public override void OnTimeout(Dnp3AppSaV5Channel channel, UInt16 rtuId, object context)
        {
            channel.DoTimeout(context);
            // ReplyTimeouts is compared before it is raised. So a MaxReplyTimeouts of 0 still
            // allows one resend: the first timeout sees 0 and retries, and the second sees 1 and
            // fails.
            if (channel.Statistics[(int)Dnp3SecurityStatistics.ReplyTimeouts] <= channel.Statistics.MaxReplyTimeouts)
            {
                channel.DoStatisticsIncrement(Dnp3SecurityStatistics.ReplyTimeouts);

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
