/*
 * Gives asynchronous, event-driven access to an AseSerialPorts serial port through IClientPort.
 * Connect opens the port, probes whether it is an Ase device or an Ase USB device, hooks
 * pin-change and error events, and raises ConnectionHandler. Send and Receive start BeginWrite and
 * BeginRead with an AsynchState that carries the buffer, length and caller context. The completion
 * callbacks end that operation, read the comm error state and raise an event whose start time is
 * worked back from the word time. Most methods check the serialPort field under LockObject, and
 * Disconnect nulls that field under the lock, so callbacks that arrive later find null and stop.
 */
using System;
using System.IO.Ports;
using AseSerialPorts;
using BaseData;
using BaseData.Messages;

namespace Protocols.Communication
{
    public class SerialPortAsynch : IClientPort, IDisposable
    {
        /// <summary>
        /// Null before Connect and after Disconnect. The locking methods then do nothing, but the
        /// pass-through properties dereference it and throw NullReferenceException.
        /// </summary>
        private AseSerialPorts.SerialPort serialPort;

        public AseSerialPorts.SerialPort SerialPort
        {
            get { return serialPort; }
            set { serialPort = value; }
        }
        /// <summary>
        /// Set from the result of SetErrorLed(false) at connect. CarrierMode uses it for carrier
        /// sensitivity, and Disconnect uses it to decide whether to reset the device settings.
        /// </summary>
        private bool isAseDevice;

        public bool IsAseDevice
        {
            get { return isAseDevice; }
        }
        /// <summary>
        /// Taken from AseUsbPort at connect. It gates UsbReset and UsbActivateConfiguration, and
        /// makes NotifyPinChanged report DSR changes as CTS.
        /// </summary>
        private bool isAseUsbDevice;

        public bool IsAseUsbDevice
        {
            get { return isAseUsbDevice; }
        }

        /// <summary>
        /// The four line settings pass straight to the open port without the lock or a null check.
        /// Changing BaudRate here does not recompute wordTime, so event timestamps keep the value
        /// from the five-argument Connect.
        /// </summary>
        public int BaudRate
        {
            get { return SerialPort.BaudRate; }
            set { SerialPort.BaudRate = value; }
        }
        public int DataBits
        {
            get { return SerialPort.DataBits;}
            set { SerialPort.DataBits = value; }
        }

        public Parity Parity
        {
            get { return SerialPort.Parity; }
            set { SerialPort.Parity = value; }
        }
        public StopBits StopBits
        {
            get { return SerialPort.StopBits; }
            set { SerialPort.StopBits = value; }
        }
        private CarrierOption carrierMode;
        /// <summary>
        /// Milliseconds per transmitted character. Only the five-argument Connect sets it, so after
        /// the four-argument Connect it stays 0 and events report equal start and stop times.
        /// </summary>
        private double wordTime;

        public CarrierOption CarrierMode
        {
            get
            {
                return carrierMode;
            }
            set
            {
                // The handshake is applied at once, so the port must be connected. IsAseDevice
                // should already be known, because the switched modes use it for carrier sensitivity.
                // Values not listed are stored, but the port is left unchanged.
                carrierMode = value;
                switch (carrierMode)
                {
                    case CarrierOption.RS485:
                        SerialPort.RtsControl = RtsControlType.Toggle;
                        SerialPort.CtsControl = false;
                        SerialPort.CdSensitivity = false;
                        break;
                    case CarrierOption.RtuSwitched:
                        SerialPort.RtsControl = RtsControlType.Enable;
                        SerialPort.CtsControl = true;
                        SerialPort.CdSensitivity = IsAseDevice;
                        break;
                    case CarrierOption.Constant:
                        SerialPort.RtsControl = RtsControlType.Enable;
                        SerialPort.CtsControl = false;
                        SerialPort.CdSensitivity = false;
                        break;
                    case CarrierOption.Switched:
                        SerialPort.RtsControl = RtsControlType.Toggle;
                        SerialPort.CtsControl = false;
                        SerialPort.CdSensitivity = IsAseDevice;
                        break;
                }
            }
        }
        public ushort CommMask
        {
            get { return SerialPort.CommMask; }
            set { SerialPort.CommMask = value; }
        }
        /// <summary>
        /// Direction tagged on received data. Direction derives the send direction from it.
        /// </summary>
        private MessageDirection rcvDirection;

        public MessageDirection RcvDirection
        {
            get { return rcvDirection; }
            set { rcvDirection = value; }
        }
        private AsyncCallback readCallback;
        private AsyncCallback writeCallback;

