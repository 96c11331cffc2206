// Stand-in for a device: an IEC 60870-5-101/104 controlled station that serves the files of a
// folder, since nothing in the code serves files on the controlled side. It is built on the
// project's own Iec60870_5_Monitor (a 104 secondary listening on a TCP port, or a 101 secondary on
// a serial line), so every ASDU it sends and receives goes through Iec60870_5_ParseBuild. It
// answers the file transfer of IEC 60870-5-101 7.4.11 (104 uses the same ASDUs):
//   call directory  F_SC_NA_1 (cause 5)               -> F_DR_TA_1 entries (cause 5), LFD on the last
//   select file     F_SC_NA_1 (SCQ 1)                 -> F_FR_NA_1 file ready (FRQ 0x80: no such file)
//   call file       F_SC_NA_1 (SCQ 2)                 -> F_SR_NA_1 section 1 ready
//   call section    F_SC_NA_1 (SCQ 6)                 -> F_SG_NA_1 segments, F_LS_NA_1 (LSQ 3, section checksum)
//   ack section     F_AF_NA_1 (AFQ 3)                 -> F_SR_NA_1 next section, or F_LS_NA_1 (LSQ 1, file checksum)
//   file ready      F_FR_NA_1 (a file to be written)  -> F_SC_NA_1 call file (SCQ 2)
//   section ready   F_SR_NA_1                         -> F_SC_NA_1 call section (SCQ 6)
//   segments F_SG_NA_1, last segment F_LS_NA_1 (LSQ 3)  -> F_AF_NA_1 ack section (AFQ 3, or 4 with a checksum error)
//   last section    F_LS_NA_1 (LSQ 1)                 -> F_AF_NA_1 ack file (AFQ 1, or 2 with a checksum error); the file is written
// Checksums are the sums modulo 256 of the octets of a section and of the file. A file's name
// (NOF) is its name in the folder: file 3 is FOLDER/3. Sections are named from 1; the last section
// message names the section after the last one, as the master's Iec60870_5_FileStream does. A
// request for another common address is echoed with cause 46, another cause with 45, another type
// with 44. --bad-checksum makes it send each section's or the file's checksum off by one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using BaseData;
using BaseData.Iec101;
using BaseData.Iec104;
using BaseData.Messages;
using Protocols;
using Protocols.Iec;

namespace IecFileServer
{
	public enum BadChecksum { None, Section, File }

	/// <summary>The controlled station: one transfer at a time, answered in order off the receive thread.</summary>
	public sealed class FileStation : IDisposable
	{
		public const string Usage =
@"usage: mono IecFileServer.exe iec104|iec101 listen:PORT|serial:DEVICE:BAUD FOLDER [options]
  --sizes COT CA IOA [LINK]   octets of the cause, common and object address, 101 link address (104 2 2 3, 101 1 1 2 1)
  --coa N                     common address (1)
  --section OCTETS            section length of the files read out (1024)
  --address N, --balanced     101 link address (1) and balanced link
  --bad-checksum section|file each section's or the file's checksum sent off by one";

		private readonly Iec60870_5_Monitor monitor;
		private readonly string folder;
		private readonly bool lan;
		private readonly DLFunction reply;
		private readonly uint coa;
		private readonly int sectionSize;
		private readonly int segmentSize;
		private readonly BlockingCollection<ApplicationIec> requests = new BlockingCollection<ApplicationIec>();

		// The transfer in progress: the file read out, or the file written and the section received.
		private FileNames name;
		private uint ioa;
		private byte[] file;
		private int size;
		private byte section;
		private byte fileSum;
		private MemoryStream written;
		private List<byte> received;

		public BadChecksum Corrupt { get; set; }
		public TextWriter Log { get; set; }
		/// <summary>Set each time the master's connection closes.</summary>
		public readonly AutoResetEvent Closed = new AutoResetEvent(false);

