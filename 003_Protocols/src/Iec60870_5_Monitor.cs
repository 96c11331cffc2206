using System;
using System.Linq;

namespace Protocols
{
    /// <summary>
    /// Wraps an IEC 60870-5-101 or -104 protocol in a TaskMonitor and holds the application-layer
    /// sizes and timing used when that protocol is built. The static Create methods pick the port
    /// monitor and the protocol variant, and they return null when any connect step fails.
    /// </summary>
    public class Iec60870_5_Monitor : TaskMonitor
    {
        #region Private Fields

        /// <summary>
        /// Holds either a 101 or a 104 options object. CreateProtocol casts it to the type that
        /// matches the serial flag, so the kind of options passed in must agree with the transport
        /// chosen.
        /// </summary>
        private Iec.IecDataLinkOptions dlOptions;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the data link options.
        /// </summary>
        /// <value>The data link options.</value>
        public Iec.IecDataLinkOptions DLOptions
        {
            get { return this.dlOptions; }
            set
            {
                // The field is stored before the protocol is updated because the getter is what
                // gets pushed down below. When no protocol exists yet, only the field changes, and
                // CreateProtocol picks it up later.
                this.dlOptions = value;
                Iec.Iec60870_5_104 iec104 = this.Protocol as Iec.Iec60870_5_104;
                if (iec104 != null)
                {
                    // The "as" cast gives null if options of the other variant were assigned, and
                    // that null is passed straight on to the protocol.
                    iec104.DLIec104Options = DLOptions as Iec.Iec104DataLinkOptions;
                }
                else
                {
                    // Iec60870_5_104 is tested first because it can be stored in an Iec60870_5_101
                    // variable (see CreateProtocol). Checking 101 first would also match 104
                    // protocols and set the wrong options property.
                    Iec.Iec60870_5_101 iec101 = this.Protocol as Iec.Iec60870_5_101;
                    if (iec101 != null)
                    {
                        iec101.DLIec101Options = DLOptions as Iec.Iec101DataLinkOptions;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the aCSDU common address.
        /// </summary>
        /// <value>The size of the aCSDU common address.</value>
        public int CommonAddressSize { get; set; }

        /// <summary>
        /// Gets or sets the size of the aCSDU object address.
        /// </summary>
        /// <value>The size of the aCSDU object address.</value>
        public int ObjectAddressSize { get; set; }

        /// <summary>
        /// Gets or sets the size of the cause of transmission.
        /// </summary>
        /// <value>The size of the cause of transmission.</value>
        public int CauseOfTransmissionSize { get; set; }

        /// <summary>
        /// Gets or sets the application timeout.
        /// </summary>
        /// <value>The application timeout.</value>
        public int ApplicationTimeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use UTC date/time.
        /// </summary>
        /// <value><c>true</c> if build UTC date time; otherwise, <c>false</c>.</value>
        public bool BuildUtcDateTime { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="Iec60870_5_Monitor"/> class.
        /// </summary>
        public Iec60870_5_Monitor() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iec60870_5_Monitor"/> class.
        /// </summary>
        /// <param name="dlOptions">The DL options.</param>
        /// <param name="buildUtcDateTime">if set to <c>true</c> [build UTC date time].</param>
        /// <param name="applicationTimeout">The application timeout.</param>
        /// <param name="causeOfTransmissionSize">Size of the cause of transmission.</param>
        /// <param name="commonAddressSize">Size of the common address.</param>
        /// <param name="objectAddressSize">Size of the object address.</param>
        public Iec60870_5_Monitor(Iec.IecDataLinkOptions dlOptions,
            bool buildUtcDateTime, int applicationTimeout,
            int causeOfTransmissionSize, int commonAddressSize,
            int objectAddressSize)
            : this()
        {
            // DLOptions must be set first, because the next lines read StationType and Monitor
            // from it. A null dlOptions throws here.
            this.DLOptions = dlOptions;
            this.BuildUtcDateTime = buildUtcDateTime;
            this.StationType = this.DLOptions.StationType;
            this.Monitor = this.DLOptions.Monitor;
            // Reconnect after a forced disconnect is enabled only for a primary station. The same
            // flag is later given to every new PortMonitor.
            this.AllowReconnect = (dlOptions.StationType == Iec.StationType.Primary);
            this.ApplicationTimeout = applicationTimeout;
            this.CommonAddressSize = commonAddressSize;
            this.ObjectAddressSize = objectAddressSize;
            this.CauseOfTransmissionSize = causeOfTransmissionSize;
        }

        /// <summary>
        /// Modifies the message.
        /// </summary>
        /// <param name="information">information.</param>
        /// <param name="message">The message.</param>
        public override void ModifyMessage(object information, BaseData.VelroNex startTime, BaseData.VelroNex endTime, BaseData.TSMessage message)
        {
            // Only application-layer results carry per-character timestamps. Any other information
            // leaves the message's response time untouched.
            Iec.ApplicationIec applicationIec = information as Iec.ApplicationIec;
            if (applicationIec != null)
            {
                // The first and last characters of the frame bound the frame's timing. An empty
                // FrameData makes First() throw.
                ushort startWp = applicationIec.DataLink.Frame.FrameData.First().Timestamp;
                ushort endWp = applicationIec.DataLink.Frame.FrameData.Last().Timestamp;
                this.SetResponseTime(message, startTime, endTime, startWp, endWp);
            }
        }

        /// <summary>
        /// Raised by the protocol when the link must be dropped. Monitoring is stopped before the
        /// port is disconnected so that no receive work runs on a closing port. It restarts only
        /// for primary stations.
        /// </summary>
        private void protocol_DisconnectNeeded(object sender, EventArgs e)
        {
            this.StopMonitor();
            this.PortMonitor.Disconnect(false);
            if (this.AllowReconnect)
            {
                this.StartMonitor();
            }
        }

        /// <summary>
        /// Listen/connects the stream.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="port">The port.</param>
        /// <param name="ipV6">if set to <c>true</c> [ip V6].</param>
        /// <returns></returns>
        public bool ListenConnectStream(string name, int port, bool ipV6)
        {
            // Listening is opened before connecting on the same port, so the local end is ready
            // when the outgoing connection is made. If listening fails, no connect is tried.
            if (this.ListenStream(port, ipV6))
            {
                if (this.ConnectStream(name, port, ipV6, true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Listens/Connects the SSL stream.
        /// </summary>
        /// <param name="clientCertificateName">Name of the client certificate.</param>
        /// <param name="serverCertificateName">Name of the server certificate.</param>
        /// <param name="name">The name.</param>
        /// <param name="port">The port.</param>
        /// <param name="ipV6">if set to <c>true</c> [ip V6].</param>
        /// <returns></returns>
        public bool ListenConnectSslStream(string clientCertificateName, string serverCertificateName, string name, int port, bool ipV6)
        {
            // This uses the same listen-then-connect order as ListenConnectStream, with the server
            // certificate used for the listening side.
            if (this.ListenSslStream(serverCertificateName, port, ipV6))
            {
                if (this.ConnectSslStream(clientCertificateName, serverCertificateName, name, port, ipV6, true))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the specified data link function.
        /// </summary>
        /// <param name="dlFunction">The data link function.</param>
        /// <param name="typeId">The type id.</param>
        /// <param name="vsq">The VSQ.</param>
        /// <param name="cot">The cot.</param>
        /// <param name="cotOrigin">The cot origin.</param>
        /// <param name="coa">The coa.</param>
        /// <param name="applicationObjects">The application objects.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public bool Send(BaseData.Iec101.DLFunction dlFunction, BaseData.Iec101.TypeIdentification typeId, BaseData.Iec101.Vsq vsq, BaseData.Iec101.Cot cot, byte cotOrigin, uint coa, BaseData.IecAPObjectCollection applicationObjects, object context)
        {
            // The argument is checked before the protocol type, so a null collection throws even
            // when the protocol is 104 and the call would otherwise just return false.
            if (applicationObjects == null)
            {
                throw new ArgumentNullException("applicationObjects");
            }
            // This also matches an Iec60870_5_104 protocol, since that is assignable to
            // Iec60870_5_101. In that case the 101 data-link overload is called on it.
            Iec.Iec60870_5_101 iec101 = this.Protocol as Iec.Iec60870_5_101;
            if (iec101 != null)
            {
                ProtocolDataCollection protocolDataCollection = new ProtocolDataCollection();
                // A fresh empty collection and its count of zero are wrapped with the caller's
                // context so that the completion can be matched to this send.
                return iec101.Send(dlFunction, typeId, vsq, cot, cotOrigin, coa, applicationObjects, new Communication.AsynchState(protocolDataCollection, protocolDataCollection.Count, context));
            }
            return false;
        }

        /// <summary>
        /// Sends the specified U-Format type.
        /// </summary>
        /// <param name="type">The U-Format type.</param>
        /// <param name="typeId">The type id.</param>
        /// <param name="vsq">The VSQ.</param>
        /// <param name="cot">The cot.</param>
        /// <param name="cotOrigin">The cot origin.</param>
        /// <param name="coa">The coa.</param>
        /// <param name="applicationObjects">The application objects.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public bool Send(BaseData.Iec104.UFormatTypes type, BaseData.Iec101.TypeIdentification typeId, BaseData.Iec101.Vsq vsq, BaseData.Iec101.Cot cot, byte cotOrigin, uint coa, BaseData.IecAPObjectCollection applicationObjects, object context)
        {
            // This returns false without sending when the protocol is not 104. Unlike the 101
            // overload, it does not check applicationObjects for null.
            Iec.Iec60870_5_104 iec104 = this.Protocol as Iec.Iec60870_5_104;
            if (iec104 != null)
            {
                ProtocolDataCollection protocolDataCollection = new ProtocolDataCollection();
                return iec104.Send(type, typeId, vsq, cot, cotOrigin, coa, applicationObjects, new Communication.AsynchState(protocolDataCollection, protocolDataCollection.Count, context));
            }
            return false;
        }

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">The value.</param>
        /// <returns>Transaction successful.</returns>
        public bool SetParameter(string parameter, object value)
        {
            // Parameters are passed only to a 101-compatible protocol, which includes 104
            // instances. Otherwise the call reports failure.
            Iec.Iec60870_5_101 iec101 = this.Protocol as Iec.Iec60870_5_101;
            if (iec101 != null)
            {
                return iec101.SetParameter(parameter, value);
            }
            return false;
        }
        #endregion

        #region Monitor Create Methods

        /// <summary>
        /// Creates monitor on serial connection.
        /// </summary>
        /// <param name="portMonitor">The port monitor.</param>
        /// <param name="dlOptions">The data link options.</param>
        /// <param name="timeBase">if set to <c>true</c> [time base].</param>
        /// <param name="applicationTimeout">The application timeout.</param>
        /// <param name="causeOfTransmissionSize">Size of the cause of transmission.</param>
        /// <param name="commonAddressSize">Size of the common address.</param>
        /// <param name="objectAddressSize">Size of the object address.</param>
        /// <param name="primarySerialOptions">The primary serial options.</param>
        /// <param name="secondarySerialOptions">The secondary serial options.</param>
        /// <returns></returns>
        public static Iec60870_5_Monitor CreateConnectSerial(PortMonitor portMonitor,
            Iec.Iec101DataLinkOptions dlOptions, bool timeBase, int applicationTimeout,
            int causeOfTransmissionSize, int commonAddressSize,
            int objectAddressSize, SerialParameters primarySerialOptions,
            SerialParameters secondarySerialOptions)
        {
            // Builds a serial monitor in one of four ways. A supplied portMonitor is reused
            // without connecting. Otherwise the choice is between native asynchronous and raw
            // bit-stream capture, and between the USB test set and an ordinary port.
            Iec60870_5_Monitor monitor = new Iec60870_5_Monitor(
                dlOptions, timeBase, applicationTimeout, causeOfTransmissionSize,
                commonAddressSize, objectAddressSize);
            if (portMonitor != null)
            {
                monitor.PortMonitor = portMonitor;
                monitor.CreateProtocol(true);
            }
            else
            {
                // The protocol is always created after PortMonitor is assigned and before any
                // connect, so that received data has a decoder. Either serial option may be null,
                // and only the non-null sides are connected.
                if (TaskMonitor.SerialNativeAsynch(primarySerialOptions, secondarySerialOptions))
                {
                    if (TaskMonitor.AseUsbPort(primarySerialOptions, secondarySerialOptions))
                    {
                        monitor.PortMonitor = new PortMonitorTestSet();
                        monitor.CreateProtocol(true);
                        if (primarySerialOptions != null)
                        {
                            if (!monitor.ConnectSerialTestSet(primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier, primarySerialOptions.BaudRate, primarySerialOptions.BitsPerWord, primarySerialOptions.Parity, primarySerialOptions.StopBits, primarySerialOptions.PreMark, primarySerialOptions.PostMark, primarySerialOptions.ReceiveSquelch, primarySerialOptions.CharGap))
                            {
                                return null;
                            }
                        }
                        if (secondarySerialOptions != null)
                        {
                            if (!monitor.ConnectSerialTestSet(secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier, secondarySerialOptions.BaudRate, secondarySerialOptions.BitsPerWord, secondarySerialOptions.Parity, secondarySerialOptions.StopBits, secondarySerialOptions.PreMark, secondarySerialOptions.PostMark, secondarySerialOptions.ReceiveSquelch, secondarySerialOptions.CharGap))
                            {
                                return null;
                            }
                        }
                    }
                    else
                    {
                        // When the secondary connect fails, the side that already connected is
                        // disconnected before null is returned.
                        monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
                        monitor.CreateProtocol(true);
                        if (primarySerialOptions != null)
                        {
                            if (!monitor.ConnectSerial(primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier, primarySerialOptions.BaudRate, primarySerialOptions.BitsPerWord, primarySerialOptions.Parity, primarySerialOptions.StopBits, primarySerialOptions.PreMark, primarySerialOptions.PostMark, primarySerialOptions.ReceiveSquelch, primarySerialOptions.CharGap))
                            {
                                return null;
                            }
                        }
                        if (secondarySerialOptions != null)
                        {
                            if (!monitor.ConnectSerial(secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier, secondarySerialOptions.BaudRate, secondarySerialOptions.BitsPerWord, secondarySerialOptions.Parity, secondarySerialOptions.StopBits, secondarySerialOptions.PreMark, secondarySerialOptions.PostMark, secondarySerialOptions.ReceiveSquelch, secondarySerialOptions.CharGap))
                            {
                                return null;
                            }
                        }
                    }
                }
                else if (TaskMonitor.AseUsbPort(primarySerialOptions, secondarySerialOptions))
                {
                    monitor.PortMonitor = new PortMonitorRawTestSetAsync();
                    monitor.CreateProtocol(true);
                    if (primarySerialOptions != null)
                    {
                        // In this raw path the idle bytes are fixed at 255, and MarkFavor is
                        // passed, which the native paths do not use.
                        if (!monitor.ConnectSerialRawAsyncTestSet(primarySerialOptions.PortName, primarySerialOptions.RcvDirection, primarySerialOptions.Carrier, primarySerialOptions.BaudRate, primarySerialOptions.BitsPerWord, primarySerialOptions.Parity, primarySerialOptions.StopBits, primarySerialOptions.PreMark, primarySerialOptions.PostMark, primarySerialOptions.MarkFavor, primarySerialOptions.ReceiveSquelch, 255, 255))
                        {
                            return null;
                        }
                    }
                    if (secondarySerialOptions != null)
                    {
                        if (!monitor.ConnectSerialRawAsyncTestSet(secondarySerialOptions.PortName, secondarySerialOptions.RcvDirection, secondarySerialOptions.Carrier, secondarySerialOptions.BaudRate, secondarySerialOptions.BitsPerWord, secondarySerialOptions.Parity, secondarySerialOptions.StopBits, secondarySerialOptions.PreMark, secondarySerialOptions.PostMark, secondarySerialOptions.MarkFavor, secondarySerialOptions.ReceiveSquelch, 255, 255))
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            return monitor;
        }

        /// <summary>
        /// Creates the primary lan.
        /// </summary>
        /// <param name="dlOptions">The dl options.</param>
        /// <param name="timeBase">if set to <c>true</c> [time base].</param>
        /// <param name="applicationTimeout">The application timeout.</param>
        /// <param name="causeOfTransmissionSize">Size of the cause of transmission.</param>
        /// <param name="commonAddressSize">Size of the common address.</param>
        /// <param name="objectAddressSize">Size of the object address.</param>
        /// <param name="lanOptions">The lan options.</param>
        /// <returns></returns>
        public static Iec60870_5_Monitor CreatePrimaryLan(
            Iec.Iec104DataLinkOptions dlOptions, bool timeBase,
            int applicationTimeout, int causeOfTransmissionSize,
            int commonAddressSize, int objectAddressSize, LanParameters lanOptions)
        {
            // A 104 client. It connects at once only in UseOriginalConnection mode, and otherwise
            // it is returned unconnected for a later connect.
            Iec60870_5_Monitor monitor = new Iec60870_5_Monitor(dlOptions, timeBase, applicationTimeout,
                causeOfTransmissionSize, commonAddressSize,
                objectAddressSize);
            monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
            monitor.CreateProtocol(false);
            if (lanOptions.ClientMode == BaseData.ClientModes.Stream)
            {
                if (!monitor.ConnectStream(lanOptions.HostName, lanOptions.PortNum, lanOptions.IpV6, false))
                {
                    // On a failed connect, the monitor disconnects itself before returning null so
                    // that the port monitor is not left half open.
                    monitor.Disconnect(true);
                    return null;
                }
            }
            return monitor;
        }
                        
        /// <summary>
        /// Creates the secondary lan.
        /// </summary>
        /// <param name="portMonitor">The port monitor.</param>
        /// <param name="dlOptions">The dl options.</param>
        /// <param name="timeBase">if set to <c>true</c> [time base].</param>
        /// <param name="applicationTimeout">The application timeout.</param>
        /// <param name="causeOfTransmissionSize">Size of the cause of transmission.</param>
        /// <param name="commonAddressSize">Size of the common address.</param>
        /// <param name="objectAddressSize">Size of the object address.</param>
        /// <param name="lanOptions">The lan options.</param>
        /// <returns></returns>
        public static Iec60870_5_Monitor CreateSecondaryLan(
            PortMonitor portMonitor, Iec.Iec104DataLinkOptions dlOptions, bool timeBase,
            int applicationTimeout, int causeOfTransmissionSize, int commonAddressSize,
            int objectAddressSize, LanParameters lanOptions)
        {
            // A supplied portMonitor is reused without listening; either way the protocol is the
            // 104 one that these options are for.
            Iec60870_5_Monitor monitor = new Iec60870_5_Monitor(dlOptions, timeBase, applicationTimeout,
                causeOfTransmissionSize, commonAddressSize,
                objectAddressSize);
            if (portMonitor != null)
            {
                monitor.PortMonitor = portMonitor;
                monitor.CreateProtocol(false);
            }
            else
            {
                monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
                monitor.CreateProtocol(false);
                // Without a shared port monitor, the secondary waits for the primary by listening
                // on the configured port. The host name is not used here.
                if (!monitor.ListenStream(lanOptions.PortNum, lanOptions.IpV6))
                {
                    monitor.Disconnect(true);
                    return null;
                }
            }
            return monitor;
        }

        /// <summary>
        /// Creates the monitor lan.
        /// </summary>
        /// <param name="dlOptions">The dl options.</param>
        /// <param name="timeBase">if set to <c>true</c> [time base].</param>
        /// <param name="applicationTimeout">The application timeout.</param>
        /// <param name="causeOfTransmissionSize">Size of the cause of transmission.</param>
        /// <param name="commonAddressSize">Size of the common address.</param>
        /// <param name="objectAddressSize">Size of the object address.</param>
        /// <param name="lanOptions">The lan options.</param>
        /// <param name="adaptorName">Name of the adaptor.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="numberOfBuffers">The number of buffers.</param>
        /// <param name="masterFilter">The master filter.</param>
        /// <param name="slaveFilter">The slave filter.</param>
        /// <param name="bpfEnabled">if set to <c>true</c> [BPF enabled].</param>
        /// <returns></returns>
        public static Iec60870_5_Monitor CreateMonitorLan(Iec.Iec104DataLinkOptions dlOptions,
            bool timeBase, int applicationTimeout, int causeOfTransmissionSize, 
            int commonAddressSize, int objectAddressSize, 
            LanParameters lanOptions, string adaptorName, int bufferSize, int numberOfBuffers, System.Net.IPAddress[] masterFilter, System.Net.IPAddress[] slaveFilter, bool bpfEnabled)
        {
            // Passive capture of TCP traffic on an adaptor. The master and slave address filters
            // tell the two directions apart. On failure, null is returned without a Disconnect
            // call.
            Iec60870_5_Monitor monitor = new Iec60870_5_Monitor(dlOptions, timeBase, applicationTimeout,
                causeOfTransmissionSize, commonAddressSize,
                objectAddressSize);
            monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
            monitor.CreateProtocol(false);
            if (!monitor.ConnectNetworkMonitor(adaptorName, bufferSize, numberOfBuffers, Communication.ProtocolFilter.TCP, masterFilter, slaveFilter, bpfEnabled))
            {
                return null;
            }
            return monitor;
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the protocol.
        /// </summary>
        /// <param name="serial">if set to <c>true</c> [serial].</param>
        private void CreateProtocol(bool serial)
        {
            // The protocol is created only once. If a second Create path calls this again, the
            // existing protocol and its options are kept.
            if (this.Protocol == null)
            {
                Iec.Iec60870_5_101 iecProtocol;
                if (serial)
                {
                    iecProtocol = new Iec.Iec60870_5_101(
                                (Iec.Iec101DataLinkOptions)this.DLOptions,
                                this.ApplicationTimeout, this.CauseOfTransmissionSize,
                                this.CommonAddressSize, this.ObjectAddressSize, this.BuildUtcDateTime);
                }
                else
                {
                    // The 104 protocol is stored in a 101-typed variable, which is why the type
                    // checks elsewhere test 104 first.
                    iecProtocol = new Iec.Iec60870_5_104(
                                (Iec.Iec104DataLinkOptions)this.DLOptions,
                                this.ApplicationTimeout, this.CauseOfTransmissionSize,
                                this.CommonAddressSize, this.ObjectAddressSize, this.BuildUtcDateTime);
                }
                // The event is subscribed before the protocol is published, so a disconnect
                // request raised once the protocol is live always reaches
                // protocol_DisconnectNeeded.
                iecProtocol.DisconnectNeeded += new EventHandler<EventArgs>(protocol_DisconnectNeeded);
                this.Protocol = iecProtocol;
            }
        }

        #endregion
    }
}
