using System;
using System.IO;
using System.Net.Sockets;

namespace Protocols.Communication
{
	/// <summary>
	/// Provides services to an Asynchronous TCP Client.
	/// Maintains the TcpClient and NetworkStream objects and
	/// provides events to notify the peer service of client events.
	/// </summary>
	public class TcpIPClientAsynch : IClientPort, IDisposable
	{
        private NetworkStream networkStream;
        /// <summary>
        /// NetworkStream of the Asynchronous TCP Connection
        /// </summary>
        protected NetworkStream NetworkStream { get { return networkStream; } set { networkStream = value; } }

        private TcpClient tcpClient;
        /// <summary>
        /// The TcpClient object
        /// </summary>
        protected TcpClient TcpClient { get { return tcpClient; } set { tcpClient = value; } }

        private AsyncCallback readCallback;
        /// <summary>
        /// AsyncCallback Delegate - points to Read Routine
        /// </summary>
        /// <remarks>
        /// the ENDING of an async read begins by
        /// calling the delegate method set in this property.
        /// </remarks>
        protected AsyncCallback ReadCallback {get {return readCallback;} set {readCallback = value;}}

        private AsyncCallback writeCallback;
        /// <summary>
        /// AsyncCallback Delegate - points to Write Routine
        /// </summary>
        /// <remarks>
        /// the ENDING of an async write begins by
        /// calling the delegate method set in this property.
        /// </remarks>
        protected AsyncCallback WriteCallback {get {return writeCallback;} set {writeCallback = value;}}

        private int port;
        /// <summary>
        /// The TCP/IP port number
        /// </summary>
        public int Port { get { return port; } set { port = value; } }

        /// <summary>
        /// True when the connection uses IPv6.
        /// </summary>
        public bool IpV6 { get; set; }

        private IAsyncResult CurrentReceiveAsyncResult { get; set; }
        private IAsyncResult CurrentSendAsyncResult { get; set; }

        private TcpIPServerAsynch socketServer;
        /// <summary>
        /// The stand alone Socket Server that manages
        /// this socket - if any.
        /// </summary>
        public TcpIPServerAsynch SocketServer
        {
            get { return (socketServer); }
            set { socketServer = value; }
        }

        /// <summary>
        /// One lock serialises stream access among Send, Receive, the completion routines and
        /// Disconnect. Connect itself runs outside it.
        /// </summary>
        private object LockObject { get; set; }

        #region creation
        /// <summary>
		/// Default Constructor.  Creates this object but does not establish a connection
		/// with any server.  Sets WriteCallback and ReadCallback properties.
		/// </summary>
		public TcpIPClientAsynch()
		{
			// Each delegate is created once and reused by every BeginRead or BeginWrite call.
			ReadCallback = new AsyncCallback(ReceiveComplete);
			WriteCallback = new AsyncCallback(SendComplete);
            LockObject = new object();
		}


		/// <summary>
		/// Constructor specifying TcpClient object.  Uses the
		/// socket allocated and connected by a TcpIPServerAsybch.Listen
		/// event.  Creates a NetworkStream object based on Socket stream
		/// and sets WriteCallback and ReadCallback properties.
		/// </summary>
		/// <param name="socketServer">SocketServer that created this client socket</param>
		/// <param name="tcpClient">Socket to the client process</param>
		/// <param name="ipAddress">IP address of the client process</param>
		/// <param name="port">IP port for communications</param>
		public TcpIPClientAsynch(TcpIPServerAsynch socketServer, TcpClient tcpClient, string ipAddress, int port) :
			this()
		{
			SocketServer = socketServer;
			
			TcpClient = tcpClient;
			ConnectionAddress = ipAddress;
			Port = port;
			NetworkStream = TcpClient.GetStream();

            // An accepted socket gets the same buffer sizes and NoDelay setting that Connect
            // applies to an outgoing one.
            TcpClient.ReceiveBufferSize = 1048576;
            TcpClient.SendBufferSize = 1048576;
            TcpClient.NoDelay = true;
		}
		#endregion