		private FileStation(Iec60870_5_Monitor monitor, string folder, bool lan, DLFunction reply, uint coa, int sectionSize, int asduSize, int[] sizes)
		{
			this.monitor = monitor;
			this.folder = folder;
			this.lan = lan;
			this.reply = reply;
			this.coa = coa;
			this.sectionSize = sectionSize;
			// The room an ASDU leaves for the data of one segment: type, qualifier, cause and common
			// address, the object address, then NOF (2), NOS (1) and LOS (1).
			segmentSize = asduSize - (2 + sizes[0] + sizes[1]) - sizes[2] - 4;
			Log = Console.Out;
			monitor.ReceiveCompleteHandler += (s, e) =>
			{
				ApplicationIec message = e.Message as ApplicationIec;
				if (!e.Timeout && message != null && message.TypeIdentifier != TypeIdentification.M_Not_Defined && message.Cot != null)
					Queue(message);
			};
			monitor.ClosedHandler += (s, e) => Queue(null);
			new Thread(Answer) { IsBackground = true }.Start();
		}

		/// <summary>A 104 controlled station listening on the port; null when it cannot listen.</summary>
		public static FileStation Listen(int port, string folder, int[] sizes, uint coa, int sectionSize)
		{
			Iec104DataLinkOptions options = new Iec104DataLinkOptions(StationType.Secondary, false, 2000, 15, 10, 20, 12, 8);
			Iec60870_5_Monitor monitor = Iec60870_5_Monitor.CreateSecondaryLan(null, options, false, 6000, sizes[0], sizes[1], sizes[2],
				new LanParameters(null, port, 0, port, false, ClientModes.Stream, 5000, false, true, false));
			// An ASDU of 104 holds at most 249 octets.
			return monitor == null ? null : new FileStation(monitor, folder, true, DLFunction.ReqUserDataConfirm, coa, sectionSize, 249, sizes);
		}

		/// <summary>A 101 controlled station on the serial device; null when it cannot be opened.</summary>
		public static FileStation Serial(string device, int baudRate, string folder, int[] sizes, uint coa, int sectionSize, bool balanced, ushort address)
		{
			int linkSize = sizes.Length > 3 ? sizes[3] : 1;
			Iec101DataLinkOptions options = new Iec101DataLinkOptions(StationType.Secondary, false, balanced, true, 2000, false, false, false, 3, 1000, address, linkSize);
			Iec60870_5_Monitor monitor = Iec60870_5_Monitor.CreateConnectSerial(null, options, false, 6000, sizes[0], sizes[1], sizes[2],
				new SerialParameters(true, device, MessageDirection.MasterSlave, CarrierOption.Constant, baudRate, 8, Parity.None, StopBits.One,
					0, 0, MarkFavor.None, 0, 50, false, false), null);
			// A 101 frame of at most 255 octets holds the control field, the link address and the ASDU.
			return monitor == null ? null : new FileStation(monitor, folder, false, balanced ? DLFunction.ReqUserDataConfirm : DLFunction.RspUserData,
				coa, sectionSize, 255 - (linkSize + 1), sizes);
		}

		public void Dispose()
		{
			requests.CompleteAdding();
			monitor.Disconnect(true);
		}

		/// <summary>A request to answer, or null for a closed connection; none once disposed.</summary>
		private void Queue(ApplicationIec request)
		{
			try
			{
				requests.Add(request);
			}
			catch (InvalidOperationException)
			{
			}
		}

		private void Print(string format, params object[] args)
		{
			lock (requests)
				Log.WriteLine("{0} {1}", DateTime.Now.ToString("HH:mm:ss.fff"), string.Format(format, args));
		}

		private void Answer()
		{
			foreach (ApplicationIec request in requests.GetConsumingEnumerable())
			{
				try
				{
					if (request == null)
					{
						Print("connection closed");
						file = null;
						written = null;
						Closed.Set();
					}
					else
						Answer(request);
				}
				catch (Exception e)
				{
					Print("answer failed: {0}", e);
				}
			}
		}

