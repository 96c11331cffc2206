using System;
using Proto = Protocols;
using System.Threading;
using Protocols.Communication;
using Protocols.Iec;
using BaseData;
using BaseData.Messages;

namespace Protocols.Exchange
{
    /// <summary>
    /// This is the asynchronous Exchange Protocol Class. It concerns itself 
    /// with dealing with automatically generating of the appropriate 
    /// time stamps and time tags for each exchange word, as well as generate a
    /// timeout if no response is recieved within the application timeout time.
    /// It also must be able to figure out when a direct query has been sent to 
    /// a device, and enable the timer to wait for a response. Note that the 
    /// sendrequest and sendresponse functions are virtual.
    /// </summary>
    public class ExchangeProtocolAsync : ExchangeProtocol
    {
        /// <summary>
        /// Variable that controls the amount of time it takes to send a word
        /// on the communication port
        /// </summary>
        private double wordTime;
        /// <summary>
        /// Accessor variable for wordTime
        /// </summary>
        protected double WordTime
        {
            get { return wordTime; }
            set { wordTime = value; }
        }
        /// <summary>
        /// Constructor for the ExchangeProtocolAsync class
        /// </summary>
        /// <param name="stationType">
        /// Is this protocol primary or secondary. see above for details.
        /// </param>
        /// <param name="address">The address of this device</param>
        /// <param name="protocol">
        /// The communication port associated with this device. This will be
        /// a single shared instance for all devices associated with this
        /// port.
        /// </param>
        /// <param name="components">
        /// The Telemetry components associated with this device.
        /// </param>
        public ExchangeProtocolAsync(
            StationType stationType,
            bool monitor,
            int address,
            Proto.MProtocol protocol,
            TSComponentCollection components,
            int applicationTimeout,
            double wordTime)
            : base(stationType, monitor, address, protocol, components, 
            applicationTimeout)
        {
            WordTime = wordTime;
        }
        /// <summary>
        /// This function is used to send requests for data to a particular
        /// device. The request information is contained in the exchange.
        /// For all normal communication exchanges, it is an uncommitted 
        /// request (something that has no side effects, such as a query, etc). 
        /// The position argument tells us which instance of information in 
        /// the exchange this particular request is for, as a TSExchange can 
        /// contain multiple requests. 
        /// </summary>
        /// <param name="exchange">The exchange to be send</param>
        /// <param name="position">
        /// the position in the exchange (there may be many sent and then 
        /// recieved for a device before it gives all its 
        /// required data
        /// </param>
        /// <param name="context">a context for the request</param>
        /// <returns>
        /// True if successful false otherwise
        /// </returns>
        public override bool SendRequest(TSExchange exchange, int position, 
            object context)
        {
            // The word is built under the protocol engine's lock because it and Components are
            // shared by every device on the port; the send itself happens outside the lock.
            AseBitArray ba;
            lock (Protocol)
            {
                ba = Protocol.BuildExchangeWord(exchange, (uint)position, 
                    MessageDirection.MasterSlave, Components, 
                    new LongCollection(Components.Count));
                if (ba == null)
                {
                    // A null word means the exchange could not be encoded at this position, so no
                    // state is recorded and no timer is armed.
                    return false;
                }
            }
            // This state is handed to the port as the send context and is read back in
            // OnSendComplete and by the primary branch of OnReceiveComplete to know which exchange
            // and position a reply belongs to.
            ExchangeAsynchState = new ExchangeAsynchState(
                exchange, position, MessageDirection.MasterSlave, context);
            // if we have more messages to send dont really need to worry
            // about getting a response, but if we must wait for a response,
            // might as well set the timeout up right now
            if (position < exchange.Items.Count)
            {
                // The timer is armed before the send so a reply arriving quickly cannot beat the
                // timeout setup; it uses the same state object that is passed as the send context.
                EnableTimer(ApplicationTimeout, ExchangeAsynchState);
            }
            ProtocolDataCollection pdc = (ProtocolDataCollection)ba;
            return PortMonitor.Send(pdc, pdc.Count, ExchangeAsynchState);
        }

