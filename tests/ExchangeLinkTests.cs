using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BaseData;
using BaseData.Messages;
using Protocols.Exchange;
using TestSet;
using Xunit;

namespace Tests
{
	/// <summary>
	/// An exchange master and RTU as TestSet joins them (ExchangeSession over ExchangeTaskMonitor),
	/// in one process with examples/exchange.xml: Poll asks station 5 for 3 points and is answered
	/// by its linked exchange PollData. They run alone, as they redirect the console and time replies.
	/// </summary>
	[Collection("ExchangeLink")]
	public class ExchangeLinkTests
	{
		private static readonly string example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
			"..", "..", "..", "..", "examples", "exchange.xml"));

		/// <summary>
		/// Each parsed message a session's monitor completes, and what the sessions print.
		/// </summary>
		internal sealed class Pair : IDisposable
		{
			public readonly List<TSExchangeMessage> Requests = new List<TSExchangeMessage>();
			public readonly List<TSExchangeMessage> Responses = new List<TSExchangeMessage>();
			private readonly ManualResetEvent completed = new ManualResetEvent(false);
			private readonly StringWriter printed = new StringWriter();
			private readonly TextWriter console = Console.Out, output;
			internal readonly ExchangeSession rtu, master;

			/// <summary>Both sessions get the options; each heeds its own. No RTU file, no RTU.</summary>
			public Pair(string rtuPort, string masterPort, string rtuFile, string masterFile, params string[] options)
			{
				if (rtuFile != null)
				{
					rtu = Start("rtu", rtuPort, rtuFile, options);
					rtu.Monitor.ReceiveCompleteHandler += (s, e) => Add(Requests, e);
				}
				master = Start("master", masterPort, masterFile, new[] { "--count", "1" }.Concat(options));
				master.Monitor.ReceiveCompleteHandler += (s, e) => { Add(Responses, e); completed.Set(); };
				output = TextWriter.Synchronized(printed);
				Console.SetOut(output);
			}

			private static ExchangeSession Start(string role, string port, string file, IEnumerable<string> options)
			{
				ExchangeSession session = new ExchangeSession(CommandLine.Parse(new[] { "exchange", role, port, file }.Concat(options).ToArray()));
				Assert.True(session.Start());
				return session;
			}

			private static void Add(List<TSExchangeMessage> messages, Protocols.ProtocolDataEventArgs e)
			{
				MessageExchange received = e.Message as MessageExchange;
				if (received != null)
					lock (messages)
						messages.Add(received.Message);
			}

			public string Printed
			{
				get { lock (output) return printed.ToString(); }
			}

			/// <summary>Sends Poll once; its answer or timeout reaches the test within 5 s.</summary>
			public void Poll()
			{
				master.RunMaster();
				Completes();
			}

			public void Completes()
			{
				Assert.True(completed.WaitOne(5000), Printed);
			}

			/// <summary>The sessions print the text within 2 s.</summary>
			public void AssertPrinted(string text)
			{
				Assert.True(SpinWait.SpinUntil(() => Printed.Contains(text), 2000), Printed);
			}

			public void Dispose()
			{
				master.Stop();
				if (rtu != null)
					rtu.Stop();
				Console.SetOut(console);
			}
		}

		internal static void AssertPollAnswered(Pair pair)
		{
			TSExchangeMessage request = Assert.Single(pair.Requests);
			Assert.Equal("Poll", request.Name);
			Assert.Equal(MessageDirection.MasterSlave, request.Direction);
			Assert.Equal(new[] { 5, 3 }, request.ValueVector.ToArray());
			Assert.Equal(0, request.ErrorCode);
			TSExchangeMessage response = Assert.Single(pair.Responses);
			Assert.Equal("PollData", response.Name);
			Assert.Equal(0, response.ErrorCode);
			MessageParsedElement[] analogs = response.ParsedElements.Where(e => e.ParsedType == ElementType.Analog).ToArray();
			Assert.Equal(new uint[] { 10, 11, 12 }, analogs.Select(e => e.ObjectId.PointId).ToArray());
			Assert.All(analogs, e => Assert.Equal(100L, (long)e.ParsedValue));
			pair.AssertPrinted("exchange PollData");
		}

		[Fact]
		public void MasterAndRtuOverTcpExchangeAPollParsedAtBothEnds()
		{
			int port = PortTests.FreePort();
			using (Pair pair = new Pair("listen:" + port, "tcp:127.0.0.1:" + port, example, example))
			{
				pair.Poll();
				AssertPollAnswered(pair);
			}
		}

		[Fact]
		public void MasterAndRtuOverASerialPairExchangeAPollParsedAtBothEnds()
		{
			using (PtyPair line = new PtyPair())
			using (Pair pair = new Pair("serial:" + line.B + ":9600", "serial:" + line.A + ":9600", example, example))
			{
				pair.Poll();
				AssertPollAnswered(pair);
				// A gap shorter than a word time is no time, not a negative one wrapped.
				Assert.InRange(pair.Responses[0].ResponseTime.TimeSpan.TotalMilliseconds, 0, 1000);
			}
		}

		[Fact]
		public void SilentRtuIsPrintedAsATimeout()
		{
			int port = PortTests.FreePort();
			using (Pair pair = new Pair("listen:" + port, "tcp:127.0.0.1:" + port, example, example, "--timeout", "500", "--simulate", "none"))
			{
				// The RTU simulates no exchange, so it hears the poll and does not answer.
				pair.Poll();
				Assert.Single(pair.Requests);
				Assert.Empty(pair.Responses);
				pair.AssertPrinted("exchange Poll: response timeout");
			}
		}

		/// <summary>
		/// The example changed as the test says, in a file deleted after the test.
		/// </summary>
		internal static void WithVariant(Action<TSExchangeFileDef> change, Action<string> test)
		{
			TSExchangeFileDef file = Output.Load<TSExchangeFileDef>(example, "exchange file");
			change(file);
			string path = Path.GetTempFileName();
			try
			{
				using (FileStream stream = File.Create(path))
					new XmlSerializer(typeof(TSExchangeFileDef)).Serialize(stream, file);
				test(path);
			}
			finally
			{
				File.Delete(path);
			}
		}

		private static TSExchangeElementCollection PollData(TSExchangeFileDef file)
		{
			return file.Exchanges.Find(x => x.Name == "PollData").Items;
		}

		[Fact]
		public void BadSecurityCodeIsPrintedAsAMessageError()
		{
			// The RTU's PollData sends no security code of its own, and two zero words where the master expects it.
			WithVariant(file =>
			{
				PollData(file).Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.NoSecurity, 0, 0));
				PollData(file).Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.Constant, 0, 0, 2, DisplayFormat.Hex));
			}, bad =>
			{
				int port = PortTests.FreePort();
				using (Pair pair = new Pair("listen:" + port, "tcp:127.0.0.1:" + port, bad, example))
				{
					pair.Poll();
					TSExchangeMessage response = Assert.Single(pair.Responses);
					Assert.Equal("PollData", response.Name);
					Assert.Equal((int)MessageError.MESSAGE_SECURITY_ERROR, response.ErrorCode);
					pair.AssertPrinted("message error: bad security code");
				}
			});
		}

		/// <summary>
		/// A TCP peer on a free port: it reads count bytes (or waits for go), writes its own and
		/// holds the line until the master closes it (5 s at most).
		/// </summary>
		private static Task Peer(out int port, int count, WaitHandle go, params byte[] write)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			return Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					client.ReceiveTimeout = 5000;
					NetworkStream stream = client.GetStream();
					for (int read = 0; read < count && stream.Read(new byte[count], 0, 1) > 0; read++)
					{
					}
					if (go != null)
						go.WaitOne(5000);
					stream.Write(write, 0, write.Length);
					try
					{
						stream.Read(new byte[1], 0, 1);
					}
					catch (IOException)
					{
					}
				}
				listener.Stop();
			});
		}

		[Fact]
		public void ResponseNoExchangeMatchesIsATimeout()
		{
			// E5 where the master expects D5: the words wait for more, and the reply timer runs on.
			int port;
			Task peer = Peer(out port, 4, null, 0xE5, 0x03, 0x64, 0x64, 0x64, 0x3E, 0xEC);
			using (Pair pair = new Pair(null, "tcp:127.0.0.1:" + port, null, example, "--timeout", "500"))
			{
				pair.Poll();
				Assert.Empty(pair.Responses);
				pair.AssertPrinted("exchange Poll: response timeout");
			}
			Assert.True(peer.Wait(5000));
		}

		[Fact]
		public void RawBitStreamExchangeRunsOverTcp()
		{
			WithVariant(file => file.OptionData.Options.ProtocolDefaults.StopBits = StopBitsType.Zero, raw =>
			{
				int port = PortTests.FreePort();
				using (Pair pair = new Pair("listen:" + port, "tcp:127.0.0.1:" + port, raw, raw))
				{
					pair.Poll();
					AssertPollAnswered(pair);
				}
			});
		}

		[Fact]
		public void RawResponseBeforeAnyRequestIsParsedWithoutOne()
		{
			WithVariant(file => file.OptionData.Options.ProtocolDefaults.StopBits = StopBitsType.Zero, raw =>
			{
				int port;
				ManualResetEvent go = new ManualResetEvent(false);
				Task peer = Peer(out port, 0, go, 0x56, 0x81, 0x4D, 0x4C, 0x4C, 0x98, 0x80, 0xFE);
				using (Pair pair = new Pair(null, "tcp:127.0.0.1:" + port, null, raw))
				{
					go.Set();
					pair.Completes();
					Assert.Equal("PollData", Assert.Single(pair.Responses).Name);
					pair.AssertPrinted("exchange PollData");
				}
				Assert.True(peer.Wait(5000));
			});
		}
	}

	[CollectionDefinition("ExchangeLink", DisableParallelization = true)]
	public class ExchangeLinkCollection
	{
	}
}