        /// <summary>
        /// Both callbacks are set to the private completion methods in the constructor. They are
        /// protected so a derived class can supply its own.
        /// </summary>
        protected AsyncCallback ReadCallback
        {
            get { return readCallback; }
            set { readCallback = value; }
        }
        protected AsyncCallback WriteCallback
        {
            get { return writeCallback; }
            set { writeCallback = value; }
        }
        /// <summary>
        /// Guards every read and clear of the port field, except in the plain pass-through
        /// properties.
        /// </summary>
        private Object LockObject { get; set;}

        // Constructor
        public SerialPortAsynch()
        {
            LockObject = new object();
            ReadCallback = ReceiveComplete;
            WriteCallback = SendComplete;
        }

        public bool Connect(string name, int portNumber, bool ipV6, bool deferred)
        {
            try
            {
                // ReadTimeout starts at 0. Receive overwrites it with the caller's timeout before
                // each read.
                SerialPort = new AseSerialPorts.SerialPort(name) { ReadTimeout = 0, WriteTimeout = 100 };
                SerialPort.Open();
            }
            catch (System.IO.IOException)
            {
                // Only IOException and UnauthorizedAccessException are turned into false.
                // Disconnect resets and closes the port if it was assigned, and any other
                // exception propagates to the caller.
                Disconnect();
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                Disconnect();
                return false;
            }
            
            // SetErrorLed returns whether the device accepted the call, and that is taken as the
            // Ase-device probe. It must run before CarrierMode is set, because the switched modes
            // read IsAseDevice.
            isAseDevice = SerialPort.SetErrorLed(false);
            isAseUsbDevice = SerialPort.AseUsbPort;
            SerialPort.PinChanged += SerialPort_PinChanged;
            SerialPort.ErrorReceived += SerialPort_ErrorReceived;

            // Raised only after the port is open and both event handlers are attached.
            if (ConnectionHandler != null)
                ConnectionHandler(this, new EventArgs());
            return true;
        }

        public void Disconnect()
        {
            // The port is captured before the lock so it can be closed after the field is cleared.
            // Close runs outside the lock, so a completion callback blocked on LockObject gets in,
            // sees null and aborts instead of ending a read on a closed port.
            AseSerialPorts.SerialPort tmpPort = SerialPort;
            lock (LockObject)
            {
                // A second Disconnect, or one before any Connect, returns here and reaches neither
                // the reset nor Close.
                if (SerialPort == null)
                    return;
                // Clear the stuff that we added
                try
                {
                    // Returns the handshake to a neutral state. The device calls below go through
                    // this class's own wrappers, which take LockObject again; C# locks are
                    // reentrant on the same thread, and the field is still set here, so they reach
                    // the device.
                    SerialPort.RtsControl = RtsControlType.Disable;
                    SerialPort.CtsControl = false;
                    SerialPort.CdSensitivity = false;

                    if (IsAseDevice)
                    {
                        SetIdleTime(0, 0);
                        SetSquelchTimer(0);
                        SetErrorLed(false);
                        SetHdlcEnable(false, false);
                        SetTimestampMode(false, 1000);

                        if (IsAseUsbDevice)
                            UsbActivateConfiguration();
                    }
                }
                catch { }
                finally // for robustness
                {
                    SerialPort = null;
                }
            }
            try
            {
                tmpPort.Close();
                tmpPort = null;
            }
            catch { }
        }

        /// <summary>
        /// A length of 0 is accepted. A true result only means the write was started, and the
        /// outcome arrives later through SendCompleteHandler. False means not connected.
        /// </summary>
        public bool Send(byte[] sendBuffer, int length, object context)
        {
            if (sendBuffer == null)
                throw new ArgumentNullException("sendBuffer");
            if (length < 0 || length > sendBuffer.Length)
                throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that sendBuffer length");
            lock (LockObject)
            {
                if (SerialPort == null)
                    return false;
                // AsynchState hands the buffer, length and context to SendComplete through
                // ar.AsyncState.
                SerialPort.BaseStream.BeginWrite(sendBuffer, 0, length, WriteCallback, new AsynchState(sendBuffer, length, context));
                return true;
            }
        }

