using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using Protocols;
using Protocols.Dnp3;
using Protocols.Iec;
using TestSet;
using TestSet6000.BouncyCastle;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using MX = Mono.Security.X509;
using RSACng = Security.Cryptography.RSACng;

namespace Tests
{
	/// <summary>A DNP3 master or outstation as TestSet makes it from its command line (a Dnp3Session), or
	/// a bare Dnp3TaskMonitor, with what the task monitor reports kept for the test.</summary>
	internal sealed class Dnp3Station : IDisposable
	{
		public readonly Dnp3Session Session;
		public readonly Dnp3TaskMonitor Monitor;
		public readonly BlockingCollection<ProtocolDataEventArgs> Received = new BlockingCollection<ProtocolDataEventArgs>();
		public readonly BlockingCollection<ProtocolDataEventArgs> Partial = new BlockingCollection<ProtocolDataEventArgs>();
		public readonly BlockingCollection<ProtocolDataEventArgs> Confirmed = new BlockingCollection<ProtocolDataEventArgs>();
		public readonly BlockingCollection<NotifyEventArgs> Notified = new BlockingCollection<NotifyEventArgs>();

		public Dnp3Station(params string[] args) : this(new Dnp3Session(CommandLine.Parse(args))) { }
		private Dnp3Station(Dnp3Session session) : this(session.Start() ? session.Monitor : null) { Session = session; }

		public Dnp3Station(Dnp3TaskMonitor monitor)
		{
			Assert.NotNull(monitor);
			Monitor = monitor;
			Monitor.ReceiveCompleteHandler += (s, e) => Received.Add(e);
			Monitor.ApplicationFragmentReceivedHandler += (s, e) => Partial.Add(e);
			Monitor.ApplicationConfirmReceivedHandler += (s, e) => Confirmed.Add(e);
			Monitor.NotificationHandler += (s, e) => Notified.Add(e);
		}

		/// <summary>The master sends its task file as TestSet does; the whole run is bounded.</summary>
		public void Run() { Assert.True(Task.Run(() => Session.RunMaster()).Wait(15000), "the task file did not finish within 15 s"); }
		public static T Next<T>(BlockingCollection<T> items, string what) { Assert.True(items.TryTake(out T item, 5000), what + ": nothing within 5 s"); return item; }

		public ApplicationDnp3 NextMessage(string what)
		{
			ProtocolDataEventArgs e = Next(Received, what);
			Assert.False(e.Timeout, what + ": timed out");
			return Assert.IsType<ApplicationDnp3>(e.Message);
		}
		public void Dispose() { Monitor.Disconnect(true); }
	}

	/// <summary>A master made of a plain socket: it writes link frames built here (unconfirmed user data
	/// from 1 to 10) byte for byte and reads the outstation's frames back.</summary>
	internal sealed class Dnp3Wire : IDisposable
	{
		private readonly TcpClient client = new TcpClient();
		private byte transport;
		public Dnp3Wire(int port) { client.Connect(IPAddress.Loopback, port); client.ReceiveTimeout = 5000; }
		public void Dispose() { client.Close(); }

		/// <summary>One application fragment in one transport segment (FIR FIN, the next sequence).</summary>
		public void Send(params byte[] fragment)
		{
			byte[] user = new[] { (byte)(0xC0 | (transport++ & 0x3F)) }.Concat(fragment).ToArray();
			// The header (05 64, length, control, destination, source), then the user data in blocks of
			// 16 octets; each is followed by its CRC-16/DNP (0x3D65 reflected, inverted), low octet first.
			List<byte> frame = new List<byte>();
			foreach (byte[] block in new[] { new byte[] { 0x05, 0x64, (byte)(5 + user.Length), 0xC4, 10, 0, 1, 0 } }
				.Concat(Enumerable.Range(0, (user.Length + 15) / 16).Select(i => user.Skip(16 * i).Take(16).ToArray())))
			{
				ushort crc = Crc(block);
				frame.AddRange(block.Concat(new[] { (byte)crc, (byte)(crc >> 8) }));
			}
			client.GetStream().Write(frame.ToArray(), 0, frame.Count);
		}

