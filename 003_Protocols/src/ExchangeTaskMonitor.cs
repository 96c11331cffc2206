/*
 * Holds the settings an exchange protocol is built from, which are the protocol description,
 * components, application timeout and address. It also forwards exchange sends to the protocol
 * object held in the inherited Protocol. Sends report false when that object is not an
 * ExchangeProtocol. Two events re-raise protocol notifications with this monitor as the sender.
 * CreateMessage passes TSMessage objects through unchanged.
 */
using BaseData;
using Protocols.Exchange;
using System;

namespace Protocols
{
    public partial class ExchangeTaskMonitor : TaskMonitor
    {
        Protocols.MProtocol mProtocol;
        public Protocols.MProtocol MProtocol { get { return mProtocol; } set { mProtocol = value; } }

        TSComponentCollection components;
        public TSComponentCollection Components { get { return components; } set { components = value; } }

        int applicationTimeout;
        public int ApplicationTimeout { get { return applicationTimeout; } set { applicationTimeout = value; } }

        int address;
        /// <summary>
        /// The address is stored as int, although the factories supply a ushort.
        /// </summary>
        public int Address { get { return address; } set { address = value; } }

        public ExchangeTaskMonitor(MProtocol mProtocol, TSComponentCollection components, Iec.StationType stationType, bool monitor)
        {
            MProtocol = mProtocol;
            Components = components;
            StationType = stationType;
            Monitor = monitor;
            // The default of 2000 applies only to the four-argument constructor. The six-argument
            // constructor overwrites it.
            ApplicationTimeout = 2000;
        }

        public ExchangeTaskMonitor(MProtocol protocol, TSComponentCollection components, Iec.StationType stationType, bool monitor, int applicationTimeout, int address) :
            this(protocol, components, stationType, monitor)
        {
            ApplicationTimeout = applicationTimeout;
            Address = address;
        }

        public event EventHandler<ProtocolDataEventArgs> ReceiveConfirmHandler;
        private void Protocol_ReceiveConfirmHandler(object sender, ProtocolDataEventArgs e)
        {
            // With no subscribers the notification is dropped. Otherwise the sender is replaced by
            // this monitor, and the event data is passed on unchanged.
            if (ReceiveConfirmHandler != null)
            {
                ReceiveConfirmHandler(this, e);
            }
        }

        public event EventHandler<ProtocolDataEventArgs> AuthenticationErrorHandler;
        private void protocol_AuthenticationErrorHandler(object sender, ProtocolDataEventArgs e)
        {
            if (AuthenticationErrorHandler != null)
            {
                AuthenticationErrorHandler(this, e);
            }
        }

        public bool SendRequest(TSExchange exchange, int position, object context)
        {
            // Before CreateProtocol has run, or when Protocol is some other type, this yields null
            // and the send reports false.
            ExchangeProtocol protocol = Protocol as ExchangeProtocol;
            if (protocol != null)
            {
                ProtocolDataCollection protocolDataCollection = new ProtocolDataCollection();
                // A new empty collection is created for each send, so the index given to
                // AsynchState is always 0.
                return protocol.SendRequest(exchange, position, new Communication.AsynchState(protocolDataCollection, protocolDataCollection.Count, context));
            }
            return false;
        }

        public bool SendResponse(TSExchange exchange, int position, object context)
        {
            ExchangeProtocol protocol = Protocol as ExchangeProtocol;
            if (protocol != null)
            {
                // A position past the end of Items skips the redirect, and the position is passed
                // on unchanged.
                if (position < exchange.Items.Count)
                {
                    TSExchangeElement exchangeElement = exchange.Items[position];
                    // When the element at this position is a Link, the response is sent from the
                    // linked exchange instead. The values of the current exchange replace the
                    // linked exchange's own values. AnalyzeRequired is set on it, and sending
                    // starts at its first element.
                    if (exchangeElement.ExchangeElementType == ExchangeElementType.Link && exchangeElement.LinkExchange != null)
                    {
                        exchangeElement.LinkExchange.Values.Clear();
                        exchangeElement.LinkExchange.Values.AddRange(exchange.Values);
                        exchange = exchangeElement.LinkExchange;
                        exchange.AnalyzeRequired = true;
                        position = 0;
                    }
                }

                ProtocolDataCollection protocolDataCollection = new ProtocolDataCollection();
                return protocol.SendResponse(exchange, position, new Communication.AsynchState(protocolDataCollection, protocolDataCollection.Count, context));
            }
            return false;
        }

        public override TSMessage CreateMessage(object information)
        {
            TSMessage message = information as TSMessage;
            // Any object that is not a TSMessage, null included, yields null.
            return message ?? null;
        }
    }
}
