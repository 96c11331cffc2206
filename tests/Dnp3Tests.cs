/*
 * Checks the DNP3 stack against fixed octets. Application fragments are built through Dnp3AppApdu
 * with Dnp3GroupBuilder, compared octet for octet with expected hex, then parsed back with
 * Dnp3GroupParser so both directions are covered. The data link tests join Dnp3DataLink instances
 * over loopback TCP through PortMonitor, or face a hand-written socket station. They observe
 * frames, confirms, timeouts and error notifications through event handlers that feed blocking
 * collections, and every wait is bounded. LinkFrame computes frames locally as an independent
 * reference. The security tests check AES key wrap and the MAC helpers against known vectors,
 * reaching the private BuildMac by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using Protocols;
using Protocols.Dnp3;
using Protocols.Iec;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Has no instance state: every helper is static, so tests share nothing but the sockets and
	/// ports each one opens and closes itself.
	/// </summary>
	public class Dnp3Tests
	{
		/// <summary>
		/// Turns a hex string into bytes two characters at a time. A trailing odd character is
		/// dropped because Length / 2 truncates, so "C3013" gives C3 01. Convert.ToByte with base
		/// 16 accepts both letter cases, which the lowercase vectors below rely on.
		/// </summary>
		private static byte[] Hex(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
		}

		/// <summary>
		/// Gives the octets of a collection in order by casting each entry's RawData to byte, which
		/// keeps only its low eight bits.
		/// </summary>
		private static byte[] Bytes(ProtocolDataCollection data)
		{
			return Enumerable.Range(0, data.Count).Select(i => (byte)data[i].RawData).ToArray();
		}

		/// <summary>
		/// Inverse of Bytes: one ProtocolData per octet, so Bytes(Data(x)) equals x for any byte
		/// array.
		/// </summary>
		private static ProtocolDataCollection Data(byte[] bytes)
		{
			ProtocolDataCollection data = new ProtocolDataCollection();
			foreach (byte b in bytes)
				data.Add(new ProtocolData(b));
			return data;
		}

		/// <summary>
		/// With a relay control the point becomes a DigitalOutput carrying that control, as the
		/// CROB test needs; without one it is left as PointType.Unknown.
		/// </summary>
		private static AsePointData Point(uint index, AseTypeData value, DnpRelayControl control = null)
		{
			AseObjectId id = new AseObjectId();
			id.PointId = index;
			return control == null ? new AsePointData(id, PointType.Unknown, value) : new AsePointData(id, PointType.DigitalOutput, value, control);
		}

		/// <summary>
		/// Renders an object header as text so whole header lists compare in one assertion. For
		/// example, a class 2 read with qualifier All prints "g60v2 q06 0-0". For count qualifiers
		/// such as 0x17, Range1 shows the count.
		/// </summary>
		private static string Header(DnpAPObject o)
		{
			return string.Format("g{0}v{1} q{2:X2} {3}-{4}", (int)o.GroupType, o.Variation, (byte)o.Qualifier, o.Range1, o.Range2);
		}

		/// <summary>
		/// Sets the control as Dnp3App.SendRequest/SendResponse do and builds the fragment as
		/// SolicitedChannel_SendQueue does (fragment size 2048, as Dnp3TaskMonitor configures it).
		/// </summary>
		private static Dnp3AppApdu Build(APFunction function, byte sequence, int fragmentSize, params DnpAPObject[] objects)
		{
			DnpApplicationGroupCollection groups = new DnpApplicationGroupCollection();
			foreach (DnpAPObject o in objects)
				groups.Add(o);
			// Only responses carry internal indications. DevRestart | ObjectBad are fixed here, so
			// every expected response below has 80 02 after its function octet.
			bool response = function == APFunction.Response;
			Dnp3AppApdu apdu = response
				? new Dnp3AppApdu(new APControl(), function, Indications.DevRestart | Indications.ObjectBad, groups)
				: new Dnp3AppApdu(new APControl(), function, groups);
			// FIR and the sequence must be set before building because the control octet is
			// written into the fragment. FIN and CON are left to the build. For example, C3 in the
			// first read is FIR, FIN and sequence 3. The split response's first fragment, A0, has
			// FIR and CON but no FIN.
			apdu.ApplicationControl.Fir = true;
			apdu.ApplicationControl.Sequence = sequence;
			// fragmentSize caps the octets in this fragment. Objects that do not fit stay in the
			// APDU for a later BuildApplicationResponse call, as the split test shows.
			if (response)
				apdu.BuildApplicationResponse(new Dnp3GroupBuilder(false), "", 1, false, AuthenticationVersion.None, 1, false, fragmentSize);
			else
				apdu.BuildApplicationRequest(new Dnp3GroupBuilder(false), "", 1, false, AuthenticationVersion.None, 1024, false, fragmentSize);
			return apdu;
		}

		/// <summary>
		/// Uses a 2048-octet fragment, large enough for every single-fragment test, and returns
		/// only the octets.
		/// </summary>
		private static byte[] Build(APFunction function, byte sequence, params DnpAPObject[] objects)
		{
			return Bytes(Build(function, sequence, 2048, objects).ApplicationFragment);
		}

		/// <summary>
		/// Parses a whole fragment as Dnp3App does on the final transport segment. A parse that does
		/// not end fails the test instead of hanging the run.
		/// </summary>
		private static Dnp3AppApdu Parse(byte[] fragment)
		{
			Dnp3AppApdu apdu = new Dnp3AppApdu();
			// Running the parse on a pool thread is what lets Wait bound it. If the time runs out,
			// the assertion fails while the task may go on running in the background.
			Task<bool> parse = Task.Run(() => apdu.ParseApplication(new Dnp3GroupParser(), "", 1, false, AuthenticationVersion.None, 1, Data(fragment)));
			Assert.True(parse.Wait(5000), "parsing " + BitConverter.ToString(fragment) + " did not end within 5 s");
			// Result is read only after Wait has returned true, so it never blocks here.
			Assert.True(parse.Result);
			return apdu;
		}

		[Fact]
		public void ReadRequestsBuildAsIeee1815AndParseBack()
		{
			// Traced: C3 is FIR, FIN and sequence 3, 01 is Read, and 3C 01 06 is group 60
			// variation 1 with qualifier 06, which has no range octets.
			Assert.Equal(Hex("C3013C0106"), Build(APFunction.Read, 3, new DnpAPObject(APObjectType.Class, 1, APQualifier.All)));
			byte[] poll = Build(APFunction.Read, 4, new DnpAPObject(APObjectType.Class, 2, APQualifier.All),
				new DnpAPObject(APObjectType.Class, 3, APQualifier.All), new DnpAPObject(APObjectType.Class, 4, APQualifier.All));
			// Each class header takes exactly three octets, so three of them follow one another
			// directly after the two-octet request header.
			Assert.Equal(Hex("C4013C02063C03063C0406"), poll);

			// Parsing the poll back must restore the whole control octet, not only the function,
			// and the headers in the order they were sent.
			Dnp3AppApdu parsed = Parse(poll);
			Assert.Equal(APFunction.Read, parsed.ApplicationFunction);
			Assert.Equal((byte)0xC4, (byte)parsed.ApplicationControl);
			Assert.Equal(new[] { "g60v2 q06 0-0", "g60v3 q06 0-0", "g60v4 q06 0-0" }, parsed.ApplicationObjects.Select(Header));

			// A read names a range by its header only; the class read after it is a header of its own.
			byte[] read = Build(APFunction.Read, 5, new DnpAPObject(APObjectType.Binary, 2, APQualifier.SS8, 0, 3), new DnpAPObject(APObjectType.Class, 1, APQualifier.All));
			// 01 02 00 00 03 is g1v2 with qualifier 00 and start 0, stop 3; in a read no object
			// data follows, so the class header comes right after it.
			Assert.Equal(Hex("C5010102000003" + "3C0106"), read);
			Assert.Equal(new[] { "g1v2 q00 0-3", "g60v1 q06 0-0" }, Parse(read).ApplicationObjects.Select(Header));
		}

		[Fact]
		public void ResponseWithBinaryAndAnalogInputsRoundTrips()
		{
			// Qualities 1, 3 and 5 are distinct so the parse check can tell the points apart.
			DnpAPObject binaries = new DnpAPObject(APObjectType.Binary, 2, APQualifier.SS8, 3, 5);
			binaries.PointDataVector.Add(Point(3, new AseTypeData(new DigitalData(1), 1, 0x01)));
			binaries.PointDataVector.Add(Point(4, new AseTypeData(new DigitalData(0), 1, 0x03)));
			binaries.PointDataVector.Add(Point(5, new AseTypeData(new DigitalData(1), 1, 0x05)));
			DnpAPObject analogs = new DnpAPObject(APObjectType.Analog, 1, APQualifier.SS16, 0, 1);
			analogs.PointDataVector.Add(Point(0, new AseTypeData(-123456L, 0x01UL)));
			// Traced values: -123456 is FFFE1DC0 in 32-bit two's complement, sent as C0 1D FE FF.
			// 70000 is 00011170, sent as 70 11 01 00.
			analogs.PointDataVector.Add(Point(1, new AseTypeData(70000L, 0x21UL)));

			// In the g1v2 part, point 3 (state 1, quality 01) gives 81, point 4 (state 0, quality
			// 03) gives 03, and point 5 gives 85. The g30v1 header 1E 01 01 carries a 16-bit start
			// and stop because of qualifier 01.
			byte[] response = Build(APFunction.Response, 5, binaries, analogs);
			// IIN low octet first; g1v2 flags carry the state in bit 7; g30v1 flags then a 32-bit value.
			Assert.Equal(Hex("C5818002" + "010200030581" + "0385" + "1E010100000100" + "01C01DFEFF" + "2170110100"), response);

			Dnp3AppApdu parsed = Parse(response);
			Assert.Equal(APFunction.Response, parsed.ApplicationFunction);
			Assert.Equal(Indications.DevRestart | Indications.ObjectBad, parsed.InternalIndications);
			Assert.Equal(new[] { "g1v2 q00 3-5", "g30v1 q01 0-1" }, parsed.ApplicationObjects.Select(Header));
			var bi = parsed.ApplicationObjects[0].PointDataVector;
			Assert.Equal(new uint[] { 3, 4, 5 }, bi.Select(p => p.PointId.PointId));
			Assert.Equal(new ulong[] { 1, 0, 1 }, bi.Select(p => (ulong)p.PointData));
			// Masking off bit 7, the state bit of the flags octet, keeps the comparison
			// independent of whether the parsed quality still holds that bit.
			Assert.Equal(new ulong[] { 1, 3, 5 }, bi.Select(p => p.PointData.DataQuality & 0x7F));
			var ai = parsed.ApplicationObjects[1].PointDataVector;
			Assert.Equal(new uint[] { 0, 1 }, ai.Select(p => p.PointId.PointId));
			Assert.Equal(new long[] { -123456, 70000 }, ai.Select(p => (long)p.PointData));
			Assert.Equal(new ulong[] { 0x01, 0x21 }, ai.Select(p => p.PointData.DataQuality));

			// Every event octet, not only the first of eight, keeps its state in bit 7.
			DnpAPObject events = new DnpAPObject(APObjectType.BinaryException, 1, APQualifier.SF18, 2, 0);
			events.PointDataVector.Add(Point(3, new AseTypeData(new DigitalData(1), 1, 0x01)));
			events.PointDataVector.Add(Point(4, new AseTypeData(new DigitalData(1), 1, 0x01)));
			byte[] eventResponse = Build(APFunction.Response, 6, events);
			Assert.Equal(Hex("C6818002" + "02011702" + "0381" + "0481"), eventResponse);
			Assert.Equal(new ulong[] { 1, 1 }, Parse(eventResponse).ApplicationObjects[0].PointDataVector.Select(p => (ulong)p.PointData));

			// Packed inputs over more than one octet keep each point's index (g1v1 3-12, g3v1 0-4).
			DnpAPObject packed = new DnpAPObject(APObjectType.Binary, 1, APQualifier.SS8, 3, 12);
			for (uint i = 3; i <= 12; i++)
				packed.PointDataVector.Add(Point(i, new AseTypeData(new DigitalData(i % 2), 1)));
			DnpAPObject doubles = new DnpAPObject(APObjectType.Binary2, 1, APQualifier.SS8, 0, 4);
			for (uint i = 0; i <= 4; i++)
				doubles.PointDataVector.Add(Point(i, new AseTypeData(new DigitalData(i % 4), 2)));
			var packedParsed = Parse(Build(APFunction.Response, 8, packed, doubles)).ApplicationObjects;
			Assert.Equal(packed.PointDataVector.Select(p => p.PointId.PointId), packedParsed[0].PointDataVector.Select(p => p.PointId.PointId));
			Assert.Equal(packed.PointDataVector.Select(p => (ulong)p.PointData), packedParsed[0].PointDataVector.Select(p => (ulong)p.PointData));
			// For the double-bit group only the indices are compared.
			Assert.Equal(doubles.PointDataVector.Select(p => p.PointId.PointId), packedParsed[1].PointDataVector.Select(p => p.PointId.PointId));

			// 16-bit counters with time (g21v6, g22v6, g23v6): index, flags, two value octets, six time octets.
			foreach (APObjectType group in new[] { APObjectType.FrozenCounter, APObjectType.BinaryCounterException, APObjectType.FrozenCounterException })
			{
				// Only the group changes in this loop; variation 6, the count qualifier and the
				// two points are the same for each.
				DnpAPObject counters = new DnpAPObject(group, 6, APQualifier.SF18, 2, 0);
				counters.PointDataVector.Add(Point(3, new AseTypeData(0x1234L, 0x01UL)));
				counters.PointDataVector.Add(Point(4, new AseTypeData(0xBEEFL, 0x21UL)));
				byte[] built = Build(APFunction.Response, 9, counters);
				// 8 is the four-octet response header plus the group, variation, qualifier and
				// count octets; each point then adds 10 octets.
				Assert.Equal(8 + 2 * 10, built.Length);
				// 0xBEEF has its top bit set, so the assertion also shows the 16-bit value comes
				// back unsigned and not sign-extended.
				Assert.Equal(new ulong[] { 0x1234, 0xBEEF }, Parse(built).ApplicationObjects[0].PointDataVector.Select(p => (ulong)p.PointData));
			}

			// A device attribute string comes back as it went, a letter beyond ASCII too.
			DnpAPObject name = new DnpAPObject(APObjectType.DeviceAttribute, 252, APQualifier.SS8, 0, 0);
			// The point value is the string itself. The assertion needs the parsed value to cast
			// back to the same string, ü included.
			name.PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, "Zürich"));
			Assert.Equal("Zürich", (string)Assert.Single(Parse(Build(APFunction.Response, 7, name)).ApplicationObjects[0].PointDataVector).PointData);
		}

		[Fact]
		public void CrobSelectAndOperateRoundTrip()
		{
			// Select and Operate use the same object; the expected octets differ only in the
			// function octet.
			foreach (APFunction function in new[] { APFunction.Select, APFunction.Operate })
			{
				DnpAPObject crob = new DnpAPObject(APObjectType.ControlBlock, 1, APQualifier.SF18, 1, 0);
				crob.PointDataVector.Add(Point(7, new AseTypeData((long)RelayCommand.Close), new DnpRelayControl(APRelayType.Breaker, 1, 100, 0)));
				byte[] request = Build(function, 6, crob);
				// Index 7, CLOSE + PULSE_ON (0x41), count 1, on 100 ms, off 0, status 0.
				Assert.Equal(Hex("C6" + ((byte)function).ToString("X2") + "0C0117" + "01" + "07" + "4101" + "64000000" + "00000000" + "00"), request);

				Dnp3AppApdu parsed = Parse(request);
				Assert.Equal(function, parsed.ApplicationFunction);
				Assert.Equal(new[] { "g12v1 q17 1-0" }, parsed.ApplicationObjects.Select(Header));
				AsePointData point = Assert.Single(parsed.ApplicationObjects[0].PointDataVector);
				Assert.Equal(7u, point.PointId.PointId);
				Assert.Equal((long)RelayCommand.Close, (long)point.PointData);
				DnpRelayControl control = point.PointRelayControl;
				// All five fields are compared as one array so a failure shows every field at
				// once.
				Assert.Equal(new object[] { (byte)0x41, (byte)1, 100u, 0u, ControlStatus.Success },
					new object[] { control.ControlCode, control.Count, control.OnTime, control.OffTime, control.Status });
			}
		}

		[Fact]
		public void TimeAndDateWriteRoundTrips()
		{
			// The millisecond part and UTC kind are chosen so that the 1970 UTC difference below
			// is exact and the millisecond field is exercised.
			DateTime time = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc);
			DnpAPObject g50 = new DnpAPObject(APObjectType.TimeDate, 1, APQualifier.SF08, 1, 0);
			g50.PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, time));
			byte[] write = Build(APFunction.Write, 8, g50);
			// DNP3 time: 48-bit milliseconds since 1970-01-01 UTC, low octet first.
			ulong ms = (ulong)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
			// C8 is FIR, FIN and sequence 8, and 02 is Write. BitConverter gives host order, which
			// is low octet first on little-endian machines; the first six octets hold the 48 bits.
			Assert.Equal(Hex("C802320107" + "01").Concat(BitConverter.GetBytes(ms).Take(6)), write);

			Dnp3AppApdu parsed = Parse(write);
			Assert.Equal(APFunction.Write, parsed.ApplicationFunction);
			Assert.Equal(new[] { "g50v1 q07 1-0" }, parsed.ApplicationObjects.Select(Header));
			// DateTime equality compares ticks, so the milliseconds must survive the round trip.
			Assert.Equal(time, Assert.Single(parsed.ApplicationObjects[0].PointDataVector).PointData.Timestamp.DateTime);
		}

		[Fact]
		public void ResponseTooBigForOneFragmentIsSplitWithRangesCoveringTheObjectsSent()
		{
			DnpAPObject analogs = new DnpAPObject(APObjectType.Analog, 1, APQualifier.SS8, 10, 19);
			for (uint i = 10; i <= 19; i++)
				analogs.PointDataVector.Add(Point(i, new AseTypeData((long)i, 0x01UL)));
			// 29 octets: the response header, the object header and four g30v1 objects.
			Dnp3AppApdu apdu = Build(APFunction.Response, 0, 29, analogs);
			List<string> fragments = new List<string>();
			// Stops after four fragments, so a build that never sets FIN still ends the loop. Each
			// entry keeps the first nine octets and the count of octets after them.
			for (byte sequence = 1; fragments.Count < 4; sequence++)
			{
				byte[] fragment = Bytes(apdu.ApplicationFragment);
				fragments.Add(BitConverter.ToString(fragment.Take(9).ToArray()) + " +" + (fragment.Length - 9));
				// FIN marks the last fragment; past it there is nothing left to build.
				if (apdu.ApplicationControl.Fin)
					break;
				// As Dnp3App continues a response: FIR cleared, CON recomputed, the next sequence.
				apdu.ApplicationControl.Fir = false;
				apdu.ApplicationControl.Con = false;
				apdu.ApplicationControl.Sequence = sequence;
				apdu.BuildApplicationResponse(new Dnp3GroupBuilder(false), "", 1, false, AuthenticationVersion.None, 1, false, 29);
			}
			// Traced: A0 is FIR, CON, sequence 0 with range 0A–0D. Next, 21 is CON, sequence 1
			// with 0E–11. Last, 42 is FIN, sequence 2 with 12–13 and two objects (10 octets). Each
			// header's range matches only the objects that fragment carries.
			Assert.Equal(new[] { "A0-81-80-02-1E-01-00-0A-0D +20", "21-81-80-02-1E-01-00-0E-11 +20", "42-81-80-02-1E-01-00-12-13 +10" }, fragments);

			// A group whose header no longer fits goes in a further fragment.
			DnpAPObject first = new DnpAPObject(APObjectType.Analog, 1, APQualifier.SS8, 10, 13);
			for (uint i = 10; i <= 13; i++)
				first.PointDataVector.Add(Point(i, new AseTypeData((long)i, 0x01UL)));
			DnpAPObject second = new DnpAPObject(APObjectType.Analog, 1, APQualifier.SS8, 20, 20);
			second.PointDataVector.Add(Point(20, new AseTypeData(20L, 0x01UL)));
			apdu = Build(APFunction.Response, 0, 29, first, second);
			Assert.Equal("A0-81-80-02-1E-01-00-0A-0D", BitConverter.ToString(Bytes(apdu.ApplicationFragment).Take(9).ToArray()));
			apdu.ApplicationControl.Fir = false;
			apdu.ApplicationControl.Con = false;
			apdu.ApplicationControl.Sequence = 1;
			apdu.BuildApplicationResponse(new Dnp3GroupBuilder(false), "", 1, false, AuthenticationVersion.None, 1, false, 29);
			// The second fragment, 41, is FIN, sequence 1 with header 1E 01 00 14 14 and one
			// object: flags 01 and value 14 00 00 00, which is 20.
			Assert.Equal("41-81-80-02-1E-01-00-14-14-01-14-00-00-00", BitConverter.ToString(Bytes(apdu.ApplicationFragment)));
		}

		/// <summary>
		/// IEEE 1815 link frame: 05 64 LEN CTRL DEST SRC and the header CRC, then the user data in
		/// blocks of 16 octets, each followed by its CRC. CRC-16/DNP (0x3D65 reflected, inverted), low octet first.
		/// </summary>
		private static byte[] LinkFrame(byte control, ushort destination, ushort source, byte[] userData)
		{
			// LEN counts the control octet, the two addresses and the user data, but no CRCs;
			// addresses go low octet first.
			List<byte> frame = new List<byte> { 0x05, 0x64, (byte)(5 + userData.Length), control, (byte)destination, (byte)(destination >> 8), (byte)source, (byte)(source >> 8) };
			// The header CRC covers the eight octets from index 0.
			AddCrc(frame, 0);
			// A last partial block gets its own CRC. Empty user data yields only the ten header
			// octets, as the reset frame shows. Thirty octets give blocks of 16 and 14, 44 octets
			// in all.
			for (int i = 0; i < userData.Length; i += 16)
			{
				int start = frame.Count;
				frame.AddRange(userData.Skip(i).Take(16));
				AddCrc(frame, start);
			}
			return frame.ToArray();
		}

		private static void AddCrc(List<byte> frame, int start)
		{
			// Runs from start to the current end of the list, so a call made right after appending
			// a block covers only that block.
			ushort crc = 0;
			for (int i = start; i < frame.Count; i++)
			{
				crc ^= frame[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA6BC : crc >> 1);
			}
			frame.Add((byte)~crc);
			frame.Add((byte)(~crc >> 8));
		}

		[Fact]
		public void LinkFramesCarryCrcBlocksAndAFrameWithABadCrcIsDropped()
		{
			int port = PortTests.FreePort();
			PortMonitor outstationPort = new PortMonitor(false);
			PortMonitor masterPort = new PortMonitor(false);
			// Outstation 1, master 1024.
			Dnp3DataLink outstation = new Dnp3DataLink(new Dnp3DataLinkOptions(StationType.Secondary, false, 2000, true, true, false, 0, 1024, 1, false));
			Dnp3DataLink master = new Dnp3DataLink(new Dnp3DataLinkOptions(StationType.Primary, false, 2000, true, true, false, 0, 1, 1024, false));
			BlockingCollection<ProtocolDataEventArgs> received = new BlockingCollection<ProtocolDataEventArgs>();
			BlockingCollection<NotifyEventArgs> errors = new BlockingCollection<NotifyEventArgs>();
			BlockingCollection<byte[]> wire = new BlockingCollection<byte[]>();
			AutoResetEvent accepted = new AutoResetEvent(false);
			AutoResetEvent acknowledged = new AutoResetEvent(false);
			master.ReceiveCompleteHandler += (s, e) => acknowledged.Set();
			outstation.ReceiveCompleteHandler += (s, e) => received.Add(e);
			outstation.NotificationHandler += (s, e) => { if (e.NotificationType == NotificationType.ErrorMessage) errors.Add(e); };
			// Records every frame the master puts on the wire; completions without a collection
			// are skipped.
			masterPort.SendCompleteHandler += (s, e) => { if (e.ProtocolDataCollection != null) wire.Add(Bytes(e.ProtocolDataCollection)); };
			outstationPort.ConnectionAcceptedHandler += (s, e) => accepted.Set();
			// Asserts that the master accepted the send and returns the next frame seen on the
			// wire, so each send is checked against exactly one frame.
			Func<DLFunction, byte[], byte[]> send = (function, userData) =>
			{
				Assert.True(master.Send(function, userData == null ? null : Data(userData), null));
				Assert.True(wire.TryTake(out byte[] frame, 5000), "nothing sent");
				return frame;
			};
			Func<ProtocolDataEventArgs> take = () =>
			{
				Assert.True(received.TryTake(out ProtocolDataEventArgs e, 5000), "nothing received");
				return e;
			};
			try
			{
				// The outstation listens and both protocols are attached before the master
				// connects, and the accepted wait makes sure the outstation side has its
				// connection before anything is sent.
				Assert.True(outstationPort.ListenStream(port, false));
				Assert.True(outstation.ConnectProtocol(outstationPort));
				Assert.True(master.ConnectProtocol(masterPort));
				Assert.True(masterPort.ConnectStream("127.0.0.1", port, false, false));
				Assert.True(accepted.WaitOne(5000));

				// Reset link states from master 1024 to outstation 1: the widely quoted frame.
				Assert.Equal(Hex("056405C001000004E921"), send(DLFunction.ReqResetLink, null));
				// The locally computed frame matches the captured reset frame, which checks
				// LinkFrame before it is trusted for the user data frame.
				Assert.Equal(Hex("056405C001000004E921"), LinkFrame(0xC0, 1, 1024, new byte[0]));
				// The user data is sent only after the master has seen the reset acknowledged.
				Assert.True(acknowledged.WaitOne(5000), "reset link not acknowledged");

				// Thirty octets force two CRC blocks, so the block split is compared too.
				byte[] data = Enumerable.Range(0, 30).Select(i => (byte)(0xC0 + i)).ToArray();
				Assert.Equal(LinkFrame(0xC4, 1, 1024, data), send(DLFunction.ReqUserData, data));
				ProtocolDataEventArgs first = take();
				Assert.Equal(data, Bytes(first.ProtocolDataCollection));
				// The delivered message is a DataLinkDnp carrying the addresses and function as
				// received.
				DataLinkDnp link = Assert.IsType<DataLinkDnp>(first.Message);
				Assert.Equal(new object[] { (ushort)1, (ushort)1024, DLFunction.ReqUserData }, new object[] { link.Destination, link.Source, link.DLControl.Function });

				// A wrong header CRC, then a wrong data block CRC: reported, not delivered; the next good frame is.
				foreach (string fault in new[] { "FRCrcInvalidDL", "FRCrcInvalidAP" })
				{
					// Each fault parameter is set before one frame and cleared before the next, so
					// only the first send of each pair carries a wrong CRC.
					Assert.True(master.SetParameter(fault, (ushort)0x0100));
					send(DLFunction.ReqUserData, new byte[] { 0xBA, 0xD0 });
					Assert.True(errors.TryTake(out NotifyEventArgs error, 5000), fault + ": no error reported");
					// The error notification carries a Frame marked Error, and nothing reaches
					// ReceiveCompleteHandler for it.
					Assert.True(Assert.IsType<Frame>(error.Message).Error);
					Assert.True(master.SetParameter(fault, (ushort)0));
					send(DLFunction.ReqUserData, new byte[] { 0x60, 0x0D });
					// The good frame after a dropped one must still be delivered, so a bad CRC
					// does not stop the link.
					Assert.Equal(new byte[] { 0x60, 0x0D }, Bytes(take().ProtocolDataCollection));
				}
			}
			finally
			{
				// Protocols are detached before their ports are closed, and this runs even when an
				// assertion fails.
				master.DisconnectProtocol(masterPort);
				outstation.DisconnectProtocol(outstationPort);
				masterPort.Disconnect(true);
				outstationPort.Disconnect(true);
			}
		}

		[Fact]
		public void TransportSequenceWrapsAfter63AndLeavesFirAndFin()
		{
			// The top bit is set with sequence 63; adding one wraps the six-bit sequence to 0 and
			// leaves the top bit set, giving 0x80.
			TPControl control = new TPControl(0x80 | 63);
			control.Sequence += 1;
			Assert.Equal(0x80, (byte)control);
		}

		[Fact]
		public void ConfirmedDataToASilentStationEndsInATimeoutOnceTheResetRetriesRunOut()
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			// The station accepts and reads, and never answers.
			Task.Run(() => { using (System.Net.Sockets.Socket socket = listener.AcceptSocket()) for (byte[] buffer = new byte[292]; socket.Receive(buffer) > 0; ) { } });
			PortMonitor masterPort = new PortMonitor(false);
			Dnp3DataLink master = new Dnp3DataLink(new Dnp3DataLinkOptions(StationType.Primary, false, 300, true, true, true, 1, 1, 1024, false));
			BlockingCollection<ProtocolDataEventArgs> received = new BlockingCollection<ProtocolDataEventArgs>();
			master.ReceiveCompleteHandler += (s, e) => received.Add(e);
			try
			{
				Assert.True(master.ConnectProtocol(masterPort));
				Assert.True(masterPort.ConnectStream("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, false, false));
				// The link is reset first; the held data ends in a timeout once those retries run out.
				Assert.True(master.Send(DLFunction.ReqUserDataConfirm, Data(new byte[] { 0xC0, 0xC0, 0x01 }), null));
				Assert.True(received.TryTake(out ProtocolDataEventArgs e, 5000), "the link never gave up");
				// The event that ends the wait must be a timeout, not delivered data.
				Assert.True(e.Timeout);
			}
			finally
			{
				master.DisconnectProtocol(masterPort);
				masterPort.Disconnect(true);
				listener.Stop();
			}
		}

		[Fact]
		public void ConfirmedDataAnsweredWithAnUnusedSecondaryFunctionCountsAsConfirmedOnceAndANackAsNone()
		{
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			// Collects octet 3, the link control, of each received frame. This assumes each
			// Receive returns exactly one frame.
			BlockingCollection<byte> controls = new BlockingCollection<byte>();
			// The station acknowledges each reset, answers the first two user data with secondary
			// function 4, refuses the third with a Nack (DFC clear) and acknowledges its resend.
			Task.Run(() =>
			{
				using (System.Net.Sockets.Socket socket = listener.AcceptSocket())
					for (byte[] buffer = new byte[292]; socket.Receive(buffer) > 0; )
					{
						controls.Add(buffer[3]);
						// Replies by frame number: the first gets 0x00; the second and third get
						// 0x04; the fourth gets 0x01, the Nack; later frames get 0x00.
						socket.Send(LinkFrame((byte)(controls.Count == 2 || controls.Count == 3 ? 0x04 : controls.Count == 4 ? 0x01 : 0x00), 1024, 1, new byte[0]));
					}
			});
			PortMonitor masterPort = new PortMonitor(false);
			Dnp3DataLink master = new Dnp3DataLink(new Dnp3DataLinkOptions(StationType.Primary, false, 2000, true, true, true, 0, 1, 1024, false));
			BlockingCollection<ProtocolDataEventArgs> confirms = new BlockingCollection<ProtocolDataEventArgs>();
			BlockingCollection<NotifyEventArgs> errors = new BlockingCollection<NotifyEventArgs>();
			master.ReceiveConfirmHandler += (s, e) => confirms.Add(e);
			master.NotificationHandler += (s, e) => { if (e.NotificationType == NotificationType.ErrorMessage) errors.Add(e); };
			try
			{
				Assert.True(master.ConnectProtocol(masterPort));
				Assert.True(masterPort.ConnectStream("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, false, false));
				// The first data is confirmed after the reset's own confirm, the second at once, the third
				// after the confirm of the reset that follows its Nack.
				foreach (int expected in new[] { 2, 1, 2 })
				{
					Assert.True(master.Send(DLFunction.ReqUserDataConfirm, Data(new byte[] { 0xC0, 0xC0, 0x01 }), null));
					for (int i = 0; i < expected; i++)
						Assert.True(confirms.TryTake(out ProtocolDataEventArgs e, 5000), "no confirm");
				}
				// The pause gives time for any extra confirm or error, such as a second confirm
				// for a function 4 answer, to show up before the empty checks.
				Thread.Sleep(300);
				Assert.Empty(confirms);
				Assert.Empty(errors);
				// The link stays reset: the second data goes out without a second reset; the Nack resets it.
				Assert.Equal(new[] { 0, 3, 3, 3, 0, 3 }, controls.Select(c => c & 0x0F));
				// C0 is DIR and PRM with reset. F3 adds FCB and FCV and D3 has FCV only, so the
				// frame count bit toggles between the first two data frames without a reset
				// between them.
				Assert.Equal(new byte[] { 0xC0, 0xF3, 0xD3 }, controls.Take(3));
			}
			finally
			{
				master.DisconnectProtocol(masterPort);
				masterPort.Disconnect(true);
				listener.Stop();
			}
		}

		[Fact]
		public void AesKeyWrapMatchesRfc3394AndRejectsATamperedWrap()
		{
			AesKeyWrap wrap = new AesKeyWrap(Hex("00CF3BA3E3CC6CC2887CA4115725F521"));
			byte[] wrapped = wrap.KeyWrap(Hex("00112233445566778899AABBCCDDEEFF"));
			Assert.Equal(Hex("1FA68B0A8112B447AEF34BD8FB5A7B829D3E862371D2CFE5"), wrapped);
			Assert.Equal(Hex("00112233445566778899AABBCCDDEEFF"), wrap.KeyUnwrap(wrapped));
			// RFC 3394 4.6: a 256-bit key under a 256-bit key-encrypting key.
			AesKeyWrap wrap256 = new AesKeyWrap(Hex("00067880F5E256C7C47EEF1BB4E86325E82DCEBCDFAD870F21490F3DAED05397"));
			Assert.Equal(Hex("28C9F404C4B810F4CBCCB35CFB87F8263F5786E2D80ED326CBC7F0E71A99F43BFB988B9B7A02DD21"),
				wrap256.KeyWrap(Hex("00112233445566778899AABBCCDDEEFF00CF3BA3E3CC6CC2887CA4115725F521")));

			// Unwrapping under a different key-encrypting key fails with null.
			Assert.Null(wrap256.KeyUnwrap(wrapped));
			wrapped[20] ^= 0x01;
			Assert.Null(wrap.KeyUnwrap(wrapped));
			// Sixteen octets, shorter than the 24 that a 128-bit key wraps to, are rejected with
			// null as well.
			Assert.Null(wrap.KeyUnwrap(wrapped.Take(16).ToArray()));
		}

		private static byte[] Mac(MacAlgorithm algorithm, bool network, AuthenticationVersion version, byte[] key, byte[] iv, byte[] data)
		{
			// If BuildMac is renamed or its parameters change, GetMethod returns null or Invoke
			// throws, and the MAC tests fail rather than pass.
			MethodInfo buildMac = typeof(Dnp3GroupParserBuilder).GetMethod("BuildMac", BindingFlags.NonPublic | BindingFlags.Static);
			return (byte[])buildMac.Invoke(null, new object[] { algorithm, network, version, key, iv, data });
		}

		[Fact]
		public void HmacMacsAreTheRfcVectorsTruncatedAsIeee1815Says()
		{
			// RFC 2202 / RFC 4231 test case 2, cut to the leftmost octets of each MAC algorithm.
			byte[] key = Encoding.ASCII.GetBytes("Jefe");
			byte[] data = Encoding.ASCII.GetBytes("what do ya want for nothing?");
			const string sha1 = "effcdf6ae5eb2fa2d27416d5f184df9c259a7c79";
			const string sha256 = "5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843";
			// Hex digit counts give the octets kept: 8 is 4, 20 is 10, 16 is 8 and 32 is 16. The
			// HMAC calls pass a null IV.
			Assert.Equal(Hex(sha1.Substring(0, 8)), Mac(MacAlgorithm.HMacSha1Serial, false, AuthenticationVersion.V2, key, null, data));
			Assert.Equal(Hex(sha1.Substring(0, 20)), Mac(MacAlgorithm.HMacSha1Net, true, AuthenticationVersion.V5, key, null, data));
			Assert.Equal(Hex(sha1.Substring(0, 16)), Mac(MacAlgorithm.HMacSha1Serial8, false, AuthenticationVersion.V5, key, null, data));
			Assert.Equal(Hex(sha256.Substring(0, 16)), Mac(MacAlgorithm.HMacSha256Serial, false, AuthenticationVersion.V5, key, null, data));
			Assert.Equal(Hex(sha256.Substring(0, 32)), Mac(MacAlgorithm.HMacSha256Net, true, AuthenticationVersion.V5, key, null, data));
		}

		[Fact]
		public void AesGmacIsTheNistGmacOfTheDataAsAdditionalData()
		{
			// SP 800-38D GMAC is GCM with no plain text and the data as additional authenticated data.
			// NIST GCM vector Keylen 128, IVlen 96, PTlen 0, AADlen 128, Count 0; IEEE 1815 keeps 12 octets.
			byte[] key = Hex("77be63708971c4e240d1cb79e8d77feb");
			byte[] iv = Hex("e0e00f19fed7ba0136a797f3");
			byte[] data = Hex("7a43ec1d9c0a5a78a0b16533a6213cab");
			byte[] tag = Hex("209fcc8d3675ed938e9c7166");
			// The tag through BuildMac and from AesGmac directly must both equal the 12-octet
			// vector, so the two paths agree.
			Assert.Equal(tag, Mac(MacAlgorithm.HMacAesGmac, true, AuthenticationVersion.V5, key, iv, data));
			Assert.Equal(tag, new AesGmac().EncryptTag(key, iv, data));
		}
	}
}
