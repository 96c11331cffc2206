/*
 * Extends the asynchronous state with the exchange, the item position within it and the message
 * direction. Send, receive and timeout handlers use these to tell which exchange step an operation
 * belongs to.
 */
namespace Protocols.Exchange
{
    using BaseData;
    using BaseData.Messages;
    using Protocols.Communication;

    public class ExchangeAsynchState : AsynchState
    {
        private BaseData.TSExchange exchange;
        private BaseData.Messages.MessageDirection direction;
        private int position;

        public ExchangeAsynchState()
        {
            // A default state has no exchange, position 0 and direction None.
            this.Direction = BaseData.Messages.MessageDirection.None;
        }

        /// <summary>
        /// Data starts null and Length 0, and only the caller context is kept from the base, so
        /// handlers reading Data get null.
        /// </summary>
        public ExchangeAsynchState(BaseData.TSExchange exchange, int position, BaseData.Messages.MessageDirection direction, object context) : base(null, 0, context)
        {
            this.Exchange = exchange;
            this.Position = position;
            this.Direction = direction;
        }

        public BaseData.Messages.MessageDirection Direction
        {
            get
            {
                return this.direction;
            }
            set
            {
                this.direction = value;
            }
        }

        public BaseData.TSExchange Exchange
        {
            get
            {
                return this.exchange;
            }
            set
            {
                this.exchange = value;
            }
        }

        public int Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.position = value;
            }
        }
    }
}
