/*
 * Manages a set of communication ports (serial, TCP, TLS over TCP, UDP and a network capture
 * adaptor) and turns their byte-level receive and send completions into protocol events. It also
 * keeps each port reading. Every Connect method creates a port, lists it in ClientPorts,
 * subscribes it to the private portAsynch handlers and makes it the current ClientPort that Send
 * writes to. Listen methods register listeners whose accepted connections replace the current
 * ClientPort. Received bytes pass from a port's completion to OnReceiveComplete, which fills a
 * ProtocolDataCollection and raises ReceiveCompleteHandler. It then continues the same message or
 * starts a fresh one-byte read. The connect, reconnect and disconnect methods lock ClientPorts
 * while they change or walk it.
 */
namespace Protocols
{
    using BaseData;
    using BaseData.Messages;
    using global::Protocols.Communication;
    using System;
    using System.IO.Ports;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.DirectoryServices;

    /// <summary>
    /// ClientPorts holds the ports whose receive completions are handled, while ClientPort is only
    /// the most recently connected or accepted one. Send reaches that one port alone, but every
    /// listed port keeps reading because receive completions are routed by sender.
    /// </summary>
    public class PortMonitor : IPortMonitor, IPortConnect, IProtocolInterface, IProtocol
    {
        /// <summary>
        /// Stands in for the character gap whenever none or zero is given; 0x64 is 100.
        /// CalulateTimeout multiplies it by 10 when BitTime is 0.
        /// </summary>
        private static uint TIMEOUT_DEFAULT = 0x64;
        /// <summary>
        /// Passed as the timeout for the first byte of every message in Receive; continuation reads
        /// in OnReceiveComplete use CalulateTimeout instead.
        /// </summary>
        private static int InfiniteTimeout = -1;

        private System.Collections.Generic.List<IServerPort> serverPorts;
        private System.Collections.Generic.List<IClientPort> clientPorts;
        private IClientPort clientPort;
        private bool allowReconnect;
        /// <summary>
        /// Set in ConnectSerial to 1000000 / baudRate, for example 104 at 9600 baud. It stays 0
        /// until a serial connection is made, and 0 switches CalulateTimeout to its CharGap-only
        /// form.
        /// </summary>
        private uint bitTime;
        

        public event EventHandler<EventArgs> ConnectionCompleteHandler;

        public event EventHandler<EventArgs> ConnectionAcceptedHandler;

        public event EventHandler<EventArgs> ConnectionClosedHandler;

        public event EventHandler<NotifyEventArgs> ConnectionErrorHandler;

        System.Collections.Generic.List<IServerPort> ServerPorts
        {
            get
            {
                return this.serverPorts;
            }
        }

        protected System.Collections.Generic.List<IClientPort> ClientPorts
        {
            get
            {
                return this.clientPorts;
            }
        }

        protected IClientPort ClientPort
        {
            get
            {
                return this.clientPort;
            }
            set
            {
                this.clientPort = value;
            }
        }

        /// <summary>
        /// When true, a port that closes is neither disconnected nor cleared by
        /// DisconnectClientPort, so ReConnectStream can still reach it and IsConnectionAvailable
        /// keeps returning true.
        /// </summary>
        public bool AllowReconnect
        {
            get
            {
                return this.allowReconnect;
            }
            set
            {
                this.allowReconnect = value;
            }
        }

        protected uint BitTime
        {
            get
            {
                return this.bitTime;
            }
            set
            {
                this.bitTime = value;
            }
        }

        /// <summary>
        /// Added to every continuation-read timeout; ConnectSerial stores the gap it is given, or
        /// TIMEOUT_DEFAULT when that gap is 0.
        /// </summary>
        protected uint CharGap
        {
            get;
            set;
        }

        /// <summary>
        /// CharGap starts at TIMEOUT_DEFAULT and BitTime at 0 until a serial connection sets them;
        /// both port lists start empty and no port is current.
        /// </summary>
        public PortMonitor(bool allowReconnect)
        {
            this.AllowReconnect = allowReconnect;
            this.CharGap = TIMEOUT_DEFAULT;
            this.serverPorts = new System.Collections.Generic.List<IServerPort>();
            this.clientPorts = new System.Collections.Generic.List<IClientPort>();
        }

        /// <summary>
        /// Plain serial connection with test-set mode off and the idle bytes fixed at 0xff, 0xff.
        /// </summary>
        public virtual bool ConnectSerial(
            string name,
            MessageDirection rcvDirection,
            CarrierOption carrier,
            int baudRate,
            int dataBits,
            Parity parity,
            StopBits stopBits,
            uint preXmt,
            uint postXmt,
            uint squelch,
            uint charGap)
        {
            return this.ConnectSerial(name, false, false, false, rcvDirection, carrier, baudRate, dataBits, parity, stopBits, preXmt, postXmt, squelch, charGap, 0xff, 0xff);
        }

        /// <summary>
        /// Same as ConnectSerial but with test-set mode on, which reaches the device only through
        /// SetTimestampMode and only when the port is an ASE device.
        /// </summary>
        public virtual bool ConnectSerialTestSet(
            string name,
            MessageDirection rcvDirection,
            CarrierOption carrier,
            int baudRate,
            int dataBits,
            Parity parity,
            StopBits stopBits,
            uint preXmt,
            uint postXmt,
            uint squelch,
            uint charGap)
        {
            return this.ConnectSerial(name, true, false, false, rcvDirection, carrier, baudRate, dataBits, parity, stopBits, preXmt, postXmt, squelch, charGap, 0xff, 0xff);
        }

