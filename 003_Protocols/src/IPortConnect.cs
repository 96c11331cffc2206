using System.IO.Ports;
using System.Net;
using BaseData;
using BaseData.Messages;

namespace Protocols
{
    /// <summary>
    /// The IPortConnect interface defines the common parameters for normal, raw, and asynchronous
    /// communications for serial ports, network (TCP and SSL), and datagram (UDP)
    /// </summary>
    public interface IPortConnect
    {
        /// <summary>
        /// The ConnectSerial function is used to connect this protocol to a port. By default
        /// the direction is None.
        /// </summary>
        /// <param name="name">is the name of the nic connection.</param>
        /// <param name="rcvDirection">is None, Master, or Slave</param>
        /// <param name="carrier">is the carrier on/off option	</param>
        /// <param name="baudRate">is the baud rate to set</param>
        /// <param name="dataBits">is the data bits to set</param>
        /// <param name="parity">is the parity to set</param>
        /// <param name="stopBits">is the stop bits to set</param>
        /// <param name="preXmt">is the pre transmit time in msec</param>
        /// <param name="postXmt">is the post transmit time in msec</param>
        /// <param name="squelch">is the squelch time in msec</param>
        /// <param name="charGap">is the character gap time in msec</param>
        /// <returns>True if able to connect</returns>
        bool ConnectSerial(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits, Parity parity, StopBits stopBits,
            uint preXmt, uint postXmt, uint squelch, uint charGap);

        /// <summary>
        /// The ConnectSerialTestSet function is used to connect this protocol to a port. By default
        /// the direction is None.
        /// </summary>
        /// <param name="name">is the name of the nic connection.</param>
        /// <param name="rcvDirection">is None, Master, or Slave</param>
        /// <param name="carrier">is the carrier on/off option	</param>
        /// <param name="baudRate">is the baud rate to set</param>
        /// <param name="dataBits">is the data bits to set</param>
        /// <param name="parity">is the parity to set</param>
        /// <param name="stopBits">is the stop bits to set</param>
        /// <param name="preXmt">is the pre transmit time in msec</param>
        /// <param name="postXmt">is the post transmit time in msec</param>
        /// <param name="squelch">is the squelch time in msec</param>
        /// <param name="charGap">is the character gap time in msec</param>
        /// <returns>True if able to connect</returns>
        bool ConnectSerialTestSet(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits, Parity parity, StopBits stopBits,
            uint preXmt, uint postXmt, uint squelch, uint charGap);
        /// <summary>
        /// The ConnectSerialRaw function is used to connect this protocol to a port. By default
        /// the direction is None.
        /// </summary>
        /// <param name="name">is the name of the nic connection.</param>
        /// <param name="rcvDirection">is None, Master, or Slave</param>
        /// <param name="carrier">is the carrier on/off option	</param>
        /// <param name="baudRate">is the baud rate to set</param>
        /// <param name="preXmt">is the pre transmit time in msec</param>
        /// <param name="postXmt">is the post transmit time in msec</param>
        /// <param name="markFavor">is mark or space favor option for async</param>
        /// <param name="squelch">is the squelch time in msec</param>
        /// <param name="idle1">is the first 7 or 8 bit idle code (SYN for bisync)</param>
        /// <param name="idle2">is the second 7 or 8 bit idle code</param>
        /// <returns>True if able to connect</returns>
        bool ConnectSerialRaw(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, uint preXmt, uint postXmt,
            MarkFavor markFavor, uint squelch, byte idle1, byte idle2);

