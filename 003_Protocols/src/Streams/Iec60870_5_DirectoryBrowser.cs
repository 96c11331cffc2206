namespace Protocols.Streams;

using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using BaseData.Iec104;
using Protocols.Iec;

/// <summary>
/// A simple high level IEC mechanism for reading a directory. This is primarily used to hide the
/// complexity of the protocol format from the user.
/// </summary>
public class Iec60870_5_DirectoryBrowser
{
    #region Fields

    private FileStates fileState;
    private FileStatus fileStatus;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets or sets the monitor used to send and receive messages
    /// </summary>
    private Iec60870_5_Monitor IecMonitor { get; set; }

    /// <summary>
    /// Gets or sets flag indicating whether the channel is a serial port
    /// </summary>
    private bool IsSerial { get; set; }

    /// <summary>
    /// Gets or sets the coa in the file name.
    /// </summary>
    private uint Coa { get; set; }

    /// <summary>
    /// Gets or sets the inf parameter in the file name.
    /// </summary>
    private uint Inf { get; set; }

    /// <summary>
    /// Gets or sets the file name.
    /// </summary>
    private FileNames NameFile { get; set; }

    /// <summary>
    /// Gets or sets file operation state.
    /// </summary>
    private FileStates FileState
    {
        get
        {
            return fileState;
        }

        set
        {
            fileState = value;
        }
    }

    /// <summary>
    /// Gets or sets a flag indicating the file operation is complete.
    /// </summary>
    private System.Threading.ManualResetEvent fileOpComplete = new System.Threading.ManualResetEvent(false);
    private System.Threading.ManualResetEvent FileOpComplete
    {
        get
        {
            return this.fileOpComplete;
        }

        set
        {
            fileOpComplete = value;
        }
    }

    /// <summary>
    /// The finished file operation status
    /// </summary>
    private FileStatus FileStatus
    {
        get
        {
            return fileStatus;
        }

        set
        {
            fileStatus = value;
        }
    }

    /// <summary>
    /// Gets or sets a container of file objects
    /// </summary>
    public IecAPObjectCollection ApObjects { get; set; }

    #endregion Properties

