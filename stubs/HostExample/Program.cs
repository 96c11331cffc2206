// Stand-in for the native host program's side of the BaseDataWrap calls (see stubs/NativeHost.cs):
// it makes a native wrapper block as the host does (unmanaged memory of the wrapper's size, the
// GCHandle of a BaseData object in the 4-byte slot at offset 4) and calls Module1's wrappers with
// it, binding them by name as a host embedding Mono does (mono_class_get_method_from_name). It
// prints each call and what came back. The tests drive the wrappers through the same HostBlock.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using BaseData;
using BaseData.Messages;

namespace HostExample
{
	/// <summary>A native wrapper block: its memory, and the GC handles the host put in its slots.</summary>
	public sealed class HostBlock : IDisposable
	{
		public static readonly Assembly Wrap = Assembly.Load("BaseDataWrap");
		private readonly List<int> slots = new List<int>();

		public IntPtr Ptr { get; }
		public int Size { get; }

		/// <summary>Allocates a block of the native type's size, zeroed, with managed's handle at offset 4.</summary>
		public HostBlock(string nativeType, object managed)
		{
			Size = Marshal.SizeOf(Wrap.GetType("BaseDataWrap." + nativeType, true));
			Ptr = Marshal.AllocHGlobal(Size);
			for (int i = 0; i < Size; i++)
				Marshal.WriteByte(Ptr, i, 0);
			PutHandle(4, managed);
		}

		/// <summary>
		/// Puts a new GCHandle into the 4-byte slot at offset. The wrappers read the slot as an int
		/// (amt, ams, amr), so the handle's value must fit in 32 bits, as it does under Mono.
		/// </summary>
		public void PutHandle(int offset, object target)
		{
			GCHandle handle = GCHandle.Alloc(target);
			long value = GCHandle.ToIntPtr(handle).ToInt64();
			if (value != (int)value)
			{
				handle.Free();
				throw new NotSupportedException("GCHandle 0x" + value.ToString("X") + " does not fit the 4-byte slot");
			}
			Marshal.WriteInt32(Ptr, offset, (int)value);
			slots.Add(offset);
		}

		public int Slot(int offset = 4) => Marshal.ReadInt32(Ptr, offset);

		public object Target(int offset = 4) => GCHandle.FromIntPtr(new IntPtr(Slot(offset))).Target;

		public IntPtr At(int offset) => Ptr + offset;

		/// <summary>Frees the handles still in their slots (a wrapper may have freed one already) and the block.</summary>
		public void Dispose()
		{
			foreach (int offset in slots)
			{
				if (Slot(offset) != 0)
					GCHandle.FromIntPtr(new IntPtr(Slot(offset))).Free();
			}
			Marshal.FreeHGlobal(Ptr);
		}
	}

	/// <summary>Calls Module1's wrappers by name; a pointer argument is an IntPtr.</summary>
	public static class Wrappers
	{
		private static readonly Type module1 = HostBlock.Wrap.GetType("Module1", true);

		/// <summary>A value of one of the host's enums, by its name.</summary>
		public static object Enum(string type, string member) =>
			System.Enum.Parse(HostBlock.Wrap.GetType("BaseDataWrap." + type, true), member);

