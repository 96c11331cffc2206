namespace Protocols
{
    /// <summary>
    /// The IProtocolInterface interface is the top interface for connecting protocols
    /// to a port. A typical port or network connection can only have two layers. This is due to the
    /// limitation of the crossed tester. This interface insures that
    /// other protocols that are not capable of being connected are not connected.
    /// </summary>
    public interface IProtocolInterface : IProtocol
    {
        /// <summary>
        /// Used to connect to a protocol interface
        /// </summary>
        /// <param name="protocol">is a reference to a connected protocol</param>
        /// <returns>True if able to connect</returns>
        bool ConnectProtocol(IProtocolInterface protocol);

        /// <summary>
        /// Used for disconnecting a protocol. This call is used to terminate the protocol
        /// association with another protocol. While the protocol interface to be connected must
        /// be used for the disconnect reference. Only the bottom protocol is allowed to be 
        /// disconnected.
        /// </summary>
        /// <param name="protocol">is a reference to a connected protocol</param>
        void DisconnectProtocol(IProtocolInterface protocol);

        /// <summary>
        /// Used to initialize the protocol state machine
        /// </summary>
        /// <param name="closed">is true if the port connection is closed</param>
        void Init(bool closed);

    }
}
