using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Net.NetworkInformation;

namespace Protocols.Communication
{
  /// <summary>
  /// An asynchronous UDP client port. Datagrams are sent to the remote host/port
  /// and datagrams received are forwarded to the listeners through events.
  /// </summary>
  public class UdpClientAsynch : IClientPort, IEquatable<UdpClientAsynch>, IDisposable
  {
    #region Properties
    public UdpClient UdpClient { get; set; }
    AsyncCallback ReadCallback { get; set; }
    AsyncCallback WriteCallback { get; set; }
    public string IPAddress { get; set; }
    public int Port { get; set; }
    public bool IpV6 { get; set; }
    public int LocalPort { get; set; }
    public bool AllowBroadcast { get; set; }
    UdpServerAsynch SocketServer { get; set; }
    public int ReceiveTimeout { get; set; }
    public string ConnectionAddress { get; set; }
    object LockObject { get; set; }
    #endregion

    #region Construction
    private UdpClientAsynch()
    {
      // Setup the completion callbacks
      ReadCallback = new AsyncCallback(this.ReceiveComplete);
      WriteCallback = new AsyncCallback(this.SendComplete);
      AllowBroadcast = true;
      LockObject = new object();
    }

    /// <summary>
    /// This version is meant to be called in conjunction with a srver.
    /// </summary>
    /// <param name="localPort">Value of <see cref="P:LocalPort"/></param>
    public UdpClientAsynch(int localPort)
      : this()
    {
      // A LocalPort of 0, the default, lets the system choose the local port.
      LocalPort = localPort;
    }

    /// <summary>
    /// Create an asyncronus UDP client port connection
    /// </summary>
    /// <param name="socketServer">Socket Server</param>
    /// <param name="udpClient">UDP Client</param>
    /// <param name="ipAddress">IP ADddress</param>
    /// <param name="port">Port</param>
    public UdpClientAsynch(UdpServerAsynch socketServer, UdpClient udpClient, string ipAddress, int port)
      : this()
    {
      // The socket is shared with the server: CloseConnection will not close it and Receive will
      // not start reads on it.
      SocketServer = socketServer;
      UdpClient = udpClient;
      IPAddress = ipAddress;
      Port = port;
    }
    #endregion

