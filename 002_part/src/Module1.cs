/*
 * Connects native-layout wrapper structs to managed BaseData objects. Each wrapper keeps, as a
 * 32-bit int at byte offset 4, the value of a GCHandle whose target is the managed object; every
 * forwarding method reads that slot through amt, casts the target to the expected BaseData type
 * and calls it. CAseBitArray also keeps a native pointer at offset 8, which alv sets and ami
 * replaces through ccp and delete. CAseGuard stores the address of a CAseCriticalSection in its
 * first int so that ana can leave the section amz entered. amr frees a handle and zeroes its slot,
 * so forwarding calls on a wrapper must come before it is released.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using BaseDataWrap;

internal unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these static value-type fields at one address for the
    /// life of the app domain, so native code can hold a pointer to it.
    /// </summary>
    [FixedAddressValueType]
    internal static int akj;

    [FixedAddressValueType]
    internal static b.Progress.State akm;

    [FixedAddressValueType]
    internal static bool ako;

    [FixedAddressValueType]
    internal static b.Progress.State akr;

    [FixedAddressValueType]
    internal static int akt;

    [FixedAddressValueType]
    internal static b.Progress.State akw;

    [FixedAddressValueType]
    internal static b.Progress.State akz;

    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;

    [FixedAddressValueType]
    internal static void* alo;

    [FixedAddressValueType]
    internal static int alp;

    /// <summary>
    /// EncodePointer and DecodePointer are the Windows calls that obscure a pointer value and
    /// recover it; a value must be decoded in the same process that encoded it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    public static extern void* DecodePointer(void* Ptr);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    public static extern void* _encoded_null();

    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* EncodePointer(void* Ptr);

    /// <summary>
    /// alv passes 0 and ami passes the new byte capacity, and both store the returned pointer at
    /// offset 8 of a CAseBitArray.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void* ccp(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void ccq(void* p0);

    /// <summary>
    /// ami hands the old offset-8 pointer to this import before it stores ccp's result in that
    /// slot.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void delete(void* p0);

    /// <summary>
    /// With ThisCall the first pointer argument is passed as the native object the member works on,
    /// and this holds for every ThisCall import in the class.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern global::ATL.aw* ccr(global::ATL.aw* p0, char* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern global::ATL.IAtlStringMgr* AfxGetStringManager();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern global::ATL.ay* ccs(global::ATL.ay* p0, global::ATL.IAtlStringMgr* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void cct(global::ATL.ay* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern void ccu(global::ATL.aw* p0);

    /// <summary>
    /// VariantTimeToSystemTime and FileTimeToSystemTime are the Windows conversions into a
    /// SYSTEMTIME structure; both return nonzero on success and zero on failure.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    internal static extern int VariantTimeToSystemTime(double p0, _SYSTEMTIME* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int FileTimeToSystemTime(_FILETIME* p0, _SYSTEMTIME* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern char* ccv(global::ATL.ay* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int ccw(CWinApp* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ccx(CWinApp* p0);

    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern CWinApp* ccy(CWinApp* p0, char* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern global::ATL.aw* ccz(global::ATL.aw* p0);

    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int cda(global::ATL.aw* p0, char* p1);

    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void cdb(sbyte* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern std.exception* cdc(std.exception* p0, std.exception* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void* @new(uint p0);

    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void cdd(sbyte* p0);

    /// <summary>
    /// ccz and ccr are overloaded by their second argument type, so the type the caller passes
    /// picks which native entry is bound.
    /// </summary>
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern global::ATL.aw* ccz(global::ATL.aw* p0, char* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    internal static extern global::ATL.aw* ccr(global::ATL.aw* p0, global::ATL.aw* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxQueryExceptionSize();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int __CxxDetectRethrow(void* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern global::ATL.aw* ccz(global::ATL.aw* p0, global::ATL.aw* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void cde(std.exception* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern std.exception* cdc(std.exception* p0, sbyte** p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern global::ATL.aw* ccz(global::ATL.aw* p0, sbyte* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern int InternalDllMain(HINSTANCE__* p0, uint p1, void* p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int AfxIsModuleDll();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    internal static extern HINSTANCE__* AfxGetInstanceHandleHelper();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int RawDllMain(HINSTANCE__* p0, uint p1, void* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Sleep takes its argument in milliseconds.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    internal static extern void Sleep(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    [SuppressUnmanagedCodeSecurity]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport(NativeHost.Image, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void terminate();

    /// <summary>
    /// Releases the managed object's handle at offset 4 through amr. After this the slot is zero,
    /// so any forwarding call on the same wrapper throws when amt converts it.
    /// </summary>
    internal static void alt(CWrapObject* o)
    {
        amr((m*)((nint)o + 4L));
        return;
    }

    /// <summary>
    /// Stores the pointer ccp returns for size zero at offset 8. ami later passes that slot to
    /// delete, so the slot must hold a pointer from ccp before ami runs on a new wrapper.
    /// </summary>
    internal static void alv(CAseBitArray* o)
    {
        *(int*)((nint)o + 8L) = (int)ccp(0u);
        return;
    }

    /// <summary>
    /// Copies r into o through cad and returns o, so calls can chain the way an assignment operator
    /// does.
    /// </summary>
    internal static CAseBitArray* alw(CAseBitArray* o, CAseBitArray* r)
    {
        cad((CWrapObject*)o, (CWrapObject*)r);
        return o;
    }

    /// <summary>
    /// Looks up the managed AseBitArray through the handle at offset 4 and forwards to it. The
    /// methods from here through amd follow this pattern and differ only in the member they call.
    /// </summary>
    internal static void aly(CAseBitArray* o)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).Invert();
        return;
    }

    internal static void alz(CAseBitArray* o)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).Reverse();
        return;
    }

    /// <summary>
    /// shiftCount is widened from ushort to uint, so one native call can shift by at most 65535
    /// bits.
    /// </summary>
    internal unsafe static void ama(CAseBitArray* o, ushort shiftCount)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).RightShift((uint)shiftCount);
        return;
    }

    internal unsafe static void amb(CAseBitArray* o, ushort shiftCount)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).RightShift0((uint)shiftCount);
        return;
    }

    internal unsafe static void amc(CAseBitArray* o, ushort shiftCount)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).LeftShift((uint)shiftCount);
        return;
    }

    internal unsafe static void amd(CAseBitArray* o, ushort shiftCount)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).LeftShift0((uint)shiftCount);
        return;
    }

    /// <summary>
    /// Reads BitLength bits starting at *BitOff. It then writes back to *BitOff whatever offset
    /// GetData leaves in its ref argument, so the caller sees any change GetData makes.
    /// </summary>
    internal unsafe static ushort ame(CAseBitArray* o, uint* BitOff, uint BitLength, int swap)
    {
        uint r;
        ushort t;
        bool ar;
        uint num;
        // The range check compares the end of the requested run with BitCount, not with Capacity.
        num = ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).BitCount;
        r = (uint)(*(int*)BitOff);
        // Example: with BitCount 16, *BitOff 10 and BitLength 8, the run would end at 18. Since 18
        // > 16, the method returns 65535 and leaves *BitOff unchanged.
        if (r + BitLength > num)
        {
            return ((ushort)65535);
        }
        else
        {
            // Any nonzero swap maps to true, following the C convention for int flags.
            if (swap != 0)
            {
                ar = true;
            }
            else
            {
                ar = false;
            }
            // num is reused as the ref offset for GetData; the bit count it held is not needed
            // past the range check.
            num = r;
            t = ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).GetData(
                ref num,
                BitLength,
                ar);
            *(int*)BitOff = (int)num;
            return t;
        }
    }

    /// <summary>
    /// Writes Data at *BitOff and copies the offset SetData leaves back to *BitOff. Unlike ame,
    /// this method makes no range check, so out-of-range offsets are handled only by SetData.
    /// </summary>
    internal unsafe static void amf(CAseBitArray* o, ushort Data, uint* BitOff, uint BitLength, int swap)
    {
        bool r;
        uint t;
        t = (uint)(*(int*)BitOff);
        if (swap != 0)
        {
            r = true;
        }
        else
        {
            r = false;
        }
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).SetData(
            Data,
            ref t,
            BitLength,
            r);
        *(int*)BitOff = (int)t;
        return;
    }

    /// <summary>
    /// Uses the same BitCount range check, 65535 result and offset write-back as ame, but forwards
    /// to GetData0 instead of GetData.
    /// </summary>
    internal unsafe static ushort amg(CAseBitArray* o, uint* BitOff, uint BitLength, int swap)
    {
        uint r;
        ushort t;
        bool ar;
        uint num;
        num = ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).BitCount;
        r = (uint)(*(int*)BitOff);
        if (r + BitLength > num)
        {
            return ((ushort)65535);
        }
        else
        {
            if (swap != 0)
            {
                ar = true;
            }
            else
            {
                ar = false;
            }
            num = r;
            t = ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).GetData0(
                ref num,
                BitLength,
                ar);
            *(int*)BitOff = (int)num;
            return t;
        }
    }

    /// <summary>
    /// Counterpart of amf that calls SetData0; the offset is copied in and back out the same way.
    /// </summary>
    internal unsafe static void amh(CAseBitArray* o, ushort Data, uint* BitOff, uint BitLength, int swap)
    {
        bool r;
        uint t;
        t = (uint)(*(int*)BitOff);
        if (swap != 0)
        {
            r = true;
        }
        else
        {
            r = false;
        }
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).SetData0(
            Data,
            ref t,
            BitLength,
            r);
        *(int*)BitOff = (int)t;
        return;
    }

    /// <summary>
    /// Sets the managed Capacity first, then replaces the native buffer at offset 8. The old
    /// pointer goes to delete before ccp's result overwrites the slot, so the old pointer is not
    /// lost. The method returns 1 whatever happens.
    /// </summary>
    internal static int ami(CAseBitArray* o, uint ByteSize)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).Capacity = ByteSize;
        delete((void*)*(int*)((nint)o + 8L));
        *(int*)((nint)o + 8L) = (int)ccp(ByteSize);
        return 1;
    }

    internal static uint amj(CAseBitArray* o)
    {
        return ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).Capacity;
    }

    /// <summary>
    /// Maps the managed bool to 1 or 0 for native callers that expect an int flag; amp does the
    /// same for CheckOffset.
    /// </summary>
    internal static int amk(CAseBitArray* o, uint BitOff)
    {
        return ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).CheckCapacity(BitOff)
            ? 1
            : 0;
    }

    internal static uint aml(CAseBitArray* o)
    {
        return ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).BitCount;
    }

    internal static void amm(CAseBitArray* o, uint Size)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).BitCount = Size;
        return;
    }

    /// <summary>
    /// Converts the bit count to a byte count, rounding up. BitCount 13 gives (13 + 7) &gt;&gt; 3 =
    /// 2, BitCount 8 gives 1, and BitCount 0 gives 0.
    /// </summary>
    internal static uint amn(CAseBitArray* o)
    {
        return ((((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).BitCount + 7u) >> 3);
    }

    /// <summary>
    /// Sets the bit count from a byte count, so Size 3 gives 24 bits. The shift is uint arithmetic
    /// that drops high bits, so any Size of 2^29 or more wraps; 2^29 itself becomes 0.
    /// </summary>
    internal static void amo(CAseBitArray* o, uint Size)
    {
        ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).BitCount = (Size << 3);
        return;
    }

    internal static int amp(CAseBitArray* o, uint BitOff)
    {
        return ((global::BaseData.AseBitArray)amt((m*)((nint)o + 4L))).CheckOffset(BitOff) ? 1 : 0;
    }

    /// <summary>
    /// Rebuilds the GCHandle from the int at *o, frees it and zeroes the slot. Zeroing makes a
    /// later amt on that slot throw rather than resolve a freed handle value. A second amr on the
    /// same slot also throws, because FromIntPtr rejects a zero handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void amr(m* o)
    {
        System.Runtime.InteropServices.GCHandle handle;
        handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(*(int*)o));
        handle.Free();
        *(int*)o = 0;
        return;
    }

    /// <summary>
    /// Retargets the existing handle to t instead of allocating a new one, so the int in the slot
    /// stays the same; it returns o for chaining.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static m* ams(m* o, object t)
    {
        System.Runtime.InteropServices.GCHandle handle;
        IntPtr ptr;
        ptr = new IntPtr(*(int*)o);
        handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(ptr);
        handle.Target = t;
        return o;
    }

    /// <summary>
    /// The explicit IntPtr-to-GCHandle cast acts like FromIntPtr, and the method returns the
    /// handle's Target. Callers cast that result, so a target of the wrong type throws
    /// InvalidCastException at the call site.
    /// </summary>
    [SecuritySafeCritical]
    internal static object amt(m* o)
    {
        object r;
        IntPtr ptr;
        ptr = new IntPtr(*(int*)o);
        r = ((System.Runtime.InteropServices.GCHandle)ptr).Target;
        return r;
    }

    /// <summary>
    /// Does no work, so unlike alt it leaves the handle at offset 4 allocated.
    /// </summary>
    internal static void amu(CWrapObject* o)
    {
        return;
    }

    /// <summary>
    /// Uses the same copy-and-return pattern as alw, here for critical-section wrappers.
    /// </summary>
    internal static CAseCriticalSection* amw(CAseCriticalSection* o, CAseCriticalSection* r)
    {
        cad((CWrapObject*)o, (CWrapObject*)r);
        return o;
    }

    internal static void amx(CAseCriticalSection* o)
    {
        ((global::BaseData.AseCriticalSection)amt((m*)((nint)o + 4L))).EnterCS();
        return;
    }

    internal static void amy(CAseCriticalSection* o)
    {
        ((global::BaseData.AseCriticalSection)amt((m*)((nint)o + 4L))).LeaveCS();
        return;
    }

    /// <summary>
    /// Records the section's address in the guard's first int before entering, because ana finds
    /// the section only through that stored value. The guard must therefore not outlive the section
    /// it points to.
    /// </summary>
    internal static CAseGuard* amz(CAseGuard* o, CAseCriticalSection* _cs)
    {
        *(int*)o = (int)_cs;
        ((global::BaseData.AseCriticalSection)amt((m*)((nint)_cs + 4L))).EnterCS();
        return o;
    }

    /// <summary>
    /// Reads the section address from the guard's first int and adds 4 to reach that section's
    /// handle slot, the same offset amz used when entering.
    /// </summary>
    internal static void ana(CAseGuard* o)
    {
        ((global::BaseData.AseCriticalSection)amt((m*)(*(int*)o + 4L))).LeaveCS();
        return;
    }

    internal static CVelroNex* anc(CVelroNex* o, CVelroNex* r)
    {
        cad((CWrapObject*)o, (CWrapObject*)r);
        return o;
    }

    /// <summary>
    /// Equality is decided by the managed VelroNex.Equals applied to the other wrapper's managed
    /// object, not by comparing native pointers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ane(CVelroNex* o, CVelroNex* @base)
    {
        object r;
        r = amt((m*)((nint)@base + 4L));
        return ((global::BaseData.VelroNex)amt((m*)((nint)o + 4L))).Equals(r);
    }

    /// <summary>
    /// The result is the negation of ane for the same pair, because both methods call
    /// VelroNex.Equals with the same argument.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool anf(CVelroNex* o, CVelroNex* @base)
    {
        object r;
        r = amt((m*)((nint)@base + 4L));
        return !((global::BaseData.VelroNex)amt((m*)((nint)o + 4L))).Equals(r);
    }

    /// <summary>
    /// Frees only the GCHandle; a CVelroNex has no native buffer to release.
    /// </summary>
    internal static void anh(CVelroNex* o)
    {
        amr((m*)((nint)o + 4L));
        return;
    }

    /// <summary>
    /// As with CVelroNex, only the handle at offset 4 is released.
    /// </summary>
    internal static void anj(CVelroNexSpan* o)
    {
        amr((m*)((nint)o + 4L));
        return;
    }
}
