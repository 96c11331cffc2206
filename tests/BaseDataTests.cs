/*
 * Checks the data classes shared by the editors and TestSet. Exchange and task files must survive
 * an XML save and load with their derived types intact, and bit arrays must pack and unpack fields
 * in both bit orders. Point values must convert to and from display text, and enum labels must
 * come from the grid attributes. TestSet's entry point must reject bad arguments with a message
 * and a nonzero result.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using BaseData;
using BaseData.Dnp;
using Xunit;

namespace Tests
{
	public class BaseDataTests
	{
		/// <summary>
		/// Serializes with one XmlSerializer and reads the same text back. The text is handed out
		/// so a test can compare it with a second save.
		/// </summary>
		private static T RoundTrip<T>(T value, out string xml)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			using (StringWriter writer = new StringWriter())
			{
				serializer.Serialize(writer, value);
				xml = writer.ToString();
			}
			using (StringReader reader = new StringReader(xml))
			{
				return (T)serializer.Deserialize(reader);
			}
		}

		[Fact]
		public void ExchangeFileSavesAndLoadsBackEqual()
		{
			TSExchangeFileDef file = new TSExchangeFileDef();
			file.OptionData.PointInfo.DisplayDefaultDigital = DisplayFormat.Hex;
			TSExchange exchange = new TSExchange();
			exchange.Name = "Poll";
			exchange.Frequency = 500;
			exchange.Items.Add(new TSExchangeElement(Direction.Req, ExchangeElementType.Constant, 0x55, 1));
			exchange.Items.Add(new TSExchangeElement(Direction.Rsp, ExchangeElementType.Analog, 0, 0, 4, DisplayFormat.Decimal));
			file.Exchanges.Add(exchange);
			ExchangeDnp dnp = new ExchangeDnp();
			dnp.Name = "Read";
			dnp.APFunction = APFunction.Read;
			// The second exchange is an ExchangeDnp in the same list as a plain TSExchange, so
			// loading must restore the derived type and its APFunction, not just the base fields.
			file.Exchanges.Add(dnp);

			string xml;
			TSExchangeFileDef loaded = RoundTrip(file, out xml);

			Assert.Equal(DisplayFormat.Hex, loaded.OptionData.PointInfo.DisplayDefaultDigital);
			Assert.Equal(2, loaded.Exchanges.Count);
			Assert.Equal("Poll", loaded.Exchanges[0].Name);
			Assert.Equal(500u, loaded.Exchanges[0].Frequency);
			Assert.Equal(2, loaded.Exchanges[0].Items.Count);
			Assert.Equal(ExchangeElementType.Analog, loaded.Exchanges[0].Items[1].ExchangeElementType);
			Assert.Equal(4u, loaded.Exchanges[0].Items[1].RepeatCount);
			Assert.Equal(APFunction.Read, Assert.IsType<ExchangeDnp>(loaded.Exchanges[1]).APFunction);
			string again;
			// Saving the loaded file again must produce exactly the first text, which shows that
			// loading neither drops nor alters anything the file held.
			RoundTrip(loaded, out again);
			Assert.Equal(xml, again);
		}

		[Fact]
		public void TaskFileKeepsDerivedDescriptions()
		{
			TSProtocolTask task = new TSProtocolTask();
			task.Name = "Poll";
			Dnp3TaskDescription dnp = new Dnp3TaskDescription();
			dnp.Name = "Integrity";
			dnp.ApplicationFunction = APFunction.Read;
			Iec104TaskDescription iec = new Iec104TaskDescription();
			iec.Name = "Interrogation";
			iec.TypeIdentifier = BaseData.Iec101.TypeIdentification.C_IC_NA_1;
			iec.Cause = BaseData.Iec101.Cause.RequestCounterGroup;
			task.ProtocolTaskDescriptions.Add(dnp);
			// A DNP3 and an IEC 104 description share one list, and each must come back as its own
			// type with its own fields.
			task.ProtocolTaskDescriptions.Add(iec);

			string xml;
			TSProtocolTask loaded = RoundTrip(task, out xml);

			Assert.Equal("Poll", loaded.Name);
			Assert.Equal(2, loaded.ProtocolTaskDescriptions.Count);
			Assert.Equal(APFunction.Read, Assert.IsType<Dnp3TaskDescription>(loaded.ProtocolTaskDescriptions[0]).ApplicationFunction);
			Iec104TaskDescription iecLoaded = Assert.IsType<Iec104TaskDescription>(loaded.ProtocolTaskDescriptions[1]);
			Assert.Equal("Interrogation", iecLoaded.Name);
			Assert.Equal(BaseData.Iec101.TypeIdentification.C_IC_NA_1, iecLoaded.TypeIdentifier);
			Assert.Equal(BaseData.Iec101.Cause.RequestCounterGroup, iecLoaded.Cause);
		}

		[Fact]
		public void BitArrayReadsBackInBothBitOrders()
		{
			AseBitArray msbFirst = new AseBitArray(16);
			AseBitArray lsbFirst = new AseBitArray(16);
			uint write = 0, write0 = 0;
			msbFirst.SetData(0x5, ref write, 3, false);
			msbFirst.SetData(0x2AB, ref write, 10, false);
			lsbFirst.SetData0(0x5, ref write0, 3, false);
			lsbFirst.SetData0(0x2AB, ref write0, 10, false);

			// 101 then 1010101011: MSB first the first byte is 1011 0101, LSB first 0101 1101.
			Assert.Equal(0xB5, msbFirst.GetBuffer()[0]);
			Assert.Equal(0x5D, lsbFirst.GetBuffer()[0]);
			// Reading uses its own positions, starting from zero, so it walks the same fields that
			// were written; 3 + 10 bits leave the MSB-first position at 13.
			uint read = 0, read0 = 0;
			Assert.Equal(0x5, msbFirst.GetData(ref read, 3, false));
			Assert.Equal(0x2AB, msbFirst.GetData(ref read, 10, false));
			Assert.Equal(0x5, lsbFirst.GetData0(ref read0, 3, false));
			Assert.Equal(0x2AB, lsbFirst.GetData0(ref read0, 10, false));
			Assert.Equal(13u, read);
		}

		[Fact]
		public void PointValueShownAsTextAndReadBack()
		{
			AsePointData point = new AsePointData();
			// The value -2 is held in 16 bits. ValueString gives it as signed decimal, while hex
			// shows the 16-bit two's complement, 65536 - 2 = 65534 = 0xFFFE.
			point.PointData = new AseTypeData(-2L, 16);
			TSDisplayString display = new TSDisplayString();

			Assert.Equal("-2", point.ValueString);
			Assert.Equal("0xFFFE", display.ConvertValue(point.PointData, DisplayFormat.Hex));
			// After ConvertValue, ToString gives the same text as that conversion.
			Assert.Equal("0xFFFE", display.ToString());
			point.ValueString = "0x1F";
			Assert.Equal(31L, (long)point.PointData);
			// Text that is no number gives null rather than an exception.
			Assert.Null(TSDisplayString.ConvertString("Open"));
		}

		[Fact]
		public void EnumDisplayNamesComeFromGridAttributes()
		{
			// Labels such as Off-line and On-line come from the grid attributes on the enum, and
			// EnumValueValue maps a chosen label back to its value.
			Assert.Contains("Off-line", Enums.EnumValueList(typeof(APObjAIQualities), 0));
			Assert.Contains("On-line", Enums.EnumValueList(typeof(APObjAIQualities), (int)APObjAIQualities.Online));
			Assert.Equal((int)APObjAIQualities.Online,
				Enums.EnumValueValue(typeof(APObjAIQualities), new ListCollection<string>(new[] { "On-line" })));
		}

		[Fact]
		public void StartWithBadArgumentsPrintsUsage()
		{
			TextWriter error = Console.Error;
			StringWriter captured = new StringWriter();
			string file = Path.GetTempFileName();
			// The error stream is swapped for a StringWriter and put back in finally, so later
			// tests write to the real console even if an assertion fails here.
			Console.SetError(captured);
			try
			{
				// An unknown role and a port that is no number must each make Main return nonzero.
				Assert.NotEqual(0, TestSet.Program.Main(new[] { "dnp3", "boss", "tcp:127.0.0.1:1" }));
				Assert.NotEqual(0, TestSet.Program.Main(new[] { "dnp3", "master", "tcp:127.0.0.1:port" }));
				// A task file that is no XML is named in one line, and no port is tried.
				File.WriteAllText(file, "<Task><oops");
				// The port is valid here, so only the unreadable task file can make this call
				// fail.
				Assert.NotEqual(0, TestSet.Program.Main(new[] { "dnp3", "master", "tcp:127.0.0.1:1", file }));
			}
			finally
			{
				Console.SetError(error);
				File.Delete(file);
			}
			// All three calls write into the same captured text, so these checks cover them
			// together.
			Assert.Contains("usage: mono TestSet.exe", captured.ToString());
			Assert.Contains(file + " is no task file: ", captured.ToString());
			Assert.DoesNotContain("Cannot open", captured.ToString());
		}
	}
}
