/*
 * Bundles a parsed exchange message with its exchange, item position and the raw data it came
 * from, as handed out in the exchange protocol's completion events.
 */
namespace Protocols.Exchange
{
    using BaseData;
    using System;

    public class MessageExchange : ICloneable
    {
        private ProtocolDataCollection exchangeData;

        public MessageExchange()
        {
            this.exchangeData = new ProtocolDataCollection();
        }

        public MessageExchange(TSExchangeMessage message, TSExchange exchange, int position, ProtocolDataCollection exchangeData) : this()
        {
            this.Message = message;
            this.Exchange = exchange;
            this.Position = position;
            // The given collection replaces the empty one from the default constructor and may be
            // null.
            this.exchangeData = exchangeData;
        }

        protected MessageExchange(MessageExchange obj) : this()
        {
            this.Message = obj.Message;
            this.Exchange = obj.Exchange;
            this.Position = obj.Position;
            this.exchangeData = obj.ExchangeData;
        }

        /// <summary>
        /// The copy shares the message, exchange and data objects with the original; only the
        /// wrapper is new.
        /// </summary>
        public object Clone()
        {
            return new MessageExchange(this);
        }

        public TSExchange Exchange { get; set; }

        public ProtocolDataCollection ExchangeData
        {
            get
            {
                return this.exchangeData;
            }
        }

        public TSExchangeMessage Message { get; set; }

        public int Position { get; set; }
    }
}