		#region public methods
        /// <summary>
        /// Establish a connection with the server.
        /// </summary>
        /// <param name="name">host name or address of the server</param>
        /// <param name="portNumber">TCP port of the server</param>
        /// <param name="ipV6">true to use IPv6</param>
        /// <param name="deferred">true to only store the settings without connecting</param>
        /// <returns>false if the connection attempt failed</returns>
        public bool Connect(string name, int portNumber, bool ipV6, bool deferred)
        {
            try
            {
                // If a stream already exists, Connect changes no settings and returns true without
                // reconnecting.
                if (NetworkStream == null)
                {
                    ConnectionAddress = name;
                    Port = portNumber;
                    IpV6 = ipV6;

                    // A deferred call only records the address, port and family. The connection is
                    // made later by Send or ReConnect.
                    if (!deferred)
                    {
                        // The socket is created for a single address family. A host that cannot be
                        // reached in that family fails in TcpClient.Connect and ends in the
                        // SocketException path.
                        TcpClient = new TcpClient(IpV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);

                        TcpClient.Connect(ConnectionAddress, Port);
                        AllocateStream();

                        // The socket options and ConnectionHandler are applied only once the
                        // stream exists and the socket reports that it is connected.
                        if (TcpClient != null && TcpClient.Connected)
                        {
                            // Both buffers are 1 MiB (1024 * 1024 = 1048576 bytes). NoDelay turns
                            // off Nagle coalescing, so small writes go out at once instead of
                            // waiting to be merged.
                            TcpClient.ReceiveBufferSize = 1048576;
                            TcpClient.SendBufferSize = 1048576;
                            TcpClient.NoDelay = true;

                            NotifyConnectionComplete();
                            return (true);
                        }

                        return (false);
                    }
                }
            }
            catch (SocketException)
            {
                // CloseConnection resets both TcpClient and NetworkStream to null. Without that,
                // the NetworkStream == null guard would turn every later Connect into a no-op.
                CloseConnection();
                return (false);
            }
            catch (System.IO.IOException)
            {
                CloseConnection();
                return (false);
            }
            catch (ObjectDisposedException)
            {
                CloseConnection();
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Reconnect with the server on the TCP && port to which we were previously connected.
        /// </summary>
        /// <returns>false if the connection attempt failed</returns>
        public virtual bool ReConnect()
        {
            return (Connect(ConnectionAddress, Port, IpV6, false));
        }

        /// <summary>
		/// This method is used internally within this class and does not shut
		/// down the socket. Use this method to close the socket `from the outside.'
		/// </summary>
		public virtual void Disconnect()
		{
            // Unlike Shutdown, this closes the link without raising CloseHandler.
            lock (LockObject)
            {
                CloseConnection();
            }
		}

        /// <summary>
        /// No-op implemented to satisfy the IClientPort interface
        /// </summary>
        public void Purge() { }

        /// <summary>
        /// No-op implemented to satisfy the IClientPort interface
        /// </summary>
        public void UsbReset() { }
        /// <summary>
		/// Writes the buffer to the network stream.
		/// </summary>
		/// <param name="sendBuffer">buffer of bytes to send</param>
		/// <param name="length">number of bytes to send</param>
        /// <param name="context">send context</param>
		public virtual bool Send(byte[] sendBuffer, int length, object context)
		{
			if (sendBuffer == null)
			{
				throw new ArgumentNullException("sendBuffer");
			}

			// A length of 0 is allowed. Any count up to the full array length is accepted.
			if (length < 0 || length > sendBuffer.Length)
			{
				throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that sendBuffer length");
			}

			// If we are not initialized, then we probably are in a race condition
			// with Camera. ie, camera pulled the rug from underneath us, or the vice versa.
			// in this case, just recreate the rug.
			// The client is read once, so a completion's Shutdown cannot null it between the checks.
			TcpClient client = TcpClient;
			if (client == null || !client.Connected)
			{
				// This reconnects with the address, port and family stored by the last Connect
				// call. When it fails, Send reports false and nothing is written.
				if (!Connect(ConnectionAddress, Port, IpV6, false))
				{
					return (false);
				}
			}

            lock (LockObject)
            {
                try
                {
                    if (NetworkStream != null && NetworkStream.CanWrite)
                    {
                        // Despite WriteCallback, sending is a blocking Write. SendComplete runs
                        // only for writes begun elsewhere with that callback.
                        NetworkStream.Write(sendBuffer, 0, length);
                    }
                    else
                    {
                        // The link is torn down only when the socket reports it is disconnected. A
                        // stream that cannot write while still connected just makes Send return
                        // false.
                        if (TcpClient != null && ! TcpClient.Connected)
                        {
                            Shutdown();
                        }
                        return (false);
                    }
                }
                catch (System.IO.IOException)
                {
                    if (TcpClient != null && !TcpClient.Connected)
                    {
                        Shutdown();
                    }
                    return (false);
                }
            }

            // The event is raised on the caller's thread after the lock is released. It is raised
            // only when Write returned without an exception.
            NotifySendComplete(sendBuffer, length, context);
            return (true);
		}
        /// <summary>
        /// Issues the Asynchronous network Receive and exits.
        /// </summary>
        /// <param name="rcvBuffer">buffer of bytes to receive</param>
        /// <param name="length">number of bytes to receive</param>
        /// <param name="timeout">Timeout for receipt</param>
        /// <param name="context">context of receive call</param>
        public virtual void Receive(byte[] rcvBuffer, int length, int timeout, object context)
        {
            if (rcvBuffer == null)
            {
                throw new ArgumentNullException("rcvBuffer");
            }

            if (length < 0 || length > rcvBuffer.Length)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that rcvBuffer length");
            }

            lock (LockObject)
            {
                if (NetworkStream != null && NetworkStream.CanRead)
                {
                    try
                    {
                        // The AsynchState carries the buffer, the requested length and the
                        // caller's context, because the completion only gets them back through
                        // ar.AsyncState.
                        CurrentReceiveAsyncResult = NetworkStream.BeginRead(
                        rcvBuffer,
                        0,
                        length,
                        ReadCallback,
                        new AsynchState((object)rcvBuffer, length, context));
                    }
                    catch (System.IO.IOException)
                    {
                        Shutdown();
                    }
                }
                else
                {
                    // Calling Receive with no open stream goes through Shutdown, so it raises
                    // CloseHandler rather than throwing.
                    Shutdown();
                }
            }
        }
        #endregion

		#region properties

		/// <summary>
		/// Get/Set the receive timeout of the client
		/// </summary>
		public int ReceiveTimeout { get; set; }

		/// <summary>
		/// Get the Connection Address of the client connection
		/// </summary>
		public string ConnectionAddress { get; set; }
        #endregion

        #region event declarations
        private EventHandler<EventArgs> connectionHandler;
        /// <summary>
        /// Raised when connect succeeded
        /// </summary>
        public event EventHandler<EventArgs> ConnectionHandler
        {
            // This is a lock-free add. Delegates are immutable, so the combined delegate is a new
            // object. CompareExchange installs it only if the field still holds the value that was
            // read, and otherwise the loop retries with the newer value.
            add
            {
                EventHandler<EventArgs> original, sum, update;
                do
                {
                    original = connectionHandler;
                    sum = original + value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref connectionHandler, sum, original);
                }
                while (update != original);
            }
            // This is a lock-free remove, with the same retry rule as add. Removing a handler that
            // was never added leaves the field unchanged.
            remove
            {
                EventHandler<EventArgs> original, difference, update;
                do
                {
                    original = connectionHandler;
                    difference = original - value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref connectionHandler, difference, original);
                }
                while (update != original);
            }
        }

