/*
 * Checks that a serial port whose name carries the ".testset" suffix gets a test-set port monitor
 * while a plain port does not. The first test has an IEC 101 master on a test-set port poll an RTU
 * on a plain port and decode the RTU's spontaneous single point. The second runs an exchange-file
 * master and RTU on two test-set ports, in a bit-level and a character-framed variant, and checks
 * that a poll is answered.
 */
using System.Linq;
using BaseData;
using BaseData.Iec101;
using BaseData.Messages;
using Protocols;
using Protocols.Iec;
using Xunit;

namespace Tests
{
	public class TestSetPortTests
	{
		[Fact]
		public void Iec101MasterOnATestSetPortPollsAnRtuOnAPlainPort()
		{
			using (PtyPair pair = new PtyPair(".testset"))
			using (IecStation rtu = IecStation.Serial(false, pair.B, false))
			using (IecStation master = IecStation.Serial(true, pair.A, false))
			{
				// With one suffix only the A end is a test-set port, so the master on A gets the
				// test-set monitor and the RTU on B does not.
				Assert.IsType<PortMonitorTestSet>(master.Monitor.PortMonitor);
				Assert.IsNotType<PortMonitorTestSet>(rtu.Monitor.PortMonitor);
				Assert.True(rtu.Send(TypeIdentification.M_SP_TB_1, new Cot(Cause.Spontaneous), new IecAPObject(new AseTypeData(1, 1), 103)));
				Assert.True(master.Send(DLFunction.ReqResetLink));
				// Waits for a secondary frame (primary bit clear), the RTU's answer to the link
				// reset, before class 1 data is requested.
				master.Next(m => m.DataLink is DataLinkIec101 d && !d.DLControl.Prm);
				Assert.True(master.Send(DLFunction.ReqClass1));
				ApplicationIec answer = master.NextAsdu();
				// Type and cause are joined into one string, so a failure shows both values
				// together.
				Assert.Equal(TypeIdentification.M_SP_TB_1 + " " + Cause.Spontaneous, answer.TypeIdentifier + " " + answer.Cot.Cause);
				Assert.Equal(103u, answer.ApplicationObjects.Single().Address);
			}
		}

		/// <summary>
		/// A raw (bit) exchange file runs on PortMonitorRawTestSet; an asynchronous one with --raw frames
		/// its characters in PortMonitorRawTestSetAsync. The line between the two test-set ports carries bits.
		/// </summary>
		[Theory]
		[InlineData(StopBitsType.Zero, typeof(PortMonitorRawTestSet))]
		[InlineData(StopBitsType.One, typeof(PortMonitorRawTestSetAsync))]
		public void ExchangeMasterAndRtuOnRawTestSetPortsExchangeAPoll(StopBitsType stopBits, System.Type portMonitor)
		{
			// Zero stop bits keeps the line bit-level; one stop bit with --raw frames characters,
			// which selects the other monitor type.
			ExchangeLinkTests.WithVariant(file => file.OptionData.Options.ProtocolDefaults.StopBits = stopBits, raw =>
			{
				using (PtyPair line = new PtyPair(".testset", ".testset"))
				using (ExchangeLinkTests.Pair pair = new ExchangeLinkTests.Pair("serial:" + line.B + ":9600", "serial:" + line.A + ":9600", raw, raw, "--raw"))
				{
					Assert.IsType(portMonitor, pair.master.Monitor.PortMonitor);
					pair.Poll();
					ExchangeLinkTests.AssertPollAnswered(pair);
					// The answer must arrive within 5000 ms.
					Assert.InRange(pair.Responses[0].ResponseTime.TimeSpan.TotalMilliseconds, 0, 5000);
				}
			});
		}
	}
}