        /// <summary>
        /// The ConnectSerialRawAsync function is used to connect this protocol to a port. By default
        /// the direction is None.
        /// </summary>
        /// <param name="name">is the name of the nic connection.</param>
        /// <param name="rcvDirection">is None, Master, or Slave</param>
        /// <param name="carrier">is the carrier on/off option	</param>
        /// <param name="baudRate">is the baud rate to set</param>
        /// <param name="dataBits">is the data bits to set</param>
        /// <param name="parity">is the parity to set</param>
        /// <param name="stopBits">is the stop bits to set</param>
        /// <param name="preXmt">is the pre transmit time in msec</param>
        /// <param name="postXmt">is the post transmit time in msec</param>
        /// <param name="markFavor">is mark or space favor option for async</param>
        /// <param name="squelch">is the squelch time in msec</param>
        /// <param name="idle1">is the first 7 or 8 bit idle code (SYN for bisync)</param>
        /// <param name="idle2">is the second 7 or 8 bit idle code</param>
        /// <returns>True if able to connect</returns>
        bool ConnectSerialRawAsync(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits,
            Parity parity, StopBits stopBits,	uint preXmt, uint postXmt, MarkFavor markFavor, uint squelch, byte idle1, byte idle2);

        /// <summary>
        /// The ConnectSerialRawTestSet function is used to connect this protocol to a port. By default
        /// the direction is None.
        /// </summary>
        /// <param name="name">is the name of the nic connection.</param>
        /// <param name="rcvDirection">is None, Master, or Slave</param>
        /// <param name="carrier">is the carrier on/off option	</param>
        /// <param name="baudRate">is the baud rate to set</param>
        /// <param name="preXmt">is the pre transmit time in msec</param>
        /// <param name="postXmt">is the post transmit time in msec</param>
        /// <param name="markFavor">is mark or space favor option for async</param>
        /// <param name="squelch">is the squelch time in msec</param>
        /// <param name="idle1">is the first 7 or 8 bit idle code (SYN for bisync)</param>
        /// <param name="idle2">is the second 7 or 8 bit idle code</param>
        /// <returns>True if able to connect</returns>
        bool ConnectSerialRawTestSet(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, uint preXmt,
            uint postXmt, MarkFavor markFavor, uint squelch, byte idle1, byte idle2);

        /// <summary>
        /// The ConnectSerialRawAsyncTestSet function is used to connect this protocol to a port. By default
        /// the direction is None.
        /// </summary>
        /// <param name="name">is the name of the nic connection.</param>
        /// <param name="rcvDirection">is None, Master, or Slave</param>
        /// <param name="carrier">is the carrier on/off option	</param>
        /// <param name="baudRate">is the baud rate to set</param>
        /// <param name="dataBits">is the data bits to set</param>
        /// <param name="parity">is the parity to set</param>
        /// <param name="stopBits">is the stop bits to set</param>
        /// <param name="preXmt">is the pre transmit time in msec</param>
        /// <param name="postXmt">is the post transmit time in msec</param>
        /// <param name="markFavor">is mark or space favor option for async</param>
        /// <param name="squelch">is the squelch time in msec</param>
        /// <param name="idle1">is the first 7 or 8 bit idle code (SYN for bisync)</param>
        /// <param name="idle2">is the second 7 or 8 bit idle code</param>
        /// <returns>True if able to connect</returns>
        bool ConnectSerialRawAsyncTestSet(string name, MessageDirection rcvDirection, CarrierOption carrier, 
            int baudRate, int dataBits, Parity parity, StopBits stopBits, uint preXmt, uint postXmt, MarkFavor markFavor, 
            uint squelch, byte idle1, byte idle2);

        /// <summary>
        /// The ConnectNetworkMonitor function is used to connect this protocol to a network. By default
        /// the direction is None.
        /// </summary>
        /// <param name="adaptorName">is the name of the nic connection.</param>
        /// <param name="bufferSize">is the size of the buffer</param>
        /// <param name="numberBuffers">is the number of buffers</param>
        /// <param name="protocolFilter">is the protocol filter TCP | UDP</param>
        /// <param name="masterFilter">is an array of IPAddress that defines the master side of the filter</param>
        /// <param name="slaveFilter">is an array of IPAddress that defines the slave side of the filter</param>
        /// <param name="bpfEnabled">is true to enable BPF filtering</param>
        /// <returns>True if able to connect</returns>
        bool ConnectNetworkMonitor(string adaptorName, int bufferSize, int numberBuffers, Communication.ProtocolFilter protocolFilter, IPAddress[] masterFilter, IPAddress[] slaveFilter, bool bpfEnabled);

