using System;

namespace Protocols
{
    /// <summary>
    /// The IPortMonitor is the base inteface for the IPortConnect protocol interface.
    /// The connection process is normally accomplished by configuring a thread to 
    /// monitor a port (serial or network). The processing of completed bytes is 
    /// accomplished inside a protocol connected to this thread. Each protocol accomplishes
    /// the processing of the byte (depending on the protocol type) such as ModbusRTU or 
    /// ModbusTCP.
    /// </summary>
    public interface IPortMonitor: IPortConnect, IProtocolInterface
    {
        /// <summary>
        /// The Send function used to send a maximum of RCV_BUFFER_SIZE bytes 
        /// to the serial port. This is accomplished in two steps. The first step is to load the 
        /// xmitFrameBuffer[] eight (or seven) bits at a time. After all of the data is in the 
        /// xmitFrameBuffer[], the xmitFrameBufferIndex is used to index through the buffer. 
        /// Each time an ETBE is loaded, the uart tells the test set to transmit the byte. This 
        /// operation occurs in the ISR_XMIT with the invocation of the SendData UsbEvent. In the 
        /// second step, the SendData UsbEvent then enables the Send_UsbEvent ISR routine to 
        /// execute when the ETBE interrupt is detected. If not already the protocol is set 
        /// to the transmit state and the calling thread is suspended. Note if the port is a 
        /// network (e.g. TCP port) then the send data function is done using asynchronous 
        /// (overlapped) IO send process. The port is setup to transmit the first block of 
        /// data that successive blocks are not transmitted until the SendCompleteHandler is 
        /// called.
        /// </summary>
        /// <param name="dataCollection">is the protocol data collection buffer to send.</param>
        /// <param name="length">is the maximum length (in bytes) to transmit. If set to zero then 
        /// the internal length (sum of the blocks in the dataCollection) is used.</param>
        /// <param name="context">is any general purpose object that can be used for 
        /// identifying a message. It is passed back when the message is returned.</param>
        /// <returns>True if able to send</returns>
        bool Send(ProtocolDataCollection dataCollection, int length, object context);

        /// <summary>
        /// The ConnectionCompleteHandler event notifies the PortThread that the connect 
        /// process has been completed (not aborted). This event is launched from the AsyncConnect 
        /// callback.
        /// </summary>
        event EventHandler<EventArgs> ConnectionCompleteHandler;

        /// <summary>
        /// The ConnectionAcceptedHandler event notifies thread and UI that an 
        /// incoming connection has been accepted. This event is launched from the AsyncAccept
        /// callback. It is used for connection oriented servers. If a normal TCP type connection is used
        /// it synchronously notifies that the connection has been made.
        /// </summary>
        event EventHandler<EventArgs> ConnectionAcceptedHandler;

        /// <summary>
        /// The ConnectionClosedHandler event notifies the thread/UI that the connection has 
        /// closed.
        /// </summary>
        event EventHandler<EventArgs> ConnectionClosedHandler;

        /// <summary>
        /// The ConnectionErrorHandler event notifies the PortThread that there was an
        /// error in establishing a connection for this protocol.
        /// </summary>
        event EventHandler<NotifyEventArgs> ConnectionErrorHandler;
    }
}