    /// <summary>
    /// Connect to the remote host.
    /// </summary>
    /// <param name="name">IP address or host name</param>
    /// <param name="portNumber">The port number to use</param>
    /// <returns>True if we connected</returns>
    public bool Connect(string name, int portNumber, bool ipV6, bool deferred)
    {
      // Binding LocalPort fails with SocketException if another socket already holds it, which
      // returns false with UdpClient null.
      try
      {
        // Save the name settings
        IPAddress = name;
        Port = portNumber;
        IpV6 = ipV6;

        // We will try to allocate this port locally as well so that we can receive from the
        // remote port as well
        UdpClient = new UdpClient(LocalPort, IpV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
        // Copied once at connect, so AllowBroadcast must be set before Connect; without it a
        // broadcast send throws and shuts the port down.
        UdpClient.EnableBroadcast = AllowBroadcast; 
        if (ConnectionHandler != null)
        {
          // Raised inside the try: a SocketException or ObjectDisposedException from the handler
          // closes the port and returns false, while any other exception propagates with the
          // socket left open.
          ConnectionHandler(this, new EventArgs());
        }
      }
      catch (SocketException)
      {
        CloseConnection();
        return false;
      }
      catch (ObjectDisposedException)
      {
        CloseConnection();
        return false;
      }
      return true;
    }

    /// <inheritdoc>ReConnect</inheritdoc>
    public virtual bool ReConnect()
    {
      // Reuses the last saved address, port and family.
      return Connect(IPAddress, Port, IpV6, false);
    }

    /// <inheritdoc>Disconnect</inheritdoc>
    public void Disconnect()
    {
      // Synch with the other users of this BufferedSocket
      lock (LockObject)
      {
        CloseConnection();
      }
    }

    /// <summary>
    /// Send a buffer to the remote with an option context. The context will be returned with the SendCompleteHandler
    /// event. This mechanism works because the UDP protocol maintains the ends of message as it transmits and there is
    /// no chance there will be any fragmentation of messages.
    /// </summary>
    /// <param name="sendBuffer">The buffer to send.</param>
    /// <param name="length">The number of bytes to send within the buffer.</param>
    /// <param name="context">A context that will be sent to the transmit completion handler</param>
    /// <returns>True if the send succeeds</returns>
    public bool Send(byte[] sendBuffer, int length, object context)
    {
      // Validate the parameters passed
      if (sendBuffer == null)
        throw new ArgumentNullException("sendBuffer");
      // A length of 0 is accepted and sends an empty datagram.
      if (length < 0 || length > sendBuffer.Length)
        throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that sendBuffer length");

      // Attempt to recover the connection status if disconnected
      if (UdpClient == null)
      {
        // Try to connect the client
        if (!Connect(IPAddress, Port, IpV6, false))
          return false;         // If it fails just return false
      }

      // Synch with the other users of this BufferedSocket
      lock (LockObject)
      {
        // Once we synch make sure the socket is connected
        if (UdpClient == null)
          return false;
        try
        {
          // IPAddress is passed as text, so it may be a host name; the state carries buffer,
          // length and context back to SendComplete.
          UdpClient.BeginSend(sendBuffer, length, IPAddress, Port, WriteCallback, new AsynchState(sendBuffer, length, context));
        }
        catch (ArgumentException)
        {
          // This at least one argument is wrong
          return false;
        }
        catch (ObjectDisposedException)
        {
          CloseConnection();
          return false;
        }
      }
      // True only means the send was queued; delivery is reported through SendCompleteHandler.
      return true;
    }

    /// <inheritdoc cref="IClientPort" />
    /// <remarks>
    /// We are waiting for a UDP datagram to arrive from the remote port
    /// </remarks>
    public void Receive(byte[] rcvBuffer, int length, int timeout, object context)
    {
      // Validate the parameters passed
      if (rcvBuffer == null)
        throw new ArgumentNullException("rcvBuffer");
      if (length < 0 || length > rcvBuffer.Length)
        throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that rcvBuffer length");

      // BeginReceive requires that the server cannot be null, the socket server will use another routine call meant for them
      // They won't use this receive process
      if (SocketServer == null)
      {
        // With a socket server attached, this does nothing and no receive event will follow; the
        // same holds while UdpClient is null.
        lock (LockObject)
        {
          if (UdpClient != null)
            UdpClient.BeginReceive(ReadCallback, new AsynchState(rcvBuffer, length, context));
        }
      }
    }

    /// <inheritdoc />
    public void Purge()
    {
    }

    /// <inheritdoc />
    public void UsbReset()
    {
    }

    /// <summary>
    /// Connect to the remote host, and allow the system to allocate an available port for it to send to, but allow 
    /// messages from other clients to get through to the port as well.
    /// </summary>
    /// <param name="portNumber">This is the bount to port number</param>
    /// <returns>Return true if we are able to allocate the local port</returns>
    bool Connect(int portNumber)
    {
      try
      {
        // Save the name settings
        Port = portNumber;      // We also want to bind to this port, but allow any host to connect
        // Binds the same number used as the remote port, IPv4 only, on all local addresses; unlike
        // the public Connect, it raises no ConnectionHandler and leaves broadcast as the socket
        // default.
        UdpClient = new UdpClient(Port);
      }
      catch (SocketException)
      {
        CloseConnection();
        return false;
      }
      catch (ObjectDisposedException)
      {
        CloseConnection();
        return false;
      }
      return true;
    }

    #region Events
    // Inform the listeners when the buffer has been sent or received.
    // There is no reconnection handler for UDP. The events that follow are there to satisfy the interface requirements
    public event EventHandler<EventArgs> ConnectionHandler;
    /// <summary>
    /// Raised on an I/O or task thread, not on the thread that called Receive.
    /// </summary>
    public event EventHandler<CommunicationEventArgs> ReceiveCompleteHandler;
    public event EventHandler<CommunicationEventArgs> SendCompleteHandler;
    public event EventHandler<EventArgs> CloseHandler; // Informs the owner that the lower level socket is closed
    #endregion

    /// <summary>
    /// Send a buffer to a remote endpoint and identify the progress.
    /// </summary>
    /// <param name="remoteEP">Endpoint the message is targeted to</param>
    /// <param name="sendBuffer">Buffer to send</param>
    /// <param name="length">Number of bytes to send</param>
    public void Send(IPEndPoint remoteEP, byte[] sendBuffer, int length, object context)
    {
      // Validate the parameters passed
      if (remoteEP == null)
        throw new ArgumentNullException("remoteEP");
      if (sendBuffer == null)
        throw new ArgumentNullException("sendBuffer");
      // Unlike the other Send, this one neither reconnects nor reports failure: it returns
      // silently when closed, and BeginSend exceptions reach the caller.
      if (length < 0 || length > sendBuffer.Length)
        throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that sendBuffer length");

      // Synch to the other threads
      lock (LockObject)
      {
        // Once we synch make sure the socket is connected
        if (UdpClient == null)
          return;

        // Use the asynchronous send service
        UdpClient.BeginSend(sendBuffer, length, remoteEP, WriteCallback, new AsynchState(sendBuffer, length, context));
      }
    }

    /// <summary>
    /// Send a broadcast datagram
    /// </summary>
    /// <param name="sendBuffer">Buffer to send</param>
    /// <param name="length">Number of bytes to send</param>
    public void SendBroadcast(byte[] sendBuffer, int length)
    {
      // Validate the parameters passed
      if (sendBuffer == null)
        throw new ArgumentNullException("sendBuffer");
      if (length < 0 || length > sendBuffer.Length)
        throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that sendBuffer length");

      // Shutdown runs inside this lock, so CloseHandler is raised while LockObject is held, and
      // the socket is disposed before the lock is released.
      lock (LockObject)
      {
        // Once we synch make sure the socket is connected
        try
        {
          if (UdpClient != null)
            UdpClient.Send(sendBuffer, length, new IPEndPoint(System.Net.IPAddress.Broadcast, Port));
          else
            return;
        }
        catch (SocketException)
        {
          Shutdown();
        }
        catch (ObjectDisposedException)
        {
          Shutdown();
        }
      }
    }

    /// <summary>
    /// Called by the completion callback when a buffer is received by the client to
    /// dispatch it to the client instance handler.
    /// </summary>
    /// <param name="ar">The state of the asynchronous call that completed.</param>
    void OnReceiveComplete(IAsyncResult ar)
    {
      // Create a remote endpoint to retrieve the Udp address
      IPEndPoint defaultEP = new IPEndPoint(System.Net.IPAddress.Any, 0);
      // Stays null on every failure path; an empty datagram is dropped too, and no event is raised
      // for it.
      byte[] buffer = null;

      // Get the entire buffer from this call
      lock (LockObject)
      {
        try
        {
          if (UdpClient != null)
            buffer = UdpClient.EndReceive(ar, ref defaultEP);
          else
            return;
        }
        catch (SocketException)
        {
          Shutdown();
          return;
        }
        catch (ObjectDisposedException)
        {
          Shutdown();
          return;
        }
      }

      // Call the handler when we have data
      if (buffer != null && buffer.Length > 0)
      {
        AsynchState userState = ar.AsyncState as AsynchState;
        // The event carries the new array from EndReceive with the whole datagram's length; the
        // caller's rcvBuffer and length only travel in the state and are never filled.
        NotifyReceiveComplete(defaultEP, buffer, buffer.Length, userState.Context);
      }
    }

    /// <summary>
    /// Called by the completion callback when a buffer has been sent by the client to
    /// dispatch it to the client instance handler.
    /// </summary>
    /// <param name="ar">The state of the asynchronous call that completed.</param>
    void OnSendComplete(IAsyncResult ar)
    {
      // Check the number of bytes successfullt sent
      lock (LockObject)
      {
        try
        {
          if (UdpClient != null)
            UdpClient.EndSend(ar);
          else
            return;
        }
        catch (SocketException)
        {
          Shutdown();
          // A failed send raises no SendCompleteHandler; the owner learns of it only through
          // CloseHandler.
          return;
        }
        catch (ObjectDisposedException)
        {
          Shutdown();
          return;
        }
      }

      AsynchState userState = ar.AsyncState as AsynchState;
      // Reports the length requested in Send, not the byte count EndSend returns; the buffer is
      // the one handed to Send.
      NotifySendComplete(userState.GetDataBuffer(), userState.Length, userState.Context);
    }

    void ReceiveComplete( IAsyncResult ar )
    {
      // A synchronous completion runs on the thread still inside Receive, holding LockObject, so
      // the handler is moved to a task rather than run on the caller's stack inside that lock.
      if (ar.CompletedSynchronously)
        Task.Factory.StartNew(() => OnReceiveComplete(ar));
      else
        OnReceiveComplete(ar);
    }

    void SendComplete( IAsyncResult ar)
    {
      // Always inline: if BeginSend completes synchronously, OnSendComplete and
      // SendCompleteHandler run on the sending thread while Send still holds LockObject.
      OnSendComplete(ar);
    }

    /// <summary>
    /// Make sure the CloseHandler is called before we close the connection by calling 
    /// the Dispose method. After Close the object should be ready for recycling or 
    /// destruction.
    /// </summary>
    void Shutdown()
    {
      // Inform the client object that the connection is gone
      try 
      {
        if (CloseHandler != null)
          CloseHandler(this, new EventArgs());
      }
      catch (Exception e)
      {
        // The socket is still disposed before the handler's exception is rethrown to whoever
        // called Shutdown.
        Console.WriteLine("Exception in UdpClientAsynch.CloseHandler: {0}\n\r {1}", e.Message, e.StackTrace);
        Dispose();          // Just in case
        throw;
      }
      Dispose();
    }

    // Close the connection
    void CloseConnection()
    {
      // We allow the server to close its socket(s) to this target if they arn't the socket server.)
      if (UdpClient != null && SocketServer == null)
        UdpClient.Close();
      // Cleared even when the socket belongs to a server, so the next Send reconnects and pending
      // callbacks return early.
      UdpClient = null;
    }

    // Invoke the new receive buffer event.
    void NotifyReceiveComplete(IPEndPoint remoteEP, byte[] rcvBuffer, int bytesReceived, Object context)
    {
      try
      {
        if (ReceiveCompleteHandler != null)
          ReceiveCompleteHandler(this, new CommunicationEventArgs(remoteEP, rcvBuffer, bytesReceived, 0, context));
      }
      catch (Exception e)
      {
        Console.WriteLine("Exception in UdpClientAsynch.MessageHandler: {0}\n\r {1}", e.Message, e.StackTrace);
        throw;
      }
    }

    // Invoked when a new buffer has been sent
    protected void NotifySendComplete(byte[] sendBuffer, int bytesSent, object context)
    {
      try
      {
        if (SendCompleteHandler != null)
          SendCompleteHandler(this, new CommunicationEventArgs(sendBuffer, bytesSent, 0, context));
      }
      catch (Exception e)
      {
        Console.WriteLine("Exception in UdpClientAsynch.SendCompleteHandler: {0}\n\r {1}", e.Message, e.StackTrace);
        throw;
      }
    }

    /// <summary>
    /// Compare two instances for equality
    /// </summary>
    /// <param name="other">The object being compared</param>
    /// <returns>True when the two objects are the same.</returns>
    public bool Equals(UdpClientAsynch other)
    {
      // Check of null
      if (other == null)
        return false;

      // Must be the same IP address
      if (IPAddress != other.IPAddress)
        return false;
      // Must be the same port
      if (Port != other.Port)
        return false;
      // Must be on the same serer
      if ((object)SocketServer != (object)other.SocketServer)
        return false;

      // All requirements are met
      return true;
    }

    #region IDisposable Members

    /// <summary>
    /// Only closes the socket; CloseHandler is raised through Shutdown, never from Dispose.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Dispose(false) does nothing; there is no finalizer here to call it.
      if (disposing)
      {
        // Get rid of socket and its service threads
        CloseConnection();
      }
    }

    #endregion
  }
}
