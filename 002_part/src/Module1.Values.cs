/*
 * Lets native wrapper structs for date-times, time spans, object ids, id vectors, typed data
 * values and timestamped bit arrays be used through the managed objects they hold. Each method
 * finds the slot at byte offset 4 of the wrapper with ManagedSlot, reads it with amt, casts to the
 * expected managed type and forwards to that object's property, method or operator. Assignments
 * store the result of Clone on the source with ams, and some also copy raw native fields at fixed
 * offsets: 8 for the value format, and 12 and 16 in the bit array. Operators that change a value
 * return the left pointer so calls can chain, and bool results are marshalled as one byte.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime;
using System.Runtime.InteropServices;
using BaseData;
using BaseDataWrap;
using Microsoft.VisualC;

internal partial class Module1
{
    /// <summary>
    /// Every wrapper type here keeps its managed slot at the same byte offset 4, so one helper
    /// serves all of them. A native layout with a different header size would make every accessor
    /// below read the wrong memory.
    /// </summary>
    private static unsafe m* ManagedSlot(void* wrapper)
    {
        return (m*)((byte*)wrapper + 4);
    }

    /// <summary>
    /// The cast throws InvalidCastException if the slot holds something other than an AseTypeData.
    /// The same holds for the two helpers below with their own types.
    /// </summary>
    private static unsafe AseTypeData TypeDataOf(CAseTypeData* o)
    {
        return (AseTypeData)amt(ManagedSlot(o));
    }

    private static unsafe AseObjectId ObjectIdOf(CAseObjectId* o)
    {
        return (AseObjectId)amt(ManagedSlot(o));
    }

    private static unsafe AseTimestampBitArray BitArrayOf(CAseTimeStampBitArray* o)
    {
        return (AseTimestampBitArray)amt(ManagedSlot(o));
    }

    /// <summary>
    /// Adds the span's TimeSpan to the date-time read from o's slot by setting its DateTime
    /// property, then returns o. A result outside DateTime's range throws from the addition, before
    /// anything is written.
    /// </summary>
    internal static unsafe CVelroNex* ank(CVelroNex* o, CVelroNexSpan* span)
    {
        VelroNex dateTime = (VelroNex)amt(ManagedSlot(o));
        TimeSpan offset = ((VelroNexSpan)amt(ManagedSlot(span))).TimeSpan;
        dateTime.DateTime = dateTime.DateTime + offset;
        return o;
    }

    /// <summary>
    /// Subtracts the span's TimeSpan from the date-time in o's slot, in the same way as ank, and
    /// returns o for chaining.
    /// </summary>
    internal static unsafe CVelroNex* anl(CVelroNex* o, CVelroNexSpan* span)
    {
        VelroNex dateTime = (VelroNex)amt(ManagedSlot(o));
        TimeSpan offset = ((VelroNexSpan)amt(ManagedSlot(span))).TimeSpan;
        dateTime.DateTime = dateTime.DateTime - offset;
        return o;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool anm(CVelroNex* o)
    {
        return ((VelroNex)amt(ManagedSlot(o))).IsMinValue();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ann(CVelroNex* o)
    {
        return ((VelroNex)amt(ManagedSlot(o))).IsMaxValue();
    }

    /// <summary>
    /// DateTime.Second is 0 to 59, so the narrowing to ushort cannot lose data. The same holds for
    /// Millisecond (0 to 999) below.
    /// </summary>
    internal static unsafe ushort anw(CVelroNex* o)
    {
        DateTime value = ((VelroNex)amt(ManagedSlot(o))).DateTime;
        return (ushort)value.Second;
    }

    internal static unsafe ushort anx(CVelroNex* o)
    {
        DateTime value = ((VelroNex)amt(ManagedSlot(o))).DateTime;
        return (ushort)value.Millisecond;
    }

    /// <summary>
    /// Ticks are 100-nanosecond units, so dividing by 1000 gives units of 100 microseconds: one
    /// second, 10,000,000 ticks, becomes 10,000. For present-day dates the quotient exceeds uint's
    /// range, and the unchecked cast keeps only its low 32 bits.
    /// </summary>
    internal static unsafe uint any(CVelroNex* o)
    {
        DateTime value = ((VelroNex)amt(ManagedSlot(o))).DateTime;
        return (uint)(value.Ticks / 1000L);
    }

    /// <summary>
    /// Copying is done by cad on the common CWrapObject view of both wrappers, and o is returned
    /// for chaining.
    /// </summary>
    internal static unsafe CVelroNexSpan* aoa(CVelroNexSpan* o, CVelroNexSpan* other)
    {
        cad((CWrapObject*)o, (CWrapObject*)other);
        return o;
    }

    /// <summary>
    /// Adds span's TimeSpan to the TimeSpan read from o's slot and returns o. TimeSpan addition
    /// throws OverflowException past TimeSpan.MaxValue.
    /// </summary>
    internal static unsafe CVelroNexSpan* aod(CVelroNexSpan* o, CVelroNexSpan* span)
    {
        VelroNexSpan current = (VelroNexSpan)amt(ManagedSlot(o));
        TimeSpan offset = ((VelroNexSpan)amt(ManagedSlot(span))).TimeSpan;
        current.TimeSpan = current.TimeSpan + offset;
        return o;
    }

    internal static unsafe CVelroNexSpan* aoe(CVelroNexSpan* o, CVelroNexSpan* span)
    {
        VelroNexSpan current = (VelroNexSpan)amt(ManagedSlot(o));
        TimeSpan offset = ((VelroNexSpan)amt(ManagedSlot(span))).TimeSpan;
        current.TimeSpan = current.TimeSpan - offset;
        return o;
    }

    /// <summary>
    /// The four readers below return fractional totals of the whole span, not one component: 90
    /// seconds gives 1.5 from TotalMinutes.
    /// </summary>
    internal static unsafe double aof(CVelroNexSpan* o)
    {
        return ((VelroNexSpan)amt(ManagedSlot(o))).TimeSpan.TotalMilliseconds;
    }

    internal static unsafe double aog(CVelroNexSpan* o)
    {
        return ((VelroNexSpan)amt(ManagedSlot(o))).TimeSpan.TotalSeconds;
    }

    internal static unsafe double aoh(CVelroNexSpan* o)
    {
        return ((VelroNexSpan)amt(ManagedSlot(o))).TimeSpan.TotalMinutes;
    }

    internal static unsafe double aoi(CVelroNexSpan* o)
    {
        return ((VelroNexSpan)amt(ManagedSlot(o))).TimeSpan.TotalDays;
    }

    /// <summary>
    /// Reads the source id first and then stores its Clone into o's slot. Assigning an id to itself
    /// therefore still leaves a valid id in the slot.
    /// </summary>
    internal static unsafe CAseObjectId* aol(CAseObjectId* o, CAseObjectId* other)
    {
        AseObjectId source = ObjectIdOf(other);
        ams(ManagedSlot(o), (object)source.Clone());
        return o;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aom(CAseObjectId* o, CAseObjectId* other)
    {
        AseObjectId right = ObjectIdOf(other);
        return ObjectIdOf(o).Equals(right);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aon(CAseObjectId* o, CAseObjectId* other)
    {
        AseObjectId right = ObjectIdOf(other);
        return !ObjectIdOf(o).Equals(right);
    }

    /// <summary>
    /// The greater-than test (aoq) and the greater-or-equal test (aor) below are built by negating
    /// the &lt;= and &lt; operators. Their results depend on AseObjectId's &lt; and &lt;= defining
    /// a total order.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aoo(CAseObjectId* o, CAseObjectId* other)
    {
        AseObjectId right = ObjectIdOf(other);
        return ObjectIdOf(o) < right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aop(CAseObjectId* o, CAseObjectId* other)
    {
        AseObjectId right = ObjectIdOf(other);
        return ObjectIdOf(o) <= right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aoq(CAseObjectId* o, CAseObjectId* other)
    {
        AseObjectId right = ObjectIdOf(other);
        return !(ObjectIdOf(o) <= right);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aor(CAseObjectId* o, CAseObjectId* other)
    {
        AseObjectId right = ObjectIdOf(other);
        return !(ObjectIdOf(o) < right);
    }

    /// <summary>
    /// The raw index is cast straight to ObjectIdIndex with no range check here, so its meaning
    /// follows that enum's numbering. aou below does exactly the same read.
    /// </summary>
    internal static unsafe uint aos(CAseObjectId* o, uint index)
    {
        return ObjectIdOf(o).GetValue((ObjectIdIndex)index);
    }

    internal static unsafe void aot(CAseObjectId* o, uint index, uint value)
    {
        ObjectIdOf(o).SetValue((ObjectIdIndex)index, value);
    }

    internal static unsafe uint aou(CAseObjectId* o, uint index)
    {
        return ObjectIdOf(o).GetValue((ObjectIdIndex)index);
    }

    /// <summary>
    /// Sets PointId first and then PointType. The two single-field overloads that follow each
    /// change only their own field.
    /// </summary>
    internal static unsafe void aov(CAseObjectId* o, CASE_POINT_TYPE pointType, uint pointId)
    {
        ObjectIdOf(o).SetValue(ObjectIdIndex.PointId, pointId);
        ObjectIdOf(o).SetValue(ObjectIdIndex.PointType, (uint)pointType);
    }

    internal static unsafe void aov(CAseObjectId* o, uint pointId)
    {
        ObjectIdOf(o).SetValue(ObjectIdIndex.PointId, pointId);
    }

    internal static unsafe void aow(CAseObjectId* o, CASE_POINT_TYPE pointType)
    {
        ObjectIdOf(o).SetValue(ObjectIdIndex.PointType, (uint)pointType);
    }

    internal static unsafe uint aox(CAseObjectId* o)
    {
        return ObjectIdOf(o).GetValue(ObjectIdIndex.PointId);
    }

    internal static unsafe uint aoy(CAseObjectId* o)
    {
        return ObjectIdOf(o).GetValue(ObjectIdIndex.PointType);
    }

    /// <summary>
    /// Vector assignment: o's slot receives the Clone of the source collection, and other is not
    /// changed.
    /// </summary>
    internal static unsafe CAseObjectIdVector* apa(CAseObjectIdVector* o, CAseObjectIdVector* other)
    {
        AseObjectIdCollection source = (AseObjectIdCollection)amt(ManagedSlot(other));
        ams(ManagedSlot(o), (object)source.Clone());
        return o;
    }

    /// <summary>
    /// Hands only the managed slot to amr and leaves the rest of the native struct untouched. The
    /// same pattern appears in aqh and arl.
    /// </summary>
    internal static unsafe void apc(CAseObjectId* o)
    {
        amr(ManagedSlot(o));
    }

    /// <summary>
    /// The slot is cast to Collection&lt;AseObjectId&gt; rather than AseObjectIdCollection, so any
    /// object deriving from that collection type works here.
    /// </summary>
    internal static unsafe uint ape(CAseObjectIdVector* o)
    {
        return (uint)((Collection<AseObjectId>)amt(ManagedSlot(o))).Count;
    }

    internal static unsafe void apf(CAseObjectIdVector* o)
    {
        ((Collection<AseObjectId>)amt(ManagedSlot(o))).Clear();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool apg(CAseObjectIdVector* o)
    {
        return ((Collection<AseObjectId>)amt(ManagedSlot(o))).Count == 0;
    }

    /// <summary>
    /// Zeroes the two native uint fields at offsets 12 and 16 and leaves the managed bit array in
    /// the slot as it is.
    /// </summary>
    internal static unsafe void apl(CAseTimeStampBitArray* o)
    {
        *aqa(o) = 0;
        *aqb(o) = 0;
    }

    /// <summary>
    /// Copies the base bit array through alw on the CAseBitArray view, then copies the two native
    /// uint fields at offsets 12 and 16 that alw does not cover.
    /// </summary>
    internal static unsafe CAseTimeStampBitArray* apm(CAseTimeStampBitArray* o, CAseTimeStampBitArray* other)
    {
        alw((CAseBitArray*)o, (CAseBitArray*)other);
        *aqa(o) = *aqa(other);
        *aqb(o) = *aqb(other);
        return o;
    }

    /// <summary>
    /// The pointer arguments are copied into uint locals because GetData takes them by ref. Both
    /// are written back afterwards so that any change GetData makes reaches the caller. The
    /// timestamp is narrowed back to ushort, so only its low 16 bits survive. Any nonzero swap
    /// means true.
    /// </summary>
    internal static unsafe ushort app(CAseTimeStampBitArray* o, uint* BitOff, uint BitLength, ushort* TimeStamp, int swap)
    {
        uint bitOffset = *BitOff;
        uint timeStamp = *TimeStamp;
        ushort data = BitArrayOf(o).GetData(ref bitOffset, BitLength, ref timeStamp, swap != 0);
        *TimeStamp = (ushort)timeStamp;
        *BitOff = bitOffset;
        return data;
    }

    /// <summary>
    /// Same in/out handling as app, but it calls GetData0. The timestamp written back is again
    /// truncated to 16 bits.
    /// </summary>
    internal static unsafe ushort apq(CAseTimeStampBitArray* o, uint* BitOff, uint BitLength, ushort* TimeStamp, int swap)
    {
        uint bitOffset = *BitOff;
        uint timeStamp = *TimeStamp;
        ushort data = BitArrayOf(o).GetData0(ref bitOffset, BitLength, ref timeStamp, swap != 0);
        *TimeStamp = (ushort)timeStamp;
        *BitOff = bitOffset;
        return data;
    }

    /// <summary>
    /// Only the bit offset is in/out here. The timestamp is passed by value and not returned.
    /// </summary>
    internal static unsafe void apr(CAseTimeStampBitArray* o, ushort data, uint* BitOff, uint BitLength, ushort TimeStamp, int swap)
    {
        uint bitOffset = *BitOff;
        BitArrayOf(o).SetData0(data, ref bitOffset, BitLength, TimeStamp, swap != 0);
        *BitOff = bitOffset;
    }

    internal static unsafe uint aps(CAseTimeStampBitArray* o)
    {
        return BitArrayOf(o).BitCount;
    }

    internal static unsafe uint apt(CAseTimeStampBitArray* o, uint Bits)
    {
        return BitArrayOf(o).ComputeBitTime(Bits);
    }

    internal static unsafe uint apu(CAseTimeStampBitArray* o)
    {
        return BitArrayOf(o).ComputeTotalBitTime();
    }

    /// <summary>
    /// Stores the Baud argument into BitTime as given, with no conversion.
    /// </summary>
    internal static unsafe void apv(CAseTimeStampBitArray* o, uint Baud)
    {
        BitArrayOf(o).BitTime = Baud;
    }

    internal static unsafe void apw(CAseTimeStampBitArray* o, uint Time)
    {
        BitArrayOf(o).StartTime = Time;
    }

    internal static unsafe void apx(CAseTimeStampBitArray* o, uint Time)
    {
        BitArrayOf(o).LastTime = Time;
    }

    internal static unsafe uint apy(CAseTimeStampBitArray* o)
    {
        return BitArrayOf(o).StartTime;
    }

    internal static unsafe uint apz(CAseTimeStampBitArray* o)
    {
        return BitArrayOf(o).LastTime;
    }

    /// <summary>
    /// Raw field accessors at fixed byte offsets 12, 16 and 20 past the wrapper start. They must
    /// match the native struct layout, and apl and apm depend on the first two.
    /// </summary>
    internal static unsafe uint* aqa(CAseTimeStampBitArray* o)
    {
        return (uint*)((byte*)o + 12);
    }

    internal static unsafe uint* aqb(CAseTimeStampBitArray* o)
    {
        return (uint*)((byte*)o + 16);
    }

    internal static unsafe CAseBitArray* aqc(CAseTimeStampBitArray* o)
    {
        return (CAseBitArray*)((byte*)o + 20);
    }

    /// <summary>
    /// Along with cloning the managed value, this copies the int at offset 8. aro writes the value
    /// format there, so the copy keeps the format code in step with the cloned value.
    /// </summary>
    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, CAseTypeData* other)
    {
        AseTypeData source = TypeDataOf(other);
        ams(ManagedSlot(o), (object)source.Clone());
        *(int*)((byte*)o + 8) = *(int*)((byte*)other + 8);
        return o;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqf(CAseTypeData* o, CAseTypeData* other)
    {
        AseTypeData right = TypeDataOf(other);
        return TypeDataOf(o).Equals((object)right);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqg(CAseTypeData* o, CAseTypeData* other)
    {
        AseTypeData right = TypeDataOf(other);
        return !TypeDataOf(o).Equals((object)right);
    }

    internal static unsafe void aqh(CAseTypeData* o)
    {
        amr(ManagedSlot(o));
    }

    /// <summary>
    /// Each aqg overload is the negation of aqf for the same argument type. uint arguments widen to
    /// ulong and int arguments to long. Sign extension keeps -1 as -1L, so it never compares as
    /// 4294967295.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqg(CAseTypeData* o, ulong val)
    {
        return !aqf(o, val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqf(CAseTypeData* o, uint Val)
    {
        return aqf(o, (ulong)Val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqg(CAseTypeData* o, uint Val)
    {
        return !aqf(o, Val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqg(CAseTypeData* o, long val)
    {
        return !aqf(o, val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqf(CAseTypeData* o, int Val)
    {
        return aqf(o, (long)Val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqg(CAseTypeData* o, int Val)
    {
        return !aqf(o, Val);
    }

    /// <summary>
    /// cdt and cdu behave exactly like the int overloads of aqf and aqg.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cdt(CAseTypeData* o, int Val)
    {
        return aqf(o, (long)Val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cdu(CAseTypeData* o, int Val)
    {
        return !aqf(o, (long)Val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqi(CAseTypeData* o, CAseTypeData* other)
    {
        AseTypeData right = TypeDataOf(other);
        return TypeDataOf(o) < right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqj(CAseTypeData* o, CAseTypeData* other)
    {
        AseTypeData right = TypeDataOf(other);
        return TypeDataOf(o) > right;
    }

    /// <summary>
    /// aqk builds less-or-equal as not-greater, and aql builds greater-or-equal as not-less.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aqk(CAseTypeData* o, CAseTypeData* other)
    {
        AseTypeData right = TypeDataOf(other);
        return !(TypeDataOf(o) > right);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool aql(CAseTypeData* o, CAseTypeData* other)
    {
        AseTypeData right = TypeDataOf(other);
        return !(TypeDataOf(o) < right);
    }

    internal static unsafe ulong arc(CAseTypeData* o)
    {
        return (ulong)TypeDataOf(o);
    }

    /// <summary>
    /// The value is converted to ulong and then truncated, so 0x1_0000_0005 yields 5. are and arf
    /// keep only the low 16 and 8 bits in the same way.
    /// </summary>
    internal static unsafe uint ard(CAseTypeData* o)
    {
        return (uint)(ulong)TypeDataOf(o);
    }

    internal static unsafe ushort are(CAseTypeData* o)
    {
        return (ushort)(ulong)TypeDataOf(o);
    }

    internal static unsafe byte arf(CAseTypeData* o)
    {
        return (byte)(ulong)TypeDataOf(o);
    }

    internal static unsafe long arg(CAseTypeData* o)
    {
        return (long)TypeDataOf(o);
    }

    /// <summary>
    /// Goes through the signed long conversion, so a negative stored value keeps its sign when it
    /// fits in int.
    /// </summary>
    internal static unsafe int arh(CAseTypeData* o)
    {
        return (int)(long)TypeDataOf(o);
    }

    internal static unsafe double ari(CAseTypeData* o)
    {
        return (double)TypeDataOf(o);
    }

    /// <summary>
    /// Converts through double, so float loses precision beyond about seven significant digits.
    /// </summary>
    internal static unsafe float arj(CAseTypeData* o)
    {
        return (float)(double)TypeDataOf(o);
    }

    internal static unsafe void arl(CByteVector* o)
    {
        amr(ManagedSlot(o));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool arn(CAseTypeData* o)
    {
        return (bool)TypeDataOf(o);
    }

    /// <summary>
    /// Assign overloads: unsigned inputs widen to ulong, signed inputs (int, sbyte) to long, and
    /// float to double. None of them updates the format code at offset 8.
    /// </summary>
    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, ulong val)
    {
        TypeDataOf(o).Assign(val);
        return o;
    }

    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, uint val)
    {
        TypeDataOf(o).Assign((ulong)val);
        return o;
    }

    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, byte val)
    {
        TypeDataOf(o).Assign((ulong)val);
        return o;
    }

    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, long val)
    {
        TypeDataOf(o).Assign(val);
        return o;
    }

    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, int val)
    {
        TypeDataOf(o).Assign((long)val);
        return o;
    }

    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, sbyte val)
    {
        TypeDataOf(o).Assign((long)val);
        return o;
    }

    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, double val)
    {
        TypeDataOf(o).Assign(val);
        return o;
    }

    internal static unsafe CAseTypeData* aqe(CAseTypeData* o, float val)
    {
        TypeDataOf(o).Assign((double)val);
        return o;
    }

    internal static unsafe CAseTypeData* ced(CAseTypeData* o, int val)
    {
        TypeDataOf(o).Assign((long)val);
        return o;
    }

    /// <summary>
    /// Replaces the slot with a zero value of the requested format. MCD, unsigned and signed values
    /// take PointSize in the constructor, while float, string and bytes values get DataSize set
    /// afterwards. For a format value not listed, the slot keeps its old value, but the format code
    /// at offset 8 is still overwritten.
    /// </summary>
    internal static unsafe void aro(CAseTypeData* o, uint PointSize, CASE_DATA_VALUE_FORMAT PointFormat)
    {
        m* slot = ManagedSlot(o);
        switch (PointFormat)
        {
            case CASE_DATA_VALUE_FORMAT.ASE_DATA_FORMAT_MCD:
                ams(slot, new AseTypeData(new McdData(0u, 0u), (int)PointSize));
                break;
            case CASE_DATA_VALUE_FORMAT.ASE_DATA_FORMAT_UNSIGNED:
                ams(slot, new AseTypeData(0ul, (int)PointSize));
                break;
            case CASE_DATA_VALUE_FORMAT.ASE_DATA_FORMAT_SIGNED:
                ams(slot, new AseTypeData(0L, (int)PointSize));
                break;
            case CASE_DATA_VALUE_FORMAT.ASE_DATA_FORMAT_FLOAT:
                ams(slot, new AseTypeData(0d));
                ((AseTypeData)amt(slot)).DataSize = (int)PointSize;
                break;
            case CASE_DATA_VALUE_FORMAT.ASE_DATA_FORMAT_STRING:
                ams(slot, new AseTypeData(""));
                ((AseTypeData)amt(slot)).DataSize = (int)PointSize;
                break;
            case CASE_DATA_VALUE_FORMAT.ASE_DATA_FORMAT_BYTES:
                ams(slot, new AseTypeData(new ByteVector()));
                ((AseTypeData)amt(slot)).DataSize = (int)PointSize;
                break;
        }
        *(int*)((byte*)o + 8) = (int)PointFormat;
    }

    internal static unsafe void arp(CAseTypeData* o, uint PointSize)
    {
        TypeDataOf(o).DataSize = (int)PointSize;
    }

    internal static unsafe uint arq(CAseTypeData* o)
    {
        return (uint)TypeDataOf(o).DataSize;
    }

    /// <summary>
    /// Any nonzero Valid counts as valid. The quality is stored whatever the flag says.
    /// </summary>
    internal static unsafe void arr(CAseTypeData* o, ulong Quality, int Valid)
    {
        TypeDataOf(o).DataQuality = Quality;
        TypeDataOf(o).DataQualityValid = Valid != 0;
    }

    internal static unsafe ulong ars(CAseTypeData* o)
    {
        return TypeDataOf(o).DataQuality;
    }

    internal static unsafe int art(CAseTypeData* o)
    {
        return TypeDataOf(o).DataQualityValid ? 1 : 0;
    }

    /// <summary>
    /// The date-time object read from the TimeStamp wrapper's slot is assigned into the type data.
    /// The CASE_DATA_TIMESTAMP value is cast to TimestampType by its number, so both enums must use
    /// the same numbering.
    /// </summary>
    internal static unsafe void aru(CAseTypeData* o, CVelroNex* TimeStamp, CASE_DATA_TIMESTAMP Type)
    {
        VelroNex timestamp = (VelroNex)amt(ManagedSlot(TimeStamp));
        TypeDataOf(o).Timestamp = timestamp;
        TypeDataOf(o).TimestampType = (TimestampType)Type;
    }

    internal static unsafe CASE_DATA_TIMESTAMP arw(CAseTypeData* o)
    {
        return (CASE_DATA_TIMESTAMP)TypeDataOf(o).TimestampType;
    }

    internal static unsafe int arx(CAseTypeData* o)
    {
        return TypeDataOf(o).IsTimestampValid() ? 1 : 0;
    }

    internal static unsafe int ary(CAseTypeData* o)
    {
        return TypeDataOf(o).TimestampQualityValid ? 1 : 0;
    }

    /// <summary>
    /// Returns 0 when the quality is not valid, so a zero result does not tell an unset quality
    /// from a stored zero. Use ary to tell them apart.
    /// </summary>
    internal static unsafe ulong arz(CAseTypeData* o)
    {
        AseTypeData data = TypeDataOf(o);
        if (data.TimestampQualityValid)
        {
            return data.TimestampQuality;
        }
        return 0ul;
    }

    /// <summary>
    /// Setting a timestamp quality always marks it valid. No method in this file clears that flag
    /// again.
    /// </summary>
    internal static unsafe void asa(CAseTypeData* o, ulong Quality)
    {
        TypeDataOf(o).TimestampQuality = Quality;
        TypeDataOf(o).TimestampQualityValid = true;
    }
}
