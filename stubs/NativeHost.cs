// Stand-in for the native host program: the C++ half of the BaseDataWrap module (the wrapper
// classes CWrapObject, CAseBitArray, ..., CTSMessage, with ATL, MFC and the CRT beneath them),
// which calls the managed functions of 002_part/src/Module1*.cs and is not rebuilt here.
// Only declared: the types with the layout those functions read and write (a 32-bit image: a
// vtable pointer at offset 0 and the 4-byte GC handle slot `m` at offset 4 of every wrapper, the
// sizes CreateExchange allocates), the native enums, and the host functions that Module1 calls
// (bound to the host image, "__Internal" under Mono, which is the program that embeds the runtime).
// Nothing here does the host's work; stubs/HostExample shows what the host does around the calls.
// Compiled into BaseDataWrap (the host's functions are members of Module1, and in the C++/CLI
// module the native types live in the same image as the managed ones).
using System.Runtime.InteropServices;
using System.Security;
using BaseData;
using BaseDataWrap;

namespace BaseDataWrap
{
	/// <summary>The library name of the host image, for every host function Module1 imports.</summary>
	internal static class NativeHost
	{
		internal const string Image = "__Internal";
	}

	/// <summary>The handle slot: a GCHandle turned into an IntPtr, kept in 4 bytes (amr, ams, amt).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct m { internal int handle; }

	/// <summary>Base of every wrapper: vtable pointer, then the handle of the managed object.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 8)]
	internal struct CWrapObject
	{
		[FieldOffset(0)] internal int vfptr;
		[FieldOffset(4)] internal m handle;
	}

	/// <summary>Offset 8: the native buffer (alv, ami).</summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	internal struct CAseBitArray
	{
		[FieldOffset(0)] internal CWrapObject wrap;
		[FieldOffset(8)] internal int buffer;
	}

	/// <summary>Offsets 12 and 16: two raw uint fields (aqa, aqb); 20: an embedded bit array (aqc).</summary>
	[StructLayout(LayoutKind.Explicit, Size = 32)]
	internal struct CAseTimeStampBitArray
	{
		[FieldOffset(0)] internal CAseBitArray bits;
		[FieldOffset(12)] internal uint field12;
		[FieldOffset(16)] internal uint field16;
		[FieldOffset(20)] internal CAseBitArray embedded;
	}

