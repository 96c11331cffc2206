/*
 * Ties a transport monitor (PortMonitor) to a protocol object and exposes their activity through
 * its own events, as a base for concrete task classes. Assigning PortMonitor subscribes this task
 * to the monitor's connection events. Assigning Protocol subscribes to the protocol's data,
 * notification, close and statistics events and then hands the current PortMonitor to the
 * protocol, so the monitor is expected to be assigned first. The Connect, Listen and ConnectSerial
 * methods delegate to the monitor and, on failure, drop both references. Connection events drive
 * protocol Init and the MonitorStarted and MonitorStopped events, and every event is re-raised
 * with this task as sender. Serial connects also record the baud rate and a per-character time
 * that SetResponseTime subtracts from measured response gaps.
 */
using System;
using System.Net.Sockets;
using System.IO.Ports;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;


using BaseData;
using BaseData.Messages;


using Protocols;
using Protocols.Communication;
using Protocols.Iec;



namespace Protocols
{
    // Task Classes ///////////////////////////////////////////////////////////////
    public abstract class TaskMonitor : ITaskMonitor
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        protected TaskMonitor()
        {
            // Fires a static, class-wide event for each instance created. Because it runs inside
            // the base constructor, subscribers see the task before the parameterized constructor
            // has set StationType and AllowReconnect, and before any derived constructor body
            // runs.
            if (RegisterTaskMonitor != null)
                RegisterTaskMonitor(this, new EventArgs());
        }
        /// <summary>
        /// A constructor needs to call the private parameter settings
        /// </summary>
        protected TaskMonitor(StationType stationType, bool allowReconnect)
            : this()
        {
            // StationType decides in OnConnectionClosedHandler whether a closed connection
            // restarts the protocol.
            StationType = stationType;
            // Through the setter this reaches PortMonitor only if one is already assigned; the
            // PortMonitor setter does not copy the flag to a monitor assigned later.
            AllowReconnect = allowReconnect;
        }

        /// <summary>
        ///   // Functions to setup Monitor Task
        /// </summary>
        public virtual bool ConnectSerial(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits, Parity parity, StopBits stopBits, uint preXmt, uint postXmt, uint squelch, uint charGap)
        {
            // On success the baud rate and per-character time are kept for response timing.
            // PortMonitor must be non-null here, since unlike ConnectStream this method does not
            // check it.
            if (PortMonitor.ConnectSerial(name, rcvDirection, carrier, baudRate, dataBits, parity, stopBits, preXmt, postXmt, squelch, charGap))
            {
                BaudRate = (uint)baudRate;
                // WordTime is the frame length from AsyncRawLength times 1000 divided by the baud
                // rate; for example, a length of 10 at 9600 baud gives 1.04, which the uint cast
                // truncates to 1, and any result below 1 becomes 0.
                WordTime = (uint)(PortMonitorRawAsync.AsyncRawLength((uint)dataBits, parity, stopBits) * 1000.0 / baudRate);
                return true;
            }
            // A failed connect closes the ports already opened on the monitor, such as the first
            // of two serial ports, and drops both references. After this, a further connect call
            // on this task would dereference a null PortMonitor, except in ConnectStream and
            // ReConnectStream, which check for null.
            PortMonitor.Disconnect(true);
            PortMonitor = null;
            Protocol = null;
            return false;
        }
        public virtual bool ConnectSerialTestSet(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits, Parity parity, StopBits stopBits, uint preXmt, uint postXmt, uint squelch, uint charGap)
        {
            if (PortMonitor.ConnectSerialTestSet(name, rcvDirection, carrier, baudRate, dataBits, parity, stopBits, preXmt, postXmt, squelch, charGap))
            {
                BaudRate = (uint)baudRate;
                // Unlike the other serial connects, no uint cast is applied here, so the fraction
                // is kept: a length of 10 at 9600 baud stores about 1.0417 instead of 1.
                WordTime = PortMonitorRawAsync.AsyncRawLength((uint)dataBits, parity, stopBits) * 1000.0 / baudRate;
                return true;
            }
            PortMonitor.Disconnect(true);
            PortMonitor = null;
            Protocol = null;
            return false;
        }


