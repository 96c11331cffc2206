/*
 * Runs real master and outstation sessions and checks that a monitor session decodes their traffic
 * in both directions. The traffic is either captured on the loopback interface or read from two
 * tapped serial lines. TappedLine builds those lines from socat processes and a tee pipeline, and
 * Example finds the shipped configuration files. Handlers on the monitor's NotificationHandler
 * gather decoded messages into a BlockingCollection that the assertions then read. Each test
 * starts the monitor first and tears the sessions down in reverse order, the monitor last.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseData.Dnp;
using BaseData.Iec101;
using BaseData.Messages;
using Protocols;
using Protocols.Dnp3;
using Protocols.Iec;
using TestSet;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A tapped serial line made by socat, as README tells: the master's pty and the rtu's pty are
	/// joined through tee, which copies master to slave onto ToSlave and slave to master onto ToMaster.
	/// </summary>
	internal sealed class TappedLine : IDisposable
	{
		/// <summary>
		/// Kept so Dispose can end every socat, including the one added once the tap ptys exist.
		/// </summary>
		private readonly Process[] socats;
		public readonly string Master, Rtu, ToSlave, ToMaster;

		public TappedLine()
		{
			string stem = Path.Combine(Path.GetTempPath(), "tap" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Master = stem + "m"; Rtu = stem + "r"; ToSlave = stem + "ms"; ToMaster = stem + "sm";
			// Each pairs a pty at the stem plus "tm" or "ts", which the pipeline's tee writes to,
			// with the pty a monitor reads at ToSlave or ToMaster.
			socats = new[]
			{
				Socat("pty,rawer,link={0}tm pty,rawer,link={1}", stem, ToSlave),
				Socat("pty,rawer,link={0}ts pty,rawer,link={1}", stem, ToMaster),
			};
			// The tee targets must exist before the pipeline starts, or tee would create plain
			// files in their place.
			Wait(ToSlave, ToMaster);
			// Bytes written to Master pass through the first tee and an inner socat to the Rtu
			// pty, and the Rtu's replies come back through the second tee; the commas inside the
			// inner address are escaped so the outer socat does not split on them.
			socats = socats.Concat(new[] { Socat("pty,rawer,link={1} SYSTEM:'tee {0}tm | socat - pty\\,rawer\\,link={2} | tee {0}ts'", stem, Master, Rtu) }).ToArray();
			Wait(Master, Rtu);
		}

		private static Process Socat(string format, params object[] args)
		{
			return Process.Start(new ProcessStartInfo("socat", string.Format(format, args)) { UseShellExecute = false });
		}

		private static void Wait(params string[] links)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Polls every 20 ms for up to 5 s, then fails the test if any link is still missing.
			while (!links.All(File.Exists) && watch.ElapsedMilliseconds < 5000)
				Thread.Sleep(20);
			Assert.True(links.All(File.Exists), "socat made no ptys within 5 s");
		}

		public void Dispose()
		{
			// Ends the pipeline socat first, then the two tap socats, waiting up to 5 s for each
			// to exit.
			foreach (Process socat in Enumerable.Reverse(socats))
			{
				if (!socat.HasExited)
					socat.Kill();
				socat.WaitForExit(5000);
			}
		}
	}

	/// <summary>
	/// Tests in one xUnit collection do not run in parallel, so two captures on lo do not see each
	/// other's traffic.
	/// </summary>
	[Collection("loopback capture")]
	public class MonitorTests
	{
		internal static string Example(string name)
		{
			// Walks up from the test binaries' folder to the first ancestor that holds
			// examples/name, and throws FileNotFoundException if none does.
			for (DirectoryInfo directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); directory != null; directory = directory.Parent)
			{
				string path = Path.Combine(directory.FullName, "examples", name);
				if (File.Exists(path))
					return path;
			}
			throw new FileNotFoundException(name);
		}

		/// <summary>A monitor session from its command line, keeping each decoded message it prints.</summary>
		private static MonitorSession Monitor(BlockingCollection<NotifyEventArgs> seen, params string[] args)
		{
			MonitorSession monitor = new MonitorSession(CommandLine.Parse(args));
			Assert.True(monitor.Start(), "the monitor could not open " + args[2]);
			// Only application-layer DNP3 and IEC messages are kept, so link-layer frames do not
			// disturb the order the tests read.
			monitor.Monitor.NotificationHandler += (s, e) =>
			{
				if (e.Message is ApplicationDnp3 || e.Message is ApplicationIec)
					seen.Add(e);
			};
			return monitor;
		}

		private static void Run(ISession master)
		{
			// Fails after 30 s without waiting any longer for the master's task.
			Assert.True(Task.Run(() => master.RunMaster()).Wait(30000), "the task file did not finish within 30 s");
		}

		[Fact]
		public void NetworkMonitorSeesADnp3PollInBothDirections()
		{
			int port = PortTests.FreePort();
			BlockingCollection<NotifyEventArgs> seen = new BlockingCollection<NotifyEventArgs>();
			MonitorSession monitor = Monitor(seen, "dnp3", "monitor", "capture:lo", "--master", "127.0.0.1", "--slave", "127.0.0.2");
			try
			{
				using (Dnp3Station rtu = new Dnp3Station("dnp3", "rtu", "listen:" + port, Example("dnp3-rtu.xml")))
				using (Dnp3Station master = new Dnp3Station("dnp3", "master", "tcp:127.0.0.2:" + port, Example("dnp3-master.xml")))
					master.Run();
				NotifyEventArgs request = Dnp3Station.Next(seen, "the poll");
				Assert.Equal(MessageDirection.MasterSlave, request.MessageDirection);
				Assert.Equal(APFunction.Read, ((ApplicationDnp3)request.Message).ApplicationFunction);
				NotifyEventArgs response = Dnp3Station.Next(seen, "its response");
				Assert.Equal(MessageDirection.SlaveMaster, response.MessageDirection);
				Assert.Equal(APFunction.Response, ((ApplicationDnp3)response.Message).ApplicationFunction);
				Assert.Contains(((ApplicationDnp3)response.Message).ApplicationObjects, o => o.GroupType == APObjectType.Analog);
			}
			finally
			{
				monitor.Stop();
			}
		}

		[Fact]
		public void NetworkMonitorSeesAnExchangeInBothDirections()
		{
			int port = PortTests.FreePort();
			BlockingCollection<NotifyEventArgs> seen = new BlockingCollection<NotifyEventArgs>();
			string file = Example("exchange.xml");
			ExchangeSession monitor = new ExchangeSession(CommandLine.Parse(new[] { "exchange", "monitor", "capture:lo", file, "--master", "127.0.0.1", "--slave", "127.0.0.2" }));
			ExchangeSession rtu = new ExchangeSession(CommandLine.Parse(new[] { "exchange", "rtu", "listen:" + port, file }));
			ExchangeSession master = new ExchangeSession(CommandLine.Parse(new[] { "exchange", "master", "tcp:127.0.0.2:" + port, file, "--count", "1" }));
			try
			{
				Assert.True(monitor.Start());
				// Unlike Monitor, this keeps TSExchangeMessage values, the decoded form of the
				// exchange protocol.
				monitor.Monitor.NotificationHandler += (s, e) =>
				{
					if (e.Message is BaseData.TSExchangeMessage)
						seen.Add(e);
				};
				Assert.True(rtu.Start());
				Assert.True(master.Start());
				Run(master);
				NotifyEventArgs request = Dnp3Station.Next(seen, "the poll");
				Assert.Equal(MessageDirection.MasterSlave, request.MessageDirection);
				Assert.Equal("Poll", ((BaseData.TSExchangeMessage)request.Message).Name);
				NotifyEventArgs response = Dnp3Station.Next(seen, "its response");
				Assert.Equal(MessageDirection.SlaveMaster, response.MessageDirection);
				Assert.Equal("PollData", ((BaseData.TSExchangeMessage)response.Message).Name);
			}
			finally
			{
				master.Stop();
				rtu.Stop();
				monitor.Stop();
			}
		}

		[Fact]
		public void SerialMonitorDecodesAnIec101ExchangeOnTwoPtys()
		{
			BlockingCollection<NotifyEventArgs> seen = new BlockingCollection<NotifyEventArgs>();
			using (TappedLine line = new TappedLine())
			{
				// The monitor reads the two tap ptys, one for each direction, at the same 9600
				// baud as the two ends.
				MonitorSession monitor = Monitor(seen, "iec101", "monitor", "serial:" + line.ToSlave + "," + line.ToMaster + ":9600");
				IecSession rtu = new IecSession(CommandLine.Parse(new[] { "iec101", "rtu", "serial:" + line.Rtu + ":9600", Example("iec101-rtu.xml") }));
				IecSession master = new IecSession(CommandLine.Parse(new[] { "iec101", "master", "serial:" + line.Master + ":9600", Example("iec101-master.xml") }));
				try
				{
					Assert.True(rtu.Start());
					Assert.True(master.Start());
					Run(master);
					// A snapshot taken after the master's run; the assertions below search it for
					// messages in any order.
					NotifyEventArgs[] messages = seen.ToArray();
					Func<NotifyEventArgs, Cause, MessageDirection, bool> has = (e, cause, direction) => e.MessageDirection == direction
						&& ((ApplicationIec)e.Message).TypeIdentifier == TypeIdentification.C_IC_NA_1 && ((ApplicationIec)e.Message).Cot.Cause == cause;
					Assert.Contains(messages, e => has(e, Cause.Activation, MessageDirection.MasterSlave));
					Assert.Contains(messages, e => has(e, Cause.ActivationConfirmation, MessageDirection.SlaveMaster));
					// The interrogated data is any monitor-direction message whose cause is
					// GeneralInterrogation; Cot is checked for null before its cause is read.
					Assert.Contains(messages, e => e.MessageDirection == MessageDirection.SlaveMaster && ((ApplicationIec)e.Message).Cot != null
						&& ((ApplicationIec)e.Message).Cot.Cause == Cause.GeneralInterrogation);
				}
				finally
				{
					master.Stop();
					rtu.Stop();
					monitor.Stop();
				}
			}
		}
	}
}
