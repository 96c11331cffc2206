/*
 * Copies files between the master and the outstation, and answers file requests on the outstation
 * side, using the DNP3 g70 file objects. Dnp3FileJobs is the master side. Run streams one whole
 * file through a Dnp3FileStream for --get or --put, Requests turns --info and --delete into
 * single-object tasks, and Describe formats the g70 fields for printing. Dnp3FileServer is the
 * outstation side: Answer sends each request to an RtuFileSystem and turns any exception into a
 * g70 status code. The handle returned by an open echoes back through every later read, write and
 * close, and blocks are numbered with a last-block flag in the top bit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BaseData;
using BaseData.Dnp;
using Protocols;
using Protocols.Common;
using Protocols.Dnp3;
using Protocols.Streams;

namespace TestSet
{
	/// <summary>
	/// The master's file jobs: --get REMOTE LOCAL and --put LOCAL REMOTE copy one file through a
	/// Dnp3FileStream, which makes its own Dnp3TaskMonitor on the command line's port.
	/// </summary>
	public static class Dnp3FileJobs
	{
		/// <summary>
		/// Either option selects a file job; if both are given, Run takes get.
		/// </summary>
		public static bool Wanted(CommandLine commandLine)
		{
			return commandLine.Options.ContainsKey("get") || commandLine.Options.ContainsKey("put");
		}

		/// <summary>
		/// Runs the job and prints its result; false when it failed. The stream's monitor is
		/// created inside its constructor, so its messages are printed through the registration
		/// event that every task monitor raises when it is made.
		/// </summary>
		public static bool Run(CommandLine commandLine, Dnp3DataLinkOptions dlOptions, string rtuName, int timeout,
			DnpSecureAuthenticationOptions authentication, EventHandler<NotifyEventArgs> print)
		{
			bool get = commandLine.Options.ContainsKey("get");
			// The two options list their names in opposite orders, so the indices swap: --get
			// REMOTE LOCAL takes remote from index 0, while --put LOCAL REMOTE takes remote from
			// index 1 and local from index 0.
			string remoteName = commandLine.Options[get ? "get" : "put"][get ? 0 : 1];
			string localName = commandLine.Options[get ? "get" : "put"][get ? 1 : 0];
			// Only Dnp3TaskMonitor instances get the print handler. It must be subscribed before
			// Open, because the stream builds its monitor inside its constructor.
			EventHandler registered = (s, e) => { if (s is Dnp3TaskMonitor) ((Dnp3TaskMonitor)s).NotificationHandler += print; };
			TaskMonitor.RegisterTaskMonitor += registered;
			try
			{
				long length;
				if (get)
				{
					// The remote file opens before the local file is created. If the remote open
					// throws, no local file is made.
					using (Stream remote = Open(commandLine, remoteName, FileMode.Open, FileAccess.Read, dlOptions, rtuName, timeout, authentication))
					using (FileStream local = File.Create(localName))
					{
						remote.CopyTo(local);
						// The length is read while the local stream is still open. For a get it is
						// the number of octets actually written.
						length = local.Length;
					}
				}
				else
				{
					// For a put, a missing local file throws FileNotFoundException, an
					// IOException, before any connection is attempted.
					using (FileStream local = File.OpenRead(localName))
					using (Stream remote = Open(commandLine, remoteName, FileMode.Create, FileAccess.Write, dlOptions, rtuName, timeout, authentication))
					{
						local.CopyTo(remote);
						length = local.Length;
					}
				}
				Output.Line("{0} {1}: {2} octets {3} {4}", get ? "got" : "put", remoteName, length, get ? "to" : "from", localName);
				return true;
			}
			catch (IOException e)
			{
				Output.Line("{0} {1} failed: {2}", get ? "get" : "put", remoteName, e.Message);
				return false;
			}
			finally
			{
				// Removing the handler here keeps monitors made later, by other jobs, from
				// printing through this job's handler. The finally also runs when an exception
				// other than IOException escapes.
				TaskMonitor.RegisterTaskMonitor -= registered;
			}
		}

		private static Stream Open(CommandLine commandLine, string remoteName, FileMode mode, FileAccess access,
			Dnp3DataLinkOptions dlOptions, string rtuName, int timeout, DnpSecureAuthenticationOptions authentication)
		{
			// A missing option, or one given with no value, leaves user or password null.
			string user = commandLine.Options.ContainsKey("user") ? commandLine.Options["user"].FirstOrDefault() : null;
			string password = commandLine.Options.ContainsKey("password") ? commandLine.Options["password"].FirstOrDefault() : null;
			// The serial device name is the first comma-separated field of the first port part,
			// and the second port part is parsed as a number. Any other port kind goes through the
			// LAN connection.
			if (commandLine.PortKind == "serial")
				return new Dnp3FileStream(remoteName, mode, access, FileShare.None, user, password, dlOptions, rtuName, false, timeout,
					Output.Serial(commandLine.PortParts[0].Split(',')[0], int.Parse(commandLine.PortParts[1]), true), authentication, null, null);
			return new Dnp3FileStream(remoteName, mode, access, FileShare.None, user, password, dlOptions, rtuName, false, timeout,
				Output.Lan(commandLine), authentication, null, null);
		}

		/// <summary>
		/// --info NAME... and --delete NAME... as tasks for the session's monitor: Get File Info with
		/// a g70v7 descriptor and Delete File with a g70v3 command, each naming the remote file.
		/// </summary>
		public static IEnumerable<Dnp3TaskDescription> Requests(CommandLine commandLine)
		{
			List<string> names;
			// All info tasks come before all delete tasks, whatever their order on the command
			// line. Each name gets its own task.
			if (commandLine.Options.TryGetValue("info", out names))
			{
				foreach (string name in names)
					yield return Request("info " + name, APFunction.FileInfo, APObj70Var.FileDescriptor, name);
			}
			if (commandLine.Options.TryGetValue("delete", out names))
			{
				foreach (string name in names)
					yield return Request("delete " + name, APFunction.FileDelete, APObj70Var.FileCommand, name);
			}
		}

		private static Dnp3TaskDescription Request(string task, APFunction function, APObj70Var variation, string remoteName)
		{
			// Only the remote file name is set. The rest of the object keeps its defaults.
			DnpFileOperations file = new DnpFileOperations();
			file.RemoteFileName = remoteName;
			DnpAPObject g70 = new DnpAPObject(APObjectType.FileIdentifier, (int)variation, APQualifier.VAR2, 1, 0);
			g70.PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, file));
			return new Dnp3TaskDescription(task, function, false, g70);
		}

		/// <summary>
		/// The fields of a g70 object that its variation carries.
		/// </summary>
		public static void Describe(DnpAPObject apObject, StringBuilder text)
		{
			foreach (AsePointData point in apObject.PointDataVector)
			{
				DnpFileOperations f = point.PointFileOperations;
				// Points that carry no file operations are skipped.
				if (f == null)
					continue;
				text.Append(Environment.NewLine).Append("    ");
				// The top bit marks the last block and the low 31 bits hold its number. For
				// example, 0x80000003 prints as "block 3 last".
				string block = string.Format("block {0}{1}", f.BlockNumber & 0x7FFFFFFF, (f.BlockNumber & 0x80000000) != 0 ? " last" : "");
				switch ((APObj70Var)apObject.Variation)
				{
					case APObj70Var.FileAuthentication:
						text.AppendFormat("user '{0}' key {1}", f.UserName, f.AuthenticationKey);
						break;
					case APObj70Var.FileCommand:
						text.AppendFormat("name '{0}' mode {1} size {2} max block {3} key {4} request {5}", f.RemoteFileName, f.OperationalMode,
							f.FileSize, f.MaxBlockSize, f.AuthenticationKey, f.RequestId);
						break;
					case APObj70Var.FileCommandStatus:
						text.AppendFormat("handle {0} size {1} max block {2} request {3} status {4}", f.FileHandle, f.FileSize, f.MaxBlockSize,
							f.RequestId, f.StatusCode);
						break;
					case APObj70Var.FileTransport:
						text.AppendFormat("handle {0} {1} data {2} octets", f.FileHandle, block, f.FileData.Items.Count);
						break;
					case APObj70Var.FileTransportStatus:
						text.AppendFormat("handle {0} {1} status {2}", f.FileHandle, block, f.StatusCode);
						break;
					case APObj70Var.FileDescriptor:
						text.AppendFormat("name '{0}' type {1} size {2} permissions 0x{3:X3} request {4}", f.RemoteFileName, f.FileType, f.FileSize,
							(int)f.Permissions, f.RequestId);
						break;
					// Variations not listed print only the file specification.
					default:
						text.AppendFormat("'{0}'", f.FileSpecification);
						break;
				}
			}
		}
	}

	/// <summary>
	/// The outstation's file server: each g70 request goes to the RtuFileSystem of the rtu's name
	/// (a folder of that name in the user's isolated storage) and its answer comes back as the
	/// g70 object of the response. Failures are answered with the IEEE 1815 status codes.
	/// </summary>
	public class Dnp3FileServer : IDisposable
	{
		/// <summary>
		/// Used both as the block size when the master asks for 0 and as the upper limit on any
		/// size it asks for.
		/// </summary>
		private const ushort MaxBlockSize = 1024;
		private readonly RtuFileSystem files;

		public Dnp3FileServer(string rtuName)
		{
			files = new RtuFileSystem(rtuName);
		}

		public void Dispose()
		{
			files.Dispose();
		}

		/// <summary>
		/// The response objects for a g70 request, or null when the request carries none.
		/// </summary>
		public DnpApplicationGroupCollection Answer(ApplicationDnp3 request)
		{
			// Only the first g70 object, and only its first point, is answered.
			DnpAPObject g70 = request.ApplicationObjects.Cast<DnpAPObject>().FirstOrDefault(o => o.GroupType == APObjectType.FileIdentifier);
			if (g70 == null || g70.PointDataVector.Count == 0 || g70.PointDataVector[0].PointFileOperations == null)
				return null;
			DnpFileOperations asked = g70.PointDataVector[0].PointFileOperations;
			DnpFileOperations answer = new DnpFileOperations();
			// The handle, block number and request id are echoed back, so even a failed answer
			// still names what it refers to.
			answer.FileHandle = asked.FileHandle;
			answer.BlockNumber = asked.BlockNumber;
			answer.RequestId = asked.RequestId;
			// Open, close, abort and delete answer with a command status, and so does any failure
			// not changed below.
			APObj70Var variation = APObj70Var.FileCommandStatus;
			uint block = asked.BlockNumber & 0x7FFFFFFF;
			try
			{
				switch (request.ApplicationFunction)
				{
					case APFunction.FileOpen:
						// Read mode opens for reading and every other mode for writing. The block
						// size asked for is clamped: 0 becomes 1024, 4096 becomes 1024, and 512
						// stays 512.
						answer.FileHandle = files.OpenFile(asked.RemoteFileName, OpenMode(asked.OperationalMode),
							asked.OperationalMode == FileOperationalModes.Read ? FileAccess.Read : FileAccess.Write,
							Math.Min(asked.MaxBlockSize == 0 ? MaxBlockSize : asked.MaxBlockSize, MaxBlockSize));
						// Reports the block size the store settled on for this handle.
						answer.MaxBlockSize = (ushort)files.MaxBlockSize(answer.FileHandle);
						// Only a read reports the file's size; a write reports 0.
						answer.FileSize = asked.OperationalMode == FileOperationalModes.Read ? files.LengthFile(answer.FileHandle) : 0;
						break;
					case APFunction.FileClose:
					case APFunction.FileAbort:
						files.CloseFile(asked.FileHandle);
						break;
					case APFunction.FileDelete:
						files.DeleteFile(asked.RemoteFileName);
						break;
					case APFunction.FileInfo:
						answer.RemoteFileName = asked.RemoteFileName;
						answer.FileType = files.IsDirectory(asked.RemoteFileName) ? FileTypes.Directory : FileTypes.Simple;
						answer.FileSize = files.LengthFile(asked.RemoteFileName);
						answer.Permissions = FilePermissions.UserRead | FilePermissions.UserWrite;
						variation = APObj70Var.FileDescriptor;
						break;
					case APFunction.FileAuthenticate:
						// The store has no users: any name gets a key, which the open then carries.
						answer.UserName = asked.UserName;
						answer.AuthenticationKey = 1;
						variation = APObj70Var.FileAuthentication;
						break;
					case APFunction.Read:
						// Set before the read, so a read that throws answers with a transport
						// status. Only a successful read switches to FileTransport below.
						variation = APObj70Var.FileTransportStatus;
						byte[] data;
						uint count;
						bool full = files.ReadNextBlock(asked.FileHandle, out data, block, out count);
						// The buffer is cut to the octets actually read.
						Array.Resize(ref data, (int)count);
						answer.FileData = new ByteVector(data);
						// When ReadNextBlock returns false, the block is flagged as last. For
						// example, block 2 becomes 0x80000002.
						answer.BlockNumber = full ? block : block | 0x80000000;
						variation = APObj70Var.FileTransport;
						break;
					case APFunction.Write:
						variation = APObj70Var.FileTransportStatus;
						// The block number is passed to the store, which can reject it; Status
						// maps that rejection to BlockSequence.
						files.WriteNextBlock(asked.FileHandle, asked.FileData.Items.ToArray(), block);
						break;
					default:
						// Any other function gets no g70 answer at all.
						return null;
				}
			}
			catch (Exception e)
			{
				// A failed info request is answered as a command status, not a descriptor, so that
				// its StatusCode goes out.
				if (variation == APObj70Var.FileDescriptor)
					variation = APObj70Var.FileCommandStatus;
				answer.StatusCode = Status(e);
			}
			DnpApplicationGroupCollection objects = new DnpApplicationGroupCollection();
			objects.Add(new DnpAPObject(APObjectType.FileIdentifier, (int)variation, APQualifier.VAR2, 1, 0));
			objects[0].PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, answer));
			return objects;
		}

		/// <summary>
		/// Read needs an existing file, Write creates or truncates, and Append adds to the end. Any
		/// other mode throws NotSupportedException, which Status reports as InvalidMode.
		/// </summary>
		private static FileMode OpenMode(FileOperationalModes mode)
		{
			switch (mode)
			{
				case FileOperationalModes.Read:
					return FileMode.Open;
				case FileOperationalModes.Write:
					return FileMode.Create;
				case FileOperationalModes.Append:
					return FileMode.Append;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The g70 status for what the file store threw.
		/// </summary>
		private static FileStatus Status(Exception e)
		{
			// The order of these checks matters. Named-parameter ArgumentExceptions are tested
			// first, and any other ArgumentException means PermissionDenied. FileNotFoundException
			// and DirectoryNotFoundException are tested before the general IOException that they
			// derive from, which becomes FileLocked. Anything left over is Fatal.
			ArgumentException argument = e as ArgumentException;
			if (argument != null && argument.ParamName == "blockNumber")
				return FileStatus.BlockSequence;
			if (argument != null && argument.ParamName == "handle")
				return FileStatus.InvalidHandle;
			if (e is NotSupportedException)
				return FileStatus.InvalidMode;
			if (e is FileNotFoundException || e is DirectoryNotFoundException)
				return FileStatus.FileNotFound;
			if (e is UnauthorizedAccessException || argument != null)
				return FileStatus.PermissionDenied;
			if (e is IOException)
				return FileStatus.FileLocked;
			return FileStatus.Fatal;
		}
	}
}
