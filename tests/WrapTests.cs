/*
 * Each test puts a BaseData object in a HostBlock sized for the named native class, calls wrapper
 * exports by name with the block pointer, and checks both the returned values and the managed
 * object's state. This way a write on either side has to be visible on the other. Host turns a
 * native enum member name into the value the wrapper takes. Enum results come back as their member
 * names, so ToString is compared against those names.
 */
using System;
using System.Runtime.InteropServices;
using BaseData;
using BaseData.Dnp;
using BaseData.Messages;
using HostExample;
using Xunit;

namespace Tests
{
	/// <summary>
	/// BaseDataWrap's wrappers (Module1) called as the native host calls them: a block of the
	/// wrapper's native size with the GCHandle of the BaseData object at offset 4 (stubs/HostExample).
	/// </summary>
	public class WrapTests
	{
		/// <summary>
		/// Passes the export name and arguments on as they are; the return is boxed, so expected
		/// values need their exact type (ushort, uint) for Assert.Equal to match.
		/// </summary>
		private static object Call(string name, params object[] args) => Wrappers.Call(name, args);

		private static object Host(string type, string member) => Wrappers.Enum(type, member);

		[Fact]
		public unsafe void BitArrayGetSetAndShiftThroughTheBlock()
		{
			AseBitArray bits = new AseBitArray(8);
			using (HostBlock block = new HostBlock("CAseBitArray", bits))
			{
				uint off = 0;
				// Writes 8 bits at off and moves off past them; the 8-bit array grows to hold the
				// second write, ending at 16 bits.
				Call("amf", block.Ptr, (ushort)0xA5, (IntPtr)(&off), 8u, 0);
				Call("amf", block.Ptr, (ushort)0x3C, (IntPtr)(&off), 8u, 0);
				Assert.Equal(16u, off);
				Assert.Equal(16u, bits.BitCount);
				Assert.Equal(2u, Call("amn", block.Ptr));
				off = 0;
				// Reading all 16 bits gives 0xA53C, with the first-written byte in the high bits.
				Assert.Equal((ushort)0xA53C, Call("ame", block.Ptr, (IntPtr)(&off), 16u, 0));
				Assert.Equal(16u, off);
				// Bits 10 to 17 run past the 16-bit end, so the read returns 0xFFFF and leaves off
				// at 10.
				off = 10;
				Assert.Equal((ushort)0xFFFF, Call("ame", block.Ptr, (IntPtr)(&off), 8u, 0));
				Assert.Equal(10u, off);
				// After these two calls the length is 12 and the first 12 bits read 0xAC3.
				Call("amc", block.Ptr, (ushort)4);
				Call("aly", block.Ptr);
				off = 0;
				Assert.Equal((ushort)0xAC3, Call("ame", block.Ptr, (IntPtr)(&off), 12u, 0));
				Assert.Equal(12u, Call("aml", block.Ptr));
				Call("amc", block.Ptr, (ushort)8);
				off = 0;
				Assert.Equal((ushort)0x3, Call("ame", block.Ptr, (IntPtr)(&off), 4u, 0));
				Call("alt", block.Ptr);
				// After alt the handle slot at offset 4 reads 0.
				Assert.Equal(0, block.Slot());
			}
		}

		[Fact]
		public void TypeDataValueQualityAndTimestamp()
		{
			VelroNex time = new VelroNex(2024, 5, 6, 7, 8, 9, 0);
			using (HostBlock data = new HostBlock("CAseTypeData", new AseTypeData()))
			using (HostBlock other = new HostBlock("CAseTypeData", new AseTypeData(1234ul, 16)))
			using (HostBlock stamp = new HostBlock("CVelroNex", time))
			{
				Call("aro", data.Ptr, 16u, Host("CASE_DATA_VALUE_FORMAT", "ASE_DATA_FORMAT_UNSIGNED"));
				// The format given to aro is mirrored into the native block as an int at offset 8.
				Assert.Equal(1, Marshal.ReadInt32(data.Ptr, 8));
				Assert.Equal(16u, Call("arq", data.Ptr));
				Call("aqe", data.Ptr, 1234ul);
				Assert.Equal(1234ul, Call("arc", data.Ptr));
				Assert.Equal(1234.0, Call("ari", data.Ptr));
				// Both objects hold 1234 in 16 bits, so aqf reports them equal.
				Assert.Equal(true, Call("aqf", data.Ptr, other.Ptr));
				Call("arr", data.Ptr, 0x40ul, 1);
				Assert.Equal(0x40ul, Call("ars", data.Ptr));
				Assert.Equal(1, Call("art", data.Ptr));
				Call("aru", data.Ptr, stamp.Ptr, Host("CASE_DATA_TIMESTAMP", "ASE_TIMESTAMP_TIME_SECONDS"));
				AseTypeData value = (AseTypeData)data.Target();
				// The timestamp is stored by reference, not copied.
				Assert.Same(time, value.Timestamp);
				Assert.Equal(TimestampType.TimeSeconds, value.TimestampType);
				Assert.Equal("ASE_TIMESTAMP_TIME_SECONDS", Call("arw", data.Ptr).ToString());
			}
		}

