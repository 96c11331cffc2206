using System;
using System.Net.Sockets;

namespace Protocols.Communication
{
    /// <summary>
    /// Server-side contract. Accepted connections and errors are reported through the events after
    /// StartListen returns true.
    /// </summary>
    public interface IServerPort
    {
        /// <summary>
        /// The AcceptHandler property is used to notify the
        /// protocol (thread) that a connection has been made
        /// </summary>
        event EventHandler<AcceptEventArgs> AcceptHandler;

        /// <summary>
        /// The ErrorHandler property is used to notify the
        /// protocol (thread) that an error has occurred
        /// </summary>
        event EventHandler<ErrorEventArgs> ErrorHandler;

        /// <summary>
        /// The StartListen function is used to initiate listening
        /// for a connected port
        /// </summary>
        /// <param name="portNumber">is the IP port number to accept connection requests</param>
        /// <param name="ipV6">is true if TCP/IP is IPV6</param>
        /// <returns>True if able to listen</returns>
        bool StartListen(int portNumber, bool ipV6);

        /// <summary>
        /// The StopListen function is used to stop listening
        /// for a connected port
        /// </summary>
        void StopListen();
    }
}
