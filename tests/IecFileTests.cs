using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using IecFileServer;
using Protocols;
using Protocols.Iec;
using Protocols.Streams;
using TestSet;
using Xunit;

namespace Tests
{
	/// <summary>
	/// IEC 60870-5-104 file transfer as TestSet joins it: the master's --dir, --get and --put jobs,
	/// Iec60870_5_DirectoryBrowser and Iec60870_5_FileStream against the stand-in controlled station
	/// (stubs/IecFileServer) serving a folder, over 127.0.0.1.
	/// </summary>
	public class IecFileTests
	{
		/// <summary>
		/// A master's command line with --timeout 5000: the first test of a run to reach the IEC
		/// code waits for it to be compiled, which can take longer than the 2 s of STARTDT's default.
		/// </summary>
		private static CommandLine Line(int port, params string[] options)
		{
			return CommandLine.Parse(new[] { "iec104", "master", "tcp:127.0.0.1:" + port, "--timeout", "5000" }.Concat(options).ToArray());
		}

		/// <summary>Runs a job, failing the test instead of hanging when it does not end within 20 s.</summary>
		private static T Within<T>(Func<T> job)
		{
			Task<T> task = Task.Run(job);
			Assert.True(task.Wait(20000), "the job did not end within 20 s");
			return task.Result;
		}

		private static void RunMaster(int port, params string[] options)
		{
			IecSession master = new IecSession(Line(port, options));
			Assert.True(master.Start());
			Within(() => { master.RunMaster(); master.Stop(); return true; });
		}

		/// <summary>The master's link options as TestSet makes them with --timeout 5000 (application timeout 15000).</summary>
		private static Iec104DataLinkOptions Options()
		{
			return new Iec104DataLinkOptions(StationType.Primary, false, 5000, 15, 10, 20, 12, 8);
		}

		/// <summary>The IOException text the stream makes from its resource and its status.</summary>
		private static string Text(string resource, FileStatus status)
		{
			PropertyInfo text = typeof(Iec60870_5_Monitor).Assembly.GetType("Protocols.ProtocolStrings").GetProperty(resource, BindingFlags.NonPublic | BindingFlags.Static);
			return string.Format((string)text.GetValue(null), Enums.EnumDescription(status));
		}

		/// <summary>A stand-in station on a free port serving a new folder in sections of 500 octets.</summary>
		private static void WithStation(Action<FileStation, string, int> test)
		{
			int port = PortTests.FreePort();
			string folder = Path.Combine(Path.GetTempPath(), "iec-files-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			FileStation station = FileStation.Listen(port, folder, new[] { 2, 2, 3 }, 1, 500);
			Assert.NotNull(station);
			station.Log = TextWriter.Null;
			try
			{
				test(station, folder, port);
			}
			finally
			{
				station.Dispose();
				Directory.Delete(folder, true);
			}
		}

		private static byte[] Bytes(int length)
		{
			byte[] data = new byte[length];
			new Random(length).NextBytes(data);
			return data;
		}

		[Fact]
		public void DirectoryListsEachFileWithLengthStatusAndTime()
		{
			WithStation((station, folder, port) =>
			{
				File.WriteAllBytes(Path.Combine(folder, "5"), Bytes(700));
				File.WriteAllBytes(Path.Combine(folder, "2"), Bytes(100));
				File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a name of file");
				Iec60870_5_DirectoryBrowser browser = new Iec60870_5_DirectoryBrowser(1, 1, 0, Options(), false, 15000, 2, 2, 3, Output.Lan(Line(port)));
				// A second read lists the directory anew, without the entries of the first.
				IecAPObjectCollection entries = Within(() => { browser.ReadDirectory(); IecAPObjectCollection read = browser.ReadDirectory(); browser.Close(); return read; });
				Assert.Equal(new[] { "file 2 length 100 status 0 time", "file 5 length 700 status 0 LFD time" },
					entries.Select(e => IecFileJobs.Entry(e).Substring(0, IecFileJobs.Entry(e).IndexOf(" time") + 5)));
				DateTime written = File.GetLastWriteTime(Path.Combine(folder, "5"));
				Assert.True(Math.Abs((entries[1].Data.Timestamp.DateTime - written).TotalMilliseconds) < 1);
				RunMaster(port, "--dir");
			});
		}

		[Fact]
		public void MultiSectionFileIsGotBackEqual()
		{
			WithStation((station, folder, port) =>
			{
				// Four sections of 500 octets, each in segments of at most 236.
				byte[] data = Bytes(2000);
				File.WriteAllBytes(Path.Combine(folder, "3"), data);
				string local = Path.GetTempFileName();
				try
				{
					RunMaster(port, "--get", "3", local);
					Assert.Equal(data, File.ReadAllBytes(local));
				}
				finally
				{
					File.Delete(local);
				}
			});
		}

		[Fact]
		public void PutFileStandsInTheFolder()
		{
			WithStation((station, folder, port) =>
			{
				// Three sections of at most 1024 octets, each in segments of 230.
				byte[] data = Bytes(2500);
				string local = Path.GetTempFileName();
				try
				{
					File.WriteAllBytes(local, data);
					RunMaster(port, "--put", local, "9");
					Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "9")));
				}
				finally
				{
					File.Delete(local);
				}
			});
		}

		[Theory]
		[InlineData(BadChecksum.None)]
		[InlineData(BadChecksum.Section)]
		[InlineData(BadChecksum.File)]
		public void MissingFileAndBadChecksumRaiseTheIOExceptionAndTheStreamCloses(BadChecksum corrupt)
		{
			WithStation((station, folder, port) =>
			{
				File.WriteAllBytes(Path.Combine(folder, "3"), Bytes(1200));
				station.Corrupt = corrupt;
				Stream stream = null;
				IOException e = Within(() => Assert.Throws<IOException>(() =>
				{
					// File 4 is missing; file 3 comes with a wrong checksum.
					using (stream = new Iec60870_5_FileStream(1, 1, corrupt == BadChecksum.None ? (FileNames)4 : (FileNames)3,
						FileMode.Open, FileAccess.Read, FileShare.None, Options(), false, 15000, 2, 2, 3, Output.Lan(Line(port))))
						stream.CopyTo(Stream.Null);
				}));
				Assert.Equal(corrupt == BadChecksum.None ? Text("OpenError", FileStatus.FileNotFound) : Text("ReadError", FileStatus.Success), e.Message);
				Assert.True(station.Closed.WaitOne(5000), "the stream did not close its connection");
				// A stream closed already closes again without a throw.
				stream?.Close();
			});
		}
	}
}