		[Fact]
		public void TimeAndSpanArithmetic()
		{
			VelroNex time = new VelroNex(2024, 5, 6, 7, 8, 9, 500);
			using (HostBlock nex = new HostBlock("CVelroNex", time))
			using (HostBlock same = new HostBlock("CVelroNex", new VelroNex(2024, 5, 6, 7, 8, 11, 0)))
			using (HostBlock span = new HostBlock("CVelroNexSpan", new VelroNexSpan(1750L)))
			using (HostBlock other = new HostBlock("CVelroNexSpan", new VelroNexSpan(250L)))
			{
				// ank returns the same block pointer it was given. 09.500 plus 1750 ms gives 11 s
				// and 250 ms.
				Assert.Equal(nex.Ptr, Call("ank", nex.Ptr, span.Ptr));
				Assert.Equal((ushort)11, Call("anw", nex.Ptr));
				Assert.Equal((ushort)250, Call("anx", nex.Ptr));
				// Taking away 250 ms from 11.250 leaves 7:08:11.000, which equals the time in
				// same.
				Call("anl", nex.Ptr, other.Ptr);
				Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 11), time.DateTime);
				Assert.Equal(true, Call("ane", nex.Ptr, same.Ptr));
				Assert.Equal(false, Call("anf", nex.Ptr, same.Ptr));
				Call("aod", span.Ptr, other.Ptr);
				// 1750 plus 250 gives 2000.
				Assert.Equal(2000.0, Call("aof", span.Ptr));
				Assert.Equal(false, Call("anm", nex.Ptr));
			}
		}

		[Fact]
		public unsafe void IecExchangeFields()
		{
			ExchangeIec exchange = new ExchangeIec();
			using (HostBlock iec = new HostBlock("CTSExchangeIEC", exchange))
			{
				// Puts the handles of the address and data collections into the block at offsets
				// 44 and 52.
				iec.PutHandle(44, exchange.APObjectAddress);
				iec.PutHandle(52, exchange.APData);
				Call("IecSetDLLength", iec.Ptr, 14u);
				Call("IecSetDLFrame", iec.Ptr, Host("IEC_FRAME", "IEC_FRAME_VARIABLE"));
				Call("IecSetTypeIdentification", iec.Ptr, Host("IEC_ASDU_TID", "C_IC_NA_1"));
				Assert.Equal(14u, exchange.DLLength);
				// The variable frame crosses as its start byte 0x68, and C_IC_NA_1 as 100.
				Assert.Equal(0x68, (int)exchange.DLFrame);
				Assert.Equal(100, exchange.APTypeIdentification);
				Assert.Equal("C_IC_NA_1", Call("IecGetTypeIdentification", iec.Ptr).ToString());
				exchange.APCot = 0x46;
				byte cot = 0;
				Call("IecGetCot", iec.Ptr, (IntPtr)(&cot));
				Assert.Equal(0x46, cot);
				// 0x46 has cause 6 in its low six bits, read as activation; bit 6 is the negative
				// flag of the IEC 101 cause byte.
				Assert.Equal("IEC_COT_ACTIVATION", Call("IecGetCause", iec.Ptr).ToString());
				// 0xC5 with its low six bits set to spontaneous (3) and its top two bits kept
				// becomes 0xC3.
				Marshal.WriteByte(iec.Ptr, 64, 0xC5);
				Call("IecSetStoredCause", iec.Ptr, Host("IEC_ASDU_CAUSE", "IEC_COT_SPONTANEOUS"));
				Assert.Equal(0xC3, Marshal.ReadByte(iec.Ptr, 64));
				// Any nonzero value sets the flag.
				Call("IecSetInterrogate", iec.Ptr, 5);
				Assert.True(exchange.APInterrogate);
				Call("IecAddAPData", iec.Ptr, 0x1234u, 2);
				Call("IecInsertAPData", iec.Ptr, 7u);
				// Adding 0x1234 with count 2 appends 0x1234 and 0x12; the insert puts 7 in front.
				Assert.Equal(new[] { 7, 0x1234, 0x12 }, exchange.APData);
				Assert.Equal(3u, Call("IecGetAPDataCount", iec.Ptr));
				exchange.AddObject(new IecAPObject(new AseTypeData(1ul, 16), 0x123u));
				// The address vector is the block's own memory at offset 40, and its handle at 44
				// reaches the managed collection.
				Assert.Equal(iec.At(40), Call("IecGetObjectAddressVector", iec.Ptr));
				Assert.Equal(new[] { 0x123 }, (LongCollection)iec.Target(44));
			}
		}

		[Fact]
		public void DnpAndElementEnumsCrossAsTheirValues()
		{
			ExchangeDnp dnp = new ExchangeDnp();
			TSExchangeElement element = new TSExchangeElement();
			using (HostBlock block = new HostBlock("CTSExchangeDNP", dnp))
			using (HostBlock item = new HostBlock("CTSExchangeElement", element))
			{
				Call("DnpSetAPFunction", block.Ptr, Host("DNP_AP_FUNC", "DNP_AP_RESPONSE"));
				Call("DnpSetTPStart", block.Ptr, 3u);
				Assert.Equal(APFunction.Response, dnp.APFunction);
				Assert.Equal(3u, dnp.TPStart);
				dnp.APFunction = APFunction.DirectNA;
				// Values set on the managed side read back as the native member names.
				Assert.Equal("DNP_AP_DIRECT_OPERATE_NR", Call("DnpGetAPFunction", block.Ptr).ToString());
				Call("ElementSetDirection", item.Ptr, Host("CTS_EXCH_ELEM_FLAG", "CTS_EXCH_ELEM_RSP"));
				Call("ElementSetType", item.Ptr, Host("CTS_EXCH_ELEM_TYPE", "CTS_ELEM_ANALOG"));
				Call("ElementSetDisplayFormat", item.Ptr, Host("CTS_EXCH_ELEM_DISPLAY", "CTS_DISP_HEX"));
				Assert.Equal(Direction.Rsp, element.Direction);
				Assert.Equal(ExchangeElementType.Analog, element.ExchangeElementType);
				Assert.Equal(DisplayFormat.Hex, element.DisplayFormat);
				element.ExchangeElementType = ExchangeElementType.XDeadBand;
				Assert.Equal("CTS_ELEM_XDEADBAND", Call("ElementGetType", item.Ptr).ToString());
			}
		}

		[Fact]
		public void MessageDirectionTypeAndFields()
		{
			TSMessage message = new TSMessage(MessageType.Message);
			using (HostBlock block = new HostBlock("CTSMessage", message))
			{
				Call("CTSMessage_SetDirection", block.Ptr, Host("TS_DIRECTION", "TS_DIR_SLAVE_MASTER"));
				Call("CTSMessage_SetType", block.Ptr, Host("TS_MSG_TYPE", "TS_MSG_BAD_RESPONSE"));
				Assert.Equal(MessageDirection.SlaveMaster, message.Direction);
				Assert.Equal(MessageType.BadResponse, message.MessageType);
				message.Direction = MessageDirection.None;
				message.MessageType = MessageType.Timeout;
				Assert.Equal("TS_DIR_NONE", Call("CTSMessage_GetDirection", block.Ptr).ToString());
				Assert.Equal("TS_MSG_TIMEOUT", Call("CTSMessage_GetType", block.Ptr).ToString());
				Call("CTSMessage_SetCauseEvent", block.Ptr, 5);
				// Passing 5 reads back as 1.
				Assert.Equal(1, Call("CTSMessage_GetCauseEvent", block.Ptr));
				Call("CTSMessage_SetResponseTime", block.Ptr, 250u);
				Assert.Equal(250u, Call("CTSMessage_GetResponseTime", block.Ptr));
				message.ProtocolData = 0x100000005ul;
				// Only the low 32 bits of the protocol data cross, so 0x100000005 reads as 5.
				Assert.Equal(5u, Call("CTSMessage_GetProtocolData", block.Ptr));
			}
		}

		[Fact]
		public void AssignRetargetsTheSameHandleToAClone()
		{
			using (HostBlock data = new HostBlock("CAseTypeData", new AseTypeData(1ul, 16)))
			using (HostBlock other = new HostBlock("CAseTypeData", new AseTypeData(77ul, 16)))
			{
				int slot = data.Slot();
				// Given a block pointer, aqe keeps the handle slot and points it at a copy of the
				// other object rather than at that object itself.
				Call("aqe", data.Ptr, other.Ptr);
				Assert.Equal(slot, data.Slot());
				Assert.NotSame(other.Target(), data.Target());
				Assert.Equal(77ul, Call("arc", data.Ptr));
			}
		}

		[Fact]
		public void WrongObjectFails()
		{
			using (HostBlock block = new HostBlock("CAseBitArray", new VelroNex()))
			{
				// The block is labelled as a bit array but holds a time, so the cast in aml
				// throws.
				Assert.Throws<InvalidCastException>(() => Call("aml", block.Ptr));
			}
		}
	}
}
