/*
 * Builds a small exchange definition in memory, writes it to XML and reads it back twice, so a
 * master and an outstation MProtocol each work from their own copy. Then it checks words going
 * both ways. The master builds a request from its Poll, the outstation parses it to find its own
 * Poll and the values, the outstation answers, and the master parses the answer. The position
 * passed by ref between the parse and build calls joins request to response, so the response step
 * must begin at the position the request step left.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BaseData;
using BaseData.Messages;
using Protocols;
using Xunit;

namespace Tests
{
	public class ExchangeTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets fresh protocols,
		/// components and exchanges from the constructor.
		/// </summary>
		private readonly MProtocol master, outstation;
		private readonly TSComponentCollection components;
		private readonly TSExchange poll, outstationPoll;

		/// <summary>
		/// 8-bit words with CRC-16-CCITT, high byte first. "Reset" asks with address and a fixed
		/// function 0; "Poll" asks with address, function and a count, and is answered with the
		/// count's number of analog points. Master and outstation each load the file; the master's
		/// Poll has its values set.
		/// </summary>
		public ExchangeTests()
		{
			// Only this object is serialized; the protocols and fields below are built from the
			// deserialized copies, so settings made here reach them only through the XML round
			// trip.
			TSExchangeFileDef written = new TSExchangeFileDef();
			TSProtocolDefaults defaults = written.OptionData.Options.ProtocolDefaults;
			defaults.StopBits = StopBitsType.One;
			defaults.SecurityPolynomial = 0x11021;
			defaults.SecurityInit = 0xFFFF;
			defaults.FirstAnalogPoint = 10;
			written.OptionData.Options.Components.Add(new TSComponent { Name = "Address", Mask = 0x0F });
			written.OptionData.Options.Components.Add(new TSComponent { Name = "Function", Mask = 0xF0, Shift1 = 4 });
			written.OptionData.Options.Components.Add(new TSComponent { Name = "Count" });
			TSExchange reset = new TSExchange { Name = "Reset" };
			reset.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Constant, 0xC5, 0));
			reset.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Constant, 0x00, 0x1));
			written.Exchanges.Add(reset);
			TSExchange exchange = new TSExchange { Name = "Poll" };
			exchange.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Constant, 0xC5, 0));
			exchange.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Constant, 0x00, 0x3));
			exchange.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Data, 1, 3));
			exchange.Items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.Constant, 0xC5, 0));
			exchange.Items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.Constant, 0x00, 0x3));
			exchange.Items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.Repeat, 1, 3, 0, DisplayFormat.Decimal));
			// Every answered analog point carries this value, and the round-trip test expects -2
			// on each of the four points.
			exchange.Items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.Analog, 0, 0, 1, DisplayFormat.Decimal) { Value = -2 });
			written.Exchanges.Add(exchange);

			XmlSerializer serializer = new XmlSerializer(typeof(TSExchangeFileDef));
			string path = Path.GetTempFileName();
			TSExchangeFileDef masterFile, outstationFile;
			try
			{
				using (FileStream stream = File.Create(path))
					serializer.Serialize(stream, written);
				// Deserializing twice gives two separate object graphs, which lets Assert.Same
				// tell the outstation's Poll from the master's.
				using (FileStream stream = File.OpenRead(path))
					masterFile = (TSExchangeFileDef)serializer.Deserialize(stream);
				using (FileStream stream = File.OpenRead(path))
					outstationFile = (TSExchangeFileDef)serializer.Deserialize(stream);
			}
			finally
			{
				// The temporary file is removed even when writing or reading throws.
				File.Delete(path);
			}
			master = new MProtocol(masterFile.OptionData.Options.ProtocolDefaults, masterFile.Exchanges);
			outstation = new MProtocol(outstationFile.OptionData.Options.ProtocolDefaults, outstationFile.Exchanges);
			components = masterFile.OptionData.Options.Components;
			// Index 1 is Poll, added after Reset; Reset stays in the list, so the outstation has
			// to tell the two apart from the words alone.
			poll = masterFile.Exchanges[1];
			// Only the master's copy gets values; the outstation learns them by parsing the
			// request.
			poll.Values.AddRange(new[] { 3, 2, 4 });
			outstationPoll = outstationFile.Exchanges[1];
		}

		/// <summary>
		/// The master's request, built as ExchangeProtocolAsync.SendRequest does.
		/// </summary>
		private ProtocolDataCollection Request()
		{
			return (ProtocolDataCollection)master.BuildExchangeWord(poll, 0, MessageDirection.MasterSlave, components,
				new LongCollection(components.Count));
		}

		private static TSExchangeMessage Parse(MProtocol protocol, ProtocolDataCollection words, bool endOfMessage,
			ref TSExchange exchange, ref uint position, MessageDirection direction, TSComponentCollection components, out int numParsed)
		{
			// ParseExchangeWord takes the count by ref, so it is zeroed before each call and
			// handed back to the caller through the out parameter.
			numParsed = 0;
			return protocol.ParseExchangeWord((AseBitArray)words, endOfMessage, ref exchange, ref position, direction, components, ref numParsed);
		}

		[Fact]
		public void RequestAndResponseRoundTrip()
		{
			Assert.True(master.IsAsynch());
			ProtocolDataCollection request = Request();
			// Five words: three from the request items, then two of the security code, which the
			// corrupted-code test flips at index 4.
			Assert.Equal(new byte[] { 0xC5, 0x23, 0x04, 0x12, 0xAA }, request.ToByteArray());

			// The outstation finds the exchange by the words alone.
			TSExchange exchange = null;
			uint position = 0;
			int numParsed;
			TSExchangeMessage asked = Parse(outstation, request, true, ref exchange, ref position, MessageDirection.MasterSlave, components, out numParsed);
			Assert.NotNull(asked);
			Assert.Same(outstationPoll, exchange);
			// Poll's first three items are the request's, so after parsing it the position is 3,
			// the index of the first response item.
			Assert.Equal(3u, position);
			Assert.Equal(new[] { 3, 2, 4 }, asked.ValueVector.ToArray());
			Assert.Equal(0, asked.ErrorCode);
			Assert.Equal("Poll", asked.Name);

			ProtocolDataCollection response = (ProtocolDataCollection)outstation.BuildExchangeWord(exchange, position,
				MessageDirection.SlaveMaster, components, asked.ValueVector);
			// Eight words: the two constant words, four analog points for the request's count of
			// 4, and two words of the security code.
			Assert.Equal(new byte[] { 0xC5, 0x23, 0xFE, 0xFE, 0xFE, 0xFE, 0xEE, 0x1C }, response.ToByteArray());

			// The master parses the answer at the position its request left.
			exchange = poll;
			// Set by hand to what the master holds after sending, since the master never parsed
			// its own request.
			position = 3;
			TSExchangeMessage answer = Parse(master, response, true, ref exchange, ref position, MessageDirection.SlaveMaster, components, out numParsed);
			Assert.NotNull(answer);
			Assert.Same(poll, exchange);
			// Seven is the number of Poll's items, so the whole exchange has been consumed.
			Assert.Equal(7u, position);
			Assert.Equal(MessageDirection.SlaveMaster, answer.Direction);
			Assert.Equal(new[] { 3, 2, 4 }, answer.ValueVector.ToArray());
			MessageParsedElement[] analogs = answer.ParsedElements.Where(e => e.ParsedType == ElementType.Analog).ToArray();
			// Point ids start at FirstAnalogPoint, 10, and rise by one for each repeated point, so
			// a count of 4 gives 10 to 13.
			Assert.Equal(new uint[] { 10, 11, 12, 13 }, analogs.Select(e => e.ObjectId.PointId).ToArray());
			Assert.All(analogs, e => Assert.Equal(-2L, (long)e.ParsedValue));
			// One raw element for each response word, the two security words included.
			Assert.Equal(8, answer.RawElements.Count);

			// The same request as a raw bit stream, with the timestamps of each port word.
			ProtocolDataCollection raw = (ProtocolDataCollection)master.BuildExchangeRaw(poll, 0, MessageDirection.MasterSlave,
				components, new LongCollection(components.Count));
			exchange = null;
			position = 0;
			numParsed = 0;
			// The raw path must give the same exchange, position and values as the word path,
			// reading the timestamped bit array instead of words.
			TSExchangeMessage rawAsked = outstation.ParseExchangeRaw((AseTimestampBitArray)raw, true, ref exchange, ref position,
				MessageDirection.MasterSlave, components, ref numParsed);
			Assert.NotNull(rawAsked);
			Assert.Same(outstationPoll, exchange);
			Assert.Equal(3u, position);
			Assert.Equal(new[] { 3, 2, 4 }, rawAsked.ValueVector.ToArray());
			Assert.Equal(0, rawAsked.ErrorCode);
		}

		[Fact]
		public void CorruptedSecurityCodeIsAMessageError()
		{
			ProtocolDataCollection request = Request();
			// Flipping the low bit of the last word spoils the security code but leaves the words
			// that identify the exchange intact, so the outstation still finds Poll and flags the
			// error on that element.
			request[4].WordData ^= 0x01;
			TSExchange exchange = null;
			uint position = 0;
			int numParsed;
			TSExchangeMessage message = Parse(outstation, request, true, ref exchange, ref position, MessageDirection.MasterSlave, components, out numParsed);
			Assert.NotNull(message);
			Assert.Same(outstationPoll, exchange);
			Assert.Equal((int)MessageError.MESSAGE_SECURITY_ERROR, message.ErrorCode & (int)MessageError.MESSAGE_SECURITY_ERROR);
			Assert.Equal(LineStatus.Security, message.RawElements[4].Status & LineStatus.Security);
		}

		[Fact]
		public void ShortMessageAsksForMoreWords()
		{
			ProtocolDataCollection request = Request();
			// Removing three words from index 2 leaves only the first two, which match Poll's
			// constants but hold neither its data nor its security code.
			request.RemoveRange(2, 3);
			TSExchange exchange = null;
			uint position = 0;
			int numParsed;
			Assert.Null(Parse(outstation, request, false, ref exchange, ref position, MessageDirection.MasterSlave, components, out numParsed));
			// With endOfMessage false the parser returns null and reports 5, the full request
			// length, and no exchange is chosen yet.
			Assert.Equal(5, numParsed);
			Assert.Null(exchange);
			// With endOfMessage true the same two words still give no message.
			Assert.Null(Parse(outstation, request, true, ref exchange, ref position, MessageDirection.MasterSlave, components, out numParsed));
		}
	}
}