        /// <summary>
        /// When not connected nothing is started and no event is ever raised, so a caller that
        /// waits for ReceiveCompleteHandler would wait indefinitely.
        /// </summary>
        public void Receive(byte[] rcvBuffer, int length, int timeout, object context)
        {
            if (rcvBuffer == null)
                throw new ArgumentNullException("rcvBuffer");
            if (length < 0 || length > rcvBuffer.Length)
                throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that rcvBuffer length");
            lock (LockObject)
            {
                if (SerialPort != null)
                {
                    // The timeout is set on the shared port before each read, so it also replaces
                    // any value set through ReceiveTimeout.
                    SerialPort.ReadTimeout = timeout;
                    SerialPort.BaseStream.BeginRead(rcvBuffer, 0, length, ReadCallback, new AsynchState(rcvBuffer, length, context));
                }
            }
        }

        public void Purge()
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.DiscardInBuffer();
            }
        }

        public void UsbReset()
        {
            lock (LockObject)
            {
                if (IsAseUsbDevice && SerialPort != null)
                    SerialPort.UsbReset();
            }
        }

        /// <summary>
        /// No lock and no null check, unlike the methods around it.
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                return SerialPort.ReadTimeout;
            }
            set
            {
                SerialPort.ReadTimeout = value;
            }
        }

        public string ConnectionAddress { get; set; }

        public event EventHandler<EventArgs> ConnectionHandler;
        public event EventHandler<CommunicationEventArgs> ReceiveCompleteHandler;
        public event EventHandler<CommunicationEventArgs> SendCompleteHandler;
        public event EventHandler<EventArgs> CloseHandler;
        public event EventHandler<AseSerialPorts.SerialErrorReceivedEventArgs> ErrorHandler;
        public event EventHandler<PinChangedEventArgs> PinChangedHandler;
 
        #region Serial port stuff

        /// <summary>
        /// Opens through the first overload, then applies the line settings and probes the device
        /// again after they are set. For example, 9600 baud, 8 data bits, no parity and one stop
        /// bit give 10 bits and a wordTime of about 1.0417 ms.
        /// </summary>
        public bool Connect(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits)
        {
            if (!Connect(portName, 0, false, false))
                return false;
            SerialPort.BaudRate = baudRate;
            SerialPort.Parity = parity;
            SerialPort.DataBits = dataBits;
            SerialPort.StopBits = stopBits;
            isAseDevice = SerialPort.SetErrorLed(false);
            wordTime = CalculateWordTime(baudRate, dataBits, parity, stopBits);
            return true;
        }

        /// <summary>
        /// Virtual hook that reports success without doing anything here.
        /// </summary>
        public virtual bool ReConnect()
        {
            return true;
        }

        /// <summary>
        /// Returns 0 when not connected, which is the same as the port reporting no error.
        /// </summary>
        public int ClearCommError()
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    return SerialPort.ClearCommError();
                return 0;
            }
        }

        /// <summary>
        /// This wrapper and the similar ones after it forward to the port under the lock and do
        /// nothing when not connected. Disconnect uses them with zero or false arguments to undo
        /// device settings.
        /// </summary>
        public void SetErrorLed(bool state)
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.SetErrorLed(state);
            }
        }

        public void SetSquelchTimer(uint timer)
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.SetSquelchTimer(timer);
            }
        }

        public void SetIdleChar(byte value1, byte value2)
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.SetIdleChar(value1, value2);
            }
        }

        public void SetIdleTime(uint preXmt, uint postXmt)
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.SetIdleTime(preXmt, postXmt);
            }
        }

        public void SetTimestampMode(bool mode, uint div)
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.SetTimeStampMode(mode, div);
            }
        }

        public void SetHdlcEnable(bool mode, bool nrzi)
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.SetHdlcEnable(mode, nrzi);
            }
        }

        public void UsbActivateConfiguration()
        {
            lock (LockObject)
            {
                if (SerialPort != null)
                    SerialPort.UsbActivateConfiguration();
            }
        }

        #endregion

        #region IAsynchIO Members

        /// <summary>
        /// Runs on the completion thread. The lock keeps it from ending the read while Disconnect
        /// is clearing the field.
        /// </summary>
        private void ReceiveComplete(IAsyncResult ar)
        {
            int bytesReceived = 0;
            int error = 0;
            lock (LockObject)
            {
                try
                {
                    // if serialPort == null during Disconnect, this will throw an null pointer exception
                    if (SerialPort != null && SerialPort.IsOpen)
                    {
                        bytesReceived = SerialPort.BaseStream.EndRead(ar);
                        error = SerialPort.ClearCommError();
                    }
                    else // abort
                        return;
                }
                catch (InvalidOperationException) // Is thrown when USB device is removed
                {
                    return;  // Abort because the device is not there anymore
                }
                catch (System.IO.IOException) // Other exceptions thrown when USB device is removed
                {
                    // Shutdown raises CloseHandler and then disposes, which calls Disconnect. That
                    // re-enters LockObject on this thread, which the lock permits.
                    Shutdown();
                    return;  // Abort because the device is not there anymore
                }
            }

            // The notification is raised after the lock is released, so a slow handler does not
            // block other threads using the port.
            AsynchState state = ar.AsyncState as AsynchState;
            NotifyReceiveComplete(state.GetDataBuffer(), bytesReceived, error, state.Context);
        }

        private void SendComplete(IAsyncResult ar)
        {
            int bytesSent = 0;
            int error = 0;
            lock (LockObject)
            {
                try
                {
                    // if serialPort == null during Disconnect, this will throw an null pointer exception
                    if (SerialPort != null && SerialPort.IsOpen)
                    {
                        // Ended through EndSerialWrite on the Ase stream type rather than
                        // Stream.EndWrite. If BaseStream is not that type, the cast throws
                        // InvalidCastException, which is not caught here.
                        bytesSent = ((AseSerialPorts.SerialStream)SerialPort.BaseStream).EndSerialWrite(ar);
                        error = SerialPort.ClearCommError();
                    }
                    else // abort
                        return;
                }
                catch (InvalidOperationException) // Is thrown when USB device is removed
                {
                    return;  // Abort because the device is not there anymore
                }
                catch (System.IO.IOException)
                {
                    Shutdown();
                    return;  // Abort because the device is not there anymore
                }
            }

            AsynchState state = ar.AsyncState as AsynchState;
            NotifySendComplete(state.GetDataBuffer(), bytesSent, error, state.Context);
        }

        /// <summary>
        /// If a CloseHandler subscriber throws, the exception is logged and rethrown, so Dispose is
        /// skipped and the port stays connected.
        /// </summary>
        private void Shutdown()
        {
            try
            {
                if (CloseHandler != null)
                    CloseHandler(this, new EventArgs());
            }
            catch (Exception caught)
            {
                Console.WriteLine("Exception in AseSerialPortAsynch.CloseHandler: {0}\n\r {1}",
                                    caught.Message, caught.StackTrace);
                throw;
            }
            Dispose();
        }

        private void NotifyReceiveComplete(byte[] rcvBuffer, int bytesReceived, int error, object context)
        {
            try
            {
                if (ReceiveCompleteHandler != null)
                {
                    // The stop time is taken when the completion is handled. The start time is
                    // that minus the time the received characters would take on the line.
                    VelroNex stopTime = new VelroNex();   // No wait - as close as possible
                    // The product is truncated by the long cast. For example, 10 bytes at 1.0417
                    // ms gives 10.417, which becomes 10.
                    VelroNex startTime = stopTime - new VelroNexSpan((long)(bytesReceived * wordTime));
                    ReceiveCompleteHandler(this,
                                            new CommunicationEventArgs(rcvBuffer, bytesReceived, error, Direction(true), startTime, stopTime, context));
                }
            }
            catch (Exception caught)
            {
                // Handler exceptions are logged and then rethrown, so they surface on the
                // completion thread that ran the callback.
                Console.WriteLine("Exception in AseSerialPortAsynch.ReceiveCompleteHandler: {0}\n\r {1}",
                                    caught.Message, caught.StackTrace);
                throw;
            }
        }

        private void NotifySendComplete(byte[] sendBuffer, int bytesSent, int error, object context)
        {
            try
            {
                if (SendCompleteHandler != null)
                {
                    VelroNex stopTime = new VelroNex();
                    // Same timing as on receive, using the bytes EndSerialWrite reported.
                    VelroNex startTime = stopTime - new VelroNexSpan((long)(bytesSent * wordTime));
                    SendCompleteHandler(this,
                                        new CommunicationEventArgs(sendBuffer, bytesSent, error, Direction(false), startTime, stopTime, context));
                }
            }
            catch (Exception caught)
            {
                Console.WriteLine("Exception in AseSerialPortAsynch.SendCompleteHandler: {0}\n\r {1}",
                                    caught.Message, caught.StackTrace);
                throw;
            }
        }

        private void NotifyPinChanged(SerialPinChange changeType, bool currentState)
        {
            // On Ase USB devices a DSR change is reported as a CTS change, both in the event type
            // and in the direction choice below.
            if (IsAseUsbDevice && changeType == SerialPinChange.DsrChanged)
                changeType = SerialPinChange.CtsChanged;
            try
            {
                if (PinChangedHandler != null)
                    PinChangedHandler(this, new PinChangedEventArgs(changeType, currentState, Direction(changeType == SerialPinChange.CDChanged)));
            }
            catch (Exception caught)
            {
                Console.WriteLine("Exception in AseSerialPortAsynch.PinChangedHandler: {0}\n\r {1}",
                                    caught.Message, caught.StackTrace);
                throw;
            }
        }

        private void NotifyErrorReceived(AseSerialPorts.SerialErrorReceivedEventArgs e)
        {
            try
            {
                if (ErrorHandler != null)
                    ErrorHandler(this, e);
            }
            catch (Exception caught)
            {
                Console.WriteLine("Exception in AseSerialPortAsynch.ErrorHandler: {0}\n\r {1}",
                                    caught.Message, caught.StackTrace);
                throw;
            }
        }

        // milliseconds / word time
        // if dataBits == 0, the parity and stopBits parameters are ignored
        static private double CalculateWordTime(int baudRate, int dataBits, Parity parity, StopBits stopBits)
        {
            // With dataBits 0, a character is taken as 8 bits and parity and stop bits are
            // ignored. For example, 9600 baud gives 8000 / 9600 ≈ 0.833 ms.
            if (dataBits == 0)
            {
                return 8.0 * 1000 / baudRate;
            }
            // Bits per character are built up as 1 start bit, the data bits, a parity bit for Odd,
            // Even, Mark or Space, and stop bits.
            dataBits++;  // start bit
            switch (parity)
            {
                case Parity.Odd:
                case Parity.Even:
                case Parity.Mark:
                case Parity.Space:
                    dataBits++;  // parity bit
                    break;
            }
            switch (stopBits)
            {
                case StopBits.One:
                // OnePointFive is counted as a single stop bit, and StopBits.None adds none. For
                // example, 8 data bits, Even parity and Two stop bits give 12 bits, and at 9600
                // baud that is 1.25 ms.
                case StopBits.OnePointFive:
                    dataBits++;  // stop bit
                    break;
                case StopBits.Two:
                    dataBits += 2; // stop bits
                    break;
            }
            return dataBits * 1000.0 / baudRate;
        }

        /// <summary>
        /// Received data always gets RcvDirection. For sends, None stays None, MasterSlave becomes
        /// SlaveMaster, and any other value becomes MasterSlave.
        /// </summary>
        private MessageDirection Direction(bool rcv)
        {
            if (rcv || RcvDirection == MessageDirection.None)
                return RcvDirection;
            if (RcvDirection == MessageDirection.MasterSlave)
                return MessageDirection.SlaveMaster;
            return MessageDirection.MasterSlave;
        }                
  
        #endregion

        private void SerialPort_PinChanged(object sender, AseSerialPorts.SerialPinChangedEventArgs e)
        {
            // Defaults to true, so a Break is reported as asserted. Event types other than CD,
            // CTS, DSR and Break raise no notification.
            bool holding = true;
            lock (LockObject)
            {
                // The null check and the holding-state read are made under the lock. The
                // notifications below run after it is released.
                if (SerialPort == null)
                    return;
                if (e.EventType == SerialPinChange.CDChanged)
                    holding = SerialPort.CDHolding;
                else if (e.EventType == SerialPinChange.CtsChanged)
                    holding = SerialPort.CtsHolding;
                else if (e.EventType == SerialPinChange.DsrChanged)
                    holding = SerialPort.DsrHolding;
            }

            if (e.EventType == SerialPinChange.CDChanged)
            {
                NotifyPinChanged(SerialPinChange.CDChanged, holding);
            }
            if (e.EventType == SerialPinChange.CtsChanged)
            {
                NotifyPinChanged(SerialPinChange.CtsChanged, holding);
            }
            if (e.EventType == SerialPinChange.DsrChanged)
            {
                NotifyPinChanged(SerialPinChange.DsrChanged, holding);
            }
            if (e.EventType == SerialPinChange.Break)
            {
                NotifyPinChanged(SerialPinChange.Break, true);
            }
        }

        private void SerialPort_ErrorReceived(object sender, AseSerialPorts.SerialErrorReceivedEventArgs e)
        {
            NotifyErrorReceived(e);
        }

        #region IDisposable Members

        /// <summary>
        /// Can be called repeatedly, because Disconnect returns early once the port field is null.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released, since the port is only closed through
            // Disconnect.
            if (disposing)
            {
                Disconnect();
            }
        }

        #endregion
    }
}