        /// <summary>
        /// The raw variants forward 0 data bits, Parity.None, StopBits.One and a character gap of
        /// 0, which ConnectSerial replaces with TIMEOUT_DEFAULT; the idle bytes given here are
        /// forwarded as they are.
        /// </summary>
        public virtual bool ConnectSerialRaw(
            string name,
            MessageDirection rcvDirection,
            CarrierOption carrier,
            int baudRate,
            uint preXmt,
            uint postXmt,
            MarkFavor markFavor,
            uint squelch,
            byte idle1,
            byte idle2)
        {
            return this.ConnectSerial(name, false, false, false, rcvDirection, carrier, baudRate, 0, Parity.None, StopBits.One, preXmt, postXmt, squelch, 0, idle1, idle2);
        }

        /// <summary>
        /// Forwards the same fixed framing and zero character gap as ConnectSerialRaw, with
        /// test-set mode off.
        /// </summary>
        public virtual bool ConnectSerialRawAsync(
            string name,
            MessageDirection rcvDirection,
            CarrierOption carrier,
            int baudRate,
            int dataBits,
            Parity parity,
            StopBits stopBits,
            uint preXmt,
            uint postXmt,
            MarkFavor markFavor,
            uint squelch,
            byte idle1,
            byte idle2)
        {
            return this.ConnectSerial(name, false, false, false, rcvDirection, carrier, baudRate, 0, Parity.None, StopBits.One, preXmt, postXmt, squelch, 0, idle1, idle2);
        }

        /// <summary>
        /// ConnectSerialRaw with test-set mode on.
        /// </summary>
        public virtual bool ConnectSerialRawTestSet(
            string name,
            MessageDirection rcvDirection,
            CarrierOption carrier,
            int baudRate,
            uint preXmt,
            uint postXmt,
            MarkFavor markFavor,
            uint squelch,
            byte idle1,
            byte idle2)
        {
            return this.ConnectSerial(name, true, false, false, rcvDirection, carrier, baudRate, 0, Parity.None, StopBits.One, preXmt, postXmt, squelch, 0, idle1, idle2);
        }

        /// <summary>
        /// ConnectSerialRawAsync with test-set mode on; the framing is fixed as in the other raw
        /// variants.
        /// </summary>
        public virtual bool ConnectSerialRawAsyncTestSet(
            string name,
            MessageDirection rcvDirection,
            CarrierOption carrier,
            int baudRate,
            int dataBits,
            Parity parity,
            StopBits stopBits,
            uint preXmt,
            uint postXmt,
            MarkFavor markFavor,
            uint squelch,
            byte idle1,
            byte idle2)
        {
            return this.ConnectSerial(name, true, false, false, rcvDirection, carrier, baudRate, 0, Parity.None, StopBits.One, preXmt, postXmt, squelch, 0, idle1, idle2);
        }

