/*
 * Tests the IEC 60870-5-101 and -104 stack from two sides: ASDU encoding through the application
 * layer, reached by reflection, and link framing against a byte-level peer. The application tests
 * build an ASDU with the non-public BuildApplication and feed it back to ParseApplication,
 * comparing header fields and information objects, and one test pins exact octets. The link tests
 * wrap a real data link in IecPeer, which connects its PortMonitor to a loopback TCP listener and
 * hands the test the accepted socket. The test then plays the far station, writing hand-built
 * FT1.2 frames or APDUs and reading the link's replies octet by octet. Events are queued by the
 * link's handlers and taken with 5 s timeouts, so a missing reply fails rather than hangs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BaseData;
using BaseData.Iec101;
using BaseData.Iec104;
using Protocols;
using Protocols.Iec;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A data link on a real PortMonitor, connected over TCP on 127.0.0.1 to a plain socket that
	/// the test reads and writes byte by byte: the far station.
	/// </summary>
	internal sealed class IecPeer : IDisposable
	{
		/// <summary>
		/// Port 0 lets the OS pick a free port; the constructor reads the chosen one back from
		/// LocalEndpoint after Start has bound it.
		/// </summary>
		private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly Socket socket;
		private readonly PortMonitor port = new PortMonitor(false);
		private readonly IecDataLink link;
		/// <summary>
		/// Filled by ReceiveCompleteHandler on whatever thread raises it; BlockingCollection lets
		/// the test thread wait for it with a timeout.
		/// </summary>
		public readonly BlockingCollection<ProtocolDataEventArgs> Received = new BlockingCollection<ProtocolDataEventArgs>();
		/// <summary>
		/// Filled by NotificationHandler; tests search it for error reports and for the link's view
		/// of an acknowledging S frame.
		/// </summary>
		public readonly BlockingCollection<NotifyEventArgs> Notified = new BlockingCollection<NotifyEventArgs>();

		/// <summary>
		/// Handlers are attached before the link is connected so no early event is missed, and the
		/// listener is started before ConnectStream dials it; AcceptSocket then blocks until that
		/// connection arrives.
		/// </summary>
		public IecPeer(IecDataLink link)
		{
			this.link = link;
			listener.Start();
			link.ReceiveCompleteHandler += (s, e) => Received.Add(e);
			link.NotificationHandler += (s, e) => Notified.Add(e);
			Assert.True(link.ConnectProtocol(port));
			Assert.True(port.ConnectStream("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false, false));
			socket = listener.AcceptSocket();
			// Without this, a Read waiting for a frame the link never sends would block forever;
			// with it Receive throws after 5 s.
			socket.ReceiveTimeout = 5000;
		}

		/// <summary>
		/// Socket.Receive may return fewer octets than asked, so it loops until exactly count
		/// octets have arrived and tests can compare whole frames.
		/// </summary>
		public byte[] Read(int count)
		{
			byte[] bytes = new byte[count];
			for (int done = 0; done < count; )
				done += socket.Receive(bytes, done, count - done, SocketFlags.None);
			return bytes;
		}

		public void Write(params byte[] bytes) { socket.Send(bytes); }

		public ProtocolDataEventArgs Next()
		{
			Assert.True(Received.TryTake(out ProtocolDataEventArgs e, 5000), "nothing received");
			return e;
		}

		/// <summary>
		/// Detaches the link from the port before the port is disconnected, then closes the peer's
		/// own socket and listener.
		/// </summary>
		public void Dispose()
		{
			link.DisconnectProtocol(port);
			port.Disconnect(true);
			socket.Close();
			listener.Stop();
		}
	}

	public class IecTests
	{
		/// <summary>
		/// One fixed instant for every time tag, so parsed times and encoded time octets can be
		/// compared exactly.
		/// </summary>
		private static readonly DateTime When = new DateTime(2025, 3, 14, 15, 34, 56, 789);

		/// <summary>
		/// FT1.2 fixed frame: start 0x10, control, link address, checksum as the low octet of their
		/// sum, end 0x16; Fixed(0xC9, 5) is 10 C9 05 CE 16.
		/// </summary>
		private static byte[] Fixed(byte control, byte address) { return new byte[] { 0x10, control, address, (byte)(control + address), 0x16 }; }

		/// <summary>
		/// FT1.2 variable frame: the length twice between two 0x68 octets, the user data, the low
		/// octet of its sum, then 0x16. Control, address and a 7-octet ASDU make 9 user octets and
		/// a 15-octet frame.
		/// </summary>
		private static byte[] Variable(params byte[] user)
		{
			byte[] head = { 0x68, (byte)user.Length, (byte)user.Length, 0x68 };
			return head.Concat(user).Concat(new byte[] { (byte)user.Sum(b => b), 0x16 }).ToArray();
		}

		/// <summary>
		/// The length octet counts the four control octets plus the ASDU, so a 10-octet ASDU gives
		/// length 14 and a 16-octet APDU.
		/// </summary>
		private static byte[] Apdu(byte[] control, params byte[] asdu) { return new byte[] { 0x68, (byte)(4 + asdu.Length) }.Concat(control).Concat(asdu).ToArray(); }

		private static byte[] Bytes(ProtocolDataCollection data) { return data.ToByteArray(); }

		// The application layer as Iec60870_5_Monitor.CreateProtocol makes it; BuildApplication and
		// ParseApplication are the two ends that put ASDUs on and take them off the data link.
		private static object Application(bool lan, int cot, int ca, int ioa)
		{
			// Passing true makes GetType throw when the type is missing instead of returning null.
			Type type = typeof(Iec101DataLink).Assembly.GetType(lan ? "Protocols.Iec.Iec60870_5_104" : "Protocols.Iec.Iec60870_5_101", true);
			object options = lan ? (object)new Iec104DataLinkOptions() : new Iec101DataLinkOptions();
			return Activator.CreateInstance(type, options, 1000, cot, ca, ioa, true);
		}

		private static object Call(object target, string name, params object[] args)
		{
			// A failure inside the invoked method surfaces wrapped in TargetInvocationException.
			return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}

		private static ProtocolDataCollection Build(object application, TypeIdentification type, bool sq, byte cot, uint coa, params IecAPObject[] objects)
		{
			IecAPObjectCollection collection = new IecAPObjectCollection();
			collection.AddRange(objects);
			// The VSQ count is the number of objects; 0x33 is the originator octet, which only a
			// two-octet COT carries.
			return (ProtocolDataCollection)Call(application, "BuildApplication", type, new Vsq(sq, (byte)objects.Length), new Cot(cot), (byte)0x33, coa, collection);
		}

		// Balanced, primary, link address 5 in one octet.
		private static Iec101DataLink Link101()
		{
			return new Iec101DataLink(new Iec101DataLinkOptions(StationType.Primary, false, true, true, 2000, false, false, false, 3, 1000, 5, 1));
		}

		private static AseTypeData Point(long value, int bits, ulong quality) { return new AseTypeData(value, bits) { DataQuality = quality }; }

		private static AseTypeData Value(AseTypeData data, ulong quality) { data.DataQuality = quality; return data; }

		/// <summary>
		/// The TimeQualifiers become flag bits of the time tag, as the IV bit in the
		/// standard-layout test shows.
		/// </summary>
		private static AseTypeData Timed(AseTypeData data, TimeQualifiers quality)
		{
			data.Timestamp = new VelroNex(When);
			data.TimestampQuality = (ulong)quality;
			data.TimestampQualityValid = true;
			return data;
		}

		/// <summary>
		/// One ASDU to round-trip; Size is used only to predict the encoded length and to pick out
		/// the three-octet time case.
		/// </summary>
		private class Case
		{
			public TypeIdentification Type;
			public byte Cot;
			public bool Sq;
			public int Size;	// octets of one information element, IEC 60870-5-101 clause 7.3
			public AseTypeData[] Data;
			public Case(TypeIdentification type, byte cot, bool sq, int size, params AseTypeData[] data) { Type = type; Cot = cot; Sq = sq; Size = size; Data = data; }
		}

		/// <summary>
		/// Each case runs for every field-size row. Only M_SP_TA_1 has Size 4, which the time check
		/// relies on to compare only minutes and below.
		/// </summary>
		private static readonly Case[] Cases =
		{
			new Case(TypeIdentification.M_SP_NA_1, 0x03, false, 1, Point(1, 1, 0x01), Point(0, 1, 0xC0)),
			new Case(TypeIdentification.M_SP_NA_1, 0x14, true, 1, Point(1, 1, 0x01), Point(0, 1, 0x00), Point(1, 1, 0x91)),
			new Case(TypeIdentification.M_DP_NA_1, 0x03, false, 1, Point(2, 2, 0x02), Point(1, 2, 0x91)),
			new Case(TypeIdentification.M_ME_NA_1, 0x01, false, 3, Value(new AseTypeData(-16384L), 0x01), Value(new AseTypeData(32767L), 0x80)),
			new Case(TypeIdentification.M_ME_NB_1, 0x14, true, 3, Value(new AseTypeData(1234L), 0x80), Value(new AseTypeData(-1L), 0x00)),
			new Case(TypeIdentification.M_ME_NC_1, 0x03, false, 5, Value(new AseTypeData(12.5), 0x10), Value(new AseTypeData(-0.25), 0x00)),
			new Case(TypeIdentification.M_SP_TA_1, 0x03, false, 4, Timed(Point(1, 1, 0x21), TimeQualifiers.Invalid)),
			new Case(TypeIdentification.M_SP_TB_1, 0x03, false, 8, Timed(Point(1, 1, 0x01), TimeQualifiers.Substituted)),
			new Case(TypeIdentification.M_ME_TF_1, 0x03, false, 12, Timed(Value(new AseTypeData(-3.75), 0x80), TimeQualifiers.Invalid)),
			new Case(TypeIdentification.C_SC_NA_1, 0x86, false, 1, Point(1, 1, 0x81)),
			new Case(TypeIdentification.C_IC_NA_1, 0x06, false, 1, Value(new AseTypeData(), 20)),
			new Case(TypeIdentification.C_CS_NA_1, 0x06, false, 7, Timed(new AseTypeData(), 0)),
			// Step position: VTI value -5 with the transient bit (kept in quality bit 8 by the
			// builder) and QDS invalid.
			new Case(TypeIdentification.M_ST_NA_1, 0x03, false, 2, Point(-5, 7, 0x180)),
			// End of initialization: its COI; test command: its pattern, both kept in quality.
			new Case(TypeIdentification.M_EI_NA_1, 0x04, false, 1, Value(new AseTypeData(), 2)),
			new Case(TypeIdentification.C_TS_NA_1, 0x06, false, 2, Value(new AseTypeData(), 0xAA55)),
			// The measured sequence (type 137): values, then the quality and time after the last.
			new Case(Sequence, 0x03, true, 10, Timed(Value(new AseTypeData(-300L), 0x80), TimeQualifiers.Invalid)),
		};

		/// <summary>
		/// Being const, it can be used by the Cases initializer above; a static readonly field
		/// declared here would still hold its default when Cases is built.
		/// </summary>
		private const TypeIdentification Sequence = (TypeIdentification)137;

		[Theory]
		[InlineData(false, 1, 1, 1)]
		[InlineData(false, 1, 1, 2)]
		[InlineData(false, 2, 2, 2)]
		[InlineData(false, 1, 2, 3)]
		[InlineData(false, 2, 1, 3)]
		[InlineData(true, 2, 2, 3)]
		public void AsdusComeBackEqualForEveryFieldSize(bool lan, int cotSize, int caSize, int ioaSize)
		{
			object application = Application(lan, cotSize, caSize, ioaSize);
			// Common address and first object address fill their field width, so a dropped or
			// swapped octet shows; ioaSize 3 gives 0x654321.
			uint coa = caSize == 1 ? 0x5Au : 0x125Au;
			uint first = ioaSize == 1 ? 0x21u : ioaSize == 2 ? 0x4321u : 0x654321u;
			List<string> errors = new List<string>();
			// Compares string forms so byte, int and uint of equal value match, and collects every
			// mismatch so one run lists all of them.
			Action<string, object, object> check = (what, expected, actual) =>
			{
				if (!Equals(Convert.ToString(expected), Convert.ToString(actual)))
					errors.Add(string.Format("{0}: expected {1}, got {2}", what, expected, actual));
			};
			foreach (Case c in Cases)
			{
				// Interrogation and clock synchronization commands go to object address 0.
				bool system = c.Type == TypeIdentification.C_IC_NA_1 || c.Type == TypeIdentification.C_CS_NA_1;
				// With SQ only the first address is sent and the rest follow it one by one, so
				// addresses must be consecutive; without SQ each object carries its own, here
				// spaced by 3.
				IecAPObject[] objects = c.Data.Select((d, i) => new IecAPObject(d, system ? 0u : first + (uint)(c.Sq ? i : 3 * i))).ToArray();
				ProtocolDataCollection data = Build(application, c.Type, c.Sq, c.Cot, coa, objects);
				int n = objects.Length;
				// Type and VSQ, then COT and CA, then one IOA before n elements (SQ) or an IOA per
				// element; M_SP_NA_1 without SQ, two points, sizes 1, 1, 1 gives 2 + 1 + 1 + 2 *
				// (1 + 1) = 8.
				check(c.Type + " length", 2 + cotSize + caSize + (c.Sq ? ioaSize + n * c.Size : n * (ioaSize + c.Size)), data.Count);
				ApplicationIec parsed = (ApplicationIec)Call(application, "ParseApplication", new DataLinkIec101(), data);
				check(c.Type + " type", c.Type, parsed.TypeIdentifier);
				// -1 marks a missing VSQ or COT and can't equal any octet; the expected VSQ is
				// 0x80 for SQ ORed with the count, e.g. 0x83 for three points in sequence.
				check(c.Type + " vsq", (byte)((c.Sq ? 0x80 : 0) | n), parsed.Vsq == null ? -1 : (byte)parsed.Vsq);
				check(c.Type + " cot", c.Cot, parsed.Cot == null ? -1 : (byte)parsed.Cot);
				check(c.Type + " origin", cotSize == 2 ? 0x33u : 0u, parsed.CotOrigin);
				check(c.Type + " coa", coa, parsed.Coa);
				check(c.Type + " count", n, parsed.ApplicationObjects.Count);
				// Bounded by both counts so a count mismatch, already recorded, doesn't throw an
				// index error.
				for (int i = 0; i < Math.Min(n, parsed.ApplicationObjects.Count); i++)
				{
					AseTypeData sent = objects[i].Data, got = parsed.ApplicationObjects[i].Data;
					string at = c.Type + "[" + i + "] ";
					check(at + "address", objects[i].Address, parsed.ApplicationObjects[i].Address);
					// Values compare as double, so integer, bit and float cases use one check.
					check(at + "value", (double)sent, (double)got);
					check(at + "quality", sent.DataQuality, got.DataQuality);
					if (sent.Timestamp == null)
						continue;
					// A missing time becomes MinValue so the mismatch is reported, not thrown; for
					// the three-octet time the date and hour are copied from the parsed value, so
					// only minute, second and millisecond are compared.
					DateTime time = got.Timestamp == null ? DateTime.MinValue : got.Timestamp.DateTime;
					// CP24Time2a carries minutes and milliseconds only.
					DateTime expected = c.Size == 4 ? new DateTime(time.Year, time.Month, time.Day, time.Hour, When.Minute, When.Second, When.Millisecond) : When;
					check(at + "time", expected, time);
					check(at + "time quality", sent.TimestampQuality, got.TimestampQuality);
				}
			}
			Assert.True(errors.Count == 0, string.Join("\n", errors));
		}

		[Fact]
		public void MeasuredSequenceOverSeveralAsdusEndsEachWithQualityAndTime()
		{
			object application = Application(false, 1, 2, 3);
			IecAPObjectCollection collection = new IecAPObjectCollection();
			// Addresses 100 to 219 and values -60 to 59, each with quality 0x80 and a time tag.
			collection.AddRange(Enumerable.Range(0, 120).Select(i => new IecAPObject(Timed(Value(new AseTypeData(i - 60L), 0x80), 0), 100 + (uint)i)));
			List<IecAPObject> parsed = new List<IecAPObject>();
			// 118 values fill the first ASDU of 248 octets, the other two go in a second.
			object[] args = { Sequence, new Vsq(true, 120), new Cot(3), (byte)0, 0x125Au, collection };
			// The same args go to both calls; BuildNextApplication returns the following ASDU
			// until it returns null, and each ASDU's objects are appended in order.
			for (object data = Call(application, "BuildApplication", args); data != null; data = Call(application, "BuildNextApplication", args))
				parsed.AddRange(((ApplicationIec)Call(application, "ParseApplication", new DataLinkIec101(), data)).ApplicationObjects);
			// Equal addresses and values in order show no object was lost, repeated or moved
			// across the ASDU boundary.
			Assert.Equal(collection.Select(o => o.Address), parsed.Select(o => o.Address));
			Assert.Equal(collection.Select(o => (long)o.Data), parsed.Select(o => (long)o.Data));
		}

		[Fact]
		public void AsduBytesFollowTheStandardLayout()
		{
			// Two-octet COT and CA and three-octet IOA, little-endian. The last frame has time
			// quality 0, so its minute octet is plain 0x22 = 34 where IV gave 0xA2.
			object application = Application(true, 2, 2, 3);
			// QOI 0x14 = 20 comes from the quality given to the object; CA 1 is 01 00 and IOA 0 is
			// three zero octets.
			Assert.Equal(new byte[] { 0x64, 0x01, 0x06, 0x33, 0x01, 0x00, 0x00, 0x00, 0x00, 0x14 },
				Bytes(Build(application, TypeIdentification.C_IC_NA_1, false, 0x06, 1, new IecAPObject(Value(new AseTypeData(), 20), 0))));
			// CP56Time2a: ms 56789 = DD D5, IV + minute 34, hour 15, day 14, month 3, year 25.
			Assert.Equal(new byte[] { 0x1E, 0x01, 0x03, 0x33, 0x01, 0x00, 0x0A, 0x00, 0x00, 0x01, 0xD5, 0xDD, 0xA2, 0x0F, 0x0E, 0x03, 0x19 },
				Bytes(Build(application, TypeIdentification.M_SP_TB_1, false, 0x03, 1, new IecAPObject(Timed(Point(1, 1, 0x01), TimeQualifiers.Invalid), 10))));
			// CP24Time2a: ms and minute. The SIQ keeps SPI in bit 0 and bits 1 to 3 zero.
			Assert.Equal(new byte[] { 0x02, 0x01, 0x03, 0x33, 0x01, 0x00, 0x0A, 0x00, 0x00, 0x81, 0xD5, 0xDD, 0x22 },
				Bytes(Build(application, TypeIdentification.M_SP_TA_1, false, 0x03, 1, new IecAPObject(Timed(Point(1, 1, 0x81), 0), 10))));
		}

		[Fact]
		public void Iec101LinkBuildsAndParsesFixedAndVariableFrames()
		{
			Iec101DataLink link = Link101();
			using (IecPeer peer = new IecPeer(link))
			{
				// Primary side: user data on a link not yet reset goes out after link status,
				// status of link, reset and its ACK.
				byte[] asdu = { 0x64, 0x01, 0x06, 0x07, 0x00, 0x00, 0x14 };
				// Send returns before the peer answers anything, so the link holds the data while
				// it runs the link exchange.
				Assert.True(link.Send(DLFunction.ReqUserData, false, PortTests.Bytes(asdu), null));
				// 0xC9 is a primary request for link status (function 9); the peer answers status
				// of link 0x0B (function 11), then comes reset of remote link 0xC0, acknowledged
				// by 0x00.
				Assert.Equal(Fixed(0xC9, 5), peer.Read(5));
				peer.Write(Fixed(0x0B, 5));
				Assert.Equal(Fixed(0xC0, 5), peer.Read(5));
				peer.Write(Fixed(0x00, 5));
				// 0xC4 carries function 4, user data with no reply.
				Assert.Equal(Variable(new byte[] { 0xC4, 5 }.Concat(asdu).ToArray()), peer.Read(15));

				// Secondary side: the peer resets the link and sends user data without reply.
				peer.Write(Fixed(0x40, 5));
				// The peer's reset 0x40 is answered by ACK 0x80, a secondary frame with the
				// direction bit set.
				Assert.Equal(Fixed(0x80, 5), peer.Read(5));
				peer.Write(Variable(new byte[] { 0x44, 5 }.Concat(asdu).ToArray()));
				ProtocolDataEventArgs e;
				do e = peer.Next(); while (!((DataLinkIec101)e.Message).DLControl.Prm);	// past the ACK of the reset
				DataLinkIec101 dataLink = (DataLinkIec101)e.Message;
				// The passed-up frame keeps link address and control, while its collection holds
				// only the ASDU.
				Assert.Equal(5u, dataLink.Address);
				Assert.Equal(0x44, (byte)dataLink.DLControl);
				Assert.Equal(asdu, Bytes(e.ProtocolDataCollection));
			}
		}

		[Fact]
		public void Iec101FrameWithBadChecksumIsRejected()
		{
			using (IecPeer peer = new IecPeer(Link101()))
			{
				// The link is reset first, so a later refusal can only come from the checksum.
				peer.Write(Fixed(0x40, 5));
				Assert.Equal(Fixed(0x80, 5), peer.Read(5));
				byte[] good = Variable(0x44, 5, 0x64, 0x01, 0x06, 0x07, 0x00, 0x00, 0x14);
				byte[] bad = (byte[])good.Clone();
				// The checksum is the second-last octet, before the 0x16 end.
				bad[bad.Length - 2]++;
				peer.Write(bad);
				// Half a second without an event counts as rejection.
				Assert.False(peer.Received.TryTake(out ProtocolDataEventArgs e, 500), "a frame with a bad checksum was passed up");
				peer.Write(good);
				// Skipping four header octets, control and address leaves the 7-octet ASDU; the
				// good copy still gets through after the bad one.
				Assert.Equal(good.Skip(6).Take(7), Bytes(peer.Next().ProtocolDataCollection));
				// The rejected frame is reported as an error, with the control and address of the frame.
				Assert.Contains(peer.Notified.ToArray(), n => n.NotificationType == NotificationType.ErrorMessage && n.Message is DataLinkIec101 d && d.Address == 5);
			}
		}

		[Fact]
		public void Iec104ApduCarriesUSAndIFrames()
		{
			Iec104DataLink link = new Iec104DataLink(new Iec104DataLinkOptions(StationType.Secondary, false, 2000, 15, 10, 30, 12, 1));
			using (IecPeer peer = new IecPeer(link))
			{
				// STARTDT act (0x07); the link passes it up and answers STARTDT con (0x0B).
				peer.Write(0x68, 0x04, 0x07, 0x00, 0x00, 0x00);
				Assert.True(((DataLinkIec104)peer.Next().Message).StartDTAct);
				Assert.Equal(new byte[] { 0x68, 0x04, 0x0B, 0x00, 0x00, 0x00 }, peer.Read(6));

				byte[] asdu = { 0x01, 0x01, 0x03, 0x00, 0x01, 0x00, 0x0A, 0x00, 0x00, 0x01 };
				Assert.True(link.Send(PortTests.Bytes(asdu), null));
				Assert.Equal(Apdu(new byte[] { 0x00, 0x00, 0x00, 0x00 }, asdu), peer.Read(16));

				// I frame N(S) 0, N(R) 1 from the peer; with w = 1 the link acknowledges it at once.
				byte[] command = { 0x64, 0x01, 0x06, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x14 };
				// Sequence numbers are shifted left one bit in little-endian pairs: 00 00 is N(S)
				// 0 and 02 00 is N(R) 1.
				peer.Write(Apdu(new byte[] { 0x00, 0x00, 0x02, 0x00 }, command));
				ProtocolDataEventArgs e = peer.Next();
				DataLinkIec104 iFrame = (DataLinkIec104)e.Message;
				Assert.Equal(ControlFormat.IFormat, iFrame.ControlType);
				Assert.Equal(0, iFrame.NS);
				Assert.Equal(1, iFrame.NR);
				Assert.Equal(command, Bytes(e.ProtocolDataCollection));
				Assert.Equal(new byte[] { 0x68, 0x04, 0x01, 0x00, 0x02, 0x00 }, peer.Read(6));

				Assert.True(link.Send(PortTests.Bytes(asdu), null));
				// N(S) has advanced to 1 (02 00); N(R) stays 1.
				Assert.Equal(Apdu(new byte[] { 0x02, 0x00, 0x02, 0x00 }, asdu), peer.Read(16));
			}
		}

		[Fact]
		public void Iec104ControllingStationSendsIFramesAfterStartDtCon()
		{
			Iec104DataLink link = new Iec104DataLink(new Iec104DataLinkOptions(StationType.Primary, false, 2000, 15, 10, 30, 12, 8));
			using (IecPeer peer = new IecPeer(link))
			{
				Assert.True(link.Send(UFormatTypes.StartDTAct, null));
				Assert.Equal(new byte[] { 0x68, 0x04, 0x07, 0x00, 0x00, 0x00 }, peer.Read(6));
				peer.Write(0x68, 0x04, 0x0B, 0x00, 0x00, 0x00);
				Assert.True(((DataLinkIec104)peer.Next().Message).StartDTCon);
				byte[] command = { 0x64, 0x01, 0x06, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x14 };
				Assert.True(link.Send(PortTests.Bytes(command), null), "the controlling station may not send after STARTDT con");
				Assert.Equal(Apdu(new byte[] { 0x00, 0x00, 0x00, 0x00 }, command), peer.Read(16));
			}
		}

		[Fact]
		public void Iec104SenderStopsAtKUnacknowledgedFrames()
		{
			Iec104DataLink link = new Iec104DataLink(new Iec104DataLinkOptions(StationType.Secondary, false, 2000, 15, 10, 30, 2, 8));
			using (IecPeer peer = new IecPeer(link))
			{
				peer.Write(0x68, 0x04, 0x07, 0x00, 0x00, 0x00);
				peer.Next();
				peer.Read(6);
				byte[] asdu = { 0x01, 0x01, 0x03, 0x00, 0x01, 0x00, 0x0A, 0x00, 0x00, 0x01 };
				Assert.True(link.Send(PortTests.Bytes(asdu), null));
				Assert.True(link.Send(PortTests.Bytes(asdu), null));
				peer.Read(32);
				// Send returns false while two frames wait for acknowledgement.
				Assert.False(link.Send(PortTests.Bytes(asdu), null), "a third I frame went out with k = 2 unacknowledged");
				// S frame with N(R) 2 (04 00), acknowledging both.
				peer.Write(0x68, 0x04, 0x01, 0x00, 0x04, 0x00);
				NotifyEventArgs n;
				// Waits until the link reports that S frame, so the acknowledgement is processed
				// before the next Send.
				do Assert.True(peer.Notified.TryTake(out n, 5000)); while (!(n.Message is DataLinkIec104 s && s.NR == 2));
				Assert.True(link.Send(PortTests.Bytes(asdu), null));
				Assert.Equal(Apdu(new byte[] { 0x04, 0x00, 0x00, 0x00 }, asdu), peer.Read(16));
			}
		}
	}
}
