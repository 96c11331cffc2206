using System;

namespace Protocols
{
    /// <summary>
    /// The IProtocol interface defines the core methods and properties
    /// associated with sending and receiving data.
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// The ReceiveCompleteHandler event notifies the listener of a received packet.
        /// This event usually goes directly into the PortThread (for serial ports) and the initiator.
        /// </summary>
        event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;

        /// <summary>
        /// The SendCompleteHandler event notifies the listener of a sent packet.
        /// This event usually goes directly into the PortThread (for serial ports) and the initiator.
        /// </summary>
        event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;

        /// <summary>
        /// The NotificationHandler event notifies the initiator that there is a notification.
        /// </summary>
        event EventHandler<NotifyEventArgs> NotificationHandler;

        /// <summary>
        /// The ClosedHandler event notifies the listener that the port has closed.
        /// This event usually goes directly into the PortThread (for serial ports) and the initiator.
        /// </summary>
        event EventHandler<EventArgs> ClosedHandler;

        /// <summary>
        /// Used to notify the initiator of a statistics change.
        /// </summary>
        event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;
    }
}