        /// <summary>
        /// Opens a TLS client connection. An empty client certificate name defaults to the current
        /// user's directory full name, or else to the account name. If no user certificate matches,
        /// ArgumentException is thrown before any port is created or listed.
        /// </summary>
        public bool ConnectSslStream(
            string clientCertificateName,
            string serverCertificateName,
            string name,
            int port,
            bool ipV6,
            bool deferred)
        {
            System.Collections.Generic.List<IClientPort> iClientPort;

            if (string.IsNullOrEmpty(clientCertificateName))
            {
                string userName = WindowsIdentity.GetCurrent().Name;
                string[] domainNamePair = userName.Split('\\');
                // A user outside a Windows domain (Mono on Linux) is named by the login name alone.
                clientCertificateName = userName;
                if (domainNamePair.Length == 2)
                {
                    DirectoryEntry directoryEntry = new DirectoryEntry("WinNT://" + domainNamePair[0] + "/" + domainNamePair[1]);
                    try
                    {
                        // A missing FullName property or a failed directory lookup is rethrown as
                        // ArgumentException that carries only the original message.
                        clientCertificateName = directoryEntry.Properties["FullName"].Value.ToString();
                    }
                    catch (Exception e)
                    {
                        throw new ArgumentException(e.Message);
                    }
                }
            }
            if (null == TcpIPSecureServerAsynch.GetUserCertificate(clientCertificateName, true))
            {
                throw new ArgumentException(string.Format("No valid user certificate for {0} found.", clientCertificateName));
            }

            TcpIPSecureClientAsynch tcpIPClientAsynch = new TcpIPSecureClientAsynch();
            lock ((iClientPort = ClientPorts))
            {
                ClientPorts.Add(tcpIPClientAsynch);
                // Handlers are attached before Connect so that connection, error or close events
                // raised during Connect are already routed to this class.
                tcpIPClientAsynch.ConnectionHandler += new System.EventHandler<EventArgs>(this.portAsynch_ConnectionHandler);
                tcpIPClientAsynch.ReceiveCompleteHandler += new System.EventHandler<CommunicationEventArgs>(this.portAsynch_ReceiveCompleteHandler);
                tcpIPClientAsynch.SendCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_SendCompleteHandler);
                tcpIPClientAsynch.CloseHandler += new System.EventHandler<EventArgs>(this.portAsynch_CloseHandler);
                tcpIPClientAsynch.ErrorHandler += new System.EventHandler<ErrorEventArgs>(this.portAsynch_ErrorHandler);
                // ClientPort is set before Connect because portAsynch_ConnectionHandler starts its
                // first read on ClientPort, not on the sender.
                this.ClientPort = tcpIPClientAsynch;
                if (!tcpIPClientAsynch.Connect(clientCertificateName, serverCertificateName, name, port, ipV6, deferred))
                {
                    // On failure the port is removed and ClientPort is cleared. A failed connect
                    // therefore leaves no current port, even if another port was current before
                    // the call.
                    ClientPorts.Remove(tcpIPClientAsynch);
                    this.ClientPort = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Connects a UDP client bound to localPort, with the same add, subscribe, set-current,
        /// connect and roll-back order as the stream clients.
        /// </summary>
        public bool ConnectDatagram(
            string name,
            int port,
            int localPort,
            bool ipV6)
        {
            System.Collections.Generic.List<IClientPort> iClientPort;
            UdpClientAsynch udpClientAsynch = new UdpClientAsynch(localPort);
            lock ((iClientPort = ClientPorts))
            {
                ClientPorts.Add(udpClientAsynch);
                udpClientAsynch.ConnectionHandler += new System.EventHandler<EventArgs>(this.portAsynch_ConnectionHandler);
                udpClientAsynch.ReceiveCompleteHandler += new System.EventHandler<CommunicationEventArgs>(this.portAsynch_ReceiveCompleteHandler);
                udpClientAsynch.SendCompleteHandler += new System.EventHandler<CommunicationEventArgs>(this.portAsynch_SendCompleteHandler);
                udpClientAsynch.CloseHandler += new System.EventHandler<EventArgs>(this.portAsynch_CloseHandler);
                this.ClientPort = udpClientAsynch;
                if (!udpClientAsynch.Connect(name, port, ipV6, false))
                {
                    ClientPorts.Remove(udpClientAsynch);
                    this.ClientPort = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens a capture port on the named adaptor with the given buffer size and count and the
        /// address filters. Any exception from the constructor, the subscriptions or Connect is
        /// swallowed and reported as false.
        /// </summary>
        public bool ConnectNetworkMonitor(string adaptorName, int bufferSize, int numberofBuffers, ProtocolFilter protocolFilter, 
            System.Net.IPAddress[] masterFilter, System.Net.IPAddress[] slaveFilter, bool bpfEnabled)
        {
            System.Collections.Generic.List<IClientPort> iClientPort;
            NetworkMonitorAsynch networkMonitorAsync;

            try
            {
                networkMonitorAsync = new NetworkMonitorAsynch(bufferSize, numberofBuffers, bpfEnabled);
                lock ((iClientPort = ClientPorts))
                {
                    ClientPorts.Add(networkMonitorAsync);
                    networkMonitorAsync.ConnectionHandler += new System.EventHandler<EventArgs>(this.portAsynch_ConnectionHandler);
                    networkMonitorAsync.ReceiveCompleteHandler += new System.EventHandler<CommunicationEventArgs>(this.portAsynch_ReceiveCompleteHandler);
                    networkMonitorAsync.SendCompleteHandler += new System.EventHandler<CommunicationEventArgs>(this.portAsynch_SendCompleteHandler);
                    networkMonitorAsync.CloseHandler += new System.EventHandler<EventArgs>(this.portAsynch_CloseHandler);
                    this.ClientPort = networkMonitorAsync;
                    if (!networkMonitorAsync.Connect(adaptorName, protocolFilter, masterFilter, slaveFilter))
                    {
                        ClientPorts.Remove(networkMonitorAsync);
                        this.ClientPort = null;
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Plain TCP client with the same order and roll-back as ConnectSslStream. The first read
        /// and ConnectionCompleteHandler come later, when the port raises ConnectionHandler, not in
        /// this method.
        /// </summary>
        public bool ConnectStream(
            string name,
            int port,
            bool ipV6,
            bool deferred)
        {
            System.Collections.Generic.List<IClientPort> iClientPort;
            TcpIPClientAsynch tcpIPClientAsynch = new TcpIPClientAsynch();
            lock ((iClientPort = ClientPorts))
            {
                ClientPorts.Add(tcpIPClientAsynch);
                tcpIPClientAsynch.ConnectionHandler += new System.EventHandler<EventArgs>(this.portAsynch_ConnectionHandler);
                tcpIPClientAsynch.ReceiveCompleteHandler += new System.EventHandler<CommunicationEventArgs>(this.portAsynch_ReceiveCompleteHandler);
                tcpIPClientAsynch.SendCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_SendCompleteHandler);
                tcpIPClientAsynch.CloseHandler += new System.EventHandler<EventArgs>(this.portAsynch_CloseHandler);
                tcpIPClientAsynch.ErrorHandler += new System.EventHandler<ErrorEventArgs>(this.portAsynch_ErrorHandler);
                this.ClientPort = tcpIPClientAsynch;
                if (!tcpIPClientAsynch.Connect(name, port, ipV6, deferred))
                {
                    ClientPorts.Remove(tcpIPClientAsynch);
                    this.ClientPort = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks every listed client port. Serial ports are not reconnected; each instead causes an
        /// immediate ConnectionCompleteHandler raise. Other ports call ReConnect. Handlers run
        /// while the list lock is held. The result is always true, so a failed ReConnect shows only
        /// through that port's own events.
        /// </summary>
        public bool ReConnectStream()
        {
            TcpIPClientAsynch tcpIPClientAsynch = new TcpIPClientAsynch();
            System.Collections.Generic.List<IClientPort> iClientPort;
            lock ((iClientPort = ClientPorts))
            {
                foreach (IClientPort clientPort in ClientPorts)
                {
                    if (clientPort is Communication.SerialPortAsynch)
                    {
                        RaiseConnectionComplete(this, new System.EventArgs());
                    }
                    else
                    {
                        clientPort.ReConnect();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// With close false, only non-serial ports are disconnected. All ports stay listed, so
        /// ReConnectStream can reach them, and ClientPort is left as it is. With close true, every
        /// port is disconnected, ClientPort is cleared, every listener stops and both lists are
        /// emptied.
        /// </summary>
        public void Disconnect(bool close)
        {
            System.Collections.Generic.List<IClientPort> iClientPort;
            lock ((iClientPort = ClientPorts))
            {
                foreach (IClientPort clientPort in ClientPorts)
                {
                    if ((close) || (!(clientPort is Communication.SerialPortAsynch)))
                    {
                        clientPort.Disconnect();
                    }
                }
                if (close)
                {
                    ClientPorts.Clear();
                    this.ClientPort = null;
                    foreach (IServerPort serverPort in ServerPorts)
                    {
                        serverPort.StopListen();
                    }
                    ServerPorts.Clear();
                }
            }
        }

        /// <summary>
        /// Starts a UDP listener whose incoming datagrams arrive through
        /// ServerPortUdp_AcceptHandler. The handler is attached before StartListen so that
        /// datagrams arriving as soon as listening starts are handled. If StartListen fails, the
        /// listener is dropped from ServerPorts.
        /// </summary>
        public bool ListenDatagram(
            int port,
            int localPort,
            bool ipV6)
        {
            UdpServerAsynch udpServerAsynch = new UdpServerAsynch(localPort);
            ServerPorts.Add(udpServerAsynch);
            udpServerAsynch.AcceptHandler += new EventHandler<AcceptEventArgs>(this.ServerPortUdp_AcceptHandler);
            if (!udpServerAsynch.StartListen(port, ipV6))
            {
                ServerPorts.Remove(udpServerAsynch);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a plain TCP listener; each accepted connection replaces the current ClientPort in
        /// ServerPort_AcceptHandler.
        /// </summary>
        public bool ListenStream(int port, bool ipV6)
        {
            TcpIPServerAsynch tcpIPListenAsynch = new TcpIPServerAsynch(1);
            ServerPorts.Add(tcpIPListenAsynch);
            tcpIPListenAsynch.AcceptHandler += new EventHandler<AcceptEventArgs>(this.ServerPort_AcceptHandler);
            tcpIPListenAsynch.ErrorHandler += new EventHandler<ErrorEventArgs>(this.ServerPort_ErrorHandler);
            if (!tcpIPListenAsynch.StartListen(port, ipV6))
            {
                ServerPorts.Remove(tcpIPListenAsynch);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a TLS listener whose certificate name defaults to the machine name when empty.
        /// </summary>
        public bool ListenSslStream(
            string certificateName,
            int port,
            bool ipV6)
        {
            if (string.IsNullOrEmpty(certificateName))
            {
                certificateName = System.Environment.MachineName;
            }
            X509Certificate certificate = TcpIPSecureServerAsynch.GetServerCertificate(certificateName);
            if (certificate == null)
            {
                // A missing certificate first closes every existing port and listener through
                // Disconnect(true), then throws.
                this.Disconnect(true);
                throw new ArgumentException(string.Format("No valid server certificate for {0} found.", certificateName));
            }
            TcpIPServerAsynch tcpIPListenAsynch = new TcpIPSecureServerAsynch(certificate, 1);
            ServerPorts.Add(tcpIPListenAsynch);
            tcpIPListenAsynch.AcceptHandler += new EventHandler<AcceptEventArgs>(this.ServerPort_AcceptHandler);
            tcpIPListenAsynch.ErrorHandler += new EventHandler<ErrorEventArgs>(this.ServerPort_ErrorHandler);
            if (!tcpIPListenAsynch.StartListen(port, ipV6))
            {
                ServerPorts.Remove(tcpIPListenAsynch);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the first length items as one byte each, casting each item's RawData to byte; a
        /// length of 0 sends an empty buffer. Returns false without sending when no port is
        /// current. The AsynchState carries the collection and the caller's context to
        /// OnSendComplete, which reports them in SendCompleteHandler.
        /// </summary>
        public virtual bool Send(
            ProtocolDataCollection dataCollection,
            int length,
            object context)
        {
            if (dataCollection == null)
            {
                throw new ArgumentNullException("dataCollection");
            }
            if ((length < 0) || (length > dataCollection.Count))
            {
                throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that dataCollection length");
            }
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                data[i] = (byte)dataCollection[i].RawData;
            }
            return ((ClientPort != null) && ClientPort.Send(data, length, new AsynchState(dataCollection, length, context)));
        }

        /// <summary>
        /// Starts a read of length bytes with InfiniteTimeout. Callers pass as context an inner
        /// AsynchState whose Data is a PortMonitorContext, which OnReceiveComplete unwraps from the
        /// outer state's Context.
        /// </summary>
        protected virtual void Receive(
            IClientPort clientPort,
            ProtocolDataCollection dataCollection,
            int length,
            object context)
        {
            if (dataCollection == null)
            {
                throw new ArgumentNullException("dataCollection");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter length must be positive");
            }
            byte[] data = new byte[length];
            clientPort.Receive(data, length, InfiniteTimeout, new AsynchState(dataCollection, length, context));
        }

        protected virtual void Purge(IClientPort clientPort)
        {
            clientPort.Purge();
        }

        /// <summary>
        /// True whenever ClientPort is set, which with AllowReconnect includes a port that has
        /// already closed.
        /// </summary>
        public bool IsConnectionAvailable()
        {
            return !(this.ClientPort == null);
        }

        /// <summary>
        /// Linking a protocol is accepted without doing anything; DisconnectProtocol and Init are
        /// likewise empty.
        /// </summary>
        public bool ConnectProtocol(
            IProtocolInterface protocol)
        {
            return true;
        }

        public void DisconnectProtocol(
            IProtocolInterface protocol)
        {
        }

        public void Init(
            bool closed)
        {
        }

        /// <summary>
        /// ReceiveCompleteHandler, SendCompleteHandler and StatisticsAdjust are raised only through
        /// the internal Raise methods below. NotificationHandler and ClosedHandler are also invoked
        /// directly.
        /// </summary>
        public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;

        public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;

        public event EventHandler<NotifyEventArgs> NotificationHandler;

        public event EventHandler<EventArgs> ClosedHandler;

        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;

        /// <summary>
        /// A new TCP or TLS connection replaces the current client. The accepted socket is then
        /// listed, subscribed, announced by address through NotificationHandler and
        /// ConnectionAcceptedHandler, and given its first one-byte read.
        /// </summary>
        private void ServerPort_AcceptHandler(
            object sender,
            AcceptEventArgs e)
        {
            if (this.ClientPort != null)
            {
                // DisconnectClientPort(false) disconnects the old client regardless of
                // AllowReconnect and raises both closed events, so only one accepted connection is
                // served at a time.
                this.DisconnectClientPort(false);
            }
            this.ClientPort = e.Socket;
            this.ClientPorts.Add(this.ClientPort);
            this.ClientPort.ConnectionHandler += new EventHandler<EventArgs>(this.portAsynch_ConnectionHandler);
            this.ClientPort.ReceiveCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_ReceiveCompleteHandler);
            this.ClientPort.SendCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_SendCompleteHandler);
            this.ClientPort.CloseHandler += new EventHandler<EventArgs>(this.portAsynch_CloseHandler);
            if (this.NotificationHandler != null)
            {
                string hostname = this.ClientPort.ConnectionAddress;
                this.NotificationHandler(this, new NotifyEventArgs(NotificationType.Connect, string.Format(ProtocolStrings.ConnectNotification, hostname)));
            }
            this.RaiseAcceptComplete(this, new System.EventArgs());
            this.Receive(this.ClientPort, new ProtocolDataCollection(), 1, new AsynchState(this.AllocateContext(), 0, new AsynchState()));
        }

        /// <summary>
        /// Each datagram arrives as an accept. A datagram on a different UdpClientAsynch ends the
        /// current one and raises only ConnectionClosedHandler; a current port of another type is
        /// kept. With no current port, the datagram's socket becomes ClientPort and starts reading.
        /// </summary>
        private void ServerPortUdp_AcceptHandler(
            object sender,
            AcceptEventArgs e)
        {
            if (this.ClientPort != null)
            {
                UdpClientAsynch clientPort = this.ClientPort as UdpClientAsynch;
                // A datagram whose socket Equals the current one keeps the session and goes
                // straight to processing.
                if (clientPort != null && !clientPort.Equals((UdpClientAsynch)e.Socket))
                {
                    this.ClientPort.Disconnect();
                    this.ClientPort = null;
                    if (this.ConnectionClosedHandler != null)
                    {
                        this.ConnectionClosedHandler(this, new System.EventArgs());
                    }
                }
            }
            if (this.ClientPort == null)
            {
                this.ClientPort = e.Socket;
                this.ClientPort.ReceiveCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_ReceiveCompleteHandler);
                this.ClientPort.SendCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_SendCompleteHandler);
                this.ClientPort.CloseHandler += new EventHandler<EventArgs>(this.portAsynch_CloseHandler);
                this.Receive(this.ClientPort, new ProtocolDataCollection(), 1, new AsynchState(this.AllocateContext(), 0, new AsynchState()));
                this.RaiseAcceptComplete(this, new System.EventArgs());
            }
            // In every case the accept arguments are processed as received data for ClientPort, so
            // the datagram's bytes, error and context are read from them as for any receive.
            this.OnReceiveComplete(this.ClientPort, e);
        }

        /// <summary>
        /// Listener errors and client errors both reach ConnectionErrorHandler as Error
        /// notifications that carry only the exception message.
        /// </summary>
        private void ServerPort_ErrorHandler(
            object sender,
            ErrorEventArgs e)
        {
            if (this.ConnectionErrorHandler != null)
            {
                this.ConnectionErrorHandler(this, new NotifyEventArgs(NotificationType.Error, e.Exception.Message));
            }
        }

        /// <summary>
        /// Raised when a port finishes connecting. It starts the first one-byte read on ClientPort,
        /// the most recently connected port, and then raises ConnectionCompleteHandler.
        /// </summary>
        private void portAsynch_ConnectionHandler(
            object sender,
            EventArgs e)
        {
            this.Receive(this.ClientPort, new ProtocolDataCollection(), 1, new AsynchState(this.AllocateContext(), 0, new AsynchState()));
            this.RaiseConnectionComplete(this, new System.EventArgs());
        }

        /// <summary>
        /// Routing by sender lets every listed port, not only ClientPort, have its data processed;
        /// a sender that is not an IClientPort is ignored.
        /// </summary>
        private void portAsynch_ReceiveCompleteHandler(
            object sender,
            CommunicationEventArgs e)
        {
            IClientPort clientPort = sender as IClientPort;
            if (clientPort != null)
            {
                this.OnReceiveComplete(clientPort, e);
            }
        }

        private void portAsynch_SendCompleteHandler(
            object sender,
            CommunicationEventArgs e)
        {
            this.OnSendComplete(e);
        }

        private void portAsynch_CloseHandler(
            object sender,
            EventArgs e)
        {
            if (NotificationHandler != null)
            {
                try
                {                    
                    // The host name is resolved for the disconnect notice. A DNS failure falls
                    // back to the raw address, and any other error only skips the notice, so the
                    // port is still closed below.
                    // The closed port is the sender: ClientPort may already be cleared by a
                    // Disconnect on another thread.
                    string hostname = ((IClientPort)sender).ConnectionAddress;
                    try
                    {
                        hostname = System.Net.Dns.GetHostEntry(hostname).HostName;
                    }
                    catch (System.Net.Sockets.SocketException ex)
                    {
                        System.Console.WriteLine(ex.Message);
                    }
                    NotificationHandler(this, new NotifyEventArgs(NotificationType.Disconnect, string.Format(ProtocolStrings.DisconnectNotification, hostname)));
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            // With AllowReconnect the closed port stays current and is not disconnected, ready for
            // ReConnectStream; otherwise it is disconnected and cleared. Both closed events are
            // raised either way.
            this.DisconnectClientPort(AllowReconnect);
        }

        private void portAsynch_ErrorHandler(
            object sender,
            ErrorEventArgs e)
        {
            if (this.ConnectionErrorHandler != null)
            {
                this.ConnectionErrorHandler(this, new NotifyEventArgs(NotificationType.Error, e.Exception.Message));
            }
        }

        /// <summary>
        /// Serial line-state changes are forwarded as PinChanged notifications that carry the
        /// direction and the original arguments.
        /// </summary>
        private void portAsynch_PinChangedHandler(object sender, Communication.PinChangedEventArgs e)
        {
            if (NotificationHandler != null)
            {
                NotificationHandler(this, new NotifyEventArgs(NotificationType.PinChanged, e.Direction, e));
            }
        }

        /// <summary>
        /// Builds messages from a chain of reads. The outer AsynchState holds the collection being
        /// filled. Its Context is an inner AsynchState whose Data is the PortMonitorContext and
        /// whose own Context is passed on to the events. If any of these has the wrong type, the
        /// chunk is dropped and no further read is started on that port.
        /// </summary>
        protected virtual void OnReceiveComplete(
            IClientPort clientPort,
            CommunicationEventArgs e)
        {
            AsynchState asynchState = e.Context as AsynchState;
            if (asynchState != null)
            {
                ProtocolDataCollection dataCollection = asynchState.Data as ProtocolDataCollection;
                if (dataCollection != null)
                {
                    // An outer state with no inner context gets a fresh one here, with a new
                    // PortMonitorContext.
                    if (asynchState.Context == null)
                    {
                        asynchState.Context = new AsynchState(this.AllocateContext(), 0, new AsynchState());
                    }
                    AsynchState asyncContext = asynchState.Context as AsynchState;
                    if (asyncContext != null)
                    {
                        bool asyncMessageEnd = e.NumberOfBytes == 0;
                        bool rcvErrors = false;
                        PortMonitorContext context = asyncContext.Data as PortMonitorContext;
                        if (context != null)
                        {
                            // The start time comes only from the first chunk of a message, while
                            // the collection is still empty; continuation chunks keep it.
                            if (dataCollection.Count == 0)
                            {
                                context.RcvStartTime = e.StartTime;
                            }
                            int index;
                            for (index = 0; index < e.NumberOfBytes; index++)
                            {
                                dataCollection.Add(new ProtocolData(e.GetRcvBuffer()[index]));
                            }
                            // Only the last byte is flagged. A clone gets the converted WordStatus
                            // and takes its place, leaving the previous ProtocolData instance
                            // unchanged. An error on a completion that leaves the collection empty
                            // is not recorded.
                            if ((e.Error != 0) && (dataCollection.Count > 0))
                            {
                                ProtocolData data = (ProtocolData)dataCollection[dataCollection.Count - 1].Clone();
                                data.WordStatus = ConvertWordStatus((SerialError)e.Error);
                                dataCollection[dataCollection.Count - 1] = data;
                                rcvErrors = true;
                            }
                            // The last argument is true on a zero-byte completion or any receive
                            // error; for example 3 bytes with Error 0 give false.
                            ProtocolDataEventArgs eventArgs = new ProtocolDataEventArgs(dataCollection, e.Direction, context.RcvStartTime, e.EndTime, null, asyncContext.Context, false, asyncMessageEnd || rcvErrors);
                            // asyncMessageEnd tells us that the reception is complete. Each bit in Error indicates a particular error. 
                            // If it is zero there are no errors, eg. the received complete correctly
                            this.RaiseReceiveComplete(this, eventArgs);
                            // When no ReceiveCompleteHandler sets Handled, the collection is
                            // published as a Message notification instead.
                            if (!eventArgs.Handled)
                            {
                                this.RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dataCollection, e.StartTime, e.EndTime, e.Direction, null, asyncContext.Context));
                            }
                            // MoreData 0 starts a new message with a fresh collection and context
                            // and the unlimited first-byte wait. Otherwise the same asynchState is
                            // reused, so the next MoreData bytes are appended to this collection
                            // under a CalulateTimeout limit. For example, MoreData 10 at 9600 baud
                            // with the default gap gives 83 + 100 = 183.
                            if (eventArgs.MoreData == 0)
                            {
                                this.Receive(clientPort, new ProtocolDataCollection(), 1, new AsynchState(this.AllocateContext(), 0, new AsynchState()));
                            }
                            else
                            {
                                clientPort.Receive(new byte[eventArgs.MoreData], eventArgs.MoreData, this.CalulateTimeout(eventArgs.MoreData), asynchState);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A zero-byte completion raises SendCompleteHandler with no data and the constructor's
        /// extra flag set to true. Otherwise the collection given to Send is reported with the
        /// caller's context. A state whose Data is not a collection raises nothing.
        /// </summary>
        protected virtual void OnSendComplete(
            CommunicationEventArgs e)
        {
            AsynchState asynchState = e.Context as AsynchState;
            if (asynchState != null)
            {
                if (e.NumberOfBytes == 0)
                {
                    this.RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.Direction, e.StartTime, e.EndTime, asynchState.Context, true));
                    return;
                }
                ProtocolDataCollection data = asynchState.Data as ProtocolDataCollection;
                if (data != null)
                {
                    this.RaiseSendComplete(this, new ProtocolDataEventArgs(data, e.Direction, e.StartTime, e.EndTime, asynchState.Context));
                }
            }
        }

        /// <summary>
        /// Called once for every new message; an override may return a derived context, which
        /// OnReceiveComplete still reads as a PortMonitorContext.
        /// </summary>
        protected virtual PortMonitorContext AllocateContext()
        {
            return new PortMonitorContext();
        }

        /// <summary>
        /// Each Raise method invokes its event only when it has subscribers, on the calling thread.
        /// </summary>
        internal void RaiseReceiveComplete(object sender, ProtocolDataEventArgs e)
        {
            if (this.ReceiveCompleteHandler != null)
            {
                this.ReceiveCompleteHandler(sender, e);
            }
        }

        internal void RaiseSendComplete(object sender, ProtocolDataEventArgs e)
        {
            if (this.SendCompleteHandler != null)
            {
                this.SendCompleteHandler(sender, e);
            }
        }

        internal void RaiseNotification(object sender, NotifyEventArgs e)
        {
            if (this.NotificationHandler != null)
            {
                this.NotificationHandler(sender, e);
            }
        }

        internal void RaiseConnectionComplete(object sender, System.EventArgs e)
        {
            if (this.ConnectionCompleteHandler != null)
            {
                this.ConnectionCompleteHandler(sender, e);
            }
        }

        internal void RaiseAcceptComplete(object sender, System.EventArgs e)
        {
            if (this.ConnectionAcceptedHandler != null)
            {
                this.ConnectionAcceptedHandler(sender, e);
            }
        }

        internal void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        {
            if (this.StatisticsAdjust != null)
            {
                this.StatisticsAdjust(sender, e);
            }
        }

        /// <summary>
        /// BitTime times bits, rounded to the nearest thousandth: with BitTime 104 and 80 bits,
        /// (8320 + 500) / 1000 = 8.
        /// </summary>
        protected long CalculateMsBitTime(int bits)
        {
            return ((this.BitTime * (long)bits) + 500L) / ((long)1000);
        }

        /// <summary>
        /// BitTime times bits, rounded to the nearest hundredth: with BitTime 104 and 80 bits,
        /// (8320 + 50) / 100 = 83.
        /// </summary>
        protected long CalculateBitTime(int bits)
        {
            return ((this.BitTime * (long)bits) + 50L) / ((long)100);
        }

        /// <summary>
        /// Adds CalculateBitTime(bitAdjust) to time and casts the sum back to ushort.
        /// </summary>
        protected ushort TotalMilliseconds(ushort time, int bitAdjust)
        {
            return (ushort)(time + this.CalculateBitTime(bitAdjust));
        }

        /// <summary>
        /// Timeout for reading count more bytes: count times 8 bits through CalculateBitTime, plus
        /// CharGap. While no serial connection has set BitTime, the result is CharGap times 10,
        /// which is 1000 with the default gap.
        /// </summary>
        protected int CalulateTimeout(int count)
        {
            if (this.BitTime == 0)
            {
                return (int)(this.CharGap * 10);
            }
            return ((int)(this.CalculateBitTime((int)((count * 8)))) + (int)(this.CharGap));
        }

        /// <summary>
        /// Returns rcvDirection unchanged on the receive side or when it is None. On the send side
        /// MasterSlave becomes SlaveMaster, and any other value becomes MasterSlave.
        /// </summary>
        protected BaseData.Messages.MessageDirection Direction(BaseData.Messages.MessageDirection rcvDirection, bool rcv)
        {
            if ((rcv) || (rcvDirection == BaseData.Messages.MessageDirection.None))
            {
                return rcvDirection;
            }
            if (rcvDirection == BaseData.Messages.MessageDirection.MasterSlave)
            {
                return BaseData.Messages.MessageDirection.SlaveMaster;
            }
            return BaseData.Messages.MessageDirection.MasterSlave;
        }

        /// <summary>
        /// Shared by every public serial method. BitTime and CharGap are set first, so they change
        /// even if opening fails. A baudRate of 0 throws DivideByZeroException here, before any
        /// port exists.
        /// </summary>
        bool ConnectSerial(
            string name,
            bool testSetMode,
            bool sdlcMode,
            bool nrzi,
            MessageDirection rcvDirection,
            CarrierOption carrier,
            int baudRate,
            int dataBits,
            Parity parity,
            StopBits stopBits,
            uint preXmt,
            uint postXmt,
            uint squelch,
            uint charGap,
            byte idle1,
            byte idle2)
        {
            this.BitTime = (ushort)(1000000 / baudRate);
            this.CharGap = charGap;
            if (this.CharGap == 0)
            {
                this.CharGap = TIMEOUT_DEFAULT;
            }
            Communication.SerialPortAsynch serialPortAsynch = new Communication.SerialPortAsynch();
            System.Collections.Generic.List<IClientPort> iClientPort;
            // The port is listed and made current under the lock before Connect, and both steps
            // are undone if opening fails.
            lock ((iClientPort = ClientPorts))
            {
                ClientPorts.Add(serialPortAsynch);
                this.ClientPort = serialPortAsynch;
                if (!serialPortAsynch.Connect(name, baudRate, dataBits, parity, stopBits))
                {
                    ClientPorts.Remove(serialPortAsynch);
                    this.ClientPort = null;
                    return false;
                }
            }
            try
            {
                serialPortAsynch.CarrierMode = carrier;
                serialPortAsynch.RcvDirection = rcvDirection;
                // The event mask is applied only after the port has opened. If the mask or any
                // setting below fails, the port is removed and ClientPort is cleared. The device
                // is closed on that path.
                serialPortAsynch.CommMask = 0x178;
                // These settings reach only ASE devices, and testSetMode matters only through
                // SetTimestampMode. The buffers are purged after configuration.
                if (serialPortAsynch.IsAseDevice)
                {
                    serialPortAsynch.SetIdleChar(idle1, idle2);
                    serialPortAsynch.SetIdleTime(preXmt, postXmt);
                    serialPortAsynch.SetSquelchTimer(squelch);
                    serialPortAsynch.SetErrorLed(false);
                    serialPortAsynch.SetTimestampMode(testSetMode, 10000);
                    if (serialPortAsynch.IsAseUsbDevice)
                    {
                        serialPortAsynch.UsbActivateConfiguration();
                    }
                    Purge(serialPortAsynch);
                }
            }
            catch (Exception)
            {
                serialPortAsynch.Disconnect();
                ClientPorts.Remove(serialPortAsynch);
                this.ClientPort = null;
                return false;
            }
            // Handlers are attached only after setup succeeds, so the Disconnect on the failure
            // path reaches none of this class's handlers.
            serialPortAsynch.ConnectionHandler += new EventHandler<EventArgs>(this.portAsynch_ConnectionHandler);
            serialPortAsynch.ReceiveCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_ReceiveCompleteHandler);
            serialPortAsynch.SendCompleteHandler += new EventHandler<CommunicationEventArgs>(this.portAsynch_SendCompleteHandler);
            serialPortAsynch.CloseHandler += new EventHandler<EventArgs>(this.portAsynch_CloseHandler);
            serialPortAsynch.PinChangedHandler += new EventHandler<Communication.PinChangedEventArgs>(this.portAsynch_PinChangedHandler);
            ProtocolDataCollection dataCollection = new ProtocolDataCollection();
            // Unlike the network ports, a serial port starts reading and raises
            // ConnectionCompleteHandler at once, without waiting for ConnectionHandler.
            this.Receive(this.ClientPort, dataCollection, 1, new AsynchState(this.AllocateContext(), 0, new AsynchState()));
            this.RaiseConnectionComplete(this, new System.EventArgs());
            return true;
        }

        /// <summary>
        /// allowReconnect true keeps ClientPort connected and set, while false disconnects and
        /// clears it. ConnectionClosedHandler and then ClosedHandler are raised in both cases, even
        /// when no port was current.
        /// </summary>
        void DisconnectClientPort(bool allowReconnect)
        {
            if (!allowReconnect)
            {
                if (this.ClientPort != null)
                {
                    this.ClientPort.Disconnect();
                    this.ClientPort = null;
                }
            }
            if (this.ConnectionClosedHandler != null)
            {
                this.ConnectionClosedHandler(this, new System.EventArgs());
            }
            if (this.ClosedHandler != null)
            {
                this.ClosedHandler(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Maps only the Frame and RXParity bits, so other SerialError bits such as Overrun give
        /// WordStatus.None; Frame | RXParity gives Frame | Parity.
        /// </summary>
        protected static WordStatus ConvertWordStatus(SerialError error)
        {
            WordStatus wordStatus = WordStatus.None;
            if ((error & SerialError.Frame) != 0)
            {
                wordStatus |= WordStatus.Frame;
            }
            if ((error & SerialError.RXParity) != 0)
            {
                wordStatus |= WordStatus.Parity;
            }
            return wordStatus;
        }

        /// <summary>
        /// Per-message state kept across continuation reads. It holds the first chunk's start time,
        /// so the receive event spans the whole message.
        /// </summary>
        protected class PortMonitorContext
        {
            BaseData.VelroNex rcvStartTime;

            public BaseData.VelroNex RcvStartTime
            {
                get
                {
                    return this.rcvStartTime;
                }
                set
                {
                    this.rcvStartTime = value;
                }
            }
        }
    }
}