        /// <summary>
        /// The ConnectSslStream function is used to initiate a connection 
        /// with a client or server SSL communication port. By default the direction is None.
        /// </summary>
        /// <param name="clientCertificateName">is the name of the client certificate</param>
        /// <param name="serverCertificateName">is the name of the server certificate</param>
        /// <param name="name">is the IP address of the server port</param>
        /// <param name="port">is the TCP port of the server port</param>
        /// <param name="ipV6">is true if TCP/IP is IPV6</param>
        /// <param name="deferred">is true to defer the connect until the test environment can
        /// be completely initialized.</param>
        /// <returns>true if successfully connected</returns>
        bool ConnectSslStream(string clientCertificateName, string serverCertificateName, string name, int port, bool ipV6, bool deferred);

        /// <summary>
        /// The ConnectDatagram function is used to connect this protocol to a datagram and listen on a local 
        /// port for response datagrams. By default the direction is None.
        /// </summary>
        /// <param name="name">is the IP address of the datagram port</param>
        /// <param name="port">is the UDP port of the datagram port</param>
        /// <param name="localPort">is the local UDP port to listen on for response datagrams</param>
        /// <param name="ipV6">is true if UDP/IP is IPV6</param>
        /// <returns>true if successfully connected</returns>
        bool ConnectDatagram(string name, int port, int localPort, bool ipV6);

        /// <summary>
        /// The ListenDatagram function is used to listen on a UDP port and port this protocol to the 
        /// received datagram sending back response datagrams. By default the direction is None.
        /// </summary>
        /// <param name="port">is the UDP port that this protocol will be bound to</param>
        /// <param name="localPort">is the local UDP port that this protocol will listen for
        /// responses</param>
        /// <param name="ipV6">is true if UDP/IP is IPV6</param>
        /// <returns>true if successfully listening</returns>
        bool ListenDatagram(int port, int localPort, bool ipV6);

        /// <summary>
        /// The ListenStream function is used to listen for a connection.
        /// </summary>
        /// <param name="port">is the port number for listening.</param>
        /// <param name="ipV6">is true if TCP/IP is IPV6</param>
        /// <returns>True if able to successfully listen.</returns>
        bool ListenStream(int port, bool ipV6);

        /// <summary>
        /// The ListenSslStream function is used to listen for a connection.
        /// </summary>
        /// <param name="certificateName">is the name of the server certificate</param>
        /// <param name="port">is the port number for listening.</param>
        /// <param name="ipV6">is true if TCP/IP is IPV6</param>
        /// <returns>True if able to successfully listen.</returns>
        bool ListenSslStream(string certificateName, int port, bool ipV6);

        /// <summary>
        /// The ConnectStream function is used to initiate a connection to a server communication port.
        /// By default the direction is None.
        /// </summary>
        /// <param name="name">is the IP address of the server port</param>
        /// <param name="port">is the TCP port of the server port</param>
        /// <param name="ipV6">is true if TCP/IP is IPV6</param>
        /// <param name="deferred">is true to defer the connect until the test environment can
        /// be completely initialized.</param>
        /// <returns>true if successfully connected</returns>
        bool ConnectStream(string name, int port, bool ipV6, bool deferred);

        /// <summary>
        /// The        ReConnectStream function is used to initiate a connection 
        ///             to a TCP server.
        /// </summary>
        /// <returns>true if successfully connected</returns>
        bool ReConnectStream();

        /// <summary>
        /// The Disconnect function is used to disconnect the protocol from a port
        /// </summary>
        /// <param name="close">is true to close the port after disconnecting</param>
        void Disconnect(bool close);
    }
}
