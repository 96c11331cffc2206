/*
 * Two doubles play the two ends of an IEC 60870-5 link. IecStation wraps a monitor from the
 * Iec60870_5_Monitor factories. It queues each completed, non-timeout message into Received and
 * each notification into Notified, and Answer hooks a responder onto received ASDUs. RawPeer is a
 * far station at byte level: a raw socket for 104 or a PortMonitor with ByteProtocol on a pty end
 * for 101. The tests either join two IecStations end to end (interrogation, commands, balanced and
 * unbalanced 101), or set one IecStation against a RawPeer to check exact frames: k and w windows,
 * T2, T3, sequence errors and FCB repeats. Next and Frame consume shared queues in order, so each
 * test reads replies in the order they are expected to arrive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using BaseData;
using BaseData.Iec101;
using BaseData.Iec104;
using BaseData.Messages;
using Protocols;
using Protocols.Iec;
using Xunit;

namespace Tests
{
	/// <summary>
	/// An IEC 60870-5 station made by the Iec60870_5_Monitor factories as TestSet joins them: what
	/// it receives, what it is told, and its answers to the requests it receives.
	/// </summary>
	internal sealed class IecStation : IDisposable
	{
		public readonly Iec60870_5_Monitor Monitor;
		/// <summary>
		/// Filled from the receive thread and drained by Next; an item taken while skipping
		/// non-matching messages is gone for later calls.
		/// </summary>
		public readonly BlockingCollection<ApplicationIec> Received = new BlockingCollection<ApplicationIec>();
		public readonly BlockingCollection<NotifyEventArgs> Notified = new BlockingCollection<NotifyEventArgs>();
		private readonly bool lan;
		private readonly DLFunction reply;

		private IecStation(Iec60870_5_Monitor monitor, bool lan, DLFunction reply)
		{
			Assert.NotNull(monitor);
			Monitor = monitor;
			this.lan = lan;
			this.reply = reply;
			// Timeouts and messages that are not ApplicationIec are dropped here, so Received
			// holds only parsed frames, link-only ones included.
			monitor.ReceiveCompleteHandler += (s, e) => { if (!e.Timeout && e.Message is ApplicationIec a) Received.Add(a); };
			monitor.NotificationHandler += (s, e) => Notified.Add(e);
		}

		/// <summary>104 on 127.0.0.1: the master connects, the rtu listens; sizes 2 2 3.</summary>
		public static IecStation Lan(bool master, int port, ushort k = 12, ushort w = 8, ushort t2 = 10, ushort t3 = 20)
		{
			// The last four arguments are t2, t3, k and w in that order, and all other link values
			// are fixed for every 104 test.
			Iec104DataLinkOptions options = new Iec104DataLinkOptions(master ? StationType.Primary : StationType.Secondary, false, 2000, 15, t2, t3, k, w);
			LanParameters lanParameters = new LanParameters("127.0.0.1", port, 0, 0, false, ClientModes.Stream, 5000, false, true, false);
			// The master gets the primary factory and the rtu the secondary one; reply is unused
			// on 104, because Send passes UFormatTypes.None there.
			return new IecStation(master
				? Iec60870_5_Monitor.CreatePrimaryLan(options, false, 5000, 2, 2, 3, lanParameters)
				: Iec60870_5_Monitor.CreateSecondaryLan(null, options, false, 5000, 2, 2, 3, lanParameters), true, DLFunction.ReqUserDataConfirm);
		}

		/// <summary>101 on one end of a pty pair, link address 1; sizes 1 1 2 and a one-octet link address.</summary>
		public static IecStation Serial(bool master, string device, bool balanced, int timeout = 1000)
		{
			Iec101DataLinkOptions options = new Iec101DataLinkOptions(master ? StationType.Primary : StationType.Secondary, false, balanced, true,
				timeout, false, false, false, 3, 0, 1, 1);
			// A primary or balanced station sends user data as ReqUserDataConfirm, while an
			// unbalanced secondary can only answer a poll with RspUserData.
			return new IecStation(Iec60870_5_Monitor.CreateConnectSerial(null, options, false, 3 * timeout, 1, 1, 2,
				TestSet.Output.Serial(device, 9600, master), null), false, master || balanced ? DLFunction.ReqUserDataConfirm : DLFunction.RspUserData);
		}

		public bool Send(TypeIdentification type, Cot cot, params IecAPObject[] objects)
		{
			IecAPObjectCollection collection = new IecAPObjectCollection();
			collection.AddRange(objects);
			// The Vsq count is the number of objects passed, so one Send makes one ASDU holding
			// all of them.
			return lan
				? Monitor.Send(UFormatTypes.None, type, new Vsq(false, (byte)objects.Length), cot, 0, 1, collection, null)
				: Monitor.Send(reply, type, new Vsq(false, (byte)objects.Length), cot, 0, 1, collection, null);
		}

		public bool Send(UFormatTypes type)
		{
			return Monitor.Send(type, TypeIdentification.M_Not_Defined, new Vsq(), new Cot(), 0, 0, new IecAPObjectCollection(), null);
		}

		public bool Send(DLFunction function)
		{
			return Monitor.Send(function, TypeIdentification.M_Not_Defined, new Vsq(), new Cot(), 0, 0, new IecAPObjectCollection(), null);
		}

		/// <summary>Each received ASDU gets the answers the function gives, sent in order off the receive thread.</summary>
		public void Answer(Func<ApplicationIec, IEnumerable<Tuple<TypeIdentification, Cot, IecAPObject[]>>> answers)
		{
			// This handler is added beside the constructor's, so each answered request is still
			// queued in Received for the test to inspect.
			Monitor.ReceiveCompleteHandler += (s, e) =>
			{
				ApplicationIec request = e.Message as ApplicationIec;
				// Link-only frames arrive as M_Not_Defined and have no ASDU to answer, so they are
				// skipped along with timeouts.
				if (e.Timeout || request == null || request.TypeIdentifier == TypeIdentification.M_Not_Defined)
					return;
				// Answers are sent from a task so that Send never runs on the receive thread;
				// within one request the answers still go out in the order returned, and a null
				// list sends nothing.
				Task.Run(() =>
				{
					foreach (Tuple<TypeIdentification, Cot, IecAPObject[]> answer in answers(request) ?? new Tuple<TypeIdentification, Cot, IecAPObject[]>[0])
						Assert.True(Send(answer.Item1, answer.Item2, answer.Item3));
				});
			};
		}

		/// <summary>The next received message that matches, within the bound.</summary>
		public ApplicationIec Next(Predicate<ApplicationIec> match = null, int milliseconds = 5000)
		{
			// The wait left shrinks as messages are skipped, so a run of non-matching frames still
			// ends within the bound; once the time is spent, TryTake with 0 fails at once.
			Stopwatch watch = Stopwatch.StartNew();
			ApplicationIec message;
			do
				Assert.True(Received.TryTake(out message, Math.Max(0, milliseconds - (int)watch.ElapsedMilliseconds)), "nothing received");
			while (match != null && !match(message));
			return message;
		}

		public ApplicationIec NextAsdu() { return Next(m => m.TypeIdentifier != TypeIdentification.M_Not_Defined); }

		/// <summary>STARTDT act, answered by STARTDT con.</summary>
		public void StartDataTransfer()
		{
			Assert.True(Send(UFormatTypes.StartDTAct));
			// Any other frames that arrive first are skipped and lost to later Next calls.
			Next(m => m.DataLink is DataLinkIec104 u && u.StartDTCon);
		}

		public void Dispose() { Monitor.Disconnect(true); }
	}

	/// <summary>
	/// The far station as bytes: a socket on a 104 listener or a PortMonitor on one end of a pty pair.
	/// </summary>
	internal sealed class RawPeer : IDisposable
	{
		private readonly Socket socket;
		private readonly PortMonitor port;
		private readonly ByteProtocol bytes;
		/// <summary>
		/// Octets of bytes.Received already handed out by Frame; it advances only past complete
		/// frames.
		/// </summary>
		private int taken;

		public RawPeer(int tcpPort)
		{
			// With a receive timeout, a silent station makes Receive throw instead of hanging the
			// test.
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 5000 };
			socket.Connect("127.0.0.1", tcpPort);
		}

		public RawPeer(string device, bool master)
		{
			port = new PortMonitor(false);
			bytes = new ByteProtocol(port);
			// The serial peer runs at 9600 baud, matching the rate IecStation.Serial passes to
			// Output.Serial.
			Assert.True(port.ConnectSerial(device, master ? MessageDirection.SlaveMaster : MessageDirection.MasterSlave, CarrierOption.Constant, 9600, 8,
				Parity.None, StopBits.One, 0, 0, 0, 50));
		}

		public void Write(params byte[] data)
		{
			if (socket != null)
				socket.Send(data);
			else
				Assert.True(port.Send(PortTests.Bytes(data), data.Length, null));
		}

		/// <summary>The next 104 APDU, or null when the connection closes.</summary>
		public byte[] Apdu()
		{
			byte[] head = Read(2);
			// The second octet of a 104 APDU counts the octets after the first two, so Apdu(0, 0,
			// Interrogate) reads 2 and then 14 more.
			return head == null ? null : head.Concat(Read(head[1])).ToArray();
		}

		private byte[] Read(int count)
		{
			byte[] data = new byte[count];
			for (int done = 0; done < count; )
			{
				int n;
				try
				{
					n = socket.Receive(data, done, count - done, SocketFlags.None);
				}
				catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
				{
					return null;
				}
				if (n == 0)
					return null;
				done += n;
			}
			return data;
		}

		/// <summary>The next 101 frame (fixed, variable or single character), or null within the bound.</summary>
		public byte[] Frame(int milliseconds = 5000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds)
			{
				lock (bytes.Received)
				{
					int left = bytes.Received.Count - taken;
					// The first octet picks the frame kind: 0x10 means a fixed frame of 5 octets,
					// 0x68 means a variable frame of its length octet plus 6 (a 9-octet user part
					// makes 15), and 0xE5 means one octet. Anything else, or a 0x68 whose length
					// has not arrived, waits as int.MaxValue.
					int length = left == 0 ? int.MaxValue : bytes.Received[taken] == 0x10 ? 5 : bytes.Received[taken] == 0x68 && left > 1 ? bytes.Received[taken + 1] + 6 : left > 0 && bytes.Received[taken] == 0xE5 ? 1 : int.MaxValue;
					if (left >= length)
					{
						byte[] frame = bytes.Received.Skip(taken).Take(length).ToArray();
						taken += length;
						return frame;
					}
				}
				// The 50 ms cap makes the loop recheck the buffer and the bound even when no
				// arrival is signalled.
				bytes.Arrived.WaitOne(50);
			}
			return null;
		}

		public void Dispose()
		{
			if (socket != null)
				socket.Close();
			else
				port.Disconnect(true);
		}
	}

	public class IecLinkTests
	{
		/// <summary>
		/// The cause every command in these tests is sent with.
		/// </summary>
		private static readonly Cot Act = new Cot(Cause.Activation);

		/// <summary>
		/// The bits argument sets the value's width; quality is carried separately and read back
		/// merged with the value bit, so Point(101, 1, 1, 0x00) returns as quality 0x01.
		/// </summary>
		private static IecAPObject Point(uint address, long value, int bits, ulong quality) { return new IecAPObject(new AseTypeData(value, bits) { DataQuality = quality }, address); }

		private static IecAPObject Float(uint address, double value, ulong quality) { return new IecAPObject(new AseTypeData(value) { DataQuality = quality }, address); }

		/// <summary>
		/// An interrogation's qualifier travels in DataQuality at address 0; these tests use
		/// Qualifier(20).
		/// </summary>
		private static IecAPObject Qualifier(ulong qualifier) { return new IecAPObject(new AseTypeData() { DataQuality = qualifier }, 0); }

		private static Tuple<TypeIdentification, Cot, IecAPObject[]> Reply(TypeIdentification type, Cot cot, params IecAPObject[] objects) { return Tuple.Create(type, cot, objects); }

		/// <summary>
		/// Returns the request's own type and objects under a new cause, with the P/N flag set when
		/// negative.
		/// </summary>
		private static Tuple<TypeIdentification, Cot, IecAPObject[]> Echo(ApplicationIec request, Cause cause, bool negative = false)
		{
			return Reply(request.TypeIdentifier, new Cot(negative, cause), request.ApplicationObjects.ToArray());
		}

		// An interrogation gets ActCon, two single points and two floats with cause 20, and ActTerm.
		private static IEnumerable<Tuple<TypeIdentification, Cot, IecAPObject[]>> Interrogation(ApplicationIec request)
		{
			if (request.TypeIdentifier != TypeIdentification.C_IC_NA_1)
				return null;
			return new[] { Echo(request, Cause.ActivationConfirmation),
				Reply(TypeIdentification.M_SP_NA_1, new Cot(Cause.GeneralInterrogation), Point(101, 1, 1, 0x00), Point(102, 0, 1, 0x80)),
				Reply(TypeIdentification.M_ME_NC_1, new Cot(Cause.GeneralInterrogation), Float(201, 12.5, 0x00), Float(202, -0.25, 0x10)),
				Echo(request, Cause.ActivationTermination) };
		}

		private static void AssertAsdu(ApplicationIec message, TypeIdentification type, Cause cause, bool negative = false)
		{
			// Type, cause and sign are compared as one string so that a failure shows all three
			// together.
			Assert.Equal(type + " " + cause + (negative ? " negative" : ""), message.TypeIdentifier + " " + message.Cot.Cause + (message.Cot.PN ? " negative" : ""));
			Assert.Equal(1u, message.Coa);
		}

		private static void AssertInterrogationAnswered(IecStation master)
		{
			AssertAsdu(master.NextAsdu(), TypeIdentification.C_IC_NA_1, Cause.ActivationConfirmation);
			ApplicationIec points = master.NextAsdu();
			AssertAsdu(points, TypeIdentification.M_SP_NA_1, Cause.GeneralInterrogation);
			// The value is the low bit of the data, and the quality prints as the whole octet, so
			// point 102 sent with 0x80 and value 0 reads 0x80.
			Assert.Equal("101 1 0x01, 102 0 0x80", string.Join(", ", points.ApplicationObjects.Select(o =>
				string.Format("{0} {1} 0x{2:X2}", o.Address, (ulong)o.Data & 1, o.Data.DataQuality))));
			ApplicationIec floats = master.NextAsdu();
			AssertAsdu(floats, TypeIdentification.M_ME_NC_1, Cause.GeneralInterrogation);
			// The invariant culture keeps the decimal point a dot on any test machine.
			Assert.Equal("201 12.5 0x00, 202 -0.25 0x10", string.Join(", ", floats.ApplicationObjects.Select(o =>
				string.Format("{0} {1} 0x{2:X2}", o.Address, ((double)o.Data).ToString(System.Globalization.CultureInfo.InvariantCulture), o.Data.DataQuality))));
			AssertAsdu(master.NextAsdu(), TypeIdentification.C_IC_NA_1, Cause.ActivationTermination);
		}

		[Fact]
		public void Iec104InterrogationIsAnsweredAndParsed()
		{
			int port = PortTests.FreePort();
			using (IecStation rtu = IecStation.Lan(false, port))
			using (IecStation master = IecStation.Lan(true, port))
			{
				// The responder is hooked before STARTDT so that no interrogation can arrive
				// unanswered.
				rtu.Answer(Interrogation);
				master.StartDataTransfer();
				Assert.True(master.Send(TypeIdentification.C_IC_NA_1, Act, Qualifier(20)));
				AssertInterrogationAnswered(master);
			}
			// A station handed a port monitor gets the 104 protocol as well.
			Assert.Equal("Iec60870_5_104", Iec60870_5_Monitor.CreateSecondaryLan(new PortMonitor(false),
				new Iec104DataLinkOptions(StationType.Secondary, false, 2000, 15, 10, 20, 12, 8), false, 5000, 2, 2, 3, null).Protocol.GetType().Name);
		}

		[Fact]
		public void Iec104CommandSelectAndExecuteAreConfirmed()
		{
			int port = PortTests.FreePort();
			using (IecStation rtu = IecStation.Lan(false, port))
			using (IecStation master = IecStation.Lan(true, port))
			{
				// Address 5001 is known: a select (S/E set) is confirmed, an execute also terminated.
				rtu.Answer(request => request.ApplicationObjects[0].Address != 5001 ? new[] { Echo(request, Cause.UnknownIoa, true) }
					: (request.ApplicationObjects[0].Data.DataQuality & 0x80) != 0 ? new[] { Echo(request, Cause.ActivationConfirmation) }
					: new[] { Echo(request, Cause.ActivationConfirmation), Echo(request, Cause.ActivationTermination) });
				master.StartDataTransfer();
				Assert.True(master.Send(TypeIdentification.C_SC_NA_1, Act, Point(5001, 1, 1, 0x80)));
				ApplicationIec selected = master.NextAsdu();
				AssertAsdu(selected, TypeIdentification.C_SC_NA_1, Cause.ActivationConfirmation);
				// 0x80 for the select plus value 1 gives 0x81 in the confirmation.
				Assert.Equal(0x81UL, selected.ApplicationObjects.Single().Data.DataQuality);
				Assert.True(master.Send(TypeIdentification.C_SC_NA_1, Act, Point(5001, 1, 1, 0x00)));
				AssertAsdu(master.NextAsdu(), TypeIdentification.C_SC_NA_1, Cause.ActivationConfirmation);
				AssertAsdu(master.NextAsdu(), TypeIdentification.C_SC_NA_1, Cause.ActivationTermination);
				// An unknown address is refused with cause 47; the refusal ends the wait for the
				// confirmation, so the next command goes out at once.
				Assert.True(master.Send(TypeIdentification.C_SC_NA_1, Act, Point(5999, 1, 1, 0x00)));
				AssertAsdu(master.NextAsdu(), TypeIdentification.C_SC_NA_1, Cause.UnknownIoa, true);
				Assert.True(master.Send(TypeIdentification.C_SC_NA_1, Act, Point(5001, 0, 1, 0x80)));
				AssertAsdu(master.NextAsdu(), TypeIdentification.C_SC_NA_1, Cause.ActivationConfirmation);
				// None of the four commands may have waited out the timeout.
				Assert.DoesNotContain(master.Notified.ToArray(), n => n.NotificationType == NotificationType.Timeout);
			}
		}

		[Fact]
		public void Iec101UnbalancedPrimaryPollsClass1WhileAcdIsSetAndClass2AfterUserData()
		{
			using (PtyPair pair = new PtyPair())
			using (IecStation rtu = IecStation.Serial(false, pair.B, false))
			using (IecStation master = IecStation.Serial(true, pair.A, false))
			{
				rtu.Answer(Interrogation);
				// A time-tagged point is class 1 data: queued until polled, shown by ACD.
				Assert.True(rtu.Send(TypeIdentification.M_SP_TB_1, new Cot(Cause.Spontaneous), Point(103, 1, 1, 0x00)));
				Assert.True(master.Send(DLFunction.ReqResetLink));
				// The reset is acknowledged once a frame arrives from a secondary (Prm clear).
				master.Next(m => m.DataLink is DataLinkIec101 d && !d.DLControl.Prm);
				// The class 1 poll fetches the queued time-tagged point before the interrogation
				// runs.
				Assert.True(master.Send(DLFunction.ReqClass1));
				AssertAsdu(master.NextAsdu(), TypeIdentification.M_SP_TB_1, Cause.Spontaneous);
				Assert.True(master.Send(TypeIdentification.C_IC_NA_1, Act, Qualifier(20)));
				AssertInterrogationAnswered(master);
				// Each frame becomes "Req" or "Rsp" plus its function number, and responses
				// carrying ACD add " ACD", for example "Rsp0 ACD".
				List<string> frames = master.Notified.Select(n => n.Message).OfType<ApplicationIec>().Select(a => a.DataLink).OfType<DataLinkIec101>()
					.Select(d => (d.DLControl.Prm ? "Req" : "Rsp") + (int)d.DLControl.Function + (d.DLControl.Prm ? "" : d.DLControl.Acd ? " ACD" : "")).ToList();
				Assert.Contains("Rsp0 ACD", frames);	// the ACK of the reset tells of class 1 data
				Assert.Contains("Req10", frames);
				Assert.Contains("Req11", frames);
			}
		}

		[Fact]
		public void Iec101BalancedStationsBothSendConfirmedUserData()
		{
			using (PtyPair pair = new PtyPair())
			using (IecStation rtu = IecStation.Serial(false, pair.B, true))
			using (IecStation master = IecStation.Serial(true, pair.A, true))
			{
				rtu.Answer(Interrogation);
				Assert.True(master.Send(TypeIdentification.C_IC_NA_1, Act, Qualifier(20)));
				ApplicationIec request = rtu.NextAsdu();
				Assert.True(((DataLinkIec101)request.DataLink).DLControl.Dir, "the master sends with DIR set");
				AssertInterrogationAnswered(master);
				DataLinkIec101 link = (DataLinkIec101)master.Notified.Select(n => n.Message).OfType<ApplicationIec>()
					.Last(a => a.TypeIdentifier == TypeIdentification.C_IC_NA_1 && a.Cot.Cause == Cause.ActivationTermination).DataLink;
				// The rtu's last frame proves that a balanced secondary also sends as a primary.
				Assert.True(link.DLControl.Prm && !link.DLControl.Dir, "the rtu sends as a primary station with DIR clear");
				Assert.Equal(DLFunction.ReqUserDataConfirm, link.DLControl.Function);
			}
		}

		private static byte[] Apdu(int ns, int nr, params byte[] asdu)
		{
			// N(S) and N(R) are each shifted left one bit over two octets; Apdu(1, 3, Interrogate)
			// gives 68 0E 02 00 06 00 and then the 10 ASDU octets, length 4 + 10.
			return new byte[] { 0x68, (byte)(4 + asdu.Length), (byte)(ns << 1), (byte)(ns >> 7), (byte)(nr << 1), (byte)(nr >> 7) }.Concat(asdu).ToArray();
		}

		/// <summary>
		/// The ASDU that the raw 104 peer sends in each I-frame; the station parses it as a
		/// C_IC_NA_1 activation.
		/// </summary>
		private static readonly byte[] Interrogate = { 0x64, 0x01, 0x06, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x14 };

		[Fact]
		public void Iec104SenderKeepsKWindowAndReceiverAcknowledgesAfterWFramesOrT2()
		{
			int port = PortTests.FreePort();
			// k 2 and w 2 keep both windows small, and t2 1 makes the lone-frame acknowledgement
			// come within a second.
			using (IecStation rtu = IecStation.Lan(false, port, k: 2, w: 2, t2: 1))
			using (RawPeer peer = new RawPeer(port))
			{
				peer.Write(0x68, 0x04, 0x07, 0x00, 0x00, 0x00);
				Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0x00, 0x00, 0x00 }, peer.Apdu());
				Cot spontaneous = new Cot(Cause.Spontaneous);
				Assert.True(rtu.Send(TypeIdentification.M_SP_NA_1, spontaneous, Point(101, 1, 1, 0)));
				Assert.True(rtu.Send(TypeIdentification.M_SP_NA_1, spontaneous, Point(102, 1, 1, 0)));
				// Bytes 2 to 5 are the control field: N(S) 0 and then 1, which is 0x02 after the
				// shift.
				Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0x00 }, peer.Apdu().Skip(2).Take(4));
				Assert.Equal(new byte[] { 0x02, 0x00, 0x00, 0x00 }, peer.Apdu().Skip(2).Take(4));
				// With two I-frames unacknowledged, Send reports false instead of sending a third.
				Assert.False(rtu.Send(TypeIdentification.M_SP_NA_1, spontaneous, Point(103, 1, 1, 0)), "a third I-frame went out with k = 2 unacknowledged");
				peer.Write(0x68, 0x04, 0x01, 0x00, 0x04, 0x00);
				Stopwatch watch = Stopwatch.StartNew();
				// Sending is retried until the peer's acknowledgement has been processed and the
				// window reopens, for 3 s at most.
				while (!rtu.Send(TypeIdentification.M_SP_NA_1, spontaneous, Point(103, 1, 1, 0)))
				{
					Assert.True(watch.ElapsedMilliseconds < 3000, "the window did not open after S N(R) 2");
					System.Threading.Thread.Sleep(20);
				}
				Assert.Equal(new byte[] { 0x04, 0x00, 0x00, 0x00 }, peer.Apdu().Skip(2).Take(4));

				// w = 2: the second I-frame is acknowledged at once, a lone third one after T2 (1 s).
				peer.Write(Apdu(0, 3, Interrogate));
				peer.Write(Apdu(1, 3, Interrogate));
				watch.Restart();
				// 0x04 is N(R) 2: both I-frames are acknowledged as soon as w is reached, well
				// before T2.
				Assert.Equal(new byte[] { 0x68, 0x04, 0x01, 0x00, 0x04, 0x00 }, peer.Apdu());
				Assert.InRange(watch.ElapsedMilliseconds, 0, 700);
				peer.Write(Apdu(2, 3, Interrogate));
				watch.Restart();
				Assert.Equal(new byte[] { 0x68, 0x04, 0x01, 0x00, 0x06, 0x00 }, peer.Apdu());
				// N(R) 3 (0x06) for the lone third frame comes only after T2 runs out, so not
				// before 800 ms.
				Assert.InRange(watch.ElapsedMilliseconds, 800, 3000);
			}
		}

		[Fact]
		public void Iec104AnswersTestFrameAndSendsOneAfterT3()
		{
			int port = PortTests.FreePort();
			using (IecStation rtu = IecStation.Lan(false, port, t3: 1))
			using (RawPeer peer = new RawPeer(port))
			{
				peer.Write(0x68, 0x04, 0x43, 0x00, 0x00, 0x00);
				Assert.Equal(new byte[] { 0x68, 0x04, 0x83, 0x00, 0x00, 0x00 }, peer.Apdu());
				Stopwatch watch = Stopwatch.StartNew();
				Assert.Equal(new byte[] { 0x68, 0x04, 0x43, 0x00, 0x00, 0x00 }, peer.Apdu());
				// With t3 1 and the line idle, the station sends its own test frame after about a
				// second.
				Assert.InRange(watch.ElapsedMilliseconds, 800, 3000);
				// The peer answers that frame in kind, as the station did for the peer's.
				peer.Write(0x68, 0x04, 0x83, 0x00, 0x00, 0x00);
			}
		}

		[Fact]
		public void Iec104SequenceErrorSendsStopDtAndDisconnects()
		{
			int port = PortTests.FreePort();
			using (IecStation rtu = IecStation.Lan(false, port))
			using (RawPeer peer = new RawPeer(port))
			{
				peer.Write(0x68, 0x04, 0x07, 0x00, 0x00, 0x00);
				Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0x00, 0x00, 0x00 }, peer.Apdu());
				peer.Write(Apdu(0, 0, Interrogate));
				AssertAsdu(rtu.NextAsdu(), TypeIdentification.C_IC_NA_1, Cause.Activation);
				peer.Write(Apdu(5, 0, Interrogate));	// N(S) 5 where 1 is due
				Assert.Equal(new byte[] { 0x68, 0x04, 0x01, 0x00, 0x02, 0x00 }, peer.Apdu());	// what it had received is acknowledged
				Assert.Equal(new byte[] { 0x68, 0x04, 0x13, 0x00, 0x00, 0x00 }, peer.Apdu());
				Assert.Null(peer.Apdu());
				Assert.Contains(rtu.Notified.ToArray(), n => n.NotificationType == NotificationType.Disconnect);
			}
		}

		/// <summary>
		/// The checksum is the control octet plus the one-octet address 1; Fixed(0x49) gives 10 49
		/// 01 4A 16.
		/// </summary>
		private static byte[] Fixed(byte control) { return new byte[] { 0x10, control, 0x01, (byte)(control + 1), 0x16 }; }

		private static byte[] Variable(byte control, params byte[] asdu)
		{
			byte[] user = new byte[] { control, 0x01 }.Concat(asdu).ToArray();
			// The length octet appears twice and the checksum is the low byte of the sum of the
			// user octets; seven ASDU octets make a 9-octet user part and a 15-octet frame.
			return new byte[] { 0x68, (byte)user.Length, (byte)user.Length, 0x68 }.Concat(user).Concat(new byte[] { (byte)user.Sum(b => b), 0x16 }).ToArray();
		}

		/// <summary>
		/// The 101 counterpart of Interrogate, sent inside Variable.
		/// </summary>
		private static readonly byte[] Interrogate101 = { 0x64, 0x01, 0x06, 0x01, 0x00, 0x00, 0x14 };

		[Fact]
		public void Iec101PrimaryRepeatsUnansweredFramesWithTheSameFcbAndTogglesItOnAnswers()
		{
			using (PtyPair pair = new PtyPair())
			using (RawPeer peer = new RawPeer(pair.B, false))
			using (IecStation master = IecStation.Serial(true, pair.A, false, 300))
			{
				Assert.True(master.Send(TypeIdentification.C_IC_NA_1, Act, Qualifier(20)));
				Assert.Equal(Fixed(0x49), peer.Frame());	// status of link
				peer.Write(Fixed(0x0B));
				Assert.Equal(Fixed(0x40), peer.Frame());	// reset; its timeout resends the reset
				Assert.Equal(Fixed(0x40), peer.Frame());
				peer.Write(Fixed(0x00));
				byte[] userData = Variable(0x73, Interrogate101);	// FCV, FCB 1
				Assert.Equal(userData, peer.Frame());
				Assert.Equal(userData, peer.Frame());	// repeated with the same FCB
				peer.Write(Fixed(0x00));
				Assert.Equal(Fixed(0x5B), peer.Frame());	// class 2 poll, FCB 0
				Assert.Equal(Fixed(0x5B), peer.Frame());	// repeated: FCV and the same FCB
				peer.Write(Variable(0x08, 0x64, 0x01, 0x07, 0x01, 0x00, 0x00, 0x14));
				Assert.Equal(Fixed(0x7B), peer.Frame());	// answered: FCB toggles
				peer.Write(Variable(0x08, 0x64, 0x01, 0x0A, 0x01, 0x00, 0x00, 0x14));
				AssertAsdu(master.NextAsdu(), TypeIdentification.C_IC_NA_1, Cause.ActivationConfirmation);
				AssertAsdu(master.NextAsdu(), TypeIdentification.C_IC_NA_1, Cause.ActivationTermination);
			}
		}

		[Fact]
		public void Iec101SecondaryAnswersARepeatedFrameAgainAndPassesItUpOnce()
		{
			using (PtyPair pair = new PtyPair())
			using (RawPeer peer = new RawPeer(pair.A, true))
			using (IecStation rtu = IecStation.Serial(false, pair.B, false))
			{
				rtu.Answer(request => new[] { Echo(request, Cause.ActivationConfirmation) });
				peer.Write(Fixed(0x40));
				Assert.Equal(Fixed(0x00), peer.Frame());
				byte[] userData = Variable(0x73, Interrogate101);
				peer.Write(userData);
				Assert.Equal(Fixed(0x00), peer.Frame());
				AssertAsdu(rtu.NextAsdu(), TypeIdentification.C_IC_NA_1, Cause.Activation);
				peer.Write(userData);	// its ACK was lost: acknowledged again, not passed up again
				Assert.Equal(Fixed(0x00), peer.Frame());
				System.Threading.Thread.Sleep(200);	// the answer is queued off the receive thread
				byte[] confirmation = Variable(0x08, 0x64, 0x01, 0x07, 0x01, 0x00, 0x00, 0x14);
				peer.Write(Fixed(0x5B));
				Assert.Equal(confirmation, peer.Frame());
				peer.Write(Fixed(0x5B));	// the same FCB: the same answer
				Assert.Equal(confirmation, peer.Frame());
				peer.Write(Fixed(0x7B));
				Assert.Equal(Fixed(0x09), peer.Frame());	// a new poll: no data
				peer.Write(Fixed(0x7B));
				Assert.Equal(Fixed(0x09), peer.Frame());
				// Waiting 300 ms without a message shows that the repeated user data was
				// acknowledged but not queued a second time.
				Assert.False(rtu.Received.TryTake(out ApplicationIec again, 300), "a repeated frame was passed up twice");
			}
		}
	}
}
