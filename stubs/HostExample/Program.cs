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
				Show("amf SetData 0xA5, 8 bits: offset " + off + ", BitCount " + ((AseBitArray)bits.Target()).BitCount);
			}
		}

		private static void Time()
		{
			Console.WriteLine("time (CVelroNex, CVelroNexSpan -> VelroNex, VelroNexSpan)");
			VelroNex time = new VelroNex(2024, 5, 6, 7, 8, 9, 500);
			using (HostBlock nex = new HostBlock("CVelroNex", time))
			using (HostBlock span = new HostBlock("CVelroNexSpan", new VelroNexSpan(1750L)))
			{
				Wrappers.Call("ank", nex.Ptr, span.Ptr);
				Show("ank adds 1750 ms to 07:08:09.500: " + time.DateTime.ToString("HH:mm:ss.fff"));
			}
		}

		private static void TypeData()
		{
			Console.WriteLine("type data (CAseTypeData -> AseTypeData)");
			using (HostBlock data = new HostBlock("CAseTypeData", new AseTypeData(1234ul, 16)))
			{
				Show("arc of a 16-bit 1234: " + Wrappers.Call("arc", data.Ptr));
			}
		}

		private static void IecExchange()
		{
			Console.WriteLine("IEC exchange (CTSExchangeIEC -> ExchangeIec)");
			ExchangeIec exchange = new ExchangeIec();
			using (HostBlock iec = new HostBlock("CTSExchangeIEC", exchange))
			{
				Wrappers.Call("IecSetTypeIdentification", iec.Ptr, Wrappers.Enum("IEC_ASDU_TID", "C_IC_NA_1"));
				Show("IecSetTypeIdentification C_IC_NA_1: APTypeIdentification " + exchange.APTypeIdentification);
			}
		}

		private static void Message()
		{
			Console.WriteLine("message (CTSMessage -> TSMessage)");
			TSMessage message = new TSMessage(MessageType.Message);
			message.Direction = MessageDirection.SlaveMaster;
			using (HostBlock block = new HostBlock("CTSMessage", message))
			{
				Show("CTSMessage_GetDirection of a SlaveMaster message: " + Wrappers.Call("CTSMessage_GetDirection", block.Ptr));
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
