/*
 * Carries the details of one Notify event: the notification type, the message object, an optional
 * tag, the direction, a start and end VelroNex and optional protocol data. Every constructor
 * chains back to the two-argument one, so the base defaults are applied first and longer overloads
 * then overwrite or add fields. Handlers can set Handled to record that they dealt with the event.
 */
using System;
using System.Collections.Generic;using System.Linq;
using BaseData;
using BaseData.Messages;

namespace Protocols
{
	/// <summary>
	/// Container class that stored the parameters for a Notify event.
	/// </summary>
	public class NotifyEventArgs : EventArgs
	{
	    private NotificationType notificationType;
	    /// <summary>
	    /// Has no property setter, so only the six- and seven-argument constructors can assign it.
	    /// </summary>
	    private ProtocolDataCollection protocolDataCollection;
        private VelroNex startTime;
	    private VelroNex endTime;
	    private MessageDirection messageDirection;
	    private Object message;
	    private object messageTag;
	    /// <summary>
	    /// No constructor assigns this, so it starts false and only a handler can change it.
	    /// </summary>
	    public bool Handled { get; set; }

		/// <summary>
		/// Type of notification.
		/// </summary>
		public NotificationType NotificationType
		{
			get { return notificationType; }
			set { notificationType = value; }
		}

		/// <summary>
		/// Data that obtained from the communication.
		/// </summary>
		public ProtocolDataCollection ProtocolDataCollection
		{
			// Read-only; with the shorter overloads it keeps its default value.
			get { return protocolDataCollection; }
		}

		public VelroNex StartTime
		{
			get { return startTime; }
			set { startTime = value; }
		}

		public VelroNex EndTime
		{
			get { return endTime; }
			set { endTime = value; }
		}

		public MessageDirection MessageDirection
		{
			get { return messageDirection; }
			set { messageDirection = value; }
		}

	    public object Message
	    {
	        get { return message; }
	        set { message = value; }
	    }

	    public object MessageTag
	    {
	        get { return messageTag; }
	        set { messageTag = value; }
	    }

	    /// <summary>
	    /// Base constructor that every overload chains to. StartTime defaults to a new VelroNex
	    /// and MessageDirection to None, while ProtocolDataCollection, EndTime and MessageTag stay
	    /// at their defaults until a longer overload sets them.
	    /// </summary>
	    public NotifyEventArgs(NotificationType notificationType, Object message)
		{
			NotificationType = notificationType;
            Message = message;
			// The overloads taking explicit times replace this value straight after it is set.
			StartTime = new VelroNex();
			MessageDirection = MessageDirection.None;
		}

        public NotifyEventArgs(NotificationType notificationType, MessageDirection messageDirection, Object message)
            : this(notificationType, message)
        {
            // Replaces the None that the chained base constructor assigned.
            MessageDirection = messageDirection;
        }

        public NotifyEventArgs(NotificationType notificationType, MessageDirection messageDirection, Object message, object messageTag)
            : this(notificationType, messageDirection, message)
        {
            MessageTag = messageTag;
        }

        public NotifyEventArgs(NotificationType notificationType, ProtocolDataCollection protocolDataCollection, VelroNex startTime,
            VelroNex endTime, MessageDirection messageDirection, Object message)
            : this(notificationType, message)
        {
            // Writes the field directly because the property is get-only.
            this.protocolDataCollection = protocolDataCollection;
            // Overwrites the default StartTime that the chained base constructor created.
            StartTime = startTime;
            EndTime = endTime;
            MessageDirection = messageDirection;
        }

        public NotifyEventArgs(NotificationType notificationType, ProtocolDataCollection protocolDataCollection,
            VelroNex startTime, VelroNex endTime, MessageDirection messageDirection, Object message, object messageTag)
            : this(notificationType, protocolDataCollection, startTime, endTime, messageDirection, message)
        {
            // Runs after the six-argument chain, so every other field is already in place.
            MessageTag = messageTag;
        }
    }
}
