/*
 * Implements the states of a secure-authentication channel as objects whose handlers receive the
 * channel, act through the channel's Do methods and switch the channel's State property to the
 * next state. The base class supplies the default reaction for each event. Send, send success,
 * send failure and timeout throw a state exception unless a state overrides them. Unexpected
 * requests and responses only print a console line, and idle is ignored. The Init state queues
 * application sends, starts a key status exchange for a primary station, and moves to Idle once a
 * key status response is reported OK.
 */
using System;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;

namespace Protocols.Dnp3.SaV2
{
    // All States derive from this base. It just makes each state easier to write and allows 
    // extra debugging information
    public class Dnp3AppSaV2ChannelStateBase
    {
        /// <summary>
        /// Empty constructor or debug
        /// </summary>
        public Dnp3AppSaV2ChannelStateBase()
        {
        }

        #region Public delegates for state changes

        // Needed because can't seem to implement object.lock properly
        protected static readonly object lockObject = new object();

        public virtual void Send(Dnp3AppSaV2Channel channel,
                                 Dnp3AppApdu apdu, 
                                 DLFunction dlFunction,
                                 Int32 numRetries, 
                                 Object context)
        {
            // Any state that does not override Send rejects it with an exception naming the
            // concrete state and this method.
            RaiseInvalidState("Send");
        }

        public virtual void OnSendSuccess(Dnp3AppSaV2Channel channel,
                                          Dnp3AppApdu apdu,
                                          TransportDnp3 transport,
                                          Dnp3AppSaV2StateEvent stateEvent,
                                          VelroNex startTime,
                                          VelroNex endTime, 
                                          Object context)
        {
            RaiseInvalidState("OnSendSuccess");
        }

        public virtual void OnSendFailure(Dnp3AppSaV2Channel channel,
                                          Dnp3AppApdu apdu,
                                          TransportDnp3 transport,
                                          Dnp3AppSaV2StateEvent stateEvent,
                                          VelroNex startTime,
                                          VelroNex endTime, 
                                          Object context)
        {
            RaiseInvalidState("OnSendFailure");
        }

        public virtual void OnRequest(Dnp3AppSaV2Channel channel,
                                      Dnp3AppApdu apdu,
                                      TransportDnp3 transport,
                                      Dnp3AppSaV2StateEvent stateEvent,
                                      VelroNex startTime,
                                      VelroNex endTime, Object context)
        {
            // Unexpected requests are only logged, not thrown, so this event never leaves the
            // state machine through an exception unless a state overrides it.
            Console.WriteLine("Unexpected Request {0}", this);
        }

        public virtual void OnResponse(Dnp3AppSaV2Channel channel,
                                       Dnp3AppApdu apdu,
                                       TransportDnp3 transport,
                                       Dnp3AppSaV2StateEvent stateEvent,
                                       VelroNex startTime,
                                       VelroNex endTime, 
                                       Object context)
        {
            Console.WriteLine("Unexpected Response {0}", this);
        }

        public virtual void OnUnsolResponse(Dnp3AppSaV2Channel channel,
                                            Dnp3AppSaV2Channel solicitedChannel,
                                            Dnp3AppApdu apdu,
                                            TransportDnp3 transport,
                                            Dnp3AppSaV2StateEvent stateEvent,
                                            VelroNex startTime,
                                            VelroNex endTime, 
                                            Object context)
        {
            Console.WriteLine("Unexpected Unsolicited Response {0}", this);
        }

        public virtual void OnTimeout(Dnp3AppSaV2Channel channel,
                                      UInt16 rtuId,
                                      Object context)
        {
            RaiseInvalidState("OnTimeout");
        }

        /// <summary>
        /// Idle notifications are ignored by default, so states override this only when they have
        /// work to do.
        /// </summary>
        public virtual void OnIdle(UInt16 rtuId, Dnp3AppSaV2Channel channel)
        {
        }
        #endregion

        /// <summary>
        /// Builds the message from GetType().Name, so the exception names the derived state class
        /// rather than this base class.
        /// </summary>
        protected void RaiseInvalidState(String methodName)
        {
            throw new Dnp3AppSaV2ChannelStateException(String.Format(
                "State: {0}, Method {1}", GetType().Name, methodName));
        }

        #region Helper Functions

        /// <summary>
        /// Shared error handling for the states. Within the limit, it moves to nextState and sends
        /// an error reply. Past the limit, a primary station handling a solicited message restarts
        /// with a key status request. Otherwise it drops to Idle and reports that the maximum error
        /// count was exceeded.
        /// </summary>
        protected void ProcessErrorCounter(Dnp3AppSaV2Channel channel, 
                                           Dnp3AppSaV2ChannelStateBase nextState,
                                           Boolean uns, ErrorCode reason, UInt32 userError, UInt32 sequence,
                                           UInt16 rtuId, UInt32 userKey)
        {
            // The limit is inclusive: with MaxErrorCount 3, counts 0 to 3 still get an error reply
            // and only 4 or more take the escalation branch below.
            if (channel.Statistics[10] <= channel.AuthenticationOptions.MaxErrorCount)
            {
                    // The state is set before DoSendError runs, so whatever DoSendError triggers
                    // is handled by nextState.
                    channel.State = nextState;
                    channel.DoSendError(userError, sequence, reason);
            }

            // If we exceed the number of errors, spec says to do the key change
            if (channel.Statistics[10] > channel.AuthenticationOptions.MaxErrorCount)
            {
                // The key status request is only started by a primary station and only for
                // solicited traffic. Unsolicited traffic and secondary stations go to Idle
                // instead.
                if ((channel.StationType == Iec.StationType.Primary) && !uns)
                {
                    // The state changes before the request is sent, so its response is handled by
                    // the state that expects a key status response.
                    channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
                    channel.DoSendKeyStatusRequest();
                }
                else
                {
                    channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
                    // rtuId and userKey are only used on this path, to report which station and
                    // user key reached the error limit.
                    channel.DoMaxErrorsExceeded(rtuId, userKey);
                }
            }
        }
        #endregion
    }