		private void Answer(ApplicationIec request)
		{
			TypeIdentification type = request.TypeIdentifier;
			IecAPObject asked = request.ApplicationObjects.FirstOrDefault();
			Print("<- {0}", Describe(type, request.Cot, asked));
			if ((int)type < 120 || (int)type > 126)
			{
				Echo(request, Cause.UnknownTypeIdentification);
				return;
			}
			if (request.Coa != coa)
			{
				Echo(request, Cause.UnknownCommonAddress);
				return;
			}
			if (type == TypeIdentification.F_SC_NA_1 && request.Cot.Cause == Cause.Request)
			{
				Directory(asked == null ? 0 : asked.Address);
				return;
			}
			if (request.Cot.Cause != Cause.FileTransfer)
			{
				Echo(request, Cause.UnknownCot);
				return;
			}
			if (asked == null || asked.FileOperation == null)
				return;
			IecFileOperation f = asked.FileOperation;
			byte qualifier = (byte)asked.Data.DataQuality;
			switch (type)
			{
				case TypeIdentification.F_SC_NA_1:
					Call(asked.Address, f, new Scq(qualifier).ScqValue);
					break;
				case TypeIdentification.F_AF_NA_1:
					Acknowledged(f, new Afq(qualifier));
					break;
				case TypeIdentification.F_FR_NA_1:
					// A file the master has ready to be written here.
					if ((qualifier & 0x80) != 0)
						break;
					name = f.FileName;
					ioa = asked.Address;
					file = null;
					written = new MemoryStream();
					section = 1;
					fileSum = 0;
					Send(TypeIdentification.F_SC_NA_1, Object(new Scq(ScqValue.RequestFile), name, section, 0));
					break;
				case TypeIdentification.F_SR_NA_1:
					if (written == null || f.FileName != name || f.SectionName != section || (qualifier & 0x80) != 0)
					{
						Send(TypeIdentification.F_AF_NA_1, Object(new Afq(AfqValue.NegativeSection, FileError.NameSection), f.FileName, f.SectionName, 0));
						break;
					}
					received = new List<byte>();
					Send(TypeIdentification.F_SC_NA_1, Object(new Scq(ScqValue.RequestSection), name, section, 0));
					break;
				case TypeIdentification.F_SG_NA_1:
					if (received != null && f.FileName == name && f.SectionName == section)
						received.AddRange(((ByteVector)asked.Data).Items);
					break;
				case TypeIdentification.F_LS_NA_1:
					LastReceived(f, (Lsq)(qualifier & 0xFF), (byte)(asked.Data.DataQuality >> 8));
					break;
			}
		}

		/// <summary>The files of the folder, named by number, each with its length, status and time; LFD marks the last.</summary>
		private void Directory(uint address)
		{
			IecAPObjectCollection entries = new IecAPObjectCollection();
			List<Tuple<int, FileInfo>> files = new List<Tuple<int, FileInfo>>();
			foreach (FileInfo info in new DirectoryInfo(folder).GetFiles())
			{
				int number;
				if (int.TryParse(info.Name, out number) && number.ToString() == info.Name && number > 0 && number <= ushort.MaxValue && info.Length <= 0xFFFFFF)
					files.Add(Tuple.Create(number, info));
			}
			files.Sort((a, b) => a.Item1.CompareTo(b.Item1));
			for (int i = 0; i < files.Count; i++)
			{
				AseTypeData data = new AseTypeData(0L, 0, (ulong)(i == files.Count - 1 ? Statusof.Lfd : 0));
				data.Timestamp = new VelroNex(files[i].Item2.LastWriteTime);
				entries.Add(new IecAPObject(data, address, new IecFileOperation((FileNames)files[i].Item1, (uint)files[i].Item2.Length)));
			}
			Send(TypeIdentification.F_DR_TA_1, new Cot(Cause.Request), entries);
		}