		/// <summary>The application fragment of the next frame, a single segment, its CRCs checked.</summary>
		public byte[] Receive()
		{
			List<byte> header = Read(10);
			Assert.Equal(new byte[] { 0x05, 0x64, 0x44, 1, 0, 10, 0 }, header.Take(2).Concat(header.Skip(3).Take(5)));
			List<byte> user = new List<byte>();
			for (int left = header[2] - 5; left > 0; left -= 16)
				user.AddRange(Read(Math.Min(16, left) + 2).Take(Math.Min(16, left)));
			Assert.Equal(0xC0, user[0] & 0xC0);
			return user.Skip(1).ToArray();
		}

		private List<byte> Read(int count)
		{
			byte[] bytes = new BinaryReader(client.GetStream()).ReadBytes(count);
			Assert.True(bytes.Length == count, "connection closed");
			Assert.Equal(Crc(bytes.Take(count - 2)), (ushort)(bytes[count - 2] | bytes[count - 1] << 8));
			return bytes.ToList();
		}

		private static ushort Crc(IEnumerable<byte> bytes)
		{
			return (ushort)~bytes.Aggregate(0, (crc, b) => Enumerable.Range(0, 8).Aggregate(crc ^ b, (c, bit) => (c & 1) != 0 ? (c >> 1) ^ 0xA6BC : c >> 1));
		}
	}

	/// <summary>The DNP3 jobs of TestSet end to end, master and outstation made by the Dnp3TaskMonitor factories
	/// in one process on 127.0.0.1 with task files written here; then the rules the jobs rest on.</summary>
	public class Dnp3LinkTests : IDisposable
	{
		private readonly string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dnp3-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() { Directory.Delete(directory, true); }
		private string TaskFile(params string[] descriptions)
		{
			string path = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Task xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
				"xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" Name=\"test\">" + string.Concat(descriptions) + "</Task>");
			return path;
		}

		/// <summary>A task description: an application function with its objects, or a link function (Req*) alone.</summary>
		private static string Description(string function, params string[] objects)
		{
			return string.Format("<TaskDescription xsi:type=\"Dnp3TaskDescription\" Name=\"{0}\" DataLinkFunction=\"{1}\"{2}>{3}</TaskDescription>", function,
				function.StartsWith("Req") ? function : "ReqResetLink", function.StartsWith("Req") ? "" : " ApplicationFunction=\"" + function + "\"", string.Concat(objects));
		}

		/// <summary>An object header; with an index prefix (qualifier 0x17) the points' indexes are listed.</summary>
		private static string Object(string type, int variation, int qualifier, uint range1, uint range2, params string[] points)
		{
			string index = qualifier == 0x17 ? "<Index>" + string.Concat(points.Select(p => "<int>" + p.Split('"')[1] + "</int>")) + "</Index>" : "";
			return string.Format("<APObject Type=\"{0}\" Variation=\"{1}\" Qualifier=\"{2}\" Range1=\"{3}\" Range2=\"{4}\">{5}{6}</APObject>", type, variation,
				qualifier, range1, range2, index, points.Length == 0 ? "" : "<PointDataVector>" + string.Concat(points) + "</PointDataVector>");
		}

		private static string Point(uint index, object value, int flags, string control = "")
		{
			bool binary = value is bool;
			return string.Format("<AsePointData><PointId PointId=\"{0}\" /><PointData DataSize=\"{1}\" DataQuality=\"{2}\" DataQualityValid=\"true\">" +
				"<DataItem xsi:type=\"ValueObject\"><ValueObj xsi:type=\"xsd:{3}\">{4}</ValueObj></DataItem></PointData><PointRelayControl{5} /><PointAuthentication />" +
				"</AsePointData>", index, binary ? 1 : 32, flags, binary ? "boolean" : "long", binary ? value.ToString().ToLowerInvariant() : value, control);
		}

		private static readonly string[] IntegrityPoll = { Object("Class", 2, 6, 0, 0), Object("Class", 3, 6, 0, 0), Object("Class", 4, 6, 0, 0), Object("Class", 1, 6, 0, 0) };

