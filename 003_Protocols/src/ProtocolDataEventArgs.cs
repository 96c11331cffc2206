using System;
using BaseData;

namespace Protocols
{
    /// <summary>
    /// Carries one block of protocol data with its timing, direction and result flags. Only the
    /// collection is fixed at construction, and every other member can be changed afterwards by
    /// handlers.
    /// </summary>
    public class ProtocolDataEventArgs : EventArgs
    {
        #region Private Fields

        private ProtocolDataCollection protocolDataCollection;

        private VelroNex startTime;

        private VelroNex endTime;

        private BaseData.Messages.MessageDirection direction;

        private object message;

        private object context;

        private bool timeout;

        private bool endOfMessage;

        private int moreData;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the protocol data collection.
        /// </summary>
        /// <value>The protocol data collection.</value>
        public ProtocolDataCollection ProtocolDataCollection
        {
            get { return this.protocolDataCollection; }
        }

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public VelroNex StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public VelroNex EndTime
        {
            get { return this.endTime; }
            set { this.endTime = value; }
        }

        /// <summary>
        /// Gets or sets the direction.
        /// </summary>
        /// <value>The direction.</value>
        public BaseData.Messages.MessageDirection Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public object Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>The context.</value>
        public object Context
        {
            get { return this.context; }
            set { this.context = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProtocolDataEventArgs"/> is timeout.
        /// </summary>
        /// <value><c>true</c> if timeout; otherwise, <c>false</c>.</value>
        public bool Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProtocolDataEventArgs"/> is end of message.
        /// </summary>
        /// <value><c>true</c> if end of message; otherwise, <c>false</c>.</value>
        public bool EndOfMessage
        {
            get { return this.endOfMessage; }
            set { this.endOfMessage = value; }
        }

        /// <summary>
        /// Gets or sets the more data.
        /// </summary>
        /// <value>The more data.</value>
        public int MoreData
        {
            get { return this.moreData; }
            set { this.moreData = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProtocolDataEventArgs"/> is handled.
        /// </summary>
        /// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
        public bool Handled { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">Protocol data collection.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="context">Context.</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, VelroNex startTime, VelroNex endTime, object context)
        {
            this.protocolDataCollection = protocolDataCollection;
            // Constructors without a direction argument always default to DTE_to_DCE. The
            // direction overloads further down must be used for received traffic.
            this.Direction = BaseData.Messages.MessageDirection.MasterSlave;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Context = context;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="message">The message.</param>
        /// <param name="context">The context.</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, VelroNex startTime, VelroNex endTime, object message, object context)
            : this(protocolDataCollection, startTime, endTime, context)
        {
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="context">The context.</param>
        /// <param name="timeout">if set to <c>true</c> [timeout].</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, VelroNex startTime, VelroNex endTime, object context, bool timeout)
            : this(protocolDataCollection, startTime, endTime, context)
        {
            this.Timeout = timeout;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="message">The message.</param>
        /// <param name="context">The context.</param>
        /// <param name="timeout">if set to <c>true</c> [timeout].</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, VelroNex startTime, VelroNex endTime, object message, object context, bool timeout)
            : this(protocolDataCollection, startTime, endTime, message, context)
        {
            this.Timeout = timeout;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="message">The message.</param>
        /// <param name="context">The context.</param>
        /// <param name="timeout">if set to <c>true</c> [timeout].</param>
        /// <param name="endOfMessage">if set to <c>true</c> [end of message].</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, VelroNex startTime, VelroNex endTime, object message, object context, bool timeout, bool endOfMessage, bool handled)
            : this(protocolDataCollection, startTime, endTime, message, context, timeout)
        {
            // Handled is set only by this overload. Every other constructor leaves it false.
            this.EndOfMessage = endOfMessage;
            this.Handled = handled;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="context">The context.</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, BaseData.Messages.MessageDirection direction, VelroNex startTime, VelroNex endTime, object context)
        {
            // This does not chain to the directionless constructors, so any change to the common
            // initialisation has to be made in both chains.
            this.protocolDataCollection = protocolDataCollection;
            this.Direction = direction;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Context = context;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="message">The message.</param>
        /// <param name="context">The context.</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, BaseData.Messages.MessageDirection direction, VelroNex startTime, VelroNex endTime, object message, object context)
            : this(protocolDataCollection, direction, startTime, endTime, context)
        {
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="context">The context.</param>
        /// <param name="timeout">if set to <c>true</c> [timeout].</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, BaseData.Messages.MessageDirection direction, VelroNex startTime, VelroNex endTime, object context, bool timeout)
            : this(protocolDataCollection, direction, startTime, endTime, context)
        {
            this.Timeout = timeout;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="message">The message.</param>
        /// <param name="context">The context.</param>
        /// <param name="timeout">if set to <c>true</c> [timeout].</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, BaseData.Messages.MessageDirection direction, VelroNex startTime, VelroNex endTime, object message, object context, bool timeout)
            : this(protocolDataCollection, direction, startTime, endTime, message, context)
        {
            this.Timeout = timeout;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolDataEventArgs"/> class.
        /// </summary>
        /// <param name="protocolDataCollection">The protocol data collection.</param>
        /// <param name="direction">The direction.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="message">The message.</param>
        /// <param name="context">The context.</param>
        /// <param name="timeout">if set to <c>true</c> [timeout].</param>
        /// <param name="endOfMessage">if set to <c>true</c> [end of message].</param>
        public ProtocolDataEventArgs(ProtocolDataCollection protocolDataCollection, BaseData.Messages.MessageDirection direction, VelroNex startTime, VelroNex endTime, object message, object context, bool timeout, bool endOfMessage)
            : this(protocolDataCollection, direction, startTime, endTime, message, context, timeout)
        {
            // MoreData is never set by any constructor, so it starts at zero and only changes
            // through its setter.
            this.EndOfMessage = endOfMessage;
        }
        #endregion
    }
}