		/// <summary>Select and call a file, call a section (F_SC_NA_1 with cause 13).</summary>
		private void Call(uint address, IecFileOperation f, ScqValue call)
		{
			string path = Path.Combine(folder, ((int)f.FileName).ToString());
			switch (call)
			{
				case ScqValue.SelectFile:
					written = null;
					file = File.Exists(path) ? File.ReadAllBytes(path) : null;
					if (file == null || file.Length > 0xFFFFFF)
					{
						file = null;
						Send(TypeIdentification.F_FR_NA_1, Object(0x80, f.FileName, 0, 0, address));
						break;
					}
					name = f.FileName;
					ioa = address;
					// At most 254 sections, so the last section message can name the one after: a long file gets longer ones.
					size = Math.Max(sectionSize, (file.Length + 253) / 254);
					Send(TypeIdentification.F_FR_NA_1, Object(0, name, 0, (uint)file.Length));
					break;
				case ScqValue.RequestFile:
					if (file == null || f.FileName != name)
					{
						Send(TypeIdentification.F_FR_NA_1, Object(0x80, f.FileName, 0, 0, address));
						break;
					}
					section = 1;
					fileSum = 0;
					SectionReady();
					break;
				case ScqValue.RequestSection:
					if (file == null || f.FileName != name || f.SectionName != section)
					{
						Send(TypeIdentification.F_SR_NA_1, Object(0x80, f.FileName, f.SectionName, 0, address));
						break;
					}
					byte[] data = Section();
					for (int at = 0; at < data.Length; at += segmentSize)
					{
						AseTypeData segment = new AseTypeData(new ByteVector(data.Skip(at).Take(segmentSize).ToArray()));
						Send(TypeIdentification.F_SG_NA_1, Object(segment, name, section, 0));
					}
					byte sum = (byte)(Sum(data) + (Corrupt == BadChecksum.Section ? 1 : 0));
					Send(TypeIdentification.F_LS_NA_1, Object(AseBitArray.MakeWord((byte)Lsq.SectionTransfer, sum), name, section, 0));
					break;
			}
		}

		/// <summary>The master's acknowledgement of a section or of the file read out.</summary>
		private void Acknowledged(IecFileOperation f, Afq afq)
		{
			if (file == null)
				return;
			if (f.FileName != name || f.SectionName != section)
			{
				Print("the acknowledgement names file {0} section {1}, file {2} section {3} was sent: transfer dropped",
					(int)f.FileName, f.SectionName, (int)name, section);
				file = null;
				return;
			}
			switch (afq.AfqValue)
			{
				case AfqValue.PositiveSection:
					fileSum += Sum(Section());
					section++;
					if ((section - 1) * size < file.Length)
						SectionReady();
					else
						Send(TypeIdentification.F_LS_NA_1, Object(AseBitArray.MakeWord((byte)Lsq.FileTransfer,
							(byte)(fileSum + (Corrupt == BadChecksum.File ? 1 : 0))), name, section, 0));
					break;
				case AfqValue.PositiveFile:
					Print("file {0} read out: {1} octets", (int)name, file.Length);
					file = null;
					break;
				default:
					Print("file {0} refused: {1} {2}", (int)name, afq.AfqValue, afq.Error);
					file = null;
					break;
			}
		}

		/// <summary>The last segment of a section, or the last section of the file, written by the master.</summary>
		private void LastReceived(IecFileOperation f, Lsq lsq, byte checksum)
		{
			if (written == null || f.FileName != name)
			{
				Send(TypeIdentification.F_AF_NA_1, Object(new Afq(AfqValue.NegativeFile, FileError.NameFile), f.FileName, f.SectionName, 0));
				return;
			}
			if (lsq == Lsq.SectionTransfer)
			{
				bool good = received != null && f.SectionName == section && Sum(received) == checksum;
				Afq afq = good ? new Afq(AfqValue.PositiveSection) : new Afq(AfqValue.NegativeSection, received == null ? FileError.CommunicationService
					: f.SectionName == section ? FileError.ChecksumError : FileError.NameSection);
				if (good)
				{
					written.Write(received.ToArray(), 0, received.Count);
					fileSum += checksum;
				}
				received = null;
				Send(TypeIdentification.F_AF_NA_1, Object(afq, name, f.SectionName, 0));
				if (good)
					section++;
				return;
			}
			bool whole = checksum == fileSum;
			if (whole)
			{
				File.WriteAllBytes(Path.Combine(folder, ((int)name).ToString()), written.ToArray());
				Print("file {0} written: {1} octets", (int)name, written.Length);
			}
			written = null;
			Send(TypeIdentification.F_AF_NA_1, Object(whole ? new Afq(AfqValue.PositiveFile) : new Afq(AfqValue.NegativeFile, FileError.ChecksumError),
				name, f.SectionName, 0));
		}