        public virtual bool ConnectSerialRaw(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, uint preXmt, uint postXmt, MarkFavor markFavor, uint squelch, byte idle1, byte idle2)
        {
            if (PortMonitor.ConnectSerialRaw(name, rcvDirection, carrier, baudRate, preXmt, postXmt, markFavor, squelch, idle1, idle2))
            {
                BaudRate = (uint)baudRate;
                // Raw mode uses a fixed 8 bits per byte: 8000 / 9600 is 0.83, truncated to 0, so
                // for any baud rate above 8000 WordTime is 0 and SetResponseTime subtracts
                // nothing.
                WordTime = (uint)(8000.0 / baudRate);
                return true;
            }
            PortMonitor.Disconnect(true);
            PortMonitor = null;
            Protocol = null;
            return false;
        }
        public virtual bool ConnectSerialRawAsync(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits, Parity parity, StopBits stopBits, uint preXmt, uint postXmt, MarkFavor markFavor, uint squelch, byte idle1, byte idle2)
        {
            if (PortMonitor.ConnectSerialRawAsync(name, rcvDirection, carrier, baudRate, dataBits, parity, stopBits, preXmt, postXmt, markFavor, squelch, idle1, idle2))
            {
                BaudRate = (uint)baudRate;
                WordTime = (uint)(PortMonitorRawAsync.AsyncRawLength((uint)dataBits, parity, stopBits) * 1000.0 / baudRate);
                return true;
            }
            PortMonitor.Disconnect(true);
            PortMonitor = null;
            Protocol = null;
            return false;
        }

        public virtual bool ConnectSerialRawTestSet(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate,
            uint preXmt, uint postXmt, MarkFavor markFavor, uint squelch, byte idle1, byte idle2)
        {
            if (PortMonitor.ConnectSerialRawTestSet(name, rcvDirection, carrier, baudRate, preXmt, postXmt, markFavor, squelch, idle1, idle2))
            {
                BaudRate = (uint)baudRate;
                WordTime = (uint)(8000.0 / baudRate);
                return true;
            }
            PortMonitor.Disconnect(true);
            PortMonitor = null;
            Protocol = null;
            return false;
        }
        public virtual bool ConnectSerialRawAsyncTestSet(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits, Parity parity, StopBits stopBits, uint preXmt, uint postXmt, MarkFavor markFavor, uint squelch, byte idle1, byte idle2)
        {
            if (PortMonitor.ConnectSerialRawAsyncTestSet(name, rcvDirection, carrier, baudRate, dataBits, parity, stopBits, preXmt, postXmt, markFavor, squelch, idle1, idle2))
            {
                BaudRate = (uint)baudRate;
                WordTime = (uint)(PortMonitorRawAsync.AsyncRawLength((uint)dataBits, parity, stopBits) * 1000.0 / baudRate);
                return true;
            }
            PortMonitor.Disconnect(true);
            PortMonitor = null;
            Protocol = null;
            return false;
        }


