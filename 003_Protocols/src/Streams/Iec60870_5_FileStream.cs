/*
 * Exposes a file on a remote IEC 60870-5 outstation as a forward-only Stream. It opens for reading
 * with FileMode.Open and FileAccess.Read, or for writing with FileMode.Create and
 * FileAccess.Write. Construction connects over LAN or serial, sends the opening file request and
 * blocks until the station answers. Each Read, Write and Close then sends a file-transfer request
 * and blocks in WaitComplete on a shared ManualResetEvent. Replies arrive through the monitor's
 * receive event, where a handler checks each one against the current FileState, file name and
 * section number, advances the state and fills the section buffer and checksums. It then either
 * sets the event or records an error state, which WaitComplete turns into an IOException. Reads
 * fetch one section at a time; each Write sends its bytes as one section split into segments, and
 * Close ends a written file with the file checksum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using BaseData.Iec104;
using Protocols.Iec;

namespace Protocols.Streams
{
    /// <summary>
    /// provides a generic view of a sequence of bytes file system access on a remote outstation
    /// </summary>
    public class Iec60870_5_FileStream : Stream
    {
        /// <summary>
        /// Steps of the transfer handshake. Each Send helper sets the state that names the reply it
        /// expects next, and the receive handler ignores any message that does not fit the current
        /// state. Every error state is declared after Close, and Close relies on that order to tell
        /// a healthy transfer from a failed one, so new states must keep that split.
        /// </summary>
        private enum FileStates
        {
            None,
            Start,
            FileReady,
            CallFile,
            SectionReady,
            SectionAck,
            FileAck,
            ReadTransfer,
            Close,
            ErrorOpen,
            ErrorAbort,
            ErrorRead,
            ErrorWrite,
            ErrorClose,
            ErrorBadResponse,
            ErrorNoResponse
        }
        /// <summary>
        /// Written by the Send helpers and by ReportError, and read by WaitComplete once the event
        /// is signalled or the wait times out.
        /// </summary>
        FileStates fileState = FileStates.None;
        /// <summary>
        /// The handshake between the receive handler, which sets it on a matching reply, an error
        /// or a timeout, and the caller blocked in WaitComplete. Every waiting step resets it
        /// before sending, so an earlier signal cannot end the new wait at once. InitHelper
        /// replaces this instance with a fresh one.
        /// </summary>
        private ManualResetEvent fileOpComplete = new ManualResetEvent(false);
        
        public Iec60870_5_FileStream(UInt32 coa, UInt32 inf, FileNames nameFile,
            FileMode mode, FileAccess access, FileShare share,
            Iec104DataLinkOptions dlOptions, bool timeBase, Int32 applicationTimeout,
            int causeOfTransmissionSize, int commonAddressSize, int objectAddressSize, LanParameters lanOptions)
        {
            // A null monitor means no connection could be made; this is reported as
            // FileNotFoundException naming the host and port.
            Iec60870_5_Monitor iecMonitor = Iec60870_5_Monitor.CreatePrimaryLan(dlOptions, timeBase, applicationTimeout,
                    causeOfTransmissionSize, commonAddressSize, objectAddressSize, lanOptions);

            if (iecMonitor == null)
            {
                throw new FileNotFoundException(string.Format(ProtocolStrings.ConnectError, lanOptions.HostName,
                                                              lanOptions.PortNum));
            }
            // IsSerial decides whether InitHelper opens with STARTDT or goes straight to the first
            // file command. It also decides how Send frames each message and how much SendSegments
            // subtracts for the link address.
            IsSerial = false;
            InitHelper(iecMonitor, coa, inf, nameFile, mode, access);
        }

        public Iec60870_5_FileStream(UInt32 coa, UInt32 inf, FileNames nameFile,
            FileMode mode, FileAccess access, FileShare share,
            Iec101DataLinkOptions dlOptions, bool timeBase, Int32 applicationTimeout,
            int causeOfTransmissionSize, int commonAddressSize, int objectAddressSize, SerialParameters serialOptions)
        {
            // Serial counterpart of the LAN constructor; a null monitor here means the port could
            // not be opened.
            Iec60870_5_Monitor iecMonitor = Iec60870_5_Monitor.CreateConnectSerial(null, dlOptions, timeBase, applicationTimeout,
                 causeOfTransmissionSize, commonAddressSize, objectAddressSize, serialOptions, null);
            if (iecMonitor == null)
            {
                throw new FileNotFoundException(string.Format(ProtocolStrings.OpenPortError, serialOptions.PortName));
            }
            IsSerial = true;
            InitHelper(iecMonitor, coa, inf, nameFile, mode, access);
        }

        /// <summary>
        /// Dispatches on FileState. A message of the wrong type for the current state returns
        /// without any change, so unrelated traffic is dropped and the waiting caller keeps
        /// waiting. Only a matching reply, a failed check or a timeout sets the event.
        /// </summary>
        private void IecMonitor_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
        {
            // A timeout reported by the monitor ends whatever wait is in progress with
            // ErrorNoResponse.
            if (e.Timeout)
            {
                FileState = FileStates.ErrorNoResponse;
                FileOpComplete.Set();
                return;
            }
            // Messages that are not IEC application messages, or whose link frame is flagged as an
            // error, are ignored.
            global::Protocols.Iec.ApplicationIec iecApplication = e.Message as global::Protocols.Iec.ApplicationIec;
            if (iecApplication != null && !iecApplication.DataLink.Frame.Error)
            {
                switch (FileState)
                {
                    default:return;

                    // Used only on LAN, after STARTDT. It waits for the U-format confirmation,
                    // then sends the first file command for the chosen direction, and that command
                    // moves FileState on. The event is not set here, so the constructor keeps
                    // waiting for the file reply.
                    case FileStates.Start:
                    if (iecApplication.TypeIdentifier != TypeIdentification.M_Not_Defined)return;
                        DataLinkIec104 dl = iecApplication.DataLink as DataLinkIec104;
                        if (dl != null && ((int)dl.ControlType == (int)BaseData.Iec104.ControlFormat.UFormat && dl.StartDTCon))
                        {
                            if (ReadMode)
                            {
                                SendSelectFile();
                                return;
                            }
                            SendFileReady();
                            return;
                        }

                        break;

                        // Read path, answering select file. A nonzero quality means the station
                        // could not provide the file, recorded as FileNotFound for the error text.
                        // After the checks it calls the file without setting the event, so the
                        // constructor waits on until the section-ready reply.
                        case FileStates.FileReady:
                        if (iecApplication.TypeIdentifier != TypeIdentification.F_FR_NA_1)return;
                        foreach (IecAPObject apObject in iecApplication.ApplicationObjects)
                        {
                            if (apObject.Data.DataQuality != 0UL)
                            {
                                FileStatus = FileStatus.FileNotFound;
                                ReportError(FileStates.ErrorOpen);
                                return;
                            }
                            if (apObject.FileOperation.FileName != NameFile)
                            {
                                ReportError(FileStates.ErrorOpen);
                                return;
                            }
                            LengthFile = apObject.FileOperation.Length;
                        }
                        SendCallFile();
                        break;

                        // Read path, after open or after a positive section ack. The station
                        // announces the next section with F_SR, whose name must equal NameSection,
                        // which the ack has already advanced: after section 1 is accepted, section
                        // 2 is expected. Setting the event releases the constructor or Read.
                        case FileStates.SectionReady:
                        // After the last section is acknowledged the station sends the last section (F_LS) instead.
                        if (iecApplication.TypeIdentifier == TypeIdentification.F_LS_NA_1 && ReadMode) goto case FileStates.ReadTransfer;
                        if (iecApplication.TypeIdentifier != TypeIdentification.F_SR_NA_1)return;
                        foreach (IecAPObject apObject in iecApplication.ApplicationObjects)
                        {
                            if (apObject.Data.DataQuality != 0UL)
                            {
                                ReportError(FileStates.ErrorRead);
                                return;
                            }
                            if (apObject.FileOperation.FileName != NameFile)
                            {
                                ReportError(FileStates.ErrorRead);
                                return;
                            }
                            if (apObject.FileOperation.SectionName != NameSection)
                            {
                                ReportError(FileStates.ErrorRead);
                                return;
                            }
                            LengthFile = apObject.FileOperation.Length;
                        }

                        FileOpComplete.Set();
                        break;

                        // Write path. After file ready, the station calls the file; after section
                        // ready, it calls the section. Either qualifier releases the waiting
                        // caller, and any other qualifier fails the write.
                        case FileStates.CallFile:
                        if (iecApplication.TypeIdentifier != TypeIdentification.F_SC_NA_1)return;
                        foreach (IecAPObject apObject in iecApplication.ApplicationObjects)
                        {
                            Scq scq = new Scq((byte)apObject.Data.DataQuality);
                            if (scq.ScqValue != BaseData.Iec101.ScqValue.RequestFile && scq.ScqValue != BaseData.Iec101.ScqValue.RequestSection)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (apObject.FileOperation.FileName != NameFile)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (apObject.FileOperation.SectionName != NameSection)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            LengthFile = apObject.FileOperation.Length;
                        }

                        FileOpComplete.Set();
                        break;
                    // Write path, acknowledging the last segment of a section. Only a positive
                    // section ack with no error code is accepted.
                    case FileStates.SectionAck:
                        if (iecApplication.TypeIdentifier != TypeIdentification.F_AF_NA_1)return;
                        foreach (IecAPObject apObject in iecApplication.ApplicationObjects)
                        {
                            Afq afq = new Afq((byte)apObject.Data.DataQuality);
                            if (afq.AfqValue != AfqValue.PositiveSection)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (afq.Error != FileError.Default)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (apObject.FileOperation.FileName != NameFile)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (apObject.FileOperation.SectionName != NameSection)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }

                            // Advancing before the event is set means the next Write already
                            // announces the following section number.
                            ++NameSection;
                            FileOpComplete.Set();
                        }

                        break;

                    // Closing a written file: a positive file ack with no error releases Close.
                    // The section name is compared with NameSection, which the last section ack
                    // has already advanced.
                    case FileStates.FileAck:
                        if (iecApplication.TypeIdentifier != TypeIdentification.F_AF_NA_1)return;
                        foreach (IecAPObject apObject in iecApplication.ApplicationObjects)
                        {
                            Afq afq = new Afq((byte)apObject.Data.DataQuality);
                            if (afq.AfqValue != AfqValue.PositiveFile)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (afq.Error != FileError.Default)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (apObject.FileOperation.FileName != NameFile)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            if (apObject.FileOperation.SectionName != NameSection)
                            {
                                ReportError(FileStates.ErrorWrite);
                                return;
                            }
                            FileOpComplete.Set();
                        }
                        break;

                    // Read path, while a section is transferred. F_SG segments fill the buffer and
                    // the section checksum, and F_LS ends either the current section or the whole
                    // file.
                    case FileStates.ReadTransfer:
                        switch (iecApplication.TypeIdentifier)
                        {
                            case TypeIdentification.F_LS_NA_1:
                                foreach (IecAPObject apObject in iecApplication.ApplicationObjects)
                                {
                                    if (apObject.FileOperation.FileName != NameFile)
                                    {
                                        ReportError(FileStates.ErrorRead);
                                        return;
                                    }
                                    if (apObject.FileOperation.SectionName != NameSection)
                                    {
                                        ReportError(FileStates.ErrorRead);
                                        return;
                                    }
                                    // The quality word carries the last-section qualifier in its
                                    // low byte and the checksum in its high byte.
                                    Lsq lsq = (Lsq)AseBitArray.LOByte((ushort)apObject.Data.DataQuality);
                                    byte checkSum = AseBitArray.HIByte((ushort)apObject.Data.DataQuality);
                                    switch(lsq)
                                    {
                                        // Whole file finished: the station's checksum must equal
                                        // the byte sum of all accepted section checksums. A match
                                        // sets Eof, sends the positive file ack and wakes Read. A
                                        // mismatch sends a negative ack and then fails the read.
                                        case Lsq.FileTransfer:
                                    if (checkSum != CheckSumFile)
                                    {
                                    SendFileNegativeAck();
                                    ReportError(FileStates.ErrorRead);
                                    return;
                                    }
                                    Eof = true;
                                    SendFilePositiveAck();
                                    FileOpComplete.Set();
                                            break;

                                        // Section finished. On a checksum match, the section
                                        // checksum is folded into the file checksum, the section
                                        // is acked (state SectionReady) and NameSection moves on.
                                        // The event stays unset, so Read keeps waiting for the
                                        // next F_SR or the final F_LS. Example: section checksums
                                        // 0xF0 and 0x20 give a file checksum of 0x10 once the byte
                                        // wraps.
                                        case Lsq.SectionTransfer:
                                    if (checkSum != CheckSumSection)
                                    {
                                        SendSectionNegativeAck();
                                        ReportError(FileStates.ErrorRead);
                                        return;
                                    }
                                    CheckSumFile += CheckSumSection;
                                    SendSectionPositiveAck();
                                    ++NameSection;
                                            break;

                                    }
                                }
                                break;
                                
								case TypeIdentification.F_SG_NA_1:
                                foreach (IecAPObject apObject in iecApplication.ApplicationObjects)
                                {
                                    if (apObject.FileOperation.FileName != NameFile)
                                    {
                                        ReportError(FileStates.ErrorRead);
                                        return;
                                    }
                                    if (apObject.FileOperation.SectionName != NameSection)
                                    {
                                        ReportError(FileStates.ErrorRead);
                                        return;
                                    }
                                    // Overwritten by the length field of each segment in turn.
                                    LengthFile = apObject.FileOperation.Length;
                                    ByteVector data = (ByteVector)apObject.Data;
                                    // Every data byte is added into the byte checksum, which wraps
                                    // modulo 256 in the default unchecked context: 0x80 plus 0x90
                                    // is 0x110, stored as 0x10.
                                    foreach (byte val in data.Items)
                                    {
                                        CheckSumSection += (byte)val;
                                        BlockingBuffer.Add((byte)val);
                                    }
                                }
                                break;
                                    
                        }
                        break;
                }
            }
        }

        #region Stream overrides and members

        /// <summary>
        /// Shared tail of both constructors. It resets the buffer, starts section numbering at 1,
        /// maps mode and access to a direction, subscribes the handler, sends the opening request
        /// and blocks until it is answered. Only Open with Read and Create with Write are accepted;
        /// any other combination throws NotSupportedException.
        /// </summary>
        private void InitHelper(Iec60870_5_Monitor iecMonitor, UInt32 coa, UInt32 inf, FileNames nameFile,
            FileMode mode, FileAccess access)
        {

            fileOpComplete = new ManualResetEvent(false);
            BlockingBuffer = new List<byte>();
            BlockingPosition = 0;
            Coa = coa;
            Inf = inf;
            NameFile = nameFile;
            NameSection = 1;

            switch (mode)
            {
                case FileMode.Open:
                    if (access == FileAccess.Read)
                    {
                        ReadMode = true;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                    break;

                case FileMode.Create:
                    if (access == FileAccess.Write)
                    {
                        ReadMode = false;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                    break;

                default:
                    throw new NotSupportedException();
            }
            // The handler is subscribed before the first send, so the handler is already in place
            // for the first reply.
            IecMonitor = iecMonitor;
            IecMonitor.ReceiveCompleteHandler +=
                new EventHandler<ProtocolDataEventArgs>(IecMonitor_ReceiveCompleteHandler);

            // Serial links start directly with the file command. LAN starts with STARTDT, and the
            // handler sends the file command once it is confirmed.
            FileOpComplete.Reset();
            if (IsSerial)
            {
                if (ReadMode)
                {
                    SendSelectFile();
                }
                else
                {
                    SendFileReady();
                }
            }
            else
            {
                SendStartDT();
            }
            try
            {
                // Throws IOException if the station reports an error or does not answer within
                // ApplicationTimeout.
                WaitComplete();
            }
            catch (IOException)
            {
                // No stream is returned to be closed, so the monitor is shut down here.
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw;
            }
        }

        public override bool CanRead
        {
            get { return true;}
        }

        /// <summary>
        /// Data moves strictly forward, section by section, so Length, Position, Seek and SetLength
        /// all throw NotSupportedException.
        /// </summary>
        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only checks that the stream is still open; each Write has already been sent and
        /// acknowledged before it returns.
        /// </summary>
        public override void Flush()
        {
            if (IecMonitor == null)
            {
                throw new IOException(ProtocolStrings.StreamClosed);
            }

        }

        /// <summary>
        /// Copies from the current section buffer. When the buffer runs out before end of file, it
        /// calls the next section and blocks until that section is delivered and its checksum
        /// accepted. Example: with sections of 300 and 100 bytes, Read(buffer, 0, 350) copies 300
        /// bytes, calls section 2, waits, copies 50 and returns 350. A return below count means end
        /// of file, and 0 means nothing was left.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (IecMonitor == null)
            {
                throw new IOException(ProtocolStrings.StreamClosed);
            }

            int i;
            for (i = 0; i < count; ++i)
            {
            if (BlockingPosition >= BlockingBuffer.Count)
            {
            if (Eof)break;
                // A fresh buffer and a zeroed checksum per section, so the checksum compared in
                // the handler covers only this section's bytes.
                BlockingBuffer = new List<byte>();
                BlockingPosition = 0;
                CheckSumSection = 0;
                FileOpComplete.Reset();
                SendCallSection();
                WaitComplete();
            }
            // After the wait the buffer can still be empty, for example when the station answers
            // with the file's last section, so the loop stops there.
            if (BlockingPosition >= BlockingBuffer.Count)break;
            buffer[offset+i] = BlockingBuffer[BlockingPosition++];
            }
            return i;

        }

        /// <summary>
        /// Each call sends one whole section. It announces the byte count, waits for the station to
        /// call the section, sends the segments and the last segment, then waits for the positive
        /// section ack. A zero-byte call still sends an empty section.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (IecMonitor == null)
            {
                throw new IOException(ProtocolStrings.StreamClosed);
            }
            BlockingBuffer = new List<byte>();
            BlockingPosition = 0;
            for(int i = 0; i < count; ++i)
            {
                // CheckSumSection starts at 0 here because SendLastSegment clears it after every
                // section.
                CheckSumSection += buffer[offset+i];
                BlockingBuffer.Add(buffer[offset+i]);
            }
            
            // The first wait ends when the station calls the section; the second ends on the
            // section ack.
            FileOpComplete.Reset();
            SendSectionReady();
            WaitComplete();
            FileOpComplete.Reset();
            SendSegments();
            WaitComplete();
        }

        public override void Close()
        {
            // Closed already, or by an I/O error: nothing is left to close.
            if (IecMonitor == null)
            {
                return;
            }

            // A written file ends with its last section, unless a section failed; the monitor closes either way.
            try
            {
                // FileState < ErrorOpen holds for every non-error state because all error states
                // follow Close in the enum.
                if (!ReadMode && FileState < FileStates.ErrorOpen)
                {
                    FileOpComplete.Reset();
                    SendLastSection();
                    WaitComplete();
                }
            }
            finally
            {
                base.Close();
                IecMonitor.Disconnect(true);
                IecMonitor = null;
            }
        }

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
        private ManualResetEvent FileOpComplete
        {
            get
            {
                return fileOpComplete;
            }
            set
            {
                fileOpComplete = value;
            }
        }

        /// <summary>
        /// Records the error state and wakes the waiter, which raises the matching IOException.
        /// Callers return right after, so no further objects of that message are examined.
        /// </summary>
        private void ReportError(FileStates fileState)
        {
            FileState = fileState;
            FileOpComplete.Set();
        }

        private void WaitComplete()
        {
            // File transfer (cause 13) gets no application timer, so the wait is bounded here.
            if (!FileOpComplete.WaitOne(IecMonitor.ApplicationTimeout))
                FileState = FileStates.ErrorNoResponse;
            // Non-error states return normally; each error state throws an IOException whose text
            // includes FileStatus. FileStatus moves from Success only when opening for reading
            // finds no file.
            switch (FileState)
            {
                default:return;

                case FileStates.ErrorBadResponse:
                    throw new IOException(ProtocolStrings.BadResponse);

                case FileStates.ErrorNoResponse:
                    throw new IOException(ProtocolStrings.NoResponse);

                case FileStates.ErrorOpen:
                    throw new IOException(string.Format(ProtocolStrings.OpenError, Enums.EnumDescription(FileStatus)));

                case FileStates.ErrorAbort:
                    throw new IOException(string.Format(ProtocolStrings.AbortError, Enums.EnumDescription(FileStatus)));

                case FileStates.ErrorRead:
                    throw new IOException(string.Format(ProtocolStrings.ReadError, Enums.EnumDescription(FileStatus)));

                case FileStates.ErrorWrite:
                    throw new IOException(string.Format(ProtocolStrings.WriteError, Enums.EnumDescription(FileStatus)));

                case FileStates.ErrorClose:
                    throw new IOException(string.Format(ProtocolStrings.CloseError, Enums.EnumDescription(FileStatus)));
            }
        }


        /// <summary>
        /// Serial links send confirmed user data. LAN sends an I-format message: the monitor's Send
        /// returns false while it cannot take the frame, and the loop retries every 10 ms for up to
        /// ApplicationTimeout milliseconds. If it still fails, nothing is thrown here, and the
        /// missing reply surfaces as a timeout in WaitComplete.
        /// </summary>
        private void Send(TypeIdentification typeId, Vsq vsq, Cot cot, byte cotOrigin, UInt32 coa, IecAPObjectCollection applicationObjects, object context)
        {
            if (IsSerial)
            {
                IecMonitor.Send(DLFunction.ReqUserDataConfirm, typeId, vsq, cot, cotOrigin, coa, applicationObjects, context);
            }
            else
            {
                // A full k window refuses the I-frame until the station acknowledges.
                for (int waited = 0; !IecMonitor.Send(UFormatTypes.None, typeId, vsq, cot, cotOrigin, coa, applicationObjects, context)
                    && waited < IecMonitor.ApplicationTimeout; waited += 10)
                    Thread.Sleep(10);
            }
            // No wait here: the receive handler sends too, and the caller waits in WaitComplete.
        }

        /// <summary>
        /// Sets Start before sending, so the handler is ready to match the STARTDT confirmation.
        /// </summary>
        private bool SendStartDT()
        {
            FileState = FileStates.Start;

            try
            {
                IecMonitor.Send(UFormatTypes.StartDTAct, TypeIdentification.M_Not_Defined, null, null, 0, 0, null, null);
            }
            catch (IOException ex)
            {
                // Clearing IecMonitor makes every later Read, Write and Flush throw StreamClosed
                // and makes Close return at once. The other Send helpers repeat this pattern.
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }
		
        /// <summary>
        /// Opens for reading: selects NameFile, section 1. FileState is set before the send, so the
        /// handler expects the F_FR reply.
        /// </summary>
        private bool SendSelectFile()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)
            new Scq(ScqValue.SelectFile)),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.FileReady;
            try
            {
                Send(TypeIdentification.F_SC_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Calls the file that was just reported ready; the next expected reply is the F_SR
        /// announcing a section.
        /// </summary>
        private bool SendCallFile()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)
            new Scq(ScqValue.RequestFile)),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.SectionReady;
            try
            {
                Send(TypeIdentification.F_SC_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }
        
        /// <summary>
        /// Calls section NameSection; the station is expected to answer with F_SG segments and then
        /// F_LS.
        /// </summary>
        private bool SendCallSection()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)
            new Scq(ScqValue.RequestSection)),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.ReadTransfer;
            try
            {
                Send(TypeIdentification.F_SC_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Accepts section NameSection. The state returns to SectionReady to expect the next F_SR
        /// or the file's F_LS, which the handler routes to ReadTransfer.
        /// </summary>
        private bool SendSectionPositiveAck()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)
            new Afq(AfqValue.PositiveSection)),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.SectionReady;
            try
            {
                Send(TypeIdentification.F_AF_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Rejects the section with a checksum error just before the read is failed.
        /// </summary>
        private bool SendSectionNegativeAck()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)
            new Afq(AfqValue.NegativeSection, FileError.ChecksumError)),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.SectionReady;
            try
            {
                Send(TypeIdentification.F_AF_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Accepts the whole file; in state Close the handler ignores all further messages.
        /// </summary>
        private bool SendFilePositiveAck()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)
            new Afq(AfqValue.PositiveFile)),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.Close;
            try
            {
                Send(TypeIdentification.F_AF_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Rejects the whole file with a checksum error just before the read is failed.
        /// </summary>
        private bool SendFileNegativeAck()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)
            new Afq(AfqValue.NegativeFile, FileError.ChecksumError)),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.SectionReady;
            try
            {
                Send(TypeIdentification.F_AF_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Opens for writing: announces the file with zero quality, then waits in CallFile for the
        /// station to call it.
        /// </summary>
        private bool SendFileReady()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)0),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.CallFile;
            try
            {
                Send(TypeIdentification.F_FR_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Announces section NameSection with the buffered byte count as its length. CallFile is
        /// reused, because the station's answer is a call-section F_SC that is handled there.
        /// </summary>
        private bool SendSectionReady()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, (byte)0),
            Inf, new IecFileOperation(NameFile, NameSection, (uint)BlockingBuffer.Count)));

            FileState = FileStates.CallFile;
            Send(TypeIdentification.F_SR_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            return true;
        }

        private bool SendSegments()
        {
            // Segment payload size: the larger cause, common-address and object-address fields are
            // subtracted from 234, as is the link address on serial. Example: sizes 2, 2 and 3
            // give 234-1-1-2 = 230, or 229 on serial with a 1-byte link address.
            int nbyte = 234
				- (IecMonitor.CauseOfTransmissionSize-1)
				- (IecMonitor.CommonAddressSize-1)
				- (IecMonitor.ObjectAddressSize-1);
			
            if (IsSerial)
            {
                nbyte -=((Iec101DataLinkOptions)IecMonitor.DLOptions).AddressSize;
            }
			
			while (BlockingPosition < BlockingBuffer.Count)
            {
                // Once shortened for the tail, nbyte stays at that size, which only affects the
                // final segment. Example: 1000 bytes at 230 are sent as four segments of 230 and
                // one of 80.
                nbyte = Math.Min(nbyte, BlockingBuffer.Count - BlockingPosition);
                IecAPObjectCollection apObjects = new IecAPObjectCollection();
                byte[] block = new byte[nbyte];
                BlockingBuffer.CopyTo(BlockingPosition, block, 0, nbyte);
                AseTypeData apData = new AseTypeData(new ByteVector(block));
                // The segment's length travels in the quality field.
                apData.DataQuality = (UInt64)nbyte;
                apObjects.Add(new IecAPObject(apData,
                Inf, new IecFileOperation(NameFile, NameSection, 0)));
                try
                {
                    Send(TypeIdentification.F_SG_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
                }
                catch (IOException ex)
                {
                    IecMonitor.Disconnect(true);
                    IecMonitor = null;
                    throw ex;
                }
                BlockingPosition += nbyte;
            }
            SendLastSegment();
            return true;
        }

        /// <summary>
        /// Ends the section with its checksum, folds that checksum into the file checksum and
        /// clears it for the next Write. The station is then expected to send a positive section
        /// ack.
        /// </summary>
        private bool SendLastSegment()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            ushort lsqAndChecksum = AseBitArray.MakeWord((byte)Lsq.SectionTransfer, CheckSumSection);
            CheckSumFile += CheckSumSection;
            CheckSumSection = 0;
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, lsqAndChecksum),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.SectionAck;
            try
            {
                Send(TypeIdentification.F_LS_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Ends the file with the byte sum of all section checksums. NameSection is already one
        /// past the last written section, which is the same value the FileAck check compares.
        /// </summary>
        private bool SendLastSection()
        {
            IecAPObjectCollection apObjects = new IecAPObjectCollection();
            ushort lsqAndChecksum = AseBitArray.MakeWord((byte)Lsq.FileTransfer, CheckSumFile);
            apObjects.Add(new IecAPObject(new AseTypeData(0, 0, lsqAndChecksum),
            Inf, new IecFileOperation(NameFile, NameSection, 0)));

            FileState = FileStates.FileAck;
            try
            {
                Send(TypeIdentification.F_LS_NA_1, new Vsq(false, 1), new Cot(Cause.FileTransfer), 0, Coa, apObjects, null);
            }
            catch (IOException ex)
            {
                IecMonitor.Disconnect(true);
                IecMonitor = null;
                throw ex;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Null once the stream is closed or a send has failed; every public operation checks this
        /// first.
        /// </summary>
        private Iec60870_5_Monitor IecMonitor { get; set; }
        private bool IsSerial { get; set; }
        private bool ReadMode { get; set; }
        private UInt32 Coa { get; set; }
        private UInt32 Inf { get; set; }
        /// <summary>
        /// Every reply's file name is compared with this value, and a mismatch fails the current
        /// step.
        /// </summary>
        private FileNames NameFile { get; set; }
        /// <summary>
        /// Starts at 1 and advances after each accepted section, in both directions; as a byte it
        /// wraps after 255.
        /// </summary>
        private byte NameSection { get; set; }
        private UInt32 LengthFile { get; set; }
        /// <summary>
        /// Byte sum of the accepted or sent section checksums, wrapping modulo 256.
        /// </summary>
        private byte CheckSumFile { get; set; }
        private byte CheckSumSection { get; set; }
        /// <summary>
        /// Holds the bytes of the current section only: the bytes received so far on read, or the
        /// bytes of one Write call on write.
        /// </summary>
        private List<byte> BlockingBuffer { get; set; }
        private Int32 BlockingPosition { get; set; }
		/// <summary>
		/// Stays Success unless opening for reading finds no file; it supplies the detail text for
		/// every error that WaitComplete raises.
		/// </summary>
		FileStatus fileStatus = FileStatus.Success;
        /// <summary>
        /// Set only when the station's file checksum matches; after that, Read stops calling
        /// sections.
        /// </summary>
        bool eof = false;
		private FileStatus FileStatus
        {
            get { return fileStatus; }
            set { fileStatus = value;}

        }
		private bool Eof
        {
            get { return eof; }
            set { eof = value; }

        }

	}
}