		/// <summary>Group, variation, qualifier, range, then each point: index=value/flags, and a control block's fields.</summary>
		private static string Text(DnpAPObject o)
		{
			return string.Format("g{0}v{1} q{2:X2} {3}-{4}", (int)o.GroupType, o.Variation, o.QualifierValue, o.Range1, o.Range2) + string.Concat(o.PointDataVector.Select(p =>
				string.Format(" {0}={1}/{2:X2}", p.PointId.PointId, p.ValueString, p.PointData.DataQuality) + (o.GroupType != APObjectType.ControlBlock ? "" :
				string.Format(" code {0:X2} count {1} on {2} off {3} {4}", p.PointRelayControl.ControlCode, p.PointRelayControl.Count,
				p.PointRelayControl.OnTime, p.PointRelayControl.OffTime, p.PointRelayControl.Status))));
		}

		private static string[] Texts(ApplicationDnp3 message) { return message.ApplicationObjects.Select(Text).ToArray(); }

		/// <summary>A station made by the factories as the program makes it (timeout 1 s) but with no session:
		/// it prints nothing, and the test answers for it.</summary>
		private static Dnp3Station Station(bool master, int port)
		{
			LanParameters lan = Output.Lan(CommandLine.Parse(new[] { "dnp3", master ? "master" : "rtu", master ? "tcp:127.0.0.1:" + port : "listen:" + port }));
			Dnp3DataLinkOptions options = new Dnp3DataLinkOptions(master ? StationType.Primary : StationType.Secondary, false, 1000, false, false, false, 0,
				(ushort)(master ? 10 : 1), (ushort)(master ? 1 : 10), false);
			return new Dnp3Station(master ? Dnp3TaskMonitor.CreatePrimaryLan(options, "rtu", false, 1000, lan, new DnpSecureAuthenticationOptions(), null, null)
				: Dnp3TaskMonitor.CreateSecondaryLan(null, options, "rtu", false, 1000, lan, new DnpSecureAuthenticationOptions(), null, null));
		}

		/// <summary>The outstation listens on a free port and the master connects to it, as two TestSets would.</summary>
		private static void Pair(string tasks, string answers, Action<Dnp3Station, Dnp3Station> test)
		{
			int port = PortTests.FreePort();
			using (Dnp3Station rtu = new Dnp3Station("dnp3", "rtu", "listen:" + port, answers))
			using (Dnp3Station master = new Dnp3Station("dnp3", "master", "tcp:127.0.0.1:" + port, tasks, "--timeout", "1000"))
				test(master, rtu);
		}

		[Fact]
		public void IntegrityPollIsAnsweredWithTheOutstationsObjectsParsedEqual()
		{
			string answers = TaskFile(Description("Response",
				Object("Binary", 2, 0, 0, 2, Point(0, true, 0x81), Point(1, false, 0x01), Point(2, true, 0x83)),
				Object("Analog", 1, 1, 3, 4, Point(3, -123456L, 0x01), Point(4, 70000L, 0x21))));
			Pair(TaskFile(Description("Read", IntegrityPoll)), answers, (master, rtu) =>
			{
				master.Run();
				ApplicationDnp3 request = rtu.NextMessage("poll at the outstation");
				Assert.Equal(APFunction.Read, request.ApplicationFunction);
				Assert.Equal(new[] { "g60v2 q06 0-0", "g60v3 q06 0-0", "g60v4 q06 0-0", "g60v1 q06 0-0" }, Texts(request));
				ApplicationDnp3 response = master.NextMessage("response at the master");
				Assert.Equal(APFunction.Response, response.ApplicationFunction);
				Assert.Equal(request.ApplicationControl.Sequence, response.ApplicationControl.Sequence);
				Assert.True(response.ApplicationControl.Fir && response.ApplicationControl.Fin);
				Assert.Equal(new[] { "g1v2 q00 0-2 0=1/81 1=0/01 2=1/83", "g30v1 q01 3-4 3=-123456/01 4=70000/21" }, Texts(response));
			});
		}

		[Fact]
		public void SelectBeforeOperateIsEchoedForEachStep()
		{
			string crob = Object("ControlBlock", 1, 0x17, 1, 0, Point(3, 0L, 0, " Type=\"Breaker\" Count=\"1\" OnTime=\"250\" OffTime=\"0\""));
			Pair(TaskFile(Description("Select", crob), Description("Operate", crob)), TaskFile(), (master, rtu) =>
			{
				master.Run();
				string echo = "g12v1 q17 1-0 3=0/00 code 81 count 1 on 250 off 0 Success";
				foreach (APFunction function in new[] { APFunction.Select, APFunction.Operate })
				{
					ApplicationDnp3 request = rtu.NextMessage(function + " at the outstation");
					Assert.Equal(function, request.ApplicationFunction);
					Assert.Equal(new[] { echo }, Texts(request));
					ApplicationDnp3 response = master.NextMessage(function + " echo at the master");
					Assert.Equal(APFunction.Response, response.ApplicationFunction);
					Assert.Equal(request.ApplicationControl.Sequence, response.ApplicationControl.Sequence);
					Assert.Equal(new[] { echo }, Texts(response));
				}
			});
		}

