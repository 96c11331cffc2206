using System;
using System.Net;
using System.Net.Sockets;

namespace Protocols.Communication
{
	/// <summary>
	/// Listens to a UDP port so clients can initiate connections.
	/// </summary>
	public class UdpServerAsynch : IServerPort, IDisposable
	{
		/// <summary>
		/// UDP port watcher.
		/// </summary>
		private UdpClient udpClient;

		/// <summary>
		/// Method to execute when a receive completes.
		/// </summary>
		private System.AsyncCallback readCallback;

		/// <summary>
		/// Value to indicate we started our listener.
		/// </summary>
		private bool started;

		/// <summary>
		/// The port we are listening to.
		/// </summary>
		private int port;

		/// <summary>
		/// Controls whether or not a broadcast address can be sent to.
		/// </summary>
		private bool allowBroadcast;

		/// <summary>
		/// Network port for connection to remote host.
		/// </summary>
		private int localPort;

		/// <summary>
		/// UDP client socket.
		/// </summary>
		public UdpClient UdpClient    
		{            
			get {return this.udpClient;}            
	        
			set {this.udpClient=value;}        
		}

		/// <summary>
		/// Method to execute when a receive completes.
		/// </summary>
		protected System.AsyncCallback ReadCallback
		{            
			get {return this.readCallback;}            
	        
			set {this.readCallback=value;}        
		}

		/// <summary>
		/// Whether or not we are started.
		/// </summary>
		public bool Started
		{            
			get {return this.started;}            
	        
			set {this.started=value;}        
		}

		/// <summary>
		/// Port we are listening to.
		/// </summary>
		public int Port
		{            
			get {return this.port;}            
	        
			set {this.port=value;}        
		}

		/// <summary>
		/// Whether or not we can send broadcast messages.
		/// </summary>
		public bool AllowBroadcast
		{            
			get {return this.allowBroadcast;}            
	        
			set {this.allowBroadcast=value;}        
		}

		/// <summary>
		/// Local port for receiving from remote host.
		/// </summary>
		public int LocalPort
		{            
			get {return this.localPort;}            
	        
			set {this.localPort=value;}        
		}

        /// <summary>
        /// Object used for lock synchronization.
        /// </summary>
        private object LockObject { get; set; }

		/// <summary>
		/// Our constructor.
		/// </summary>
		public UdpServerAsynch(int localPort)
		{
			this.LocalPort = localPort;
			this.ReadCallback = ReceiveComplete;
			this.AllowBroadcast = true;
            this.LockObject = new object();
		}


		/// <summary>
		/// Opens the UDP socket on the given port and starts receiving.
		/// </summary>
		public bool StartListen(int portNumber, bool ipV6)
		{                        
			if (this.Started)
			{
				throw new InvalidOperationException("Already Started");
			}   

            this.Port = portNumber;
            try
            {
                AddressFamily addressFamily = ipV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
                // Binds the port here. If that fails (for example, the port is in use), this
                // returns false with Started left false, so StartListen can be retried.
                this.UdpClient = new UdpClient(this.Port, addressFamily);
                // Read once at start; changing AllowBroadcast later does not affect an open
                // socket.
                this.UdpClient.EnableBroadcast = this.AllowBroadcast;
            }
            catch (SocketException )
            {
                return false;
            }
			// Receive runs before Started is set, so a datagram can complete while Started is
			// still false; callers should not rely on Started to gate handlers.
			Receive();
			this.Started = true;
            return true;
		}            


        /// <summary>
		/// Stops listening for connected clients.
		/// </summary>
		public void StopListen()
		{		
            lock (this.LockObject)
            {
                this.Started = false;
                if (this.UdpClient != null)
                {
                    this.UdpClient.Close();
                }
                // Clearing the field is what stops the receive loop, because Receive and
                // ReceiveComplete both test it under the same lock.
                this.UdpClient = null;
            }
		} 

		/// <summary>
		/// Kick-off a receive. Call from StartListen or ReceiveComplete, below.
		/// </summary>
		private void Receive()
		{            			
            lock (this.LockObject)
            {
                if (this.UdpClient != null)
                {
                    // Only one receive is outstanding at a time; ReceiveComplete starts the next
                    // one.
                    this.UdpClient.BeginReceive(this.ReadCallback, new AsynchState(new ProtocolDataCollection(), 0));
                }
            }
		} //end Receive

