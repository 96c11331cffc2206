using System;
using System.IO;
using System.Text;
using BaseData;
using BaseData.Iec101;
using Protocols;
using Protocols.Iec;
using Protocols.Streams;

namespace TestSet
{
	/// <summary>
	/// The controlling station's file jobs: --dir lists the directory through an
	/// Iec60870_5_DirectoryBrowser, --get REMOTE LOCAL and --put LOCAL REMOTE copy one file through
	/// an Iec60870_5_FileStream. Each makes its own Iec60870_5_Monitor on the command line's port.
	/// REMOTE is the name of file (NOF): a number from 1 to 65535 or a FileNames name.
	/// </summary>
	public static class IecFileJobs
	{
		/// <summary>True for --dir, --get or --put; a bad REMOTE is a bad argument.</summary>
		public static bool Wanted(CommandLine commandLine)
		{
			foreach (string job in new[] { "get", "put" })
			{
				if (commandLine.Options.ContainsKey(job))
					Name(commandLine.Options[job][job == "get" ? 0 : 1]);
			}
			return commandLine.Options.ContainsKey("dir") || commandLine.Options.ContainsKey("get") || commandLine.Options.ContainsKey("put");
		}

		/// <summary>
		/// Runs the job and prints its result; false when it failed. The monitor is created inside
		/// the stream's or browser's constructor, so its messages are printed through the
		/// registration event that every task monitor raises when it is made.
		/// </summary>
		public static bool Run(CommandLine commandLine, IecDataLinkOptions dlOptions, int applicationTimeout, int[] sizes,
			EventHandler<NotifyEventArgs> print)
		{
			string job = commandLine.Options.ContainsKey("dir") ? "dir" : commandLine.Options.ContainsKey("get") ? "get" : "put";
			uint coa = (uint)commandLine.Number("coa", 1), ioa = (uint)commandLine.Number("ioa", 1);
			EventHandler registered = (s, e) => { if (s is Iec60870_5_Monitor) ((Iec60870_5_Monitor)s).NotificationHandler += print; };
			TaskMonitor.RegisterTaskMonitor += registered;
			try
			{
				if (job == "dir")
				{
					Iec60870_5_DirectoryBrowser browser = dlOptions is Iec104DataLinkOptions
						? new Iec60870_5_DirectoryBrowser(coa, ioa, 0, (Iec104DataLinkOptions)dlOptions, false, applicationTimeout, sizes[0], sizes[1], sizes[2], Output.Lan(commandLine))
						: new Iec60870_5_DirectoryBrowser(coa, ioa, 0, (Iec101DataLinkOptions)dlOptions, false, applicationTimeout, sizes[0], sizes[1], sizes[2], Serial(commandLine));
					IecAPObjectCollection entries = browser.ReadDirectory();
					browser.Close();
					foreach (IecAPObject entry in entries)
						Output.Line("{0}", Entry(entry));
					Output.Line("dir: {0} entries", entries.Count);
					return true;
				}
				bool get = job == "get";
				string remoteName = commandLine.Options[job][get ? 0 : 1];
				string localName = commandLine.Options[job][get ? 1 : 0];
				FileNames name = Name(remoteName);
				long length;
				if (get)
				{
					using (Stream remote = Open(commandLine, coa, ioa, name, FileMode.Open, FileAccess.Read, dlOptions, applicationTimeout, sizes))
					using (FileStream local = File.Create(localName))
					{
						remote.CopyTo(local);
						length = local.Length;
					}
				}
				else
				{
					using (FileStream local = File.OpenRead(localName))
					using (Stream remote = Open(commandLine, coa, ioa, name, FileMode.Create, FileAccess.Write, dlOptions, applicationTimeout, sizes))
					{
						// Each write is one section: 1024 octets, longer for a file of more than 254 of them
						// (the last section message names the one after the last).
						local.CopyTo(remote, (int)Math.Max(1024, (local.Length + 253) / 254));
						length = local.Length;
					}
				}
				Output.Line("{0} file {1}: {2} octets {3} {4}", get ? "got" : "put", (int)name, length, get ? "to" : "from", localName);
				return true;
			}
			catch (IOException e)
			{
				Output.Line("{0} failed: {1}", job, e.Message);
				return false;
			}
			finally
			{
				TaskMonitor.RegisterTaskMonitor -= registered;
			}
		}

		/// <summary>A name of file: a number from 1 to 65535 or the name of a FileNames member.</summary>
		public static FileNames Name(string text)
		{
			FileNames name;
			if (!Enum.TryParse(text, true, out name) || (int)name < 1 || (int)name > ushort.MaxValue)
				throw new ArgumentException("A remote IEC file is named by a number from 1 to 65535: " + text);
			return name;
		}

		private static Stream Open(CommandLine commandLine, uint coa, uint ioa, FileNames name, FileMode mode, FileAccess access,
			IecDataLinkOptions dlOptions, int applicationTimeout, int[] sizes)
		{
			if (dlOptions is Iec104DataLinkOptions)
				return new Iec60870_5_FileStream(coa, ioa, name, mode, access, FileShare.None, (Iec104DataLinkOptions)dlOptions, false,
					applicationTimeout, sizes[0], sizes[1], sizes[2], Output.Lan(commandLine));
			return new Iec60870_5_FileStream(coa, ioa, name, mode, access, FileShare.None, (Iec101DataLinkOptions)dlOptions, false,
				applicationTimeout, sizes[0], sizes[1], sizes[2], Serial(commandLine));
		}

		private static SerialParameters Serial(CommandLine commandLine)
		{
			return Output.Serial(commandLine.PortParts[0].Split(',')[0], int.Parse(commandLine.PortParts[1]), true);
		}

		/// <summary>A directory entry: name, length, status of file (SOF) and time.</summary>
		public static string Entry(IecAPObject entry)
		{
			ulong sof = entry.Data.DataQuality;
			StringBuilder flags = new StringBuilder();
			foreach (Statusof flag in new[] { Statusof.Lfd, Statusof.For, Statusof.Fa })
			{
				if ((sof & (ulong)flag) != 0)
					flags.Append(' ').Append(flag.ToString().ToUpperInvariant());
			}
			return string.Format("file {0} length {1} status {2}{3} time {4}", (int)entry.FileOperation.FileName, entry.FileOperation.Length,
				sof & 0x1F, flags, entry.Data.Timestamp == null ? "none" : entry.Data.Timestamp.LocaleDateTimeMS());
		}

		/// <summary>The name and section of file, and the length where the type carries one.</summary>
		public static void Describe(ApplicationIec message, IecAPObject apObject, StringBuilder text)
		{
			IecFileOperation f = apObject.FileOperation;
			if (f == null || (int)message.TypeIdentifier < 120 || (int)message.TypeIdentifier > 126)
				return;
			text.AppendFormat(" file {0}", (int)f.FileName);
			if (message.TypeIdentifier != TypeIdentification.F_FR_NA_1 && message.TypeIdentifier != TypeIdentification.F_DR_TA_1)
				text.AppendFormat(" section {0}", f.SectionName);
			if (message.TypeIdentifier == TypeIdentification.F_FR_NA_1 || message.TypeIdentifier == TypeIdentification.F_SR_NA_1
				|| message.TypeIdentifier == TypeIdentification.F_SG_NA_1 || message.TypeIdentifier == TypeIdentification.F_DR_TA_1)
				text.AppendFormat(" length {0}", f.Length);
		}
	}
}