		[Fact]
		public void IntegrityPollOverTlsIsAnsweredWithCertificatesFromTheStores()
		{
			TlsCertificates.Install();
			int port = PortTests.FreePort(), tls = PortTests.FreePort();
			string answers = TaskFile(Description("Response", Object("Binary", 2, 0, 0, 0, Point(0, true, 0x81))));
			using (Dnp3Station rtu = new Dnp3Station("dnp3", "rtu", "listen:" + port, answers, "--tls", tls.ToString()))
			using (Dnp3Station master = new Dnp3Station("dnp3", "master", "tls:" + Environment.MachineName + ":" + tls,
				TaskFile(Description("Read", IntegrityPoll)), "--timeout", "1000"))
			{
				master.Run();
				Assert.Equal(new[] { "g1v2 q00 0-0 0=1/81" }, Texts(master.NextMessage("response over TLS at the master")));
			}
		}

		[Fact]
		public void SilentOutstationGivesAResponseTimeout()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			BlockingCollection<byte[]> heard = new BlockingCollection<byte[]>();
			// The outstation's port: it accepts and reads, and never answers.
			Task.Run(() => { using (Socket socket = listener.AcceptSocket()) for (byte[] buffer = new byte[292]; socket.Receive(buffer) > 0; ) heard.Add((byte[])buffer.Clone()); });
			try
			{
				using (Dnp3Station master = new Dnp3Station("dnp3", "master", "tcp:127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
					TaskFile(Description("Read", IntegrityPoll)), "--timeout", "500"))
				{
					Stopwatch watch = Stopwatch.StartNew();
					master.Run();
					ProtocolDataEventArgs e = Dnp3Station.Next(master.Received, "timeout at the master");
					Assert.True(e.Timeout, "an answer came from a silent outstation");
					Assert.InRange(watch.ElapsedMilliseconds, 450, 5000);
					Assert.Contains(master.Notified, n => n.NotificationType == NotificationType.Timeout);
					Assert.Equal(new byte[] { 0x05, 0x64 }, Dnp3Station.Next(heard, "the poll on the wire").Take(2));
				}
			}
			finally { listener.Stop(); }
		}

		[Fact]
		public void LinkStatusOverSerialIsAnsweredByTheOutstationsDataLink()
		{
			using (PtyPair pair = new PtyPair())
			using (Dnp3Station rtu = new Dnp3Station("dnp3", "rtu", "serial:" + pair.B + ":9600"))
			using (Dnp3Station master = new Dnp3Station("dnp3", "master", "serial:" + pair.A + ":9600",
				TaskFile(Description("ReqLinkStatus")), "--timeout", "1000"))
			{
				master.Run();
				ProtocolDataEventArgs e = Dnp3Station.Next(master.Received, "link status at the master");
				Assert.False(e.Timeout, "link status timed out");
				DataLinkDnp link = Assert.IsType<ApplicationDnp3>(e.Message).Transport.DataLink;
				Assert.Equal(new object[] { false, DLFunction.RspLinkStatus, (ushort)10, (ushort)1 },
					new object[] { link.DLControl.Prm, link.DLControl.Function, link.Source, link.Destination });
				Assert.Contains(rtu.Notified, n => n.Message is ApplicationDnp3 m && m.Transport.DataLink.DLControl.Function == DLFunction.ReqLinkStatus);
				// Answered: no link timeout follows once the response timeout has passed.
				Thread.Sleep(1500);
				Assert.DoesNotContain(master.Notified, n => n.NotificationType == NotificationType.Timeout);
			}
		}

		[Fact]
		public void BroadcastSendsEveryTaskOnceEachWithItsOwnSequence()
		{
			int port = PortTests.FreePort();
			string tasks = TaskFile(Description("Read", IntegrityPoll), Description("ColdRestart"), Description("EnblUnsol", IntegrityPoll.Take(3).ToArray()));
			using (Dnp3Station rtu = new Dnp3Station("dnp3", "rtu", "listen:" + port))
			using (Dnp3Station master = new Dnp3Station("dnp3", "master", "tcp:127.0.0.1:" + port, tasks, "--timeout", "1000", "--broadcast", "65535"))
			{
				master.Run();
				ApplicationDnp3[] heard = Enumerable.Range(0, 3).Select(i => rtu.NextMessage("broadcast " + i)).ToArray();
				Assert.Equal(new[] { APFunction.Read, APFunction.ColdRestart, APFunction.EnableUnsolicited }, heard.Select(m => m.ApplicationFunction).ToArray());
				Assert.Equal(new[] { 0, 1, 2 }, heard.Select(m => (int)m.ApplicationControl.Sequence).ToArray());
				Assert.All(heard, m => Assert.Equal(0xFFFF, m.Transport.DataLink.Destination));
				Assert.False(rtu.Received.TryTake(out _, 500), "a task went out twice");
				Assert.Empty(master.Received);
			}
		}

		[Fact]
		public void UnsolicitedResponsesAfterEnableAreConfirmedByTheMasterOneAtATime()
		{
			string answers = TaskFile(Description("Unsolicited", Object("BinaryException", 1, 0x17, 1, 0, Point(5, true, 0x81))),
				Description("Unsolicited", Object("BinaryException", 1, 0x17, 1, 0, Point(6, false, 0x01))));
			// The master's start-up: an integrity poll, then enable unsolicited responses of classes 1 to 3.
			string tasks = TaskFile(Description("Read", IntegrityPoll), Description("EnblUnsol", IntegrityPoll.Take(3).ToArray()));
			Pair(tasks, answers, (master, rtu) =>
			{
				master.Run();
				Assert.Equal(APFunction.Read, rtu.NextMessage("poll at the outstation").ApplicationFunction);
				Assert.Equal(APFunction.EnableUnsolicited, rtu.NextMessage("enable at the outstation").ApplicationFunction);
				Assert.Equal(APFunction.Response, master.NextMessage("poll answered").ApplicationFunction);
				Assert.Equal(APFunction.Response, master.NextMessage("enable answered").ApplicationFunction);
				// Each goes out once the one before it is confirmed, with the next sequence.
				string[] points = { "g2v1 q17 1-0 5=1/81", "g2v1 q17 1-0 6=0/01" };
				for (int sequence = 0; sequence < points.Length; sequence++)
				{
					ApplicationDnp3 unsolicited = master.NextMessage("unsolicited at the master");
					Assert.Equal(APFunction.Unsolicited, unsolicited.ApplicationFunction);
					Assert.True(unsolicited.ApplicationControl.Uns && unsolicited.ApplicationControl.Con);
					Assert.Equal(new[] { points[sequence] }, Texts(unsolicited));
					Assert.Equal(sequence, unsolicited.ApplicationControl.Sequence);
					ApplicationDnp3 confirm = Assert.IsType<ApplicationDnp3>(Dnp3Station.Next(rtu.Confirmed, "confirm at the outstation").Message);
					Assert.Equal(APFunction.Confirm, confirm.ApplicationFunction);
					Assert.True(confirm.ApplicationControl.Uns);
					Assert.Equal(unsolicited.ApplicationControl.Sequence, confirm.ApplicationControl.Sequence);
				}
			});
		}

		[Fact]
		public void ResponseLargerThanAFragmentIsReassembledAtTheMaster()
		{
			// 3600 g30v1 points of 5 octets, 18 kB: 9 fragments of at most 2048 octets (the size the
			// factories set), each in up to 9 transport segments, so the transport sequence wraps past 63.
			const int count = 3600;
			DnpApplicationGroupCollection analogs = new DnpApplicationGroupCollection { new DnpAPObject(APObjectType.Analog, 1, APQualifier.SS16, 0, count - 1) };
			for (uint i = 0; i < count; i++)
				analogs[0].PointDataVector.Add(new AsePointData(new AseObjectId { PointId = i }, PointType.Unknown, new AseTypeData(i * 1000L - 1800000, 0x01UL)));
			int port = PortTests.FreePort();
			using (Dnp3Station rtu = Station(false, port))
			using (Dnp3Station master = Station(true, port))
			{
				rtu.Monitor.ReceiveCompleteHandler += (s, e) => rtu.Monitor.Send(APFunction.Response, false, Indications.None, (DnpApplicationGroupCollection)analogs.Clone(), null);
				Assert.True(master.Monitor.Send(APFunction.Read, false, new DnpApplicationGroupCollection { new DnpAPObject(APObjectType.Class, 1, APQualifier.All) }, null));
				ApplicationDnp3 last = master.NextMessage("final fragment");
				List<ProtocolDataEventArgs> fragments = master.Partial.ToList();
				ApplicationDnp3[] messages = fragments.Select(e => Assert.IsType<ApplicationDnp3>(e.Message)).Concat(new[] { last }).ToArray();
				Assert.Equal(9, messages.Length);
				Assert.All(fragments, e => Assert.InRange(e.ProtocolDataCollection.Count, 1900, 2048));
				Assert.Equal(messages.Select((m, i) => i == 0), messages.Select(m => m.ApplicationControl.Fir));
				Assert.Equal(messages.Select((m, i) => i == messages.Length - 1), messages.Select(m => m.ApplicationControl.Fin));
				int first = messages[0].ApplicationControl.Sequence;
				Assert.Equal(messages.Select((m, i) => (first + i) % 16), messages.Select(m => (int)m.ApplicationControl.Sequence));
				Assert.Equal(Enumerable.Range(0, count).Select(i => i + "=" + (i * 1000L - 1800000)),
					messages.SelectMany(m => m.ApplicationObjects).SelectMany(o => o.PointDataVector).Select(p => p.PointId.PointId + "=" + p.ValueString));
			}
		}

		/// <summary>An outstation answering reads with g30v1 index 0 = 1234, and a socket master on it.</summary>
		private void Outstation(Action<Dnp3Station, Dnp3Wire> test)
		{
			int port = PortTests.FreePort();
			using (Dnp3Station rtu = new Dnp3Station("dnp3", "rtu", "listen:" + port, TaskFile(Description("Response", Object("Analog", 1, 0, 0, 0, Point(0, 1234L, 1))))))
			using (Dnp3Wire wire = new Dnp3Wire(port))
				test(rtu, wire);
		}

		[Fact]
		public void RepeatedRequestIsAnsweredWithTheSameResponseWithoutRunningAgain()
		{
			Outstation((rtu, wire) =>
			{
				// IEEE 1815: a request with the sequence of the last one, and the same octets, gets the
				// last response again; the outstation does not run it a second time.
				byte[] read = { 0xC3, 0x01, 0x3C, 0x01, 0x06 };
				wire.Send(read);
				byte[] first = wire.Receive();
				Assert.Equal(new byte[] { 0xC3, 0x81, 0, 0, 0x1E, 0x01, 0x00, 0, 0, 0x01, 0xD2, 0x04, 0, 0 }, first);
				Assert.Equal(APFunction.Read, rtu.NextMessage("the request").ApplicationFunction);
				wire.Send(read);
				Assert.Equal(first, wire.Receive());
				Assert.False(rtu.Received.TryTake(out ProtocolDataEventArgs again, 500), "the repeated request was run again");
				// A new sequence is a new request: run, and answered with its own sequence.
				wire.Send(0xC4, 0x01, 0x3C, 0x01, 0x06);
				Assert.Equal(new byte[] { 0xC4, 0x81 }, wire.Receive().Take(2));
				Assert.Equal(APFunction.Read, rtu.NextMessage("the next request").ApplicationFunction);
			});
		}

		[Fact]
		public void MalformedFragmentIsReportedAsAnErrorAndTheNextRequestIsAnswered()
		{
			Outstation((rtu, wire) =>
			{
				// A read of g30v1 whose range lacks its stop octet; a write of g30v1 index 0 whose value
				// is cut short; a control octet with no function.
				foreach (byte[] bad in new[] { new byte[] { 0xC1, 0x01, 0x1E, 0x01, 0x00, 0x05 }, new byte[] { 0xC2, 0x02, 0x1E, 0x01, 0x00, 0x00, 0x00, 0x01, 0xD2 }, new byte[] { 0xC3 } })
				{
					wire.Send(bad);
					NotifyEventArgs error;
					do error = Dnp3Station.Next(rtu.Notified, "error report of " + BitConverter.ToString(bad)); while (error.NotificationType != NotificationType.ErrorMessage);
					Assert.Equal(bad, error.ProtocolDataCollection.ToByteArray());
					Assert.False(rtu.Received.TryTake(out ProtocolDataEventArgs run), "a malformed fragment was run");
				}
				// Still alive: the next request is the next one answered, with its own sequence.
				wire.Send(0xC4, 0x01, 0x3C, 0x01, 0x06);
				Assert.Equal(new byte[] { 0xC4, 0x81, 0, 0, 0x1E, 0x01 }, wire.Receive().Take(6));
				Assert.Equal(APFunction.Read, rtu.NextMessage("the good request").ApplicationFunction);
			});
		}
	}

	/// <summary>
	/// Certificates made with the project's Certificate class, put into Mono's stores where TLS looks
	/// them up: the issuer (the class names the program's product as issuer) among the trusted roots with an empty CRL (a chain validates only with one),
	/// the outstation's certificate and key in LocalMachine\My under the machine name, the master's in
	/// CurrentUser\My under the login name. Earlier ones of the same names are replaced.
	/// </summary>
	internal static class TlsCertificates
	{
		public static void Install()
		{
			RSACng issuer = Key();
			X509Name product = new X509CertificateParser().ReadCertificate(Certificate.CreateSelfSignedRsaCertificate(issuer.Key, issuer.Key, "issuer")).IssuerDN;
			byte[] root = Certificate.CreateSelfSignedRsaCertificate(issuer.Key, issuer.Key, (string)product.GetValueList()[0]);
			X509V2CrlGenerator crl = new X509V2CrlGenerator();
			crl.SetIssuerDN(new X509CertificateParser().ReadCertificate(root).SubjectDN);
			crl.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
			crl.SetNextUpdate(DateTime.UtcNow.AddYears(1));
			crl.SetSignatureAlgorithm("SHA256withRSA");
			MX.X509Crl empty = new MX.X509Crl(crl.Generate(DotNetUtilities.GetRsaKeyPair(issuer).Private).GetEncoded());
			foreach (MX.X509Stores stores in new[] { MX.X509StoreManager.LocalMachine, MX.X509StoreManager.NewLocalMachine })
				Put(stores.TrustedRoot, root, null);
			foreach (MX.X509Crl old in new ArrayList(MX.X509StoreManager.LocalMachine.IntermediateCA.Crls))
				if (old.IssuerName == empty.IssuerName)
					MX.X509StoreManager.LocalMachine.IntermediateCA.Remove(old);
			MX.X509StoreManager.LocalMachine.IntermediateCA.Import(empty);
			RSACng server = Key(), client = Key();
			Put(MX.X509StoreManager.LocalMachine.Personal, Certificate.CreateSelfSignedRsaCertificate(issuer.Key, server.Key, Environment.MachineName), server);
			Put(MX.X509StoreManager.CurrentUser.Personal, Certificate.CreateSelfSignedRsaCertificate(issuer.Key, client.Key, WindowsIdentity.GetCurrent().Name), client);
		}

		/// <summary>Mono's TLS refuses a private key whose numbers begin with a zero octet.</summary>
		private static RSACng Key()
		{
			while (true)
			{
				RSACng key = new RSACng(2048);
				RSAParameters p = key.ExportParameters(true);
				if (new[] { p.D, p.P, p.Q, p.DP, p.DQ, p.InverseQ }.All(n => n[0] != 0))
					return key;
			}
		}

		/// <summary>The store keeps the key of a certificate imported with one.</summary>
		private static void Put(MX.X509Store store, byte[] der, RSA key)
		{
			MX.X509Certificate certificate = new MX.X509Certificate(der);
			foreach (MX.X509Certificate old in new ArrayList(store.Certificates))
				if (old.SubjectName == certificate.SubjectName)
					store.Remove(new MX.X509Certificate(old.RawData));
			if (key != null)
			{
				RSACryptoServiceProvider csp = new RSACryptoServiceProvider();
				csp.ImportParameters(key.ExportParameters(true));
				certificate.RSA = csp;
			}
			store.Import(certificate);
		}
	}
}