	/// <summary>Offset 8: the point format (CASE_DATA_VALUE_FORMAT) that aro writes.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	internal struct CAseTypeData
	{
		[FieldOffset(0)] internal CWrapObject wrap;
		[FieldOffset(8)] internal int format;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAseObjectId { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAseObjectIdVector { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAseCriticalSection { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CVelroNex { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CVelroNexSpan { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CByteVector { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLongVector { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLongVector2 { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CLongDeque { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAseTypeDataVector { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAseTypeDataVector2 { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CTSExchangeElementList { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CTSForceError { internal CWrapObject wrap; }
	[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CTSLineAnalyzerData { internal CWrapObject wrap; }

	/// <summary>Holds a 32-bit CAseCriticalSection pointer at offset 0 (amz, ana).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct CAseGuard { internal int section; }

	/// <summary>Offset 8: the native wrapper of the linked exchange (ElementUpdateLinkExchange).</summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	internal struct CTSExchangeElement
	{
		[FieldOffset(0)] internal CWrapObject wrap;
		[FieldOffset(8)] internal int linkExchange;
	}

	/// <summary>The 24-byte base exchange; its address vector (bgf) is the host's own field.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	internal struct CTSExchange
	{
		[FieldOffset(0)] internal CWrapObject wrap;
		[FieldOffset(8)] internal CLongVector addresses;
	}

	/// <summary>172 bytes; the offsets the Dnp* functions of Module1.Exchanges.cs use.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 172)]
	internal struct CTSExchangeDNP
	{
		[FieldOffset(0)] internal CTSExchange exchange;
		[FieldOffset(24)] internal CLongVector addressVector;
		[FieldOffset(32)] internal CLongVector vector32;
		[FieldOffset(40)] internal CLongVector vector40;
		[FieldOffset(48)] internal CLongVector vector48;
		[FieldOffset(56)] internal CLongVector vector56;
		[FieldOffset(64)] internal CAseTypeDataVector2 objValue;
		[FieldOffset(72)] internal CAseTypeDataVector2 objIncrement;
		[FieldOffset(80)] internal CLongVector2 objIndex;
		[FieldOffset(88)] internal CLongVector data;
		[FieldOffset(96)] internal int firstIndex;
		[FieldOffset(100)] internal int secondIndex;
		[FieldOffset(104)] internal int storedFunction;
		[FieldOffset(108)] internal CLongVector vector108;
		[FieldOffset(116)] internal CLongVector vector116;
		[FieldOffset(124)] internal CLongVector vector124;
		[FieldOffset(132)] internal CLongVector vector132;
		[FieldOffset(140)] internal CLongVector vector140;
		[FieldOffset(148)] internal CAseTypeDataVector valueVector;
		[FieldOffset(156)] internal CLongVector2 indexVector;
	}

	/// <summary>96 bytes, IEC 60870-5-101 and 104 alike; the offsets of the Iec* functions of Module1.Exchanges.cs.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 96)]
	internal struct CTSExchangeIEC
	{
		[FieldOffset(0)] internal CTSExchange exchange;
		[FieldOffset(24)] internal CAseTypeDataVector objectData;
		[FieldOffset(32)] internal CAseTypeDataVector objectIncrement;
		[FieldOffset(40)] internal CLongVector objectAddress;
		[FieldOffset(48)] internal CLongDeque apData;
		[FieldOffset(56)] internal int address;
		[FieldOffset(60)] internal int type;
		[FieldOffset(64)] internal byte cot;
		[FieldOffset(68)] internal int commonAddress;
		[FieldOffset(72)] internal CLongVector vector72;
		[FieldOffset(80)] internal CAseTypeDataVector valueVector;
		[FieldOffset(88)] internal int commAddress;
	}

	[StructLayout(LayoutKind.Sequential, Size = 96)]
	internal struct CTSExchangeIEC104 { internal CTSExchangeIEC iec; }

	/// <summary>140 bytes: the IEC part, five vectors from 96, two option bytes at 136 and 137.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 140)]
	internal struct CTSExchangeIEC103
	{
		[FieldOffset(0)] internal CTSExchangeIEC iec;
		[FieldOffset(96)] internal CLongVector gin;
		[FieldOffset(104)] internal CLongVector kod;
		[FieldOffset(112)] internal CLongVector gdd;
		[FieldOffset(120)] internal CAseTypeDataVector gid;
		[FieldOffset(128)] internal CLongVector sdv;
		[FieldOffset(136)] internal byte option1;
		[FieldOffset(137)] internal byte option2;
	}

	/// <summary>Offset 8: the component vector, whose handle at 12 holds the message's ValueVector.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 16)]
	internal struct CTSMessage
	{
		[FieldOffset(0)] internal CWrapObject wrap;
		[FieldOffset(8)] internal CLongVector components;
	}

	/// <summary>One-byte protocol fields the getters copy into the caller's buffer.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct DNP_AP_HEADER { internal byte control; }
	[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct CIECDLControl { internal byte control; }
	[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct IEC_ASDU_VSQ { internal byte vsq; }
	[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct IEC_ASDU_COT { internal byte cot; }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CIEC104DLControl { internal int control; }

	// The host's enums, with the members the wrappers and their tests name. Those the wrappers cast to
	// a BaseData enum carry that enum's values.

	/// <summary>DNP3 application function codes (IEEE 1815), as BaseData.Dnp.APFunction.</summary>
	internal enum DNP_AP_FUNC { DNP_AP_DIRECT_OPERATE_NR = 6, DNP_AP_RESPONSE = 129 }

	/// <summary>IEC 60870-5 frame start and single characters, as BaseData.Iec101.FrameType.</summary>
	internal enum IEC_FRAME { IEC_FRAME_VARIABLE = 0x68 }

	/// <summary>IEC 60870-5-101/104 type identifications.</summary>
	internal enum IEC_ASDU_TID { C_IC_NA_1 = 100 }

	/// <summary>IEC 60870-5-101 causes of transmission (the low 6 bits of the COT).</summary>
	internal enum IEC_ASDU_CAUSE { IEC_COT_SPONTANEOUS = 3, IEC_COT_ACTIVATION = 6 }

	/// <summary>As BaseData.Direction.</summary>
	internal enum CTS_EXCH_ELEM_FLAG { CTS_EXCH_ELEM_RSP = 1 }

	/// <summary>As BaseData.ExchangeElementType.</summary>
	internal enum CTS_EXCH_ELEM_TYPE { CTS_ELEM_ANALOG = 3, CTS_ELEM_XDEADBAND = 27 }

	/// <summary>As BaseData.DisplayFormat.</summary>
	internal enum CTS_EXCH_ELEM_DISPLAY { CTS_DISP_HEX = 3 }

	/// <summary>As BaseData.Messages.MessageDirection.</summary>
	internal enum TS_DIRECTION { TS_DIR_SLAVE_MASTER = 1, TS_DIR_NONE = 2 }

	/// <summary>As BaseData.Messages.MessageType.</summary>
	internal enum TS_MSG_TYPE { TS_MSG_TIMEOUT = 1, TS_MSG_BAD_RESPONSE = 4 }

	/// <summary>As BaseData.TimestampType.</summary>
	internal enum CASE_DATA_TIMESTAMP { ASE_TIMESTAMP_TIME_SECONDS = 5 }

	/// <summary>Stored as the ObjectIdIndex.PointType value (aov, aow): as BaseData.PointType.</summary>
	internal enum CASE_POINT_TYPE { }

	/// <summary>The point format aro switches on and keeps at offset 8; only the host gives it meaning.</summary>
	internal enum CASE_DATA_VALUE_FORMAT
	{
		ASE_DATA_FORMAT_MCD, ASE_DATA_FORMAT_UNSIGNED, ASE_DATA_FORMAT_SIGNED, ASE_DATA_FORMAT_FLOAT,
		ASE_DATA_FORMAT_STRING, ASE_DATA_FORMAT_BYTES
	}
}

// The CRT's managed start-up state (<CrtImplementationDetails>::Progress::State in the C++/CLI CRT).
namespace b
{
	internal static class Progress
	{
		internal enum State { }
	}
}

// ATL's strings: a CString (aw) and its CSimpleStringT base (ay) hold one pointer to the characters.
namespace ATL
{
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct aw { internal int pszData; }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ay { internal int pszData; }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IAtlStringMgr { internal int vfptr; }
}

namespace std
{
	/// <summary>vtable, what-string pointer, free flag.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct exception { internal int vfptr; internal int what; internal byte dofree; }
}

// Win32, MFC and CRT types named by the imported functions, with their 32-bit sizes.
[StructLayout(LayoutKind.Sequential)]
internal struct _SYSTEMTIME
{
	internal ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _FILETIME { internal uint dwLowDateTime, dwHighDateTime; }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _RTL_CRITICAL_SECTION { internal int DebugInfo; }

[StructLayout(LayoutKind.Sequential)]
internal struct _EXCEPTION_POINTERS { internal int ExceptionRecord, ContextRecord; }

[StructLayout(LayoutKind.Sequential)]
internal struct _s__ThrowInfo { internal uint attributes; internal int pmfnUnwind, pForwardCompat, pCatchableTypeArray; }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HINSTANCE__ { internal int unused; }

/// <summary>MFC's application object; only passed by pointer to the host's functions.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CWinApp { internal int vfptr; }

/// <summary>
/// The host functions Module1 calls but does not define: the wrapper classes' own native members
/// (assignment, vectors, constructors of the exchange wrappers, the base refresh and copy).
/// Declared only; the host image supplies them.
/// </summary>
internal unsafe partial class Module1
{
	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CWrapObject* cad(CWrapObject* o, CWrapObject* r);

	/// <summary>The base exchange's address vector.</summary>
	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CLongVector* bgf(CTSExchange* o);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern void byr(CLongVector* o, uint idx, int value);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern int bys(CLongVector* o, uint idx);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern uint byt(CLongVector* o);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern void byv(CLongVector* o, uint size);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern void bzb(CLongDeque* o, uint idx, int value);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern int bzc(CLongDeque* o, uint idx);

	/// <summary>The exchange wrappers' constructors: each takes its managed exchange.</summary>
	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CTSExchangeDNP* bhx(CTSExchangeDNP* o, ExchangeDnp exchange);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CTSExchangeIEC* blq(CTSExchangeIEC* o, ExchangeIec exchange);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CTSExchangeIEC103* blx(CTSExchangeIEC103* o, ExchangeIec103 exchange);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CTSExchangeIEC104* blu(CTSExchangeIEC104* o, ExchangeIec104 exchange);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CTSExchange* bfo(CTSExchange* o, TSExchange exchange);

	/// <summary>The base exchange's refresh.</summary>
	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern void bfr(CTSExchange* o);

	/// <summary>The IEC part's assignment, vector binding and copy.</summary>
	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern CTSExchangeIEC* bmb(CTSExchangeIEC* o, CTSExchangeIEC* r);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern void bmc(CTSExchangeIEC* o);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, CallingConvention = CallingConvention.ThisCall)]
	internal static extern void bmd(CTSExchangeIEC* o, CTSExchangeIEC* @base);

	/// <summary>Comparisons of the type data with a 64-bit value.</summary>
	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, EntryPoint = "aqf_u64", CallingConvention = CallingConvention.ThisCall)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool aqf(CAseTypeData* o, ulong val);

	[SuppressUnmanagedCodeSecurity, DllImport(NativeHost.Image, EntryPoint = "aqf_i64", CallingConvention = CallingConvention.ThisCall)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool aqf(CAseTypeData* o, long val);
}