        /// <summary> This is a helper function for the SendRequest functions. It
        /// takes the TSExchangeItem at the position in the exchange and
        /// builds a periodic query from it (by having Foward Points take the
        /// the values from the set point components).
        /// </summary>
        /// <param name="exchange">
        /// The exchange which contains the information to send as the 
        /// response to a query.
        /// </param>
        /// <param name="position">
        /// the position in the exchange. 
        /// </param>
        /// <param name="context">
        /// a context for the repsonse.
        /// </param>
        /// <returns>True if successful false otherwise</returns>
        public override bool SendResponse(TSExchange exchange, 
            int position, object context)
        {
            AseBitArray ba;
            lock (Protocol)
            {
                // Responses are built from LastRequestValues rather than a fresh collection, so
                // they echo the values of the most recently parsed request; that field must be set
                // before a response is sent.
                ba = Protocol.BuildExchangeWord(exchange, 
                    (uint)position, MessageDirection.SlaveMaster,
                    Components, LastRequestValues);
                if (ba == null)
                {
                    return false;
                }
            }
            // No timer is enabled for a response because nothing further is expected back from the
            // other side.
            ExchangeAsynchState = new ExchangeAsynchState(
                exchange, position, MessageDirection.SlaveMaster, context);
            ProtocolDataCollection pdc = (ProtocolDataCollection)ba;
            return PortMonitor.Send(pdc, pdc.Count, ExchangeAsynchState);
        }
        /// <summary>
        /// helper function for the MProtocol protocol analysis engine
        /// it only transmits the data to the serial port. It also 
        /// takes any responses it might recieve and tries to make them back 
        /// into a message through ParseMessageWord.)
        /// </summary>
        /// <param name="sender">
        /// The object that generated this event (must be an asynchronous
        /// monitor.
        /// </param>
        /// <param name="args">
        /// The argument containing all the protocol data sent on the 
        /// wire, the start and end time, as well as the context in which 
        /// this request occured.
        /// </param>
        protected override void OnSendComplete(object sender, 
            ProtocolDataEventArgs args)            
        {
            // Only contexts created by SendRequest or SendResponse are handled; any other context
            // leaves args unhandled and raises nothing.
            ExchangeAsynchState aState = args.Context as ExchangeAsynchState;
            if (aState != null)
            {
                //check for timeout
                if (args.Timeout)
                {
                    // On timeout the caller is told twice: a Timeout notification, then a
                    // send-complete with null data and the timeout flag set, so listeners waiting
                    // on either event are released.
                    RaiseNotification(this, new NotifyEventArgs(
                        NotificationType.Timeout,
                        aState.Direction, null));
                    RaiseSendComplete(this, new ProtocolDataEventArgs(
                        null, args.StartTime, args.EndTime, aState.Context, 
                        true));
                    return;
                }
                ProtocolDataCollection pdcInData = 
                    aState.Data as ProtocolDataCollection;
                ProtocolDataCollection pdcOutData = 
                    args.ProtocolDataCollection;
                AseBitArray ba = (AseBitArray)pdcOutData;
                TSExchange exchange = aState.Exchange;
                uint position = (uint)aState.Position;
                int b = 0;
                TSExchangeMessage m = null;
                // Timers are paused while the word is parsed so parse time does not count against
                // the application timeout; they are resumed only when a message is produced.
                ProtocolTimer.SuspendTimers();
                args.Handled = true;
                lock (Protocol)
                {
                    // Parsing may advance exchange and position through the ref arguments, which
                    // is why they are written back into aState below.
                    m = Protocol.ParseExchangeWord(ba, true,
                        ref exchange, ref position, aState.Direction,
                        Components, ref b);
                }
                if (m != null)
                {
                    ProtocolTimer.ResumeTimers();
                    // Port timestamps of the first and last word, combined with the wall-clock
                    // start and end and WordTime, give the message its response time.
                    ushort startTime = pdcOutData[0].Timestamp;
                    ushort endTime = pdcOutData[pdcOutData.Count-1].Timestamp;
                    // Set the response time of the message.
                    SetResponseTime(m, 
                        args.StartTime, args.EndTime, startTime, endTime,
                        WordTime);
                    // now create and deliver a message exchange
                    // for whoever wanted a response.
                    aState.Exchange = exchange;
                    // aState is updated so later handlers see the position after this word rather
                    // than the one it was sent at.
                    aState.Position = (int)position;
                    if (m.Direction == MessageDirection.MasterSlave)
                    {
                        // ensure we look at the last request values
                        // not the response values
                        LastRequestValues = (LongCollection)
                            m.ValueVector.Clone();
                    }
                    MessageExchange mExch = new MessageExchange(m, exchange, 
                        (int)position, pdcOutData);
                    RaiseSendComplete(this,
                        new ProtocolDataEventArgs(pdcInData,
                            args.StartTime, args.EndTime,
                            mExch, aState.Context));
                    RaiseNotification(this, new NotifyEventArgs(
                        NotificationType.Message,
                        pdcOutData, args.StartTime, 
                        args.EndTime, aState.Direction, m));
                }
            }
        }
        /// <summary>
        /// helper function for the MProtocol protocol analysis engine
        /// responsible for dealing with processing recieved data.
        /// </summary>
        /// <param name="sender">
        /// The object that generated this event (must be an asynchronous
        /// monitor.
        /// </param>
        /// <param name="args">
        /// The argument containing all the protocol data sent on the 
        /// wire, the start and end time, as well as the context in which 
        /// this request occured.
        /// </param>
        protected override void OnReceiveComplete(object sender, 
            ProtocolDataEventArgs args)
        {
            // Receive contexts are plain AsynchState objects, unlike the ExchangeAsynchState used
            // on the send side.
            AsynchState aState = args.Context as AsynchState;
            if (aState != null)
            {
                ProtocolDataCollection pdcData = args.ProtocolDataCollection;
                // check for timeouts
                if (args.Timeout)
                {
                    RaiseReceiveComplete(this,
                        new ProtocolDataEventArgs(null, args.StartTime,
                            args.EndTime, aState.Context, true));
                    return;
                }
                // set up the object for storage of ProtocolData
                if (aState.Data == null)
                {
                    // The first chunk of a reception creates the storage, and the context is
                    // replaced at the same time so both refer to this new reception rather than an
                    // older one.
                    aState.Data = new ProtocolDataCollection();
                    //note that we must reset the Asynch State as well since
                    //that contains protocol data and we must have a pointer
                    //to the same memory
                    aState.Context = new AsynchState(null, 0);
                }
                ProtocolDataCollection pdcInData = 
                    aState.Data as ProtocolDataCollection;
                // now extract an appropriate AseBitArray
                AseBitArray ba = (AseBitArray)pdcData;
                // set up an ExchangeAsynchState to contain the resulting
                // part of the message
                ExchangeAsynchState eAState = new ExchangeAsynchState();
                // create default values for the exchange so we can use 
                // the same function to extract data no matter whether 
                // request or response in the stationtype for IEC is None
                TSExchange eExch = null;
                uint position = 0;
                MessageDirection dir = args.Direction;
                // The station type decides how a received word is interpreted: a primary only ever
                // receives responses to its pending request, a secondary only requests, and with
                // None the direction reported by the port is kept.
                switch (StationType)
                {
                    case StationType.Primary:
                        // Without a pending request the exchange stays null and position 0, and
                        // the parser must work without a reference exchange.
                        if (ExchangeAsynchState != null)
                        {
                            eExch = ExchangeAsynchState.Exchange;
                            position = (uint)ExchangeAsynchState.Position;
                        }
                        dir = MessageDirection.SlaveMaster;
                        break;
                    case StationType.Secondary:
                        dir = MessageDirection.MasterSlave;
                        break;
                    case StationType.None:
                        if ((args.Direction == MessageDirection.SlaveMaster)
                            && (ExchangeAsynchState != null))
                        {
                            eExch = ExchangeAsynchState.Exchange;
                            position = (uint)ExchangeAsynchState.Position;
                        }
                        break;
                }
                int numParsed = 0;
                TSExchangeMessage m = null;
                ProtocolTimer.SuspendTimers();
                args.Handled = true;
                lock (Protocol)
                {
                    // EndOfMessage tells the parser whether it may give up on a short word or
                    // should report how many words it still needs through numParsed.
                    m = Protocol.ParseExchangeWord(ba, args.EndOfMessage,
                    ref eExch, ref position, dir, Components, ref numParsed);
                }
                if (m == null)
                {
                    if (!args.EndOfMessage)
                    {
                        // MoreData asks the port for the remaining words; for example numParsed 5
                        // with 3 words received requests 2 more, and a result of zero or less is
                        // raised to 1 so reception keeps going.
                        args.MoreData = numParsed - pdcData.Count;
                        if (args.MoreData <= 0)
                        {
                            args.MoreData = 1;
                        }
                    }
                    // Timers stay suspended after this return while the words a match needs are
                    // awaited, so the reception is not timed out; otherwise they run again.
                    if (numParsed <= pdcData.Count)
                    {
                        ProtocolTimer.ResumeTimers();
                    }
                    return;
                }
                ProtocolTimer.ResumeTimers();
                ushort startTime = pdcData[0].Timestamp;
                ushort endTime = pdcData[pdcData.Count - 1].Timestamp;
                // Set the response time of the message.
                SetResponseTime(m, 
                    args.StartTime, args.EndTime, startTime, endTime,
                    WordTime);
                eAState.Exchange = eExch;
                eAState.Position = (int)position;
                // Words flagged with an error still produce a notification below, but they neither
                // change state nor complete the reception.
                if (!pdcData.Error)
                {
                    // send out a continued request if we are monitoring
                    if ((Monitor)&&(m.Direction == MessageDirection.MasterSlave)&&
                        (eExch != null)&&(position < eExch.Items.Count))
                    {
                        ExchangeAsynchState = new ExchangeAsynchState(
                            eExch, (int)position, MessageDirection.MasterSlave, null);
                        EnableTimer(ApplicationTimeout, ExchangeAsynchState);
                    }
                    if (m.Direction == MessageDirection.MasterSlave)
                    {
                        // ensure we look at the last request values
                        // not the response values
                        LastRequestValues = (LongCollection)
                            m.ValueVector.Clone();
                    }
                    // disable any timeout
                    if (m.Direction == MessageDirection.SlaveMaster)
                    {
                        // A response ends the pending request: the state is cleared so the next
                        // reception is not matched to this exchange, and the timeout is stopped.
                        ExchangeAsynchState = new ExchangeAsynchState();
                        DisableTimer();
                    }
                    // now create and deliver a message exchange
                    // for whoever wanted a response.
                    MessageExchange mExch = new MessageExchange(m, eExch,
                        (int)position, pdcData);
                    RaiseReceiveComplete(this,
                        new ProtocolDataEventArgs(pdcInData, args.StartTime,
                            args.EndTime, mExch, aState.Context));
                }
                // The notification is raised for every parsed message, including error frames, and
                // reports the direction the parser was asked for.
                RaiseNotification(this, new NotifyEventArgs(
                    NotificationType.Message, pdcData, 
                    args.StartTime, args.EndTime, dir, m));
            }
        }
    }
}