		private void SectionReady()
		{
			Send(TypeIdentification.F_SR_NA_1, Object(0, name, section, (uint)Section().Length));
		}

		private byte[] Section()
		{
			int at = (section - 1) * size;
			return file.Skip(at).Take(Math.Min(size, file.Length - at)).ToArray();
		}

		private static byte Sum(IEnumerable<byte> data)
		{
			byte sum = 0;
			foreach (byte b in data)
				sum += b;
			return sum;
		}

		private IecAPObject Object(ulong qualifier, FileNames nof, byte nos, uint length, uint? address = null)
		{
			return Object(new AseTypeData(0L, 0, qualifier), nof, nos, length, address);
		}

		private IecAPObject Object(Scq scq, FileNames nof, byte nos, uint length) { return Object((byte)scq, nof, nos, length); }

		private IecAPObject Object(Afq afq, FileNames nof, byte nos, uint length) { return Object((byte)afq, nof, nos, length); }

		private IecAPObject Object(AseTypeData data, FileNames nof, byte nos, uint length, uint? address = null)
		{
			return new IecAPObject(data, address ?? ioa, new IecFileOperation(nof, nos, length));
		}

		private void Echo(ApplicationIec request, Cause cause)
		{
			Send(request.TypeIdentifier, new Cot(true, request.Cot.Test, cause), request.ApplicationObjects);
		}

		private void Send(TypeIdentification type, IecAPObject apObject)
		{
			IecAPObjectCollection objects = new IecAPObjectCollection();
			objects.Add(apObject);
			Send(type, new Cot(Cause.FileTransfer), objects);
		}

		/// <summary>Sends an ASDU; a full 104 k window refuses it until the master acknowledges.</summary>
		private void Send(TypeIdentification type, Cot cot, IecAPObjectCollection objects)
		{
			Print("-> {0}{1}", Describe(type, cot, objects.FirstOrDefault()), objects.Count > 1 ? string.Format(" and {0} more", objects.Count - 1) : "");
			Vsq vsq = new Vsq(false, (byte)Math.Min(objects.Count, 127));
			for (int waited = 0; ; waited += 20)
			{
				bool sent = lan
					? monitor.Send(UFormatTypes.None, type, vsq, cot, 0, coa, objects, null)
					: monitor.Send(reply, type, vsq, cot, 0, coa, objects, null);
				if (sent)
					return;
				if (!lan || waited >= 5000)
				{
					Print("{0} could not be sent", type);
					return;
				}
				Thread.Sleep(20);
			}
		}