		/// <summary>
		/// Receive event handler.
		/// </summary>
		private void ReceiveComplete(IAsyncResult ar)
		{
            byte[] rcvBuffer = null;

			// To hold the IP address and port of the connecting host
			IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);

            lock (this.LockObject)
            {
                try
                {
                    if (this.UdpClient != null)
                    {
                        rcvBuffer = this.UdpClient.EndReceive(ar, ref remoteEP);
                    }
                    else
                    {
                        // The listener was stopped, so the loop ends without starting another
                        // receive.
                        return;
                    }
                }
                catch (System.Net.Sockets.SocketException e)
                {
                    // Called while the lock is held; Monitor locks are reentrant, so Receive and
                    // StopListen can take the same lock again.
                    if (e.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        // A reset concerns one peer only, so keep serving the others.
                        this.Receive();
                        return;
                    }
                    Shutdown();
                    return;
                }
                catch (ObjectDisposedException )
                {
                    Shutdown();
                    return;
                }
			}

			// A zero-length datagram is dropped, but the next receive is still started.
			if((rcvBuffer != null) && (rcvBuffer.Length > 0))
			{
                try
                {
                    NotifyReceiveComplete(remoteEP, rcvBuffer, rcvBuffer.Length, new AsynchState(new ProtocolDataCollection(), 0));
                }
                catch (Exception)
                {
                    // Already logged and reported by NotifyReceiveComplete.
                }
			} //end if received
			
            // Reached even if notification threw, so a receive stays pending.
            this.Receive();
		} //end ReceiveComplete

        private void Shutdown()
        {
            StopListen();
            // StopListen has already cleared Started, so Dispose does not call StopListen a second
            // time.
            Dispose();
        }

        private void NotifyReceiveComplete(IPEndPoint remoteEP, byte[] rcvBuffer, int bytesReceived, object context)
        {
            try
            {
                int remotePort;
                // With LocalPort 0, replies go to the sender's port, e.g. a datagram from port
                // 50000 gives a client on 50000. With LocalPort 6000, replies go to 6000 whatever
                // the sender used.
                remotePort = (LocalPort == 0) ? remoteEP.Port : LocalPort; //If given Port info use it

                //Notify - create new UDP Client   
                UdpClientAsynch newClient = new UdpClientAsynch(this, this.UdpClient, remoteEP.Address.ToString(), remotePort);
                //*** NOTE: This is where we "accept" and send back a UdpClientAsynch ***
                NotifyAccept(newClient, rcvBuffer, bytesReceived, context);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
                NotifyError(new Protocols.Communication.AcceptErrorException("Unable To Accept Socket Connection"));
                throw;
            }
        }

		/// <summary>
		/// Execute the method that handles the client accept.
		/// </summary>
		protected void NotifyAccept(IClientPort clientAsynch, byte[] rcvBuffer, int bytesReceived, object context)
		{
			try
			{
				//Call our callers AcceptHandler, if we have one
				if(this.AcceptHandler != null)
				{
					// Runs on the receive callback thread, outside the lock.
					this.AcceptHandler(this, new AcceptEventArgs(clientAsynch, rcvBuffer, bytesReceived, 0, context));
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine("Exception in UdpServerAsynch.AcceptHandler: {0}\n\r {1}", e.Message, e.StackTrace);
				throw;
			}
		} //end NotifyAccept

		/// <summary>
		/// Execute the method that handles the port error.
		/// </summary>
		protected void NotifyError(Exception exception)
		{
			try
			{
				//Call our callers ErrorHandler, if we have one
				if(this.ErrorHandler != null)
				{
					this.ErrorHandler(this, new ErrorEventArgs(exception));
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine("Exception in UdpServerAsynch.ErrorHandler: {0}\n\r {1}", e.Message, e.StackTrace);
				throw;
			}
		} //end NotifyError

        /// <summary>
        /// Provide a handler to accept a client.
        /// </summary>
        public event EventHandler<AcceptEventArgs> AcceptHandler;

        /// <summary>
        /// Provide a handler for error events.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ErrorHandler;

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A server that was never started, or is already stopped, has nothing to release.
                if (this.Started)
                {
                    StopListen();
                }
            }
        }
        #endregion Dispose
	} //end class UdpServerAsynch
} //end Protocols.Communication
