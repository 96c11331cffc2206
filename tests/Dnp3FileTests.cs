/*
 * Tests DNP3 file transfer over loopback. WithRtu starts an rtu session on a free port, and the
 * test drives a master against it, either through RunMaster's command-line jobs or through a
 * Dnp3FileStream made by Open. Each master job or stream use runs under Within, so a stalled
 * exchange fails after 20 s instead of hanging. Text rebuilds the expected error message from a
 * protocol resource string and the g70 status, so messages are compared exactly. The rtu is
 * stopped in a finally block whatever the test does.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BaseData;
using BaseData.Dnp;
using Protocols;
using Protocols.Dnp3;
using Protocols.Iec;
using Protocols.Streams;
using TestSet;
using Xunit;

namespace Tests
{
	/// <summary>
	/// DNP3 file transfer as TestSet joins it: an rtu session answering g70 from its file store and
	/// the master's --put/--get/--delete jobs and Dnp3FileStream over 127.0.0.1.
	/// </summary>
	public class Dnp3FileTests
	{
		private static CommandLine Line(string role, int port, params string[] options)
		{
			return CommandLine.Parse(new[] { "dnp3", role, role == "rtu" ? "listen:" + port : "tcp:127.0.0.1:" + port }.Concat(options).ToArray());
		}

		/// <summary>Runs a job, failing the test instead of hanging when it does not end within 20 s.</summary>
		private static T Within<T>(Func<T> job)
		{
			Task<T> task = Task.Run(job);
			// Wait returns false on timeout, which fails the assertion; an exception thrown by the
			// job comes out of Result wrapped in an AggregateException.
			Assert.True(task.Wait(20000), "the job did not end within 20 s");
			return task.Result;
		}

		private static void RunMaster(int port, params string[] options)
		{
			Dnp3Session master = new Dnp3Session(Line("master", port, options));
			Assert.True(master.Start());
			// Stop is inside the timed job, so a master that does not stop also fails the test
			// rather than hanging it.
			Within(() => { master.RunMaster(); master.Stop(); return true; });
		}

		private static Dnp3FileStream Open(int port, string remoteName, FileMode mode, FileAccess access)
		{
			return new Dnp3FileStream(remoteName, mode, access, FileShare.None, null, null,
				new Dnp3DataLinkOptions(StationType.Primary, false, 2000, false, false, false, 0, 10, 1, false), "rtu", false, 2000,
				Output.Lan(Line("master", port)), new DnpSecureAuthenticationOptions(), null, null);
		}

		/// <summary>The IOException text the stream makes from its resource and the g70 status.</summary>
		private static string Text(string resource, FileStatus status)
		{
			// ProtocolStrings is non-public, so its static property is found by reflection; the
			// format item is filled with the status's enum description.
			PropertyInfo text = typeof(Dnp3TaskMonitor).Assembly.GetType("Protocols.ProtocolStrings").GetProperty(resource, BindingFlags.NonPublic | BindingFlags.Static);
			return string.Format((string)text.GetValue(null), Enums.EnumDescription(status));
		}

		private static void WithRtu(Action<int> test)
		{
			int port = PortTests.FreePort();
			Dnp3Session rtu = new Dnp3Session(Line("rtu", port));
			Assert.True(rtu.Start());
			try
			{
				test(port);
			}
			finally
			{
				rtu.Stop();
			}
		}

		[Fact]
		public void MultiBlockFilePutIsGotBackEqual()
		{
			WithRtu(port =>
			{
				byte[] data = new byte[1000];
				new Random(7).NextBytes(data);
				string remote = "put-" + Guid.NewGuid().ToString("N") + ".bin", local = Path.GetTempFileName(), back = Path.GetTempFileName();
				try
				{
					File.WriteAllBytes(local, data);
					// 231 octets a block: four full blocks and a last one of 76.
					RunMaster(port, "--put", local, remote);
					RunMaster(port, "--get", remote, back);
					Assert.Equal(data, File.ReadAllBytes(back));
				}
				finally
				{
					// Deleting in finally clears the rtu's store even when the comparison fails;
					// the Guid in each remote name keeps runs apart.
					RunMaster(port, "--delete", remote);
					File.Delete(local);
					File.Delete(back);
				}
			});
		}

		[Fact]
		public void MissingFileIsReportedAsTheIOException()
		{
			WithRtu(port =>
			{
				// Assert.Throws runs inside Within, so an open that never gets an answer fails
				// after 20 s.
				IOException missing = Within(() => Assert.Throws<IOException>(() => Open(port, "missing-" + Guid.NewGuid().ToString("N"), FileMode.Open, FileAccess.Read)));
				Assert.Equal(Text("OpenError", FileStatus.FileNotFound), missing.Message);
			});
		}

		[Fact]
		public void BlockOutOfSequenceIsRefused()
		{
			WithRtu(port =>
			{
				string remote = "seq-" + Guid.NewGuid().ToString("N") + ".bin";
				// FileOps is a non-public instance property, read by reflection to reach the block
				// number the stream uses next.
				PropertyInfo fileOps = typeof(Dnp3FileStream).GetProperty("FileOps", BindingFlags.NonPublic | BindingFlags.Instance);
				// The first block written goes out as block 3 instead of 0.
				IOException write = Within(() =>
				{
					Dnp3FileStream stream = Open(port, remote, FileMode.Create, FileAccess.Write);
					((DnpFileOperations)fileOps.GetValue(stream)).BlockNumber = 3;
					IOException e = Assert.Throws<IOException>(() => stream.Write(new byte[300], 0, 300));
					stream.Close();
					return e;
				});
				Assert.Equal(Text("WriteError", FileStatus.BlockSequence), write.Message);
				// Reading asks for block 2 first.
				IOException read = Within(() =>
				{
					Dnp3FileStream stream = Open(port, remote, FileMode.Open, FileAccess.Read);
					((DnpFileOperations)fileOps.GetValue(stream)).BlockNumber = 2;
					IOException e = Assert.Throws<IOException>(() => stream.ReadByte());
					stream.Close();
					return e;
				});
				Assert.Equal(Text("ReadError", FileStatus.BlockSequence), read.Message);
				// The read opens this name with FileMode.Open, so it exists in the store after the
				// write attempt and is deleted here.
				RunMaster(port, "--delete", remote);
			});
		}
	}
}
