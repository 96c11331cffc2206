/*
 * Implements the exchange protocol on raw bit frames. The shared MProtocol builds frames for
 * requests and responses and parses frames that were sent or received. Results go out as
 * MessageExchange objects in send, receive and notification events. A request stores its exchange
 * state and arms the application timeout, and a received response resets that state and stops the
 * timer. The values of the last request, sent or received, are kept so the next response can be
 * built from them.
 */
namespace Protocols.Exchange
{
    using BaseData;
    using BaseData.Messages;
    using Protocols.Communication;
    using Protocols.Iec;
    using Proto = Protocols;

    public class ExchangeProtocolRaw : ExchangeProtocol
    {
        /// <summary>
        /// Assigned as BitTime on each timestamped bit array before it is parsed.
        /// </summary>
        private uint baudRate;

        public ExchangeProtocolRaw(StationType stationType, 
            bool monitor, int address, Proto.MProtocol protocol, 
            TSComponentCollection components, 
            int applicationTimeout, 
            uint baudRate) : base(stationType, monitor, address, protocol, 
                components, applicationTimeout)
        {
            this.BaudRate = baudRate;
        }

        /// <summary>
        /// Builds a master-to-slave frame for the item at position, with a fresh value collection
        /// sized to the component count. The frame is recorded as the current exchange state and
        /// sent through the port monitor. Returns false without touching state when the build
        /// yields null.
        /// </summary>
        public override bool SendRequest(TSExchange exchange, int position, object context)
        {
            AseBitArray data;
            // Building and parsing lock on the shared protocol, so it and the components are never
            // used by two threads at once, even by two devices on one port.
            lock (Protocol)
            {
                data = this.Protocol.BuildExchangeRaw(exchange, (uint) position, 
                    MessageDirection.MasterSlave, this.Components, 
                    new LongCollection(this.Components.Count));
                if (data == null)
                {
                    return false;
                }
            }
            this.ExchangeAsynchState = new ExchangeAsynchState(exchange, position, MessageDirection.MasterSlave, 
                context);
            // The timeout is armed only while position names an item of the exchange, so a
            // position at or past the end expects no reply.
            if (position < exchange.Items.Count)
            {
                this.EnableTimer((long) this.ApplicationTimeout, this.ExchangeAsynchState);
            }
            // The cast throws InvalidCastException if the built bit array is not a
            // ProtocolDataCollection.
            ProtocolDataCollection collection = (ProtocolDataCollection) data;
            return this.PortMonitor.Send(collection, collection.Count, this.ExchangeAsynchState);
        }

        /// <summary>
        /// Builds the slave-to-master reply from LastRequestValues, so it reflects the most recent
        /// request seen, and sends it without arming a timer.
        /// </summary>
        public override bool SendResponse(TSExchange exchange, int position, object context)
        {
            AseBitArray data;
            lock (Protocol)
            {
                data = this.Protocol.BuildExchangeRaw(exchange, (uint) position, 
                    MessageDirection.SlaveMaster, this.Components, this.LastRequestValues);
                if (data == null)
                {
                    return false;
                }
            }
            this.ExchangeAsynchState = new ExchangeAsynchState(exchange, position, MessageDirection.SlaveMaster, 
                context);
            ProtocolDataCollection collection = (ProtocolDataCollection) data;
            return this.PortMonitor.Send(collection, collection.Count, this.ExchangeAsynchState);
        }

        private uint BaudRate
        {
            get
            {
                return this.baudRate;
            }
            set
            {
                this.baudRate = value;
            }
        }

