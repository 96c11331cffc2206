/*
 * Accepts TCP connections asynchronously, wraps each one in a TcpIPClientAsynch and keeps those
 * clients in a bounded list guarded by a lock object. StartListen creates the listener and issues
 * the first BeginAcceptTcpClient. Each AcceptComplete callback queues the next accept before
 * finishing the current one, so accepting continues until Started is cleared. OnAcceptComplete
 * registers each accepted client through LocateSocketIndex and raises AcceptHandler, and failures
 * are reported through ErrorHandler. StartListen must run before RemoveSocket, LocateSocketIndex
 * or StopListen, because it creates the client list that they use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Protocols.Communication
{
    public class TcpIPServerAsynch : IServerPort, IDisposable
    {
        #region Private Instance Members

        #region Object Level Private Instance Members

        private TcpListener tcpListener;
        private AsyncCallback acceptCallback;
        private bool started;
        private List<TcpIPClientAsynch> socketClientList;
        /// <summary>
        /// Upper bound on the size of SocketClientList; LocateSocketIndex evicts the oldest clients
        /// to stay within it.
        /// </summary>
        private int maxClientConnections;

        /// <summary>
        /// Lock object serialising changes to SocketClientList between the accept callbacks and
        /// callers of RemoveSocket.
        /// </summary>
        private object socketListCS;
        private int port;
        #endregion 
        #endregion

        #region Public Instance Members

        protected TcpListener TcpListener
        {
            set { tcpListener = value; }
            get { return tcpListener; }
        }

        protected AsyncCallback AcceptCallback
        {
            set { acceptCallback = value; }
            get { return acceptCallback; }
        }


        protected bool Started
        {
            set { started = value; }
            get { return started; }
        }

        private object SocketListCS
        {
            set { socketListCS = value; }
            get { return socketListCS; }
        }

        protected int MaxClientConnections
        {
            set { maxClientConnections = value; }
            get { return maxClientConnections; }
        }

        private List<TcpIPClientAsynch> SocketClientList
        {
            set { socketClientList = value; }
            get { return socketClientList; }
        }


        public int Port
        {
            set { port = value; }
            get { return port; }
        }
        #endregion

        #region Constructors and Finalizers

        /// <summary>
        /// Creates neither the listener nor the client list; both are built in StartListen.
        /// </summary>
        public TcpIPServerAsynch(int maxConnections)
        {
            MaxClientConnections = maxConnections;
            SocketListCS = new object();
            AcceptCallback = new AsyncCallback(AcceptComplete);
        }
        #endregion
        /// <summary>
        /// Disconnects and Removes a socket from the socket client list
        /// </summary>
        /// <param name="socketClient"></param>
        public void RemoveSocket(TcpIPClientAsynch socketClient)
        {
            if (socketClient == null)
            {
                throw new ArgumentNullException("socketClient");
            }

            // Removing from the list before calling Disconnect means a second call for the same
            // client finds it absent and does nothing.
            lock (SocketListCS)
            {
                //Only attempt to disconnect, if it is currently contained in list
                if (SocketClientList.Contains(socketClient))
                {
                    SocketClientList.Remove(socketClient);
                    socketClient.Disconnect();
                }
            }
        }

        public bool StartListen(int portNumber, bool ipV6)
        {
            if (Started)
            {
                throw new InvalidOperationException("Already Started");
            }

            Port = portNumber;
            // A fresh list on every start, so clients from an earlier listen session are not
            // carried over.
            SocketClientList = new List<TcpIPClientAsynch>();

            try
            {
                // Dual-mode sockets are not supported under Windows XP
                if (Environment.OSVersion.Version.Major < 6) 
                { 
                    // On OS major version below 6, only one address family is bound, chosen by
                    // ipV6.
                    TcpListener = new TcpListener(ipV6 ? IPAddress.IPv6Any : IPAddress.Any, Port); 
                } 
                else 
                {
                    // From OS major version 6 on, ipV6 is ignored: the listener binds to IPv6Any
                    // and clears IPv6Only so that the same socket also accepts IPv4 clients.
                    TcpListener = new TcpListener(IPAddress.IPv6Any, Port);
                    TcpListener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                } 

                TcpListener.Start();
                // The listener is passed as the state object so AcceptComplete can chain the next
                // accept on it.
                TcpListener.BeginAcceptTcpClient(AcceptCallback, TcpListener);
            }
            catch (SocketException)
            {
                // Started stays false on failure (for example a port already in use), so
                // StartListen may be called again.
                return false;
            }

            Started = true;
            return true;
        }

        //Completley Stops Listener and removes all connections
        public void StopListen()
        {
            // Cleared before stopping the listener so that the accept callback fired by Stop
            // returns early instead of queuing another accept.
            Started = false;
            try
            {
                TcpListener.Stop();
            }
            catch (SocketException)
            {
            }

            foreach (TcpIPClientAsynch tClient in SocketClientList)
            {
                tClient.SocketServer = null;
                tClient.Dispose();
            }
            SocketClientList.Clear();
            TcpListener = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        protected bool LocateSocketIndex(TcpIPClientAsynch clientAsynch)
        {
            lock (SocketListCS)
            {
                // Newest connections push out the oldest. Example: with a maximum of 3 and three
                // clients listed, the client at index 0 (the earliest added) is removed and
                // disconnected, leaving 2, and then the new client is appended. RemoveSocket takes
                // the same lock again, which is allowed because lock is reentrant on the same
                // thread.
                while (SocketClientList.Count >= MaxClientConnections)
                {
                    RemoveSocket(SocketClientList[0]);
                }

                if (SocketClientList.Count < MaxClientConnections)
                {
                    SocketClientList.Add(clientAsynch);
                    return true;
                }
                else
                {
                    return false; 
                }
                
            }
        }

        /// <summary>
        /// Raises ErrorHandler if anyone subscribed; an exception thrown by a handler is written to
        /// the console.
        /// </summary>
        protected void NotifyError(Exception exception)
        {
            try
            {
                if (ErrorHandler != null)
                {
                    ErrorHandler(this, new ErrorEventArgs(exception));
                }
            }
            catch (Exception innerException)
            {
               Console.WriteLine("Exception in TcpIPServerAsynch.ErrorHandler: {0}\n\r" +
                    " {1}",innerException.Message,innerException.StackTrace);
                // Not rethrown: the callers run on accept and handshake callbacks of the thread
                // pool, where an exception would end the process.
            }
        }

        /// <summary>
        /// Raises AcceptHandler for a client already added to the list; handler exceptions are
        /// logged to the console and not propagated.
        /// </summary>
        protected void NotifyAccept(IClientPort clientAsynch)
        {
            try
            {
                if (AcceptHandler != null)
                {
                    AcceptHandler(this, new AcceptEventArgs(clientAsynch));
                }

            }
            catch (Exception innerException)
            {
                Console.WriteLine("Exception in TcpIPServerAsynch.AcceptHandler: {0}\n\r" +
                    " {1}", innerException.Message, innerException.StackTrace);
            }
        }  

        /// <summary>
        /// Completion callback for BeginAcceptTcpClient, run on a thread-pool thread.
        /// </summary>
        private void AcceptComplete(IAsyncResult ar)
        {
            TcpListener tl = ar.AsyncState as TcpListener;
            TcpClient tc = null;
            try
            {
                if (Started == false)
                {
                    return;
                }

                //Start the next accept process
                tl.BeginAcceptTcpClient(AcceptCallback, tl);

                tc = TcpListener.EndAcceptTcpClient(ar);

                //Socket Connected
                if (tc.Connected)
                {
                    OnAcceptComplete(tc);
                }
            }
            catch (SocketException se)
            {
                // Socket errors with code 10004 are dropped silently; any other error is reported
                // and the half-accepted client, if one was obtained, is closed.
                if (se.ErrorCode != 10004)
                {
                    NotifyError(se);
                    if (tc != null)
                    {
                        tc.Close();
                    }
                }
            }
            catch (ObjectDisposedException obe)
            {
                NotifyError(obe);
                if (tc != null)
                {
                    tc.Close();
                }
            }
        }

        //Can override this function for more advaned features
        protected virtual void OnAcceptComplete(TcpClient tcpClient)
        {
            TcpIPClientAsynch socketClientAsynch;

            IPAddress iPAddress = ((IPEndPoint)tcpClient.Client.RemoteEndPoint).Address;
            socketClientAsynch = new TcpIPClientAsynch(this, tcpClient, iPAddress.ToString(), Port);

           

            if (LocateSocketIndex(socketClientAsynch))
            {
                NotifyAccept(socketClientAsynch);
            }
            else
            {
                socketClientAsynch.Dispose();
                NotifyError(new AcceptErrorException("Unable To Accept Socket Connection"));
            }
        }


        #region IServerPort Members


        public event EventHandler<AcceptEventArgs> AcceptHandler;

        public event EventHandler<ErrorEventArgs> ErrorHandler;

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // must pass true since we want managed resources to be disposed as well
            Dispose(true);

            // take this object off the finalization queue
            // so that finalization does not take place
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// StopListen runs only while Started is true; StopListen clears that flag, so a repeated
        /// Dispose call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Started)
                {
                    StopListen();

                }
            }
        }
        #endregion


    }


    /// <summary>
    /// Reported through ErrorHandler when an accepted connection cannot be added to the server's
    /// client list.
    /// </summary>
    public class AcceptErrorException : System.Exception
    {
        public AcceptErrorException()
        {
        }

        public AcceptErrorException(string message)
            : base(message)
        {
        }

        public AcceptErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }



}