		/// <summary>One line for a file ASDU: its type, cause, the file and section named and the qualifier read as the type gives it.</summary>
		private static string Describe(TypeIdentification type, Cot cot, IecAPObject apObject)
		{
			string text = string.Format("{0} cause {1}{2}", type, (int)cot.Cause, cot.PN ? " negative" : "");
			if (apObject == null || apObject.FileOperation == null)
				return text;
			IecFileOperation f = apObject.FileOperation;
			ulong q = apObject.Data.DataQuality;
			switch (type)
			{
				case TypeIdentification.F_SC_NA_1:
					return string.Format("{0} {1} file {2} section {3}", text, cot.Cause == Cause.Request ? "call directory" : new Scq((byte)q).ScqValue.ToString(), (int)f.FileName, f.SectionName);
				case TypeIdentification.F_FR_NA_1:
					return string.Format("{0} file {1} length {2} {3}", text, (int)f.FileName, f.Length, (q & 0x80) == 0 ? "ready" : "negative");
				case TypeIdentification.F_SR_NA_1:
					return string.Format("{0} file {1} section {2} length {3} {4}", text, (int)f.FileName, f.SectionName, f.Length, (q & 0x80) == 0 ? "ready" : "not ready");
				case TypeIdentification.F_SG_NA_1:
					return string.Format("{0} file {1} section {2} segment {3} octets", text, (int)f.FileName, f.SectionName, ((ByteVector)apObject.Data).Items.Count);
				case TypeIdentification.F_LS_NA_1:
					return string.Format("{0} file {1} section {2} {3} checksum 0x{4:X2}", text, (int)f.FileName, f.SectionName, (Lsq)(q & 0xFF), (q >> 8) & 0xFF);
				case TypeIdentification.F_AF_NA_1:
					Afq afq = new Afq((byte)q);
					return string.Format("{0} file {1} section {2} {3}{4}", text, (int)f.FileName, f.SectionName, afq.AfqValue,
						afq.Error == FileError.Default ? "" : " " + afq.Error);
				case TypeIdentification.F_DR_TA_1:
					return string.Format("{0} file {1} length {2} status 0x{3:X2}", text, (int)f.FileName, f.Length, q);
			}
			return text;
		}

		public static int Main(string[] args)
		{
			FileStation station;
			try
			{
				station = Start(args);
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}
			if (station == null)
			{
				Console.Error.WriteLine("Cannot open {0}.", args[1]);
				return 1;
			}
			Console.WriteLine("{0} file station on {1} serving {2}", args[0], args[1], Path.GetFullPath(args[2]));
			// Runs until its standard input closes, as TestSet does.
			while (Console.In.ReadLine() != null)
			{
			}
			station.Dispose();
			return 0;
		}

		private static FileStation Start(string[] args)
		{
			if (args.Length < 3 || (args[0] != "iec104" && args[0] != "iec101"))
				throw new ArgumentException("PROTOCOL, PORT and FOLDER are needed.");
			if (!System.IO.Directory.Exists(args[2]))
				throw new ArgumentException("No such folder: " + args[2]);
			Dictionary<string, List<string>> options = new Dictionary<string, List<string>>();
			List<string> values = null;
			foreach (string arg in args.Skip(3))
			{
				if (arg.StartsWith("--"))
					options[arg.Substring(2)] = values = new List<string>();
				else if (values != null)
					values.Add(arg);
				else
					throw new ArgumentException("Unexpected argument: " + arg);
			}
			Func<string, int, int> number = (option, otherwise) => options.ContainsKey(option) ? int.Parse(options[option][0]) : otherwise;
			bool lan = args[0] == "iec104";
			int[] sizes = lan ? new[] { 2, 2, 3 } : new[] { 1, 1, 2, 1 };
			if (options.ContainsKey("sizes"))
			{
				for (int i = 0; i < options["sizes"].Count && i < sizes.Length; i++)
					sizes[i] = int.Parse(options["sizes"][i]);
			}
			uint coa = (uint)number("coa", 1);
			int section = number("section", 1024);
			if (section <= 0)
				throw new ArgumentException("--section takes a positive length.");
			string[] port = args[1].Split(':');
			FileStation station;
			if (lan && port.Length == 2 && port[0] == "listen")
				station = Listen(int.Parse(port[1]), args[2], sizes, coa, section);
			else if (!lan && port.Length == 3 && port[0] == "serial")
				station = Serial(port[1], int.Parse(port[2]), args[2], sizes, coa, section, options.ContainsKey("balanced"), (ushort)number("address", 1));
			else
				throw new ArgumentException("Bad port for " + args[0] + ": " + args[1]);
			if (station != null && options.ContainsKey("bad-checksum"))
				station.Corrupt = (BadChecksum)Enum.Parse(typeof(BadChecksum), options["bad-checksum"].FirstOrDefault() ?? "", true);
			return station;
		}
	}
}
