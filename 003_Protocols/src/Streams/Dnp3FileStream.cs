/*
 * Exposes a file on a remote DNP3 device as a forward-only Stream, carrying reads and writes as
 * file-transfer requests over a LAN or serial link. A constructor connects a monitor, and
 * InitHelper builds the shared FileOps record, then sends an authenticate or open request. Every
 * request goes through Send, which resets FileOpComplete, sends, and blocks until
 * Dnp3Monitor_ReceiveCompleteHandler signals. That handler reads each reply against FileState,
 * updates FileOps, the block buffer and the status, and may itself send a follow-on open, abort or
 * poll. After the wait, Send turns an error state into an IOException, and a null monitor marks
 * the stream as closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Globalization;
using BaseData;
using BaseData.Dnp;
using Protocols;
using Protocols.Dnp3;

namespace Protocols.Streams
{
	public class Dnp3FileStream : Stream
	{
		/// <summary>
		/// Tells the receive handler which reply it expects. The Error values are set through
		/// ReportError and turned into IOException messages by Send, and None marks a reply whose
		/// file-control object matched no case.
		/// </summary>
		private enum FileStates
		{
			None,
			OpenAuth,
			Open,
			Transfer,
			Close,
			Abort,
			Delete,
			DeleteAuth,
			Info,
			ErrorAuthentication,
			ErrorOpen,
			ErrorAbort,
			ErrorRead,
			ErrorWrite,
			ErrorClose,
			ErrorBadResponse,
			ErrorNoResponse,
		}

		private Dnp3TaskMonitor dnp3Monitor;
		private DnpFileOperations fileOps;
		private FileStates fileState;
		/// <summary>
		/// Holds one block. On read it is the data of the last block received, consumed from
		/// blockingPosition; on write it is a MaxBlockSize buffer filled up to blockingPosition. It
		/// starts empty, so the first Read requests a block and the first Write allocates one.
		/// </summary>
		private byte[] blockingBuffer;
		private int blockingPosition;
		/// <summary>
		/// Status kept for the error message. It is set to BlockSequence before an abort, so the
		/// read or write error that follows names the sequence fault.
		/// </summary>
		private FileStatus fileStatus;
		/// <summary>
		/// Set from the top bit of a received block number; once set, Read requests no more blocks.
		/// </summary>
		private bool eof;
		/// <summary>
		/// Counts polls sent while waiting for one reply; Send resets it to zero for each request.
		/// </summary>
		private int pollCounter;
		/// <summary>
		/// Set by the handler or by ReportError when a request finishes or fails; Send resets it
		/// before each request and waits on it.
		/// </summary>
		private ManualResetEvent fileOpComplete = new ManualResetEvent(false);

		private Dnp3TaskMonitor Dnp3Monitor
		{
			get { return dnp3Monitor; }
			set { dnp3Monitor = value; }
		}

		private DnpFileOperations FileOps
		{
			get { return fileOps; }
			set { fileOps = value; }
		}

		private FileStates FileState
		{
			get { return fileState; }
			set { fileState = value; }
		}

		private ManualResetEvent FileOpComplete
		{
			get { return fileOpComplete; }
			set { fileOpComplete = value; }
		}

		private byte[] BlockingBuffer
		{
			get { return blockingBuffer; }
			set { blockingBuffer = value; }
		}

		private int BlockingPosition
		{
			get { return blockingPosition; }
			set { blockingPosition = value; }
		}

		private FileStatus FileStatus
		{
			get { return fileStatus; }
			set { fileStatus = value; }
		}

		private bool Eof
		{
			get { return eof; }
			set { eof = value; }
		}

		private int PollCounter
		{
			get { return pollCounter; }
			set { pollCounter = value; }
		}

		/// <summary>
		/// Connects as the primary station over a LAN, then opens the file. A failed connection is
		/// reported as FileNotFoundException naming the host and port.
		/// </summary>
		public Dnp3FileStream(string path, FileMode mode, FileAccess access, FileShare share, string userName, string password,
			Dnp3DataLinkOptions dlOptions, string rtuName, bool timeBase, int responseTimeout, LanParameters lanOptions, DnpSecureAuthenticationOptions authenticationOptions, Dnp3KeyStates authenticationKeyState, Dnp3AsymmetricKeys authenticationAsymmetricKeys)
		{
			Dnp3TaskMonitor dnp3Monitor = Dnp3TaskMonitor.CreatePrimaryLan(dlOptions, rtuName, timeBase, responseTimeout, lanOptions, authenticationOptions, authenticationKeyState, authenticationAsymmetricKeys);

			if (dnp3Monitor == null)
			{
				throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.ConnectError, lanOptions.HostName, lanOptions.PortNum));
			}
			else
			{
				InitHelper(dnp3Monitor, path, mode, access, userName, password);
			}
		}

		/// <summary>
		/// Connects over a serial port instead of a LAN; a failed connection names the port.
		/// </summary>
		public Dnp3FileStream(string path, FileMode mode, FileAccess access, FileShare share, string userName, string password,
			Dnp3DataLinkOptions dlOptions, string rtuName, bool timeBase, int responseTimeout, SerialParameters serialOptions, DnpSecureAuthenticationOptions authenticationOptions, Dnp3KeyStates authenticationKeyState, Dnp3AsymmetricKeys authenticationAsymmetricKeys)
		{
			Dnp3TaskMonitor dnp3Monitor = Dnp3TaskMonitor.CreateConnectSerial(null, dlOptions, rtuName, timeBase, responseTimeout, 0, serialOptions, null, authenticationOptions, authenticationKeyState, authenticationAsymmetricKeys);

			if (dnp3Monitor == null)
			{
				throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.OpenPortError, serialOptions.PortName));
			}
			else
			{
				InitHelper(dnp3Monitor, path, mode, access, userName, password);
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

		public override void Flush()
		{
			if (Dnp3Monitor == null)
			{
				throw new IOException(ProtocolStrings.StreamClosed);
			}

			// Sends only the bytes written so far, so a partial last block goes out at its own length.
			if (BlockingPosition != 0)
			{
				FileOps.FileData = new ByteVector(BlockingBuffer.Take(BlockingPosition).ToArray());

				DnpApplicationGroupCollection command = new DnpApplicationGroupCollection();
				command.Add(new DnpAPObject(APObjectType.FileIdentifier, 5, APQualifier.VAR2, 1, 0));
				command[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));

				// The Transfer state lets the handler accept the transport status reply, which
				// zeros BlockingPosition so a second Flush sends nothing.
				FileState = FileStates.Transfer;
				Send(APFunction.Write, command, null);
			}
		}

		public override bool CanRead
		{
			get { return true; }
		}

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
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Copies up to count bytes, requesting a new block each time the current one is used up.
		/// For example, with 200-byte blocks and count 500, three blocks are requested and 100
		/// bytes stay buffered. It returns fewer than count only at end of file, and 0 once the
		/// last block is consumed.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (Dnp3Monitor == null)
			{
				throw new IOException(ProtocolStrings.StreamClosed);
			}

			int i;
			for (i = 0; i < count; ++i)
			{
				if (BlockingPosition >= BlockingBuffer.Length)
				{
					if (Eof)
					{
						break;
					}

					DnpApplicationGroupCollection command = new DnpApplicationGroupCollection();
					command.Add(new DnpAPObject(APObjectType.FileIdentifier, 5, APQualifier.VAR2, 1, 0));
					command[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));

					FileState = FileStates.Transfer;
					Send(APFunction.Read, command, null);
				}

				// Checked again because a received block may carry no data; the loop then stops
				// instead of indexing past the buffer.
				if (BlockingPosition >= BlockingBuffer.Length)
				{
					break;
				}

				buffer[offset + i] = BlockingBuffer[BlockingPosition++];
			}

			return i;
		}

		/// <summary>
		/// Buffers bytes and sends a full block only when one more byte arrives for it, so an
		/// exactly full block waits for Flush or Close. For example, with MaxBlockSize 100 and 250
		/// bytes written, two blocks are sent and 50 bytes stay buffered.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (Dnp3Monitor == null)
			{
				throw new IOException(ProtocolStrings.StreamClosed);
			}

			for (int i = 0; i < count; ++i)
			{
				// The buffer is allocated on the first write, at the block size taken from the
				// open reply.
				if (BlockingBuffer.Length == 0)
				{
					BlockingBuffer = new byte[FileOps.MaxBlockSize];
					BlockingPosition = 0;
				}

				if (BlockingPosition >= BlockingBuffer.Length)
				{
					// The whole buffer is sent. The handler's success branch resets
					// BlockingPosition to zero before the next byte is stored.
					FileOps.FileData = new ByteVector(BlockingBuffer);

					DnpApplicationGroupCollection command = new DnpApplicationGroupCollection();
					command.Add(new DnpAPObject(APObjectType.FileIdentifier, 5, APQualifier.VAR2, 1, 0));
					command[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));

					FileState = FileStates.Transfer;
					Send(APFunction.Write, command, null);
				}

				BlockingBuffer[BlockingPosition++] = buffer[offset + i];
			}
		}

		/// <summary>
		/// Returns at once once the monitor is cleared, so a second call does nothing.
		/// </summary>
		public override void Close()
		{
			if (Dnp3Monitor == null)
			{
				return;
			}

			// A write that has not failed first sends the block still buffered. The close request is
			// sent even if the transfer failed. If the flush or the close throws an IOException, the
			// disconnect below does not run and the monitor stays set.
			if (FileOps.OperationalMode != FileOperationalModes.Read && (FileState == FileStates.Open || FileState == FileStates.Transfer))
			{
				Flush();
			}

			DnpApplicationGroupCollection command = new DnpApplicationGroupCollection();
			command.Add(new DnpAPObject(APObjectType.FileIdentifier, 4, APQualifier.VAR2, 1, 0));
			command[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));

			FileState = FileStates.Close;
			Send(APFunction.FileClose, command, null);

			// Stream.Close runs only after the close request has returned without error.
			base.Close();
			Dnp3Monitor.Disconnect(true);
			Dnp3Monitor = null;
		}

		/// <summary>
		/// Runs for each reply or timeout the monitor reports. A timeout fails the pending request.
		/// A response without a link-frame error is scanned for file-control objects, and the case
		/// for FileState decides whether the request is done, has failed, or needs a follow-on
		/// request. Replies with other function codes or frame errors are not handled here.
		/// </summary>
		private void Dnp3Monitor_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
		{
			if (e.Timeout)
			{
				FileState = FileStates.ErrorNoResponse;
				FileOpComplete.Set();
				return;
			}

			ApplicationDnp3 response = e.Message as ApplicationDnp3;

			if (response != null && response.ApplicationFunction == APFunction.Response && !response.Transport.DataLink.Frame.Error)
			{
				// Filled only by a case that sends a follow-on request.
				DnpApplicationGroupCollection command = new DnpApplicationGroupCollection();
				
				foreach (DnpAPObject apObject in response.ApplicationObjects)
				{
					if (apObject.GroupType == APObjectType.FileIdentifier)
					{
						foreach (AsePointData point in apObject.PointDataVector)
						{
							switch (FileState)
							{
								case FileStates.OpenAuth:
									// Only a variation 2 object answers the authenticate request;
									// other variations fall through to the None step below.
									if (apObject.Variation == 2)
									{
										if (point.PointFileOperations.StatusCode != FileStatus.Success)
										{
											ReportError(point.PointFileOperations.StatusCode, FileStates.ErrorAuthentication);
										}
										else
										{
											// The key from the authentication reply has to be
											// stored in FileOps before the open request is built
											// from it. This handler then sends the open itself,
											// and the state becomes Open.
											FileOps.AuthenticationKey = point.PointFileOperations.AuthenticationKey;

											command.Add(new DnpAPObject(APObjectType.FileIdentifier, 3, APQualifier.VAR2, 1, 0));
											command[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));

											// Sent from inside the handler, so the caller in Send
											// keeps waiting until the open reply is seen, which the
											// Open case takes.
											FileState = FileStates.Open;
											Dnp3Monitor.Send(APFunction.FileOpen, false, command, e.Context);
										}
										return;
									}
									break;

								case FileStates.Open:
									// The open reply supplies the handle and block size that later
									// reads and writes use.
									if (apObject.Variation == 4)
									{
										if (point.PointFileOperations.StatusCode != FileStatus.Success)
										{
											ReportError(point.PointFileOperations.StatusCode, FileStates.ErrorOpen);
										}
										else
										{
											FileOps.FileHandle = point.PointFileOperations.FileHandle;
											FileOps.MaxBlockSize = point.PointFileOperations.MaxBlockSize;

											FileOpComplete.Set();
										}
										return;
									}
									break;

								// The abort is sent only after a block number mismatch, so even a
								// successful abort ends as a read or write error carrying the
								// saved BlockSequence status.
								case FileStates.Abort:
									if (apObject.Variation == 4)
									{
										if (point.PointFileOperations.StatusCode != FileStatus.Success)
										{
											ReportError(point.PointFileOperations.StatusCode, FileStates.ErrorAbort);
										}
										else
										{
											if (FileOps.OperationalMode == FileOperationalModes.Read)
											{
												ReportError(FileStatus, FileStates.ErrorRead);
											}
											else
											{
												ReportError(FileStatus, FileStates.ErrorWrite);
											}
										}
										return;
									}
									break;

								case FileStates.Transfer:
									switch ((APObj70Var)apObject.Variation)
									{
										case APObj70Var.FileTransport: // Read
											if (FileOps.OperationalMode == FileOperationalModes.Read)
											{
												if (point.PointFileOperations.StatusCode != FileStatus.Success)
												{
													ReportError(point.PointFileOperations.StatusCode, FileStates.ErrorRead);
												}
												else if ((point.PointFileOperations.BlockNumber & 0x7fffffff) != (FileOps.BlockNumber & 0x7fffffff))
												{
													command.Add(new DnpAPObject(APObjectType.FileIdentifier, 4, APQualifier.VAR2, 1, 0));
													command[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));

													FileStatus = FileStatus.BlockSequence;
													FileState = FileStates.Abort;
													Dnp3Monitor.Send(APFunction.FileAbort, false, command, e.Context);
												}
												else
												{
													// The expected number advances only after a block is
													// accepted, and the new data replaces the buffer
													// from position zero.
													FileOps.BlockNumber += 1;
													BlockingBuffer = point.PointFileOperations.FileData.Items.ToArray();
													BlockingPosition = 0;
													Eof = (point.PointFileOperations.BlockNumber & 0x80000000) != 0;

													FileOpComplete.Set();
												}
												return;
											}
											break;

										case APObj70Var.FileTransportStatus: // Write, or a refused read
											if (FileOps.OperationalMode == FileOperationalModes.Write || FileOps.OperationalMode == FileOperationalModes.Append)
											{
												if (point.PointFileOperations.StatusCode != FileStatus.Success)
												{
													ReportError(point.PointFileOperations.StatusCode, FileStates.ErrorWrite);
												}
												else if ((point.PointFileOperations.BlockNumber & 0x7fffffff) != (FileOps.BlockNumber & 0x7fffffff))
												{
													command.Add(new DnpAPObject(APObjectType.FileIdentifier, 4, APQualifier.VAR2, 1, 0));
													command[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));

													FileStatus = FileStatus.BlockSequence;
													FileState = FileStates.Abort;
													Dnp3Monitor.Send(APFunction.FileAbort, false, command, e.Context);
												}
												else
												{
													// The next block is sent with the following number,
													// and the buffer is refilled from its start.
													FileOps.BlockNumber += 1;
													BlockingPosition = 0;

													FileOpComplete.Set();
												}
												return;
											}
											// A read the device refuses gets a transport status.
											ReportError(point.PointFileOperations.StatusCode, FileStates.ErrorRead);
											return;
									}
									break;

								case FileStates.Close:
									if (apObject.Variation == 4)
									{
										if (point.PointFileOperations.StatusCode != FileStatus.Success)
										{
											ReportError(point.PointFileOperations.StatusCode, FileStates.ErrorClose);
										}
										else
										{
											FileOpComplete.Set();
										}
										return;
									}
									break;
							}
							// Reached only when a file-control point matched no case for the
							// current state. Setting None here makes the check below skip polling,
							// and nothing sets FileOpComplete, so Send goes on waiting.
							FileState = FileStates.None;
						}
					}
				}
				// Reached when the reply finished no request, such as a reply with no file-control
				// object. Bad-function, bad-object or bad-parameter indications fail the request;
				// otherwise the device is polled again.
				if (FileState != FileStates.None)
				{
					if ((response.InternalIndications & (Indications.FunctionBad |
								Indications.ObjectBad |
								Indications.ParameterBad)) != 0)
					{
						ReportError(FileStatus, FileStates.ErrorBadResponse);
						return;
					}

					// The counter is compared before it is incremented, so values 0 to 10 allow 11
					// polls, and the twelfth such reply reports no response.
					if (PollCounter++ <= 10)
					{
						SendPoll(e.Context);
					}
					else
					{
						ReportError(FileStatus, FileStates.ErrorNoResponse);
					}
				}
			}
		}

		/// <summary>
		/// Resets the per-stream state and FileOps, maps mode and access to an operational mode,
		/// then sends the first request and waits for it. Only Open with Read, Create with Write
		/// and Append with Write are accepted; any other pair throws NotSupportedException before
		/// anything is sent.
		/// </summary>
		private void InitHelper(Dnp3TaskMonitor dnp3Monitor, string path, FileMode mode, FileAccess access, string userName, string password)
		{
			FileOpComplete = new ManualResetEvent(false);
			BlockingBuffer = new byte[0];
			BlockingPosition = 0;

			// init FileOps object for transfers
			FileOps = new DnpFileOperations();
			FileOps.RemoteFileName = path;
			// Starting block size, replaced by the value from the open reply.
			FileOps.MaxBlockSize = 231;

			if (!string.IsNullOrEmpty(userName))
			{
				FileOps.UserName = userName;
			}

			if (!string.IsNullOrEmpty(password))
			{
				FileOps.Password = password;
			}

			switch (mode)
			{
				case FileMode.Open:
					switch (access)
					{
						case FileAccess.Read:
							FileOps.OperationalMode = FileOperationalModes.Read;
							break;
						default:
							throw new NotSupportedException();
					}
					break;
				case FileMode.Create:
					switch (access)
					{
						case FileAccess.Write:
							FileOps.OperationalMode = FileOperationalModes.Write;
							break;
						default:
							throw new NotSupportedException();
					}
					break;
				case FileMode.Append:
					switch (access)
					{
						case FileAccess.Write:
							FileOps.OperationalMode = FileOperationalModes.Append;
							break;
						default:
							throw new NotSupportedException();
					}
					break;
				default:
					throw new NotSupportedException();
			}

			// build command message and send
			DnpApplicationGroupCollection command = new DnpApplicationGroupCollection();
			// With a user name, the stream authenticates first and the handler sends the open once
			// the key arrives; without one, it opens directly.
			if (!string.IsNullOrEmpty(userName))
			{
				DnpAPObject group70var2 = new DnpAPObject(APObjectType.FileIdentifier, 2, APQualifier.VAR2, 1, 0);
				group70var2.PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));
				command.Add(group70var2);

				FileState = FileStates.OpenAuth;
			}
			else
			{
				DnpAPObject group70var3 = new DnpAPObject(APObjectType.FileIdentifier, 3, APQualifier.VAR2, 1, 0);
				group70var3.PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, FileOps));
				command.Add(group70var3);

				FileState = FileStates.Open;
			}

			// send command (an authentication request as Authenticate File) and wait for reply
			Dnp3Monitor = dnp3Monitor;
			// The handler has to be subscribed before the first Send, since Send waits for it to
			// signal.
			Dnp3Monitor.ReceiveCompleteHandler += new EventHandler<ProtocolDataEventArgs>(Dnp3Monitor_ReceiveCompleteHandler);
			try
			{
				Send(FileState == FileStates.OpenAuth ? APFunction.FileAuthenticate : APFunction.FileOpen, command, null);
			}
			catch (IOException ex)
			{
				// A failed authenticate or open disconnects the monitor before rethrowing, so the
				// constructor fails with the link closed.
				Dnp3Monitor.Disconnect(true);
				Dnp3Monitor = null;
				throw ex;
			}
		}

		/// <summary>
		/// Records the status and error state, then wakes Send, which throws the matching
		/// IOException.
		/// </summary>
		private void ReportError(FileStatus fileStatus, FileStates fileState)
		{
			FileStatus = fileStatus;
			FileState = fileState;
			FileOpComplete.Set();
		}

		/// <summary>
		/// Sends one request and blocks, with no timeout of its own, until the handler signals.
		/// Polls and follow-on requests that the handler sends happen during this wait, and states
		/// that are not error states return normally.
		/// </summary>
		private void Send(APFunction function, DnpApplicationGroupCollection apObjects, object context)
		{
			PollCounter = 0;

			FileOpComplete.Reset();
			Dnp3Monitor.Send(function, false, apObjects, context);
			FileOpComplete.WaitOne();

			switch (FileState)
			{
				case FileStates.None:
					break;
				case FileStates.ErrorBadResponse:
					throw new IOException(ProtocolStrings.BadResponse);
				case FileStates.ErrorNoResponse:
					throw new IOException(ProtocolStrings.NoResponse);
				case FileStates.ErrorAuthentication:
					throw new IOException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.AuthenticationError, Enums.EnumDescription(FileStatus)));
				case FileStates.ErrorOpen:
					throw new IOException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.OpenError, Enums.EnumDescription(FileStatus)));
				case FileStates.ErrorAbort:
					throw new IOException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.AbortError, Enums.EnumDescription(FileStatus)));
				case FileStates.ErrorRead:
					throw new IOException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.ReadError, Enums.EnumDescription(FileStatus)));
				case FileStates.ErrorWrite:
					throw new IOException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.WriteError, Enums.EnumDescription(FileStatus)));
				case FileStates.ErrorClose:
					throw new IOException(string.Format(CultureInfo.InvariantCulture, ProtocolStrings.CloseError, Enums.EnumDescription(FileStatus)));
			}
		}

		/// <summary>
		/// Requests class objects of variations 2, 3 and 4 with the all-points qualifier, passing
		/// on the context of the reply that triggered the poll.
		/// </summary>
		private void SendPoll(object context)
		{
			DnpApplicationGroupCollection pollApObjects = new DnpApplicationGroupCollection();
			pollApObjects.Add(new DnpAPObject(APObjectType.Class, 2, APQualifier.All));
			pollApObjects.Add(new DnpAPObject(APObjectType.Class, 3, APQualifier.All));
			pollApObjects.Add(new DnpAPObject(APObjectType.Class, 4, APQualifier.All));
			Dnp3Monitor.Send(APFunction.Read, false, pollApObjects, context);
		}
	}
}