        /// <summary>
        /// Handles completions of this object's own sends and skips any whose context is not an
        /// exchange state. A timed-out send is reported as a timeout notification plus a send
        /// completion carrying the caller's context.
        /// </summary>
        protected override void OnSendComplete(object sender, ProtocolDataEventArgs e)
        {
            ExchangeAsynchState state = e.Context as ExchangeAsynchState;
            if (state != null)
            {
                if (e.Timeout)
                {
                    this.RaiseNotification(this, new NotifyEventArgs(NotificationType.Timeout, 
                        state.Direction, null));
                    this.RaiseSendComplete(this, 
                        new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, state.Context, true));
                }
                else
                {
                    // For states made by SendRequest and SendResponse, Data is null, so the send
                    // completion carries no state data.
                    ProtocolDataCollection stateData = state.Data as ProtocolDataCollection;
                    ProtocolDataCollection eData = e.ProtocolDataCollection;
                    AseTimestampBitArray element = (AseTimestampBitArray) eData;
                    element.BitTime = this.BaudRate;
                    TSExchange exchange = state.Exchange;
                    uint position = (uint) state.Position;
                    int pos = 0;
                    TSExchangeMessage message = null;
                    // Marked handled before parsing; when parsing returns null, no event is raised
                    // for this send.
                    e.Handled = true;
                    lock (Protocol)
                    {
                        // The parser may move exchange and position through the ref arguments, and
                        // the state is updated with the values it returns.
                        message = this.Protocol.ParseExchangeRaw(element, true, ref exchange, ref position, 
                            state.Direction, this.Components, ref pos);
                    }
                    if (message != null)
                    {
                        this.SetResponseTime(message, e.StartTime, e.EndTime, element.StartTime, element.LastTime, 
                            0);

                        state.Exchange = exchange;
                        state.Position = (int) position;
                        if (message.Direction == MessageDirection.MasterSlave)
                        {
                            // The sent request values are cloned, so a later reply is built from a
                            // copy that does not share the message's collection.
                            this.LastRequestValues = (LongCollection) message.ValueVector.Clone();
                        }
                        MessageExchange data = new MessageExchange(message, exchange, (int) position, eData);

                        this.RaiseSendComplete(this, new ProtocolDataEventArgs(stateData, e.StartTime, 
                            e.EndTime, data, state.Context));

                        this.RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, eData, 
                            e.StartTime, e.EndTime, state.Direction, message));
                    }
                }
            }
        }

        /// <summary>
        /// Parses data received from the port and accepts any AsynchState context. A timed-out
        /// receive is passed on as a receive completion with the caller's context.
        /// </summary>
        protected override void OnReceiveComplete(object sender, ProtocolDataEventArgs e)
        {
            AsynchState state = e.Context as AsynchState;
            if (state != null)
            {
                ProtocolDataCollection stateData = e.ProtocolDataCollection;
                if (e.Timeout)
                {
                    this.RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, 
                        state.Context, true));
                }
                else
                {
                    // On the first data for this state, an empty collection is attached and
                    // Context is replaced by a new AsynchState, which later events then carry.
                    if (state.Data == null)
                    {
                        state.Data = new ProtocolDataCollection();
                        state.Context = new AsynchState();
                    }
                    ProtocolDataCollection data = state.Data as ProtocolDataCollection;
                    AseTimestampBitArray eData = (AseTimestampBitArray) stateData;
                    eData.BitTime = this.BaudRate;


                    ExchangeAsynchState newState = new ExchangeAsynchState();
                    TSExchange exchange = null;
                    uint position = 0;


                    MessageDirection direction = e.Direction;
                    // A primary station expects responses and resumes from the current exchange
                    // step. A secondary station expects requests and starts with no exchange and
                    // position 0. Other station types keep the direction from the event.
                    switch (this.StationType)
                    {
                        case StationType.Primary:
                            // Before the first request there is none, and no exchange is given.
                            if (this.ExchangeAsynchState != null)
                            {
                                exchange = this.ExchangeAsynchState.Exchange;
                                position = (uint) this.ExchangeAsynchState.Position;
                            }
                            direction = MessageDirection.SlaveMaster;
                            break;
                        case StationType.Secondary:
                            direction = MessageDirection.MasterSlave;
                            break;
                    }
                    int pos = 0;
                    TSExchangeMessage message = null;


                    // Timers are suspended across the parse and resumed once it is known whether a
                    // message matched.
                    ProtocolTimer.SuspendTimers();
                    e.Handled = true;
                    lock (Protocol)
                    {
                        message = this.Protocol.ParseExchangeRaw(eData, e.EndOfMessage, ref exchange, ref position, 
                            direction, this.Components, ref pos);
                    }
                    if (message == null)
                    {
                        // For an incomplete frame, MoreData asks for the items still missing. For
                        // example, pos 12 with 8 received asks for 4. A pos at or below the count,
                        // such as 5 with 8, still asks for 1.
                        if (!e.EndOfMessage)
                        {
                            e.MoreData = pos - stateData.Count;
                            if (e.MoreData <= 0)
                            {
                                e.MoreData = 1;
                            }
                        }
                        // On this early return the timers stay suspended while the words a match
                        // needs are awaited; otherwise they are resumed.
                        if (pos <= stateData.Count)
                        {
                            ProtocolTimer.ResumeTimers();
                        }
                        return;
                    }
                    ProtocolTimer.ResumeTimers();
                    
                    // The word time passed is 0, so the response time is just the counter delta
                    // divided by 10.
                    this.SetResponseTime(message, e.StartTime, e.EndTime, eData.StartTime, eData.LastTime, 0);


                    newState.Exchange = exchange;
                    newState.Position = (int) position;
                    // Erroneous data raises only the notification below: no receive completion, no
                    // timer change and no update of the saved request values.
                    if (!stateData.Error)
                    {                        
                        // In monitor mode, a request seen on the line arms the timeout as if this
                        // station had sent it, as long as its position names an item of the
                        // exchange.
                        if (this.Monitor && 
                            message.Direction == MessageDirection.MasterSlave && exchange != null && 
                            ((long)position < exchange.Items.Count))
                        {
                            this.ExchangeAsynchState = new ExchangeAsynchState(exchange, (int)position,
                                MessageDirection.MasterSlave, null);
                            this.EnableTimer((long)this.ApplicationTimeout, this.ExchangeAsynchState);
                        }


                        if (message.Direction == MessageDirection.MasterSlave)
                        {
                            this.LastRequestValues = (LongCollection) message.ValueVector.Clone();
                        }

                        // A response ends the exchange step, so the state is reset to an empty one
                        // and the timeout is stopped.
                        if (message.Direction == MessageDirection.SlaveMaster)
                        {
                            this.ExchangeAsynchState = new ExchangeAsynchState();
                            this.DisableTimer();
                        }


                        MessageExchange msgExchange = new MessageExchange ( message, exchange,
                            (int)position, stateData );
                        this.RaiseReceiveComplete(this, new ProtocolDataEventArgs(data, e.StartTime, e.EndTime, 
                            msgExchange, state.Context));
                    }
                    // The notification is raised even for erroneous data, with the direction
                    // resolved from the station type.
                    this.RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, stateData, e.StartTime, 
                        e.EndTime, direction, message));
                }
            }
            
        }
    }
}