        public virtual bool ConnectSslStream(string clientCertificateName, string serverCertificateName, string name, int port, bool ipV6, bool deferred)
        {
            // On failure DisconnectProtocol detaches the protocol from the monitor and removes
            // this task's handlers from it before both references are dropped; the datagram,
            // network and listen methods below skip that step.
            if (PortMonitor.ConnectSslStream(clientCertificateName, serverCertificateName, name, port, ipV6, deferred) == false)
            {
                DisconnectProtocol();

                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }
        public virtual bool ConnectDatagram(string name, int port, int localPort, bool ipV6)
        {
            // A failure here only drops the two references, with no call on the monitor or the
            // protocol.
            if (PortMonitor.ConnectDatagram(name, port, localPort, ipV6) == false)
            {
                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }


        public virtual bool ConnectNetworkMonitor(string adaptorName, int bufferSize, int numberOfBuffers, ProtocolFilter protocolFilter, 
            IPAddress[] masterFilter, IPAddress[] slaveFilter, bool bpfEnabled)
        {
            if (PortMonitor.ConnectNetworkMonitor(adaptorName, bufferSize, numberOfBuffers, protocolFilter, masterFilter, slaveFilter, bpfEnabled) == false)
            {
                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }
        public virtual bool ListenDatagram(int port, int localPort, bool ipV6)
        {
            if (PortMonitor.ListenDatagram(port, localPort, ipV6) == false)
            {
                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }
        public virtual bool ListenStream(int port, bool ipV6)
        {
            if (PortMonitor.ListenStream(port, ipV6) == false)
            {
                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }
        public virtual bool ListenSslStream(string certificateName, int port, bool ipV6)
        {
            if (PortMonitor.ListenSslStream(certificateName, port, ipV6) == false)
            {
                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }
        public virtual bool ConnectStream(string name, int port, bool ipV6, bool deferred)
        {
            // The null check lets this be called again after an earlier failure has cleared
            // PortMonitor; it then returns false, and DisconnectProtocol does nothing because
            // Protocol was cleared too.
            if (PortMonitor == null || PortMonitor.ConnectStream(name, port, ipV6, deferred) == false)
            {
                DisconnectProtocol();

                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }
        public virtual bool ReConnectStream()
        {
            // Takes no endpoint arguments, so whatever it reconnects to comes from the monitor's
            // own state; with no monitor it fails the same way ConnectStream does.
            if (PortMonitor == null || PortMonitor.ReConnectStream() == false)
            {
                DisconnectProtocol();

                PortMonitor = null;
                Protocol = null;
                return false;
            }
            return true;
        }


        public virtual void Disconnect(bool close)
        {
            // With close false only the monitor is disconnected and both references are kept, so a
            // later ReConnectStream still finds a non-null PortMonitor.
            if (PortMonitor != null)
                PortMonitor.Disconnect(close);
            if (close)
            {
                if (Protocol != null)
                {
                    // The protocol is detached while PortMonitor is still set, so it receives the
                    // monitor it was connected to; PortMonitor is cleared only afterwards.
                    Protocol.DisconnectProtocol(PortMonitor);
                    Protocol = null;
                }
                PortMonitor = null;
            }
        }


        /// <summary>
        /// Task Event Handler declarations
        /// </summary>
        public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;
        public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;
        public event EventHandler<NotifyEventArgs> NotificationHandler;
        public event EventHandler<EventArgs> ClosedHandler;
        public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;

        public virtual void StartMonitor()
        {
            // MonitorStarted is raised only while a protocol is attached; with no protocol the
            // call does nothing.
            if (Protocol != null)
            {
                if (MonitorStarted != null)
                    MonitorStarted(this, new EventArgs());
            }
        }
        public virtual void StopMonitor()
        {
            // Mirrors StartMonitor, so after Disconnect(true) has cleared Protocol no stop event
            // is raised.
            if (Protocol != null)
            {
                if (MonitorStopped != null)
                    MonitorStopped(this, new EventArgs());
            }
        }
        /// <summary>
        /// Default for tasks that build no messages: returns null, and ModifyMessage below does
        /// nothing; being virtual, both can be overridden by a derived task.
        /// </summary>
        public virtual TSMessage CreateMessage(object information)
        {
            return null;
        }
        public virtual void ModifyMessage(object information, VelroNex startTime, VelroNex endTime, TSMessage message)
        {
        }
        public event EventHandler<EventArgs> MonitorStarted;
        public event EventHandler<EventArgs> MonitorStopped;



        /// <summary>
        /// Handlers for PortMonitor Events
        /// </summary>
        private void PortMonitor_ConnectionCompleteHandler(object sender, EventArgs e)
        {
            OnConnectionCompleteHandler();
        }
        private void PortMonitor_ConnectionAcceptedHandler(object sender, EventArgs e)
        {
            OnConnectionAcceptedHandler();
        }
        private void PortMonitor_ConnectionClosedHandler(object sender, EventArgs e)
        {
            OnConnectionClosedHandler();
        }
        private void PortMonitor_ConnectionErrorHandler(object sender, NotifyEventArgs e)
        {
            // Connection errors are forwarded only as notifications; they do not run
            // OnConnectionClosedHandler, which only the ConnectionClosed event reaches.
            RaiseNotification(this, e);
        }

        protected virtual void OnConnectionCompleteHandler()
        {
            // A completed outgoing connection calls Init(false) and does not raise MonitorStarted,
            // whereas an accepted connection below calls Init(true) and then starts the monitor.
            if (Protocol != null)
                Protocol.Init(false);
        }
        protected virtual void OnConnectionAcceptedHandler()
        {
            if (Protocol != null)
            {
                Protocol.Init(true);
                StartMonitor();
            }
        }
        protected virtual void OnConnectionClosedHandler()
        {
            // StopMonitor runs for every station type, but only a Primary station re-initialises
            // the protocol with Init(true) and raises MonitorStarted again, so other station types
            // stay stopped after a close.
            StopMonitor();
            if (Protocol != null && StationType == StationType.Primary)
            {
                Protocol.Init(true);
                StartMonitor();
            }
        }
        public void SendNotification(object sender, NotifyEventArgs e)
        {
            // Lets outside code inject a notification; the sender given is not passed on, because
            // RaiseNotification always uses this task as sender.
            RaiseNotification(sender, e);
        }


        /// <summary>
        /// Event Handlers for Protocol
        /// </summary>
        private void Protocol_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
        { RaiseReceiveComplete(this, e); }
        private void Protocol_SendCompleteHandler(object sender, ProtocolDataEventArgs e)
        { RaiseSendComplete(this, e); }
        private void Protocol_NotificationHandler(object sender, NotifyEventArgs e)
        { RaiseNotification(this, e); }
        private void Protocol_ClosedHandler(object sender, EventArgs e)
        { RaiseClosed(this, e); }
        private void Protocol_StatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        { RaiseStatisticsAdjust(this, e); }
        /// <summary>
        /// Static, so one subscription receives every TaskMonitor constructed in the process,
        /// whichever derived class creates it.
        /// </summary>
        public static event EventHandler RegisterTaskMonitor;

        //////////////////////////////////////////////////////////////////////////////////////
        //  Impplement TaskMonitor
        //
        private PortMonitor portMonitor;
        public PortMonitor PortMonitor
        {
            set
            {
                portMonitor = value;
                // Subscribes to the monitor's four connection events on each non-null assignment;
                // assigning null only clears the field.
                if (PortMonitor != null)
                    ConnectPortMonitor(PortMonitor);
            }
            get
            {
                return portMonitor;
            }
        }
        private IProtocolInterface protocol;
        public IProtocolInterface Protocol
        {
            set
            {
                protocol = value;
                // A non-null assignment both subscribes to the protocol's events and calls
                // Protocol.ConnectProtocol with the current PortMonitor, so the order of assigning
                // PortMonitor and Protocol matters.
                if (Protocol != null)
                    ConnectProtocol();
            }
            get
            {
                return protocol;
            }
        }
        private Protocols.Iec.StationType stationType;
        protected Protocols.Iec.StationType StationType { set { stationType = value; } get { return stationType; } }
        private bool monitor;
        protected bool Monitor { set { monitor = value; } get { return monitor; } }
        private bool allowReconnect;
        public bool AllowReconnect
        {
            set
            {
                allowReconnect = value;
                if (PortMonitor != null)
                    PortMonitor.AllowReconnect = AllowReconnect;
            }
            get { return allowReconnect; }
        }
        private uint baudRate;
        protected uint BaudRate { set { baudRate = value; } get { return baudRate; } }
        private double wordTime;
        /// <summary>
        /// Per-character time set only by the serial connect methods and compared with response
        /// gaps in SetResponseTime; network, datagram and listen connects leave it at its previous
        /// value, 0 by default.
        /// </summary>
        public double WordTime { set { wordTime = value; } get { return wordTime; } }

        //////////////////////////////////////////////////////////////////////////////////
        //  Setup Port Monitor event implementation handlers
        //
        //  Implemented by class
        private void ConnectPortMonitor(PortMonitor portMoniter)
        {
            // Uses the PortMonitor property rather than the parameter; the setter calls this right
            // after storing the field, so both refer to the same object.
            PortMonitor.ConnectionCompleteHandler +=new EventHandler<EventArgs>(PortMonitor_ConnectionCompleteHandler);
            PortMonitor.ConnectionAcceptedHandler +=new EventHandler<EventArgs>(PortMonitor_ConnectionAcceptedHandler);
            PortMonitor.ConnectionClosedHandler +=new EventHandler<EventArgs>(PortMonitor_ConnectionClosedHandler);
            PortMonitor.ConnectionErrorHandler +=new EventHandler<NotifyEventArgs>(PortMonitor_ConnectionErrorHandler);
        }
        //  Setup Port Protocol interface event implmentation handlers
        //  Implemented by class
        protected void ConnectProtocol()
        {
            Protocol.ReceiveCompleteHandler +=new EventHandler<ProtocolDataEventArgs>(Protocol_ReceiveCompleteHandler);
            Protocol.SendCompleteHandler +=new EventHandler<ProtocolDataEventArgs>(Protocol_SendCompleteHandler);
            Protocol.NotificationHandler +=new EventHandler<NotifyEventArgs>(Protocol_NotificationHandler);
            Protocol.ClosedHandler +=new EventHandler<EventArgs>(Protocol_ClosedHandler);
            Protocol.StatisticsAdjust +=new EventHandler<ProtocolStatisticsNotification>(Protocol_StatisticsAdjust);

            // Runs after the handlers are added, so any event the protocol raises while connecting
            // already reaches this task.
            Protocol.ConnectProtocol(PortMonitor);       
        }
        protected void DisconnectProtocol()
        {
            if (Protocol != null)
            {
                // The protocol is detached from the monitor first, then this task's handlers are
                // removed; Protocol itself stays set, and callers clear it afterwards.
                Protocol.DisconnectProtocol(PortMonitor);

                Protocol.ReceiveCompleteHandler -= Protocol_ReceiveCompleteHandler;
                Protocol.SendCompleteHandler -= Protocol_SendCompleteHandler;
                Protocol.NotificationHandler -= Protocol_NotificationHandler;
                Protocol.ClosedHandler -= Protocol_ClosedHandler;
                Protocol.StatisticsAdjust -= Protocol_StatisticsAdjust;
            }           
        }

        protected static bool SerialNativeAsynch(SerialParameters primarySerialOptions, SerialParameters secondarySerialOptions)
        {
            // Primary options win whenever they are non-null, even if their NativeAsynch is false;
            // secondary options are read only when there are no primary options, and no options at
            // all give false.
            if (primarySerialOptions != null)
                return primarySerialOptions.NativeAsynch;
            else if (secondarySerialOptions != null)
                return secondarySerialOptions.NativeAsynch;

            return false;
        }
        protected static bool AseUsbPort(SerialParameters primarySerialOptions, SerialParameters secondarySerialOptions)
        {
            if (primarySerialOptions != null)
            {
                // A primary entry with an empty or null port name returns false without looking at
                // the secondary options.
                if (!string.IsNullOrEmpty(primarySerialOptions.PortName))
                    return AseSerialPorts.SerialPort.IsAseUsbPort(primarySerialOptions.PortName);
                return false;
            }
            else if (secondarySerialOptions != null)
            {
                if (!string.IsNullOrEmpty(secondarySerialOptions.PortName))
                    return AseSerialPorts.SerialPort.IsAseUsbPort(secondarySerialOptions.PortName);
                return false;
            }
            return false;
        }

        protected void SetResponseTime(TSMessage message, VelroNex startTime, VelroNex endTime, uint start, uint last)
        {
            if (message != null)
            {
                if (startTime != null)
                    message.StartTime = startTime;
                if (endTime != null)
                    message.EndTime = endTime;
                // A MasterSlave message only records its last value as the reference point; a
                // message in any other direction gets a response time measured from that
                // reference.
                if (message.Direction == MessageDirection.MasterSlave)
                {
                    LastTime = last;
                }
                else
                {
                    uint response;
                    // The counter is treated as wrapping at 65536: with LastTime 65000 and start
                    // 500 the gap is 65536 - 64500 = 1036 rather than an underflowed value.
                    if (start >= LastTime)
                        response = start - LastTime;
                    else
                        response = (65536 - (LastTime - start));
                    // Continuing the example, 1036 / 10 gives 103 by integer division; a gap no
                    // larger than WordTime then becomes 0 rather than going negative.
                    response = response / 10;
                    // The comparison and subtraction run in double because WordTime is a double,
                    // then the result is truncated: with WordTime 1.0417, 103 - 1.0417 = 101.96
                    // becomes 101, and with WordTime 1 it is 102.
                    response = (uint)(response > WordTime ? response - WordTime : 0);

                    message.ResponseTime = new VelroNexSpan((long)response);
                }
            }
        }

        //  Raise Event controller for Event ReceiveComplete
        internal virtual void RaiseSendComplete(object sender, ProtocolDataEventArgs e)
        {
            // The sender argument is ignored in all these Raise methods; subscribers always
            // receive this task as sender.
            if (SendCompleteHandler != null)
                SendCompleteHandler(this, e);
        }
        internal virtual void RaiseReceiveComplete(object sender, ProtocolDataEventArgs e)
        {
            if (ReceiveCompleteHandler != null)
                ReceiveCompleteHandler(this, e);
        }
        internal void RaiseNotification(object sender, NotifyEventArgs e)
        {
            if (NotificationHandler != null)
                NotificationHandler(this, e);
        }
        internal void RaiseClosed(object sender, EventArgs e)
        {
            if (ClosedHandler != null)
                ClosedHandler(this, e);
        }
        internal void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
        { 
            if (StatisticsAdjust != null)
                StatisticsAdjust(this, e);
        }
        /// <summary>
        /// Starts at 0, so a response measured before any MasterSlave message is taken from 0; only
        /// SetResponseTime reads or writes it.
        /// </summary>
        private uint LastTime { get; set; }
    }
}