    /// <summary>
    /// Initializes a new instance of the <see cref="Iec60870_5_DirectoryBrowser"/> class.
    /// </summary>
    /// <param name="coa">The coa in the file name</param>
    /// <param name="inf">The inf in the file name</param>
    /// <param name="nameFile">Name of the file</param>
    /// <param name="dlOptions">Data link layer options</param>
    /// <param name="timeBase">timeBase format of information objects sent: Set to 2 for a CP24Time2a value, 3 for a CP56Time2a value, False otherwise</param>
    /// <param name="applicationTimeout">Used for slave station monitoring only.  Sets the time to wait for an application response to dataLink requests.</param>
    /// <param name="causeOfTransmissionSize">size in bytes of 101 cause of transmission according to standard: 1 octet is default, 2 is allowed</param>
    /// <param name="commonAddressSize">size in bytes of 101 common address according to standard: 1 octet is default, 2 is allowed</param>
    /// <param name="objectAddressSize">size in bytes of 101 object address according to standard: 3 octets is default, 2 and 1 are allowed</param>
    /// <param name="lanOptions">TCP network parameters</param>
    public Iec60870_5_DirectoryBrowser(uint coa, uint inf, FileNames nameFile, Iec104DataLinkOptions dlOptions, bool timeBase, int applicationTimeout, int causeOfTransmissionSize, int commonAddressSize, int objectAddressSize, LanParameters lanOptions)
    {
        Iec60870_5_Monitor iecMonitor = Iec60870_5_Monitor.CreatePrimaryLan(dlOptions, timeBase, applicationTimeout, causeOfTransmissionSize, commonAddressSize, objectAddressSize, lanOptions);
        IsSerial = false;

        if (iecMonitor == null)
        {
            throw new System.IO.FileNotFoundException(string.Format(ProtocolStrings.ConnectError, lanOptions.HostName, lanOptions.PortNum));
        }

        InitHelper(iecMonitor, coa, inf, nameFile);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Iec60870_5_DirectoryBrowser"/> class.
    /// </summary>
    /// <param name="coa">The coa in the file name</param>
    /// <param name="inf">The inf in the file name</param>
    /// <param name="nameFile">Name of the file</param>
    /// <param name="dlOptions">Data link layer options</param>
    /// <param name="timeBase">timeBase format of information objects sent: Set to 2 for a CP24Time2a value, 3 for a CP56Time2a value, False otherwise</param>
    /// <param name="applicationTimeout">Used for slave station monitoring only.  Sets the time to wait for an application response to dataLink requests.</param>
    /// <param name="causeOfTransmissionSize">size in bytes of 101 cause of transmission according to standard: 1 octet is default, 2 is allowed</param>
    /// <param name="commonAddressSize">size in bytes of 101 common address according to standard: 1 octet is default, 2 is allowed</param>
    /// <param name="objectAddressSize">size in bytes of 101 object address according to standard: 3 octets is default, 2 and 1 are allowed</param>
    /// <param name="serialOptions">serial port parameters</param>
    public Iec60870_5_DirectoryBrowser(uint coa, uint inf, FileNames nameFile, Iec101DataLinkOptions dlOptions, bool timeBase, int applicationTimeout, int causeOfTransmissionSize, int commonAddressSize, int objectAddressSize, SerialParameters serialOptions)
    {
        Iec60870_5_Monitor iecMonitor = Iec60870_5_Monitor.CreateConnectSerial(
            null, dlOptions, timeBase, applicationTimeout, causeOfTransmissionSize, commonAddressSize, objectAddressSize, serialOptions, null);

        IsSerial = true;

        if (iecMonitor == null)
        {
            throw new System.IO.FileNotFoundException(string.Format(ProtocolStrings.OpenPortError, serialOptions.PortName));
        }

        InitHelper(iecMonitor, coa, inf, nameFile);
    }

    /// <summary>
    /// Sequence file operations to read a directory.
    /// </summary>
    public IecAPObjectCollection ReadDirectory()
    {
        if (IecMonitor == null)
        {
            throw new System.IO.IOException(ProtocolStrings.StreamClosed);
        }

        // The event is reset before any request goes out so a completion signalled by an earlier
        // operation cannot release this wait early.
        FileOpComplete.Reset();
        // Each read lists the directory anew; the collection an earlier read returned is kept.
        ApObjects = new IecAPObjectCollection();

        // A serial link has no start handshake, so the directory call goes out at once; over TCP
        // the call is sent only after the station confirms StartDT.
        if (IsSerial)
        {
            SendCallDirectory();
        }
        else
        {
            SendStartDT();
        }

        WaitComplete();

        return ApObjects;
    }

    /// <summary>
    /// Dispose file.
    /// </summary>
    public void Close()
    {
        if (IecMonitor == null)
        {
            throw new System.IO.IOException(ProtocolStrings.StreamClosed);
        }

        // Over TCP, data transfer is stopped with StopDT before the link is dropped; a serial link
        // has no such handshake.
        if (!IsSerial)
        {
            FileOpComplete.Reset();
            SendStopDT();
            WaitComplete();
        }

        // Shut down the monitor
        IecMonitor.Disconnect(true);
        // Clearing the monitor makes any later ReadDirectory or Close call throw a stream-closed
        // IOException.
        IecMonitor = null;
    }

    #region Event Functions

    /// <summary>
    /// Handle monitor receive complete event.
    /// Process received messages depending on the current file operation state.
    /// If the monitor times out, fileOpComplete is set and a file status of none is returned.
    /// </summary>
    /// <param name="sender">The message sender</param>
    /// <param name="e">The message arguments</param>
    private void IecMonitor_ReceiveCompleteHandler(object? sender, ProtocolDataEventArgs e)
    {
        // A timeout ends any pending wait with a no-response error, whatever state the operation
        // is in.
        if (e.Timeout)
        {
            FileState = FileStates.ErrorNoResponse;
            FileOpComplete.Set();
            return;
        }

        if (e.Message is not ApplicationIec rxApp)
        {
            return;
        }

        // check for bad message
        DataLinkIec104 dataLink;
        // Frames flagged with a link-level error are dropped without changing state; the wait then
        // ends only on a later good frame or a timeout.
        if (rxApp.DataLink.Frame.Error)
        {
            return;
        }

        // Only the state set by the last Send* call decides how a frame is read, so a reply that
        // arrives in the wrong state is ignored rather than misread.
        switch (FileState)
        {
        case FileStates.Start:
            // Start and stop confirmations are U-format frames that carry no ASDU, which shows up
            // here as a type identifier of zero.
            if (rxApp.TypeIdentifier != 0)
            {
                break;
            }

            dataLink = rxApp.DataLink as DataLinkIec104;
            if (dataLink == null ||
                dataLink.ControlType != ControlFormat.UFormat ||
                !dataLink.StartDTCon)
            {
                break;
            }

            SendCallDirectory();
            break;
        case FileStates.Stop:
            if (rxApp.TypeIdentifier != 0)
            {
                break;
            }

            dataLink = rxApp.DataLink as DataLinkIec104;
            if (dataLink == null ||
                dataLink.ControlType != ControlFormat.UFormat ||
                !dataLink.StopDTCon)
            {
                break;
            }

            // A StopDT confirmation ends the wait in Close.
            FileOpComplete.Set();
            break;
        case FileStates.CallDirectory:
            switch (rxApp.Cot.Cause)
            {

            case Cause.Request:
                if (rxApp.TypeIdentifier != TypeIdentification.F_DR_TA_1)
                {
                    break;
                }

                // Entries are kept even when the same frame also holds the last one, because the
                // whole frame is added before the flags are checked.
                ApObjects.AddRange(rxApp.ApplicationObjects);

                foreach (IecAPObject apObj in rxApp.ApplicationObjects)
                {
                    Statusof status = (Statusof)apObj.Data.DataQuality;
                    // The Quality_Coll bit of an entry's status marks the end of the directory;
                    // the break leaves only the foreach, and the count check below still runs.
                    if ((status & Statusof.Lfd) != 0)
                    {
                        FileOpComplete.Set();
                        break;
                    }
                }

                // An empty response also ends the directory, so a station with no files still
                // completes the wait instead of timing out.
                if (rxApp.ApplicationObjects.Count != 0)
                {
                    break;
                }

                FileOpComplete.Set();

                break;
            // Each of these rejection causes ends the request as a bad response, which
            // WaitComplete raises as an IOException.
            case Cause.UnknownCommonAddress:
            case Cause.UnknownIoa:
            case Cause.UnknownTypeIdentification:
            case Cause.UnknownCot:
                FileState = FileStates.ErrorBadResponse;
                FileOpComplete.Set();
                break;
            }

            break;
        }
    }

    #endregion Events

    /// <summary>
    /// Common constructor initialization
    /// </summary>
    /// <param name="iecMonitor">monitor to use for communications</param>
    /// <param name="coa">The coa in the file name</param>
    /// <param name="inf">The inf in the file name</param>
    /// <param name="nameFile">Name of the file</param>
    private void InitHelper(Iec60870_5_Monitor iecMonitor, uint coa, uint inf, FileNames nameFile)
    {
        // This replaces the event created by the field initializer, so every constructor path
        // starts with the event unsignalled.
        FileOpComplete = new System.Threading.ManualResetEvent(false);
        ApObjects = new IecAPObjectCollection();

        Coa = coa;
        Inf = inf;
        NameFile = nameFile;

        // set the receive handler
        IecMonitor = iecMonitor;
        // The handler is attached last, after the state it reads has been set up, so it never runs
        // against null members.
        IecMonitor.ReceiveCompleteHandler += new System.EventHandler<ProtocolDataEventArgs>(IecMonitor_ReceiveCompleteHandler);
    }

    /// <summary>
    /// Helper function for setting a file error code and begin waiting for completion.
    /// </summary>
    /// <param name="fileState">file operation state</param>
    private void ReportError(FileStates fileState)
    {
        FileState = fileState;
        FileOpComplete.Set();
    }

    /// <summary>
    /// Blocks until a file operation has completed or a timeout occurs.  Throws an exception if an error occurs.
    /// </summary>
    private void WaitComplete()
    {
        // This waits with no time limit of its own and returns only when the handler or
        // ReportError sets the event, for example after a monitor timeout.
        FileOpComplete.WaitOne();
        // Any state that is not an error falls through, so a normal completion returns without
        // throwing.
        switch (FileState)
        {
        case FileStates.ErrorBadResponse:
            throw new System.IO.IOException(ProtocolStrings.BadResponse);
        case FileStates.ErrorNoResponse:
            throw new System.IO.IOException(ProtocolStrings.NoResponse);
        case FileStates.ErrorOpen:
            throw new System.IO.IOException(string.Format(ProtocolStrings.OpenError, Enums.EnumDescription(FileStatus)));
        case FileStates.ErrorAbort:
            throw new System.IO.IOException(string.Format(ProtocolStrings.AbortError, Enums.EnumDescription(FileStatus)));
        case FileStates.ErrorRead:
            throw new System.IO.IOException(string.Format(ProtocolStrings.ReadError, Enums.EnumDescription(FileStatus)));
        case FileStates.ErrorWrite:
            throw new System.IO.IOException(string.Format(ProtocolStrings.WriteError, Enums.EnumDescription(FileStatus)));
        case FileStates.ErrorClose:
            throw new System.IO.IOException(string.Format(ProtocolStrings.CloseError, Enums.EnumDescription(FileStatus)));
        }
    }

    /// <summary>
    /// Helper to send messages and handle exceptions.
    /// </summary>
    /// <param name="typeId">IEC 101 type identification</param>
    /// <param name="vsq">variable special qualifier</param>
    /// <param name="cot">cause of transmission</param>
    /// <param name="cotOrigin">8-bit origin of cause of transmission optionality</param>
    /// <param name="coa">IEC 101 Common Application Address (station Address)</param>
    /// <param name="applicationObjects">a collection of application objects</param>
    /// <param name="context">context of sending message</param>
    private void Send(TypeIdentification typeId, Vsq vsq, Cot cot, byte cotOrigin, uint coa, IecAPObjectCollection applicationObjects, object context)
    {
        // A serial link sends through a data-link function code, while TCP sends with no U-format
        // type so the frame goes out as an ASDU.
        if (IsSerial)
        {
            IecMonitor.Send(DLFunction.ReqUserDataConfirm, typeId, vsq, cot, cotOrigin, coa, applicationObjects, context);
            return;
        }

        IecMonitor.Send(UFormatTypes.None, typeId, vsq, cot, cotOrigin, coa, applicationObjects, context);
    }

    /// <summary>
    /// Build and Sends the actual 104 start-gun.
    /// </summary>
    /// <returns>true if no file timeout</returns>
    private bool SendStartDT()
    {
        FileState = FileStates.Start;
        try
        {
            IecMonitor.Send(UFormatTypes.StartDTAct, TypeIdentification.M_Not_Defined, null, null, 0, 0, null, null);
        }
        catch (System.IO.IOException e)
        {
            // On a send failure the monitor is torn down and cleared before the exception is
            // rethrown, so this instance cannot be used again.
            IecMonitor.Disconnect(true);
            IecMonitor = null;
            throw e;
        }

        return true;
    }

    /// <summary>
    /// Build and Sends the actual 104 stop-gun.
    /// </summary>
    /// <returns>true if no file timeout</returns>
    private bool SendStopDT()
    {
        FileState = FileStates.Stop;
        try
        {
            IecMonitor.Send(UFormatTypes.StopDTAct, TypeIdentification.M_Not_Defined, null, null, 0, 0, null, null);
        }
        catch (System.IO.IOException e)
        {
            IecMonitor.Disconnect(true);
            IecMonitor = null;
            throw e;
        }

        return true;
    }

    /// <summary>
    /// Build and Sends the actual call directory
    /// </summary>
    /// <returns>true if no file timeout</returns>
    private bool SendCallDirectory()
    {
        IecAPObjectCollection ioc = new IecAPObjectCollection();

        // create a call file request
        ioc.Add(new IecAPObject(new AseTypeData(0, 0, (byte)new Scq(ScqValue.Default)), Inf, new IecFileOperation(NameFile, 1, 0)));

        // send the request
        FileState = FileStates.CallDirectory;

        try
        {
            // The request goes to common address Coa as ASDU 122 with a single object, which
            // matches the one entry added above.
            Send(TypeIdentification.F_SC_NA_1, new Vsq(false, 1), new Cot(Cause.Request), 0, Coa, ioc, null);
        }
        // outbound messages can throw IO Exceptions and time-out if a device is offline.
        catch (System.IO.IOException e)
        {
            IecMonitor.Disconnect(true);
            IecMonitor = null;
            throw e;
        }

        return true;
    }

    /// <summary>
    /// Possible file operation states
    /// </summary>
    private enum FileStates
    {
        /// <summary>
        /// file operation none
        /// </summary>
        None,

        /// <summary>
        /// file operation start called
        /// </summary>
        Start,

        /// <summary>
        /// file operation stop called
        /// </summary>
        Stop,

        /// <summary>
        /// file operation call contents called
        /// </summary>
        CallDirectory,

        /// <summary>
        /// file operation error open
        /// </summary>
        ErrorOpen,

        /// <summary>
        /// file operation error abort
        /// </summary>
        ErrorAbort,

        /// <summary>
        /// file operation error read
        /// </summary>
        ErrorRead,

        /// <summary>
        /// file operation error write
        /// </summary>
        ErrorWrite,

        /// <summary>
        /// file operation error close
        /// </summary>
        ErrorClose,

        /// <summary>
        /// bad response from IEC device
        /// </summary>
        ErrorBadResponse,

        /// <summary>
        /// no response from IEC device
        /// </summary>
        ErrorNoResponse
    }
}