    public class Dnp3AppSaV2ChannelStateInit : Dnp3AppSaV2ChannelStateBase
    {
        protected static Dnp3AppSaV2ChannelStateInit instance;
        /// <summary>
        /// Lazily created singleton. The lock is the static object shared by every state class, so
        /// concurrent first reads cannot build two instances.
        /// </summary>
        internal static Dnp3AppSaV2ChannelStateInit Instance
        {
            get
            {
                lock (lockObject)
                {
                    if (instance == null)
                    {
                        instance = new Dnp3AppSaV2ChannelStateInit();
                    }
                    return (instance);
                }
            }
        }

        /// <summary>
        /// This state only ever performs a Key Status Request when the connection is first set up
        /// All other requests start the parent application running and so this channel takes this over
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="apdu"></param>
        /// <param name="dlFunction"></param>
        /// <param name="numRetries"></param>
        /// <param name="context"></param>
        public override void Send(Dnp3AppSaV2Channel channel,
                                  Dnp3AppApdu apdu, 
                                  DLFunction dlFunction,
                                  Int32 numRetries, 
                                  Object context)
        {
            // A key status exchange is started only when all three hold: the APDU is not itself an
            // authentication request, the TestNoKeyChange option is off, and the station is
            // primary.
            if ((apdu.ApplicationFunction != APFunction.AuthenticationRequest) &&
                (channel.AuthenticationOptions.TestNoKeyChange == false) &&
                (channel.StationType == Iec.StationType.Primary))
            {
                // Switching state before DoSendKeyStatusRequest means the outcome of that request
                // is handled by the key status state rather than Init.
                channel.State = Dnp3AppSaV2ChannelStateSendExpectKeyStatusResponse.Instance;
                channel.DoSendKeyStatusRequest();
            }

            // The application APDU is queued in every case, including when a key status request
            // was just started, so the caller's request is not lost.
            channel.NumberRetries = numRetries;
            channel.QueueSend(apdu, dlFunction, numRetries, context);
        }

        public override void OnSendSuccess(Dnp3AppSaV2Channel channel,
                                           Dnp3AppApdu apdu,
                                           TransportDnp3 transport,
                                           Dnp3AppSaV2StateEvent stateEvent,
                                           VelroNex startTime,
                                           VelroNex endTime, 
                                           Object context)
        {
            // Init adds no handling of its own and passes the send result straight to the channel.
            channel.DoSendSuccess(apdu, transport, startTime, endTime, context);
        }

        public override void OnSendFailure(Dnp3AppSaV2Channel channel,
                                           Dnp3AppApdu apdu,
                                           TransportDnp3 transport,
                                           Dnp3AppSaV2StateEvent stateEvent,
                                           VelroNex startTime,
                                           VelroNex endTime, 
                                           Object context)
        {
            channel.DoSendFailure(apdu, transport, startTime, endTime, context);
        }
        
        public override void OnResponse(Dnp3AppSaV2Channel channel,
                                        Dnp3AppApdu apdu,
                                        TransportDnp3 transport,
                                        Dnp3AppSaV2StateEvent stateEvent,
                                        VelroNex startTime,
                                        VelroNex endTime, 
                                        Object context)
        {
            // Only the two key status events are handled. Any other event leaves the state
            // unchanged and falls through to DoFinalResponse.
            switch (stateEvent)
            {
                case Dnp3AppSaV2StateEvent.KeyStatusNotOk:
                    {
                        // A failed key status keeps the channel in Init and passes the RTU id and
                        // the user key taken from the APDU to the channel.
                        channel.DoProcessInvalidKeyChange(transport.DataLink.RtuId(), 
                            Dnp3AppSaV2Channel.GetUserKey(apdu));
                        break;
                    }
                case Dnp3AppSaV2StateEvent.KeyStatusOk:
                    {
                        // On a good key status the channel moves to Idle before DoProcessKeyChange
                        // runs, so work started there sees the Idle state.
                        channel.State = Dnp3AppSaV2ChannelStateIdle.Instance;
                        channel.DoProcessKeyChange(transport.DataLink.RtuId(),
                            Dnp3AppSaV2Channel.GetUserKey(apdu));
                        break;
                    }
            }
            // Runs for every response, whatever the event, after any state change above.
            channel.DoFinalResponse(apdu, transport, startTime, endTime, context);
        }

        #region Internal Helpers

        private Dnp3AppSaV2ChannelStateBase NextState(Dnp3AppSaV2Channel channel, APFunction apFunction,
                    Boolean confirm)
        {
            // Ignores both the function and the confirm flag and always returns the Idle
            // singleton.
            return Dnp3AppSaV2ChannelStateIdle.Instance;
        }
        #endregion
    }
}