		public static unsafe object Call(string name, params object[] args)
		{
			foreach (MethodInfo method in module1.GetMethods(BindingFlags.Static | BindingFlags.NonPublic))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name != name || parameters.Length != args.Length)
					continue;
				object[] values = new object[args.Length];
				bool match = true;
				for (int i = 0; i < args.Length && match; i++)
				{
					Type type = parameters[i].ParameterType;
					if (type.IsPointer && args[i] is IntPtr pointer)
						values[i] = pointer;
					else if (args[i] != null && (args[i].GetType() == type || !type.IsValueType && type.IsInstanceOfType(args[i])))
						values[i] = args[i];
					else
						match = false;
				}
				if (!match)
					continue;
				try
				{
					object result = method.Invoke(null, values);
					return result is Pointer ? (object)new IntPtr(Pointer.Unbox(result)) : result;
				}
				catch (TargetInvocationException e)
				{
					throw e.InnerException;
				}
			}
			throw new MissingMethodException("Module1", name);
		}
	}

	internal static class Program
	{
		private static void Show(string text) => Console.WriteLine("  " + text);

		private static unsafe void BitArrays()
		{
			Console.WriteLine("bit array (CAseBitArray -> AseBitArray)");
			using (HostBlock bits = new HostBlock("CAseBitArray", new AseBitArray(8)))
			{
				Show("block of " + bits.Size + " bytes, GCHandle 0x" + bits.Slot().ToString("X") + " at offset 4");
				uint off = 0;
				Wrappers.Call("amf", bits.Ptr, (ushort)0xA5, (IntPtr)(&off), 8u, 0);
				Wrappers.Call("amf", bits.Ptr, (ushort)0x3C, (IntPtr)(&off), 8u, 0);
				Show("amf SetData 0xA5 and 0x3C, 8 bits each: offset " + off + ", aml BitCount " + Wrappers.Call("aml", bits.Ptr)
					+ ", amn bytes " + Wrappers.Call("amn", bits.Ptr));
				off = 0;
				ushort word = (ushort)Wrappers.Call("ame", bits.Ptr, (IntPtr)(&off), 16u, 0);
				Show("ame GetData 16 bits at 0: 0x" + word.ToString("X") + ", offset " + off);
				off = 10;
				word = (ushort)Wrappers.Call("ame", bits.Ptr, (IntPtr)(&off), 8u, 0);
				Show("ame GetData 8 bits at 10 (past 16): 0x" + word.ToString("X") + ", offset " + off);
				Wrappers.Call("amc", bits.Ptr, (ushort)4);
				off = 0;
				word = (ushort)Wrappers.Call("ame", bits.Ptr, (IntPtr)(&off), 12u, 0);
				Show("amc LeftShift 4: BitCount " + Wrappers.Call("aml", bits.Ptr) + ", GetData 12 bits 0x" + word.ToString("X"));
				Wrappers.Call("aly", bits.Ptr);
				off = 0;
				word = (ushort)Wrappers.Call("ame", bits.Ptr, (IntPtr)(&off), 12u, 0);
				Show("aly Invert: GetData 12 bits 0x" + word.ToString("X"));
				Wrappers.Call("alt", bits.Ptr);
				Show("alt released the handle: slot " + bits.Slot());
			}
		}

		private static void Time()
		{
			Console.WriteLine("time (CVelroNex, CVelroNexSpan -> VelroNex, VelroNexSpan)");
			VelroNex time = new VelroNex(2024, 5, 6, 7, 8, 9, 500);
			using (HostBlock nex = new HostBlock("CVelroNex", time))
			using (HostBlock span = new HostBlock("CVelroNexSpan", new VelroNexSpan(1750L)))
			using (HostBlock other = new HostBlock("CVelroNexSpan", new VelroNexSpan(250L)))
			{
				Wrappers.Call("ank", nex.Ptr, span.Ptr);
				Show("ank adds 1750 ms to 07:08:09.500: " + time.DateTime.ToString("HH:mm:ss.fff")
					+ ", anw seconds " + Wrappers.Call("anw", nex.Ptr) + ", anx milliseconds " + Wrappers.Call("anx", nex.Ptr));
				Wrappers.Call("anl", nex.Ptr, other.Ptr);
				Show("anl subtracts 250 ms: " + time.DateTime.ToString("HH:mm:ss.fff") + ", anm IsMinValue " + Wrappers.Call("anm", nex.Ptr));
				Wrappers.Call("aod", span.Ptr, other.Ptr);
				Show("aod adds the 250 ms span to the 1750 ms span: aof " + Wrappers.Call("aof", span.Ptr) + " ms, aog "
					+ Wrappers.Call("aog", span.Ptr) + " s");
				Wrappers.Call("anh", nex.Ptr);
				Show("anh released the time's handle: slot " + nex.Slot());
			}
		}

		private static void TypeData()
		{
			Console.WriteLine("type data (CAseTypeData -> AseTypeData)");
			using (HostBlock data = new HostBlock("CAseTypeData", new AseTypeData()))
			using (HostBlock same = new HostBlock("CAseTypeData", new AseTypeData(1234ul, 16)))
			{
				Wrappers.Call("aro", data.Ptr, 16u, Wrappers.Enum("CASE_DATA_VALUE_FORMAT", "ASE_DATA_FORMAT_UNSIGNED"));
				Show("aro 16-bit unsigned: arq size " + Wrappers.Call("arq", data.Ptr) + ", format at offset 8: "
					+ Marshal.ReadInt32(data.Ptr, 8));
				Wrappers.Call("aqe", data.Ptr, 1234ul);
				Show("aqe 1234: arc " + Wrappers.Call("arc", data.Ptr) + ", ari " + Wrappers.Call("ari", data.Ptr)
					+ ", aqf equal to another 1234: " + Wrappers.Call("aqf", data.Ptr, same.Ptr));
				Wrappers.Call("arr", data.Ptr, 0x40ul, 1);
				Show("arr quality 0x40 valid: ars 0x" + ((ulong)Wrappers.Call("ars", data.Ptr)).ToString("X") + ", art "
					+ Wrappers.Call("art", data.Ptr) + ", AseTypeData.DataQuality 0x" + ((AseTypeData)data.Target()).DataQuality.ToString("X"));
				Wrappers.Call("asa", data.Ptr, 0x81ul);
				Show("asa timestamp quality 0x81: arz 0x" + ((ulong)Wrappers.Call("arz", data.Ptr)).ToString("X") + ", ary "
					+ Wrappers.Call("ary", data.Ptr));
			}
		}

		private static unsafe void IecExchange()
		{
			Console.WriteLine("IEC exchange (CTSExchangeIEC -> ExchangeIec)");
			ExchangeIec exchange = new ExchangeIec();
			using (HostBlock iec = new HostBlock("CTSExchangeIEC", exchange))
			{
				// As the host's constructor does: a handle in each vector's slot.
				iec.PutHandle(28, exchange.APObjectData);
				iec.PutHandle(36, exchange.APObjectIncrement);
				iec.PutHandle(44, exchange.APObjectAddress);
				iec.PutHandle(52, exchange.APData);
				Show("block of " + iec.Size + " bytes, handles at 4, 28, 36, 44, 52");
				Wrappers.Call("IecSetDLLength", iec.Ptr, 14u);
				Wrappers.Call("IecSetDLFrame", iec.Ptr, Wrappers.Enum("IEC_FRAME", "IEC_FRAME_VARIABLE"));
				Wrappers.Call("IecSetTypeIdentification", iec.Ptr, Wrappers.Enum("IEC_ASDU_TID", "C_IC_NA_1"));
				Show("DL length " + Wrappers.Call("IecGetDLLength", iec.Ptr) + ", frame " + Wrappers.Call("IecGetDLFrame", iec.Ptr)
					+ " (DLFrame 0x" + ((int)exchange.DLFrame).ToString("X") + "), type " + Wrappers.Call("IecGetTypeIdentification", iec.Ptr)
					+ " (APTypeIdentification " + exchange.APTypeIdentification + ")");
				exchange.APCot = 0x46;
				byte cot = 0;
				Wrappers.Call("IecGetCot", iec.Ptr, (IntPtr)(&cot));
				Show("APCot 0x46: IecGetCot 0x" + cot.ToString("X") + ", IecGetCause " + Wrappers.Call("IecGetCause", iec.Ptr));
				Marshal.WriteByte(iec.Ptr, 64, 0xC5);
				Wrappers.Call("IecSetStoredCause", iec.Ptr, Wrappers.Enum("IEC_ASDU_CAUSE", "IEC_COT_SPONTANEOUS"));
				Show("native COT byte 0xC5, IecSetStoredCause spontaneous: byte 0x" + Marshal.ReadByte(iec.Ptr, 64).ToString("X")
					+ ", IecGetStoredCause " + Wrappers.Call("IecGetStoredCause", iec.Ptr));
				Wrappers.Call("IecSetCotOrigin", iec.Ptr, 7u);
				Wrappers.Call("IecSetInterrogate", iec.Ptr, 5);
				Show("originator " + exchange.APCotOrigin + ", IecSetInterrogate 5: APInterrogate " + exchange.APInterrogate
					+ ", IecGetInterrogate " + Wrappers.Call("IecGetInterrogate", iec.Ptr));
				Wrappers.Call("IecAddAPData", iec.Ptr, 0x1234u, 2);
				Wrappers.Call("IecInsertAPData", iec.Ptr, 7u);
				Show("IecAddAPData 0x1234 in 2 bytes, IecInsertAPData 7: APData [" + string.Join(", ", ToHex(exchange.APData))
					+ "], IecGetAPDataCount " + Wrappers.Call("IecGetAPDataCount", iec.Ptr));
				Wrappers.Call("CTSExchangeIEC_SetCommonAddress", iec.Ptr, 0x0102u);
				Show("CTSExchangeIEC_SetCommonAddress 0x102: native int at 68 0x" + Marshal.ReadInt32(iec.Ptr, 68).ToString("X"));
			}
		}

		private static IEnumerable<string> ToHex(IEnumerable<int> values)
		{
			foreach (int value in values)
				yield return "0x" + value.ToString("X");
		}

		private static void Message()
		{
			Console.WriteLine("message (CTSMessage -> TSMessage)");
			TSMessage message = new TSMessage(MessageType.Message);
			using (HostBlock block = new HostBlock("CTSMessage", message))
			{
				Wrappers.Call("CTSMessage_SetDirection", block.Ptr, Wrappers.Enum("TS_DIRECTION", "TS_DIR_SLAVE_MASTER"));
				Wrappers.Call("CTSMessage_SetType", block.Ptr, Wrappers.Enum("TS_MSG_TYPE", "TS_MSG_BAD_RESPONSE"));
				Show("direction " + Wrappers.Call("CTSMessage_GetDirection", block.Ptr) + " (" + message.Direction + "), type "
					+ Wrappers.Call("CTSMessage_GetType", block.Ptr) + " (" + message.MessageType + ")");
				Wrappers.Call("CTSMessage_SetCauseEvent", block.Ptr, 5);
				Wrappers.Call("CTSMessage_SetResponseTime", block.Ptr, 250u);
				Wrappers.Call("CTSMessage_SetFunction", block.Ptr, 129u);
				Show("cause event " + Wrappers.Call("CTSMessage_GetCauseEvent", block.Ptr) + ", response time "
					+ Wrappers.Call("CTSMessage_GetResponseTime", block.Ptr) + " ms, function " + Wrappers.Call("CTSMessage_GetFunction", block.Ptr));
			}
		}

		private static int Main()
		{
			Console.WriteLine("host: " + (IntPtr.Size * 8) + "-bit " + (Type.GetType("Mono.Runtime") != null ? "Mono" : ".NET")
				+ ", wrappers from " + HostBlock.Wrap.GetName().Name);
			BitArrays();
			Time();
			TypeData();
			IecExchange();
			Message();
			return 0;
		}
	}
}