        private EventHandler<CommunicationEventArgs> receiveCompleteHandler;
		/// <summary>
		/// Raised when the receive data transfer has completed
		/// </summary>
		public event EventHandler<CommunicationEventArgs> ReceiveCompleteHandler
        {
            add
            {
                EventHandler<CommunicationEventArgs> original, sum, update;
                do
                {
                    original = receiveCompleteHandler;
                    sum = original + value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<CommunicationEventArgs>>(ref receiveCompleteHandler, sum, original);
                }
                while (update != original);
            }
            remove
            {
                EventHandler<CommunicationEventArgs> original, difference, update;
                do
                {
                    original = receiveCompleteHandler;
                    difference = original - value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<CommunicationEventArgs>>(ref receiveCompleteHandler, difference, original);
                }
                while (update != original);
            }
        }

        private EventHandler<CommunicationEventArgs> sendCompleteHandler;
		/// <summary>
		/// Raised when the send data transfer has completed
		/// </summary>
        public event EventHandler<CommunicationEventArgs> SendCompleteHandler
        {
            add
            {
                EventHandler<CommunicationEventArgs> original, sum, update;
                do
                {
                    original = sendCompleteHandler;
                    sum = original + value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<CommunicationEventArgs>>(ref sendCompleteHandler, sum, original);
                }
                while (update != original);
            }
            remove
            {
                EventHandler<CommunicationEventArgs> original, difference, update;
                do
                {
                    original = sendCompleteHandler;
                    difference = original - value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<CommunicationEventArgs>>(ref sendCompleteHandler, difference, original);
                }
                while (update != original);
            }
        }

