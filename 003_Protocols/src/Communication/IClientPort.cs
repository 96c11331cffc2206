using System;

namespace Protocols.Communication
{
    /// <summary>
    /// Client-side port contract shared by serial and network links. Completion and close are
    /// reported through the events, not through return values.
    /// </summary>
    public interface IClientPort
    {
        /// <summary>
        /// The ConnectionHandler event is used to notify the 
        /// PortThread that the port connection has completed.
        /// </summary>
        event EventHandler<EventArgs> ConnectionHandler;

        /// <summary>
        /// The ReceiveCompleteHandler event is used to notify the 
        /// PortThread that a Receive_Data packet has completed.
        /// </summary>
        event EventHandler<CommunicationEventArgs> ReceiveCompleteHandler;

        /// <summary>
        /// The SendCompleteHandler event is used to notify the 
        /// PortThread that a SendData packet has completed.
        /// </summary>
        event EventHandler<CommunicationEventArgs> SendCompleteHandler;

        /// <summary>
        /// The CloseHandler event is used to notify the 
        /// PortThread that the port has closed by user request.
        /// </summary>
        event EventHandler<EventArgs> CloseHandler;

        /// <summary>
        /// The ReceiveTimeout property is used to assign or retrieve the 
        /// port receive timeout value in milliseconds. Each IPortThread 
        /// (serial and ethernet) must assign this property.
        /// </summary>
        int ReceiveTimeout { get; set; }

        /// <summary>
        /// The ConnectionAddress property is defined as a string describing
        /// the connection (IP address, cominitial string, etc.)
        /// </summary>
        string ConnectionAddress { get; set; }

        /// <summary>
        /// The Connect function is used to connect a port.
        /// </summary>
        /// <param name="name">is a string specifying the connection parameters 
        /// (serial port, IP address, etc.)</param>
        /// <param name="portNumber">is the port of the TCP or UDP connection. For serial
        /// connections this is zero.</param>
        /// <param name="ipV6">is true if TCP/IP is IPV6</param>
        /// <param name="deferred">is true to defer the connect until the test environment can
        /// be completely initialized.</param>
        /// <returns>True if the connection is established</returns>
        bool Connect(string name, int portNumber, bool ipV6, bool deferred);

        /// <summary>
        /// The ReConnect function is used to connect a port that has been
        /// previously disconnected.
        /// </summary>
        /// <returns>True if the connection is established</returns>
        bool ReConnect();

        /// <summary>
        /// The Disconnect function is used to disconnect the port.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// The Send function is used to send data to the port.
        /// </summary>
        /// <param name="sendBuffer">contains the data to be sent.</param>
        /// <param name="length">specifies the length of the message to be sent.</param>
        /// <param name="context">is a user provided data</param>
        /// <returns>True if able to send</returns>
        bool Send(byte[] sendBuffer, int length, object context);

        /// <summary>
        /// The Receive function is used to receive data from a port. The sending 
        /// frame buffer may also be supplied.
        /// </summary>
        /// <param name="rcvBuffer">is the receive data</param>
        /// <param name="length">is the length of teh received data</param>
        /// <param name="timeout">is the timeout in milliseconds</param>
        /// <param name="context">is a user provided data</param>
        void Receive(byte[] rcvBuffer, int length, int timeout, object context);

        /// <summary>
        /// The Purge function is used to purge the port.
        /// </summary>
        void Purge();

        /// <summary>
        /// The UsbReset function is used to reset the UsbPort (due to there
        /// being a problem with the USB buffer).
        /// </summary>
        void UsbReset();
    }
}