        private EventHandler<EventArgs> closeHandler;
		/// <summary>
		/// Raised when the peer service command that the client
		/// connection be shut down.  The peer service's handler for this
		/// event must execute the Dispose() method of this class
		/// to close the connection and clean up.
		/// </summary>
		public event EventHandler<EventArgs> CloseHandler
        {
            add
            {
                EventHandler<EventArgs> original, sum, update;
                do
                {
                    original = closeHandler;
                    sum = original + value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref closeHandler, sum, original);
                }
                while (update != original);
            }
            remove
            {
                EventHandler<EventArgs> original, difference, update;
                do
                {
                    original = closeHandler;
                    difference = original - value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref closeHandler, difference, original);
                }
                while (update != original);
            }
        }
        #endregion

        #region async callbacks

        /// <summary>
		/// The receive data transfer has completed.  Notify any delegate
		/// that may be registered, or shut down if the connection was lost.
		/// </summary>
		/// <param name="ar"></param>
		protected virtual void OnReceiveComplete(IAsyncResult ar)
		{
			int bytesReceived = 0;

            AsynchState state;

            lock (LockObject)
            {
                try
                {
                    if (NetworkStream != null && NetworkStream.CanRead)
                    {
                        bytesReceived = NetworkStream.EndRead(ar);

                        // EndRead returns 0 when the peer has closed its side, so a zero count
                        // ends the connection rather than being reported as data.
                        if (bytesReceived <= 0)
                        {
                            Shutdown();
                            return;
                        }
                    }
                    else
                    {
                        // A missing or unreadable stream means the connection was already closed,
                        // for example by Disconnect. This returns without EndRead and raises no
                        // event.
                        return;
                    }
                }
                catch (System.IO.IOException)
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

            // The event is raised after the lock is released, so a slow handler does not hold up
            // Send, Disconnect or another completion. state is the AsynchState that Receive passed
            // to BeginRead.
            if (bytesReceived > 0)
            {
                state = ar.AsyncState as AsynchState;
                NotifyReceiveComplete(state.GetDataBuffer(), bytesReceived, state.Context);
            }
		}

		/// <summary>
		/// The data transfer has completed.  Notify any delegate
		/// that may be registered.
		/// </summary>
		/// <param name="ar"></param>
		protected virtual void OnSendComplete(IAsyncResult ar)
		{
            AsynchState state;

            lock (LockObject)
            {
                try
                {
                    if (NetworkStream != null && NetworkStream.CanWrite)
                    {
                        NetworkStream.EndWrite(ar);
                    }
                    else
                    {
                        return;
                    }
                }
                catch (System.IO.IOException)
                {
                    // The link is shut down only when the socket reports it is disconnected.
                    // Otherwise the failed write is dropped without an event.
                    if (TcpClient != null && ! TcpClient.Connected)
                    {
                        Shutdown();
                    }
                    return;
                }
                catch (ObjectDisposedException)
                {
                    if (TcpClient != null && ! TcpClient.Connected)
                    {
                        Shutdown();
                    }
                    return;
                }
            }

            state = ar.AsyncState as AsynchState;

            // The event reports the length stored in the AsynchState, which is the length
            // requested when the write began.
            NotifySendComplete(state.GetDataBuffer(), state.Length, state.Context);
		}


		/// <summary>
		/// Receive: AsyncCallback 
		/// performs the required actions to conclude an asynchronous Receive call
		/// and raises an ReceiveCompleteHandler event if we have received the requested number of bytes.
		/// Reenters the "recieve" state.
		/// </summary>
		/// <param name="ar">event context</param>
		private void ReceiveComplete(IAsyncResult ar)
		{
			// When the read finishes inside BeginRead, this callback runs on the thread that
			// called Receive, still inside its lock. Starting a Task moves the completion and the
			// ReceiveCompleteHandler event off that stack, so a handler that issues the next
			// Receive does not nest inside the previous one.
			if (ar.CompletedSynchronously)
			{
				Action action = new Action(() => OnReceiveComplete(ar));
				new System.Threading.Tasks.Task(action).Start();
            }
            else
            {
				OnReceiveComplete(ar);
			}
		}		

		/// <summary>
		/// Execute the EndWrite for an Asychronous Write and clean up.
		/// Initiate the transmission of an event that is signalled when
		/// all the bytes of a message have been transferred.
		/// </summary>
		/// <param name="ar">event context</param>
		private void SendComplete(IAsyncResult ar)
		{
			OnSendComplete(ar); 
		}
		#endregion

		#region socket connect and shutdown

		/// <summary>
		/// Allocate the NetworkStream from the connected TcpClient.
		/// </summary>
		protected virtual void AllocateStream()
		{
			NetworkStream = TcpClient.GetStream();
		}


		/// <summary>
		/// Shutdown - Raise the CloseHandler event to reap this socket.
		/// </summary>
		protected void Shutdown()
		{
			try
			{
				// The link is closed before CloseHandler runs, so the handler sees a null stream.
				// The handler may call Dispose, which closes again; that is harmless because
				// CloseConnection checks for null.
				CloseConnection();

				// Tell the client so that he can reap this socket
				if (closeHandler != null)
				{
					closeHandler(this, new EventArgs());
				}
			}
			catch (Exception ex)
			{
                System.Console.WriteLine("Exception in TcpIPClientAsynch.CloseHandler: {0}\n\r {1}", ex.Message, ex.StackTrace);
                // After logging, the exception is rethrown to whoever raised the event. That can
                // be a receive completion running on a Task.
                throw;
			}
		}


		/// <summary>
		/// Close the available link by destroying the network stream and
		/// null-ing the pointers.
		/// </summary>
		protected void CloseConnection()
		{
			// This can be called repeatedly. After the first call both references are null and
			// later calls do nothing.
			if (NetworkStream != null)
				NetworkStream.Close();
			if (TcpClient != null)
				TcpClient.Close();
			NetworkStream = null;
			TcpClient = null;
		}
		#endregion


		#region Helper Routines - Notify Events and Shutdown

		/// <summary>
		/// Raise the ReceiveCompleteHandler event.
		/// </summary>
		/// <param name="data">received data</param>
		/// <param name="bytesReceived">number of bytes received</param>
        /// <param name="context">context of receive call</param>
		protected void NotifyReceiveComplete(byte[] data, int bytesReceived, object context)
		{
			try
			{
				if (receiveCompleteHandler != null)
				{
					// The offset in the event arguments is always 0, because reads and writes
					// always start at the beginning of the buffer.
					receiveCompleteHandler(this, new CommunicationEventArgs(data, bytesReceived, 0, context));
				}
			}
			catch (Exception ex)
			{
                System.Console.WriteLine("Exception in TcpIPClientAsynch.ReceiveCompleteHandler: {0}\n\r {1}", ex.Message, ex.StackTrace);
                throw;
			}
		}


		/// <summary>
		/// Raise the SendCompleteHandler event.
		/// </summary>
		/// <param name="sendBuffer">sent data</param>
		/// <param name="bytesSent">number of bytes sent</param>
        /// <param name="context">send context</param>
		protected void NotifySendComplete(byte[] sendBuffer, int bytesSent, object context)
		{
			try
			{
				if (sendCompleteHandler != null)
				{
					sendCompleteHandler(this, new CommunicationEventArgs(sendBuffer, bytesSent, 0, context));
				}
			}
			catch (Exception ex)
			{
                System.Console.WriteLine("Exception in TcpIPClientAsynch.SendCompleteHandler: {0}\n\r {1}", ex.Message, ex.StackTrace);
                throw;
			}
		}


		/// <summary>
		/// Call the ErrorHandler callback routine, if it exists.
		/// </summary>
		/// <param name="exception"></param>
		protected void NotifyError(Exception exception)
		{
			try
			{
				if (errorHandler != null)
				{
					errorHandler(this, new ErrorEventArgs(exception));
				}
			}
			catch (Exception ex)
			{
                System.Console.WriteLine("Exception in TcpIPClientAsynch.ErrorHandler: {0}\n\r {1}", ex.Message, ex.StackTrace);
                throw;
			}
		}


		/// <summary>
		/// Raise the ConnectionHandler event.
		/// </summary>
		public void NotifyConnectionComplete() 
		{
			try
			{
				if (connectionHandler != null)
				{
					connectionHandler(this, new EventArgs());
				}
			}
			catch (Exception ex)
			{
                System.Console.WriteLine("Exception in TcpIPClientAsynch.ConnectionHandler: {0}\n\r {1}", ex.Message, ex.StackTrace);
                throw;
			}
		}
		
        private EventHandler<ErrorEventArgs> errorHandler;
		/// <summary>
		/// Raised when an error occurs with this Client.
		/// </summary>
		public event EventHandler<ErrorEventArgs> ErrorHandler
        {
            add
            {
                EventHandler<ErrorEventArgs> original, sum, update;
                do
                {
                    original = errorHandler;
                    sum = original + value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<ErrorEventArgs>>(ref errorHandler, sum, original);
                }
                while (update != original);
            }
            remove
            {
                EventHandler<ErrorEventArgs> original, difference, update;
                do
                {
                    original = errorHandler;
                    difference = original - value;
                    update = System.Threading.Interlocked.CompareExchange<EventHandler<ErrorEventArgs>>(ref errorHandler, difference, original);
                }
                while (update != original);
            }
        }
		#endregion

		#region IDisposable Implementation
		/// <summary>
		/// Release this object's unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		/// <summary>
		/// The underlying implementation of IDisposable.Dispose().
		/// </summary>
		/// <param name="disposing">flag to discriminate dispose versus finalizer</param>
		protected virtual void Dispose( bool disposing )
		{
			// Only an explicit Dispose closes the socket and detaches this client from the server
			// that accepted it. The disposing == false path does nothing.
			if ( disposing )
			{
				CloseConnection();
                // Check to see if we have a socket server managing this
                // socket.
                if (null != SocketServer)
                {
                    // Dispose detaches this client from its SocketServer, if one was set by the
                    // accepting constructor.
                    SocketServer.RemoveSocket(this);
                }
            }
		}
		#endregion
	}
}
