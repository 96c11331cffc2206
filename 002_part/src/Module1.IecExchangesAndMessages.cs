/*
 * Exposes fields of managed IEC exchange, forced-error, line-analyzer and message objects to
 * callers that hold raw wrapper pointers. Most accessors take the handle stored at byte offset 4
 * of the wrapper, pass it to amt, cast the result to the managed type and read or write one
 * property, converting between the caller's unsigned or byte types and the managed property types.
 * A few values sit directly in wrapper memory instead: the common address at offset 68 and two IEC
 * 103 option bytes at 136 and 137. Each vector getter returns a pointer four bytes before a slot
 * that a Bind method fills with a managed collection, so the vector setters reach the source
 * collection at vector pointer plus 4. For this to work, BindVectors or BindValueVector must run
 * before those slots are read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using ATL;
using BaseData;
using BaseData.Messages;
using BaseDataWrap;

partial class Module1
{
    /// <summary>
    /// Reads a plain 32-bit value kept in the wrapper itself at offset 68, not in the managed
    /// object, and reinterprets the signed int as uint.
    /// </summary>
    internal static unsafe uint CTSExchangeIEC_GetCommonAddress(CTSExchangeIEC* o)
    {
        // The cast keeps the bit pattern: a stored -1 is returned as 4294967295.
        return (uint)(*((int*)((byte*)o + 68)));
    }

    /// <summary>
    /// Writes the same raw slot at offset 68 that CTSExchangeIEC_GetCommonAddress reads, so a round
    /// trip returns the same value for any uint.
    /// </summary>
    internal static unsafe void CTSExchangeIEC_SetCommonAddress(CTSExchangeIEC* o, uint CommonAddress)
    {
        *((int*)((byte*)o + 68)) = (int)CommonAddress;
    }

    /// <summary>
    /// Gets the value through bys, passing the result of bgf on the wrapper viewed as CTSExchange
    /// and the argument 0, then reinterprets the int as uint.
    /// </summary>
    internal static unsafe uint CTSExchangeIEC_GetSource(CTSExchangeIEC* o)
    {
        return (uint)(bys(bgf((CTSExchange*)o), 0u));
    }

    /// <summary>
    /// Mirrors CTSExchangeIEC_GetSource: bgf gives the same target and byr writes to it with the
    /// same argument 0, so the setter and getter address one spot.
    /// </summary>
    internal static unsafe void CTSExchangeIEC_SetSource(CTSExchangeIEC* o, uint Source)
    {
        byr(bgf((CTSExchange*)o), 0u, (int)Source);
    }

    /// <summary>
    /// Adds nothing of its own. The whole copy is delegated to bmb on the base view, and o is
    /// returned so calls can be chained.
    /// </summary>
    internal static unsafe CTSExchangeIEC104* CTSExchangeIEC104_Assign(CTSExchangeIEC104* o, CTSExchangeIEC104* r)
    {
        // Both pointers are viewed as their CTSExchangeIEC base, so only what bmb copies for that
        // base is carried over.
        bmb((CTSExchangeIEC*)o, (CTSExchangeIEC*)r);
        return o;
    }

    /// <summary>
    /// Fills the caller's buffer rather than allocating. The managed DL104Control enum is written
    /// as a 32-bit int into the first four bytes of r.
    /// </summary>
    internal static unsafe CIEC104DLControl* CTSExchangeIEC104_GetDLControl(CTSExchangeIEC104* o, CIEC104DLControl* r)
    {
        // The handle at offset 4 must resolve to an ExchangeIec104, otherwise the cast throws
        // InvalidCastException.
        ExchangeIec104 exchange = (ExchangeIec104)amt((m*)((byte*)o + 4));
        *((int*)r) = (int)exchange.DL104Control;
        // Returning r lets the caller use the filled buffer in the same expression.
        return r;
    }

    /// <summary>
    /// After the shared base copy, the two option bytes at offsets 136 and 137 are copied here,
    /// because they live in the wrapper's own memory beside the managed object.
    /// </summary>
    internal static unsafe CTSExchangeIEC103* CTSExchangeIEC103_Assign(CTSExchangeIEC103* o, CTSExchangeIEC103* r)
    {
        // The base copy runs first so that the byte copies below are the last writes to the
        // wrapper.
        bmb((CTSExchangeIEC*)o, (CTSExchangeIEC*)r);
        *((byte*)o + 136) = *((byte*)r + 136);
        *((byte*)o + 137) = *((byte*)r + 137);
        return o;
    }

    /// <summary>
    /// Runs the base binding, then stores each IEC 103 collection of the managed object into the
    /// wrapper slots at 100, 108, 116, 124 and 132. These addresses are each the matching vector
    /// getter's pointer plus 4, and the Set*Vector methods rely on that.
    /// </summary>
    internal static unsafe void CTSExchangeIEC103_BindVectors(CTSExchangeIEC103* o)
    {
        // The base binding through bmc comes first, so base slots are ready before the IEC 103
        // ones are filled.
        bmc((CTSExchangeIEC*)o);
        m* self = (m*)((byte*)o + 4);
        // The GIN collection goes to offset 100, which equals GetGinVector's 96 plus 4.
        LongCollection gin = ((ExchangeIec103)amt(self)).APGinCollection;
        ams((m*)((byte*)o + 100), gin);
        LongCollection kod = ((ExchangeIec103)amt(self)).APKodCollection;
        ams((m*)((byte*)o + 108), kod);
        LongCollection gdd = ((ExchangeIec103)amt(self)).APGddCollection;
        ams((m*)((byte*)o + 116), gdd);
        // GID is the only collection of AseTypeData instead of int, so its slot pairs with the
        // CAseTypeDataVector getter at 120.
        AseTypeDataCollection gid = ((ExchangeIec103)amt(self)).APGidCollection;
        ams((m*)((byte*)o + 124), gid);
        LongCollection sdv = ((ExchangeIec103)amt(self)).APSdvCollection;
        ams((m*)((byte*)o + 132), sdv);
    }

    /// <summary>
    /// Copies an IEC exchange into this IEC 103 wrapper in three steps: the base copy through bmd,
    /// then the object-data collection, then each IEC 103 scalar and collection one by one through
    /// the accessors in this file.
    /// </summary>
    internal static unsafe void CTSExchangeIEC103_CopyFrom(CTSExchangeIEC103* o, CTSExchangeIEC* @base)
    {
        // The base copy through bmd runs before any IEC 103 field is touched, so those field
        // writes cannot be undone by it.
        bmd((CTSExchangeIEC*)o, (CTSExchangeIEC*)@base);
        m* source = (m*)((byte*)@base + 4);
        m* self = (m*)((byte*)o + 4);
        AseTypeDataCollection objectData = ((ExchangeIec)amt(source)).APObjectData;
        // The source's object-data collection is first stored into the source wrapper's slot at
        // 28. That stored object is then read back and assigned to this object, so both objects
        // refer to what that slot holds.
        m* objectDataRoot = (m*)((byte*)@base + 28);
        ams(objectDataRoot, objectData);
        AseTypeDataCollection storedObjectData = (AseTypeDataCollection)amt(objectDataRoot);
        ((ExchangeIec)amt(self)).APObjectData = storedObjectData;
        // The block below casts @base to CTSExchangeIEC103 and its managed object to
        // ExchangeIec103, so the source must in fact be an IEC 103 exchange.
        if (@base != null)
        {
            uint fun = (uint)(((ExchangeIec103)amt(source)).APFun);
            ((ExchangeIec103)amt(self)).APFun = (int)fun;
            uint inf = (uint)(((ExchangeIec103)amt(source)).APInf);
            ((ExchangeIec103)amt(self)).APInf = (int)inf;
            // APRet is a ushort but passes through byte here, so only the low 8 bits carry over.
            // For example, 300 (0x12C) arrives as 44 (0x2C).
            byte ret = (byte)(((ExchangeIec103)amt(source)).APRet);
            ((ExchangeIec103)amt(self)).APRet = (ushort)ret;
            ushort fan = (((ExchangeIec103)amt(source)).APFan);
            ((ExchangeIec103)amt(self)).APFan = fan;
            byte scn = (((ExchangeIec103)amt(source)).APScn);
            ((ExchangeIec103)amt(self)).APScn = scn;
            byte sin = (((ExchangeIec103)amt(source)).APSin);
            ((ExchangeIec103)amt(self)).APSin = sin;
            byte rii = (((ExchangeIec103)amt(source)).APRii);
            ((ExchangeIec103)amt(self)).APRii = rii;
            byte too = (((ExchangeIec103)amt(source)).APToo);
            ((ExchangeIec103)amt(self)).APToo = too;
            byte tov = (((ExchangeIec103)amt(source)).APTov);
            ((ExchangeIec103)amt(self)).APTov = tov;
            byte acc = (((ExchangeIec103)amt(source)).APAcc);
            ((ExchangeIec103)amt(self)).APAcc = acc;
            ushort nof = (((ExchangeIec103)amt(source)).APNof);
            ((ExchangeIec103)amt(self)).APNof = nof;
            byte noc = (((ExchangeIec103)amt(source)).APNoc);
            ((ExchangeIec103)amt(self)).APNoc = noc;
            // From here on, values are copied through the typed getters and setters rather than
            // inline property access. Each pair reads from @base and writes to o.
            ushort noe = (((ExchangeIec103)amt(source)).APNoe);
            CTSExchangeIEC103_SetNoe(o, noe);
            ushort interval = (CTSExchangeIEC103_GetInterval((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetInterval(o, interval);
            byte not = (CTSExchangeIEC103_GetNot((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetNot(o, not);
            ushort tap = (CTSExchangeIEC103_GetTap((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetTap(o, tap);
            byte ndv = (CTSExchangeIEC103_GetNdv((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetNdv(o, ndv);
            ushort nfe = (CTSExchangeIEC103_GetNfe((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetNfe(o, nfe);
            byte nde = (CTSExchangeIEC103_GetNde((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetNde(o, nde);
            byte ngd = (CTSExchangeIEC103_GetNgd((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetNgd(o, ngd);
            ushort gin = (CTSExchangeIEC103_GetGin((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetGin(o, gin);
            byte nog = (CTSExchangeIEC103_GetNog((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetNog(o, nog);
            // Offsets 104 and 112 are the same addresses GetKodVector and GetGddVector return.
            // Each Set*Vector call below clears this object's collection and refills it from the
            // collection found at the source pointer plus 4.
            CLongVector* kodVector = (CLongVector*)((byte*)@base + 104);
            CTSExchangeIEC103_SetKodVector(o, kodVector);
            CLongVector* gddVector = (CLongVector*)((byte*)@base + 112);
            CTSExchangeIEC103_SetGddVector(o, gddVector);
            CAseTypeDataVector* gidVector = (CTSExchangeIEC103_GetGidVector((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetGidVector(o, gidVector);
            CLongVector* ginVector = (CTSExchangeIEC103_GetGinVector((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetGinVector(o, ginVector);
            CLongVector* sdvVector = (CTSExchangeIEC103_GetSdvVector((CTSExchangeIEC103*)@base));
            CTSExchangeIEC103_SetSdvVector(o, sdvVector);
        }
    }

    /// <summary>
    /// APFun is an int and the cast to uint keeps the bits, so -1 reads as 4294967295 and SetFun
    /// turns it back into -1.
    /// </summary>
    internal static unsafe uint CTSExchangeIEC103_GetFun(CTSExchangeIEC103* o)
    {
        return (uint)(((ExchangeIec103)amt((m*)((byte*)o + 4))).APFun);
    }

    internal static unsafe void CTSExchangeIEC103_SetFun(CTSExchangeIEC103* o, uint FUN)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APFun = (int)FUN;
    }

    /// <summary>
    /// Uses the same signed-to-unsigned bit reinterpretation as GetFun, here for APInf.
    /// </summary>
    internal static unsafe uint CTSExchangeIEC103_GetInf(CTSExchangeIEC103* o)
    {
        return (uint)(((ExchangeIec103)amt((m*)((byte*)o + 4))).APInf);
    }

    internal static unsafe void CTSExchangeIEC103_SetInf(CTSExchangeIEC103* o, uint INF)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APInf = (int)INF;
    }

    /// <summary>
    /// APRet holds a ushort but only its low byte is returned. For example, 511 reads as 255.
    /// </summary>
    internal static unsafe byte CTSExchangeIEC103_GetRet(CTSExchangeIEC103* o)
    {
        return (byte)(((ExchangeIec103)amt((m*)((byte*)o + 4))).APRet);
    }

    /// <summary>
    /// Widening a byte to ushort is lossless, so any value set here reads back unchanged.
    /// </summary>
    internal static unsafe void CTSExchangeIEC103_SetRet(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRet = (ushort)Val;
    }

    internal static unsafe ushort CTSExchangeIEC103_GetFan(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APFan;
    }

    internal static unsafe void CTSExchangeIEC103_SetFan(CTSExchangeIEC103* o, ushort Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APFan = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetScn(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APScn;
    }

    internal static unsafe void CTSExchangeIEC103_SetScn(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APScn = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetSin(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APSin;
    }

    internal static unsafe void CTSExchangeIEC103_SetSin(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APSin = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetRii(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRii;
    }

    internal static unsafe void CTSExchangeIEC103_SetRii(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRii = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetToo(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APToo;
    }

    internal static unsafe void CTSExchangeIEC103_SetToo(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APToo = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetTov(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APTov;
    }

    internal static unsafe void CTSExchangeIEC103_SetTov(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APTov = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetAcc(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APAcc;
    }

    internal static unsafe void CTSExchangeIEC103_SetAcc(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APAcc = Val;
    }

    internal static unsafe ushort CTSExchangeIEC103_GetNof(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNof;
    }

    internal static unsafe void CTSExchangeIEC103_SetNof(CTSExchangeIEC103* o, ushort Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNof = Val;
    }

    /// <summary>
    /// The three float accessors (Rpv, Rsv, Rfa) pass values straight through with no conversion.
    /// </summary>
    internal static unsafe float CTSExchangeIEC103_GetRpv(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRpv;
    }

    internal static unsafe void CTSExchangeIEC103_SetRpv(CTSExchangeIEC103* o, float Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRpv = Val;
    }

    internal static unsafe float CTSExchangeIEC103_GetRsv(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRsv;
    }

    internal static unsafe void CTSExchangeIEC103_SetRsv(CTSExchangeIEC103* o, float Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRsv = Val;
    }

    internal static unsafe float CTSExchangeIEC103_GetRfa(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRfa;
    }

    internal static unsafe void CTSExchangeIEC103_SetRfa(CTSExchangeIEC103* o, float Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APRfa = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetNoc(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNoc;
    }

    internal static unsafe void CTSExchangeIEC103_SetNoc(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNoc = Val;
    }

    internal static unsafe ushort CTSExchangeIEC103_GetNoe(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNoe;
    }

    internal static unsafe void CTSExchangeIEC103_SetNoe(CTSExchangeIEC103* o, ushort Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNoe = Val;
    }

    internal static unsafe ushort CTSExchangeIEC103_GetInterval(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APInterval;
    }

    internal static unsafe void CTSExchangeIEC103_SetInterval(CTSExchangeIEC103* o, ushort Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APInterval = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetNot(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNot;
    }

    internal static unsafe void CTSExchangeIEC103_SetNot(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNot = Val;
    }

    internal static unsafe ushort CTSExchangeIEC103_GetTap(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APTap;
    }

    internal static unsafe void CTSExchangeIEC103_SetTap(CTSExchangeIEC103* o, ushort Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APTap = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetNdv(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNdv;
    }

    internal static unsafe void CTSExchangeIEC103_SetNdv(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNdv = Val;
    }

    internal static unsafe ushort CTSExchangeIEC103_GetNfe(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNfe;
    }

    internal static unsafe void CTSExchangeIEC103_SetNfe(CTSExchangeIEC103* o, ushort Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNfe = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetNgd(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNgd;
    }

    internal static unsafe void CTSExchangeIEC103_SetNgd(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNgd = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetNde(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNde;
    }

    internal static unsafe void CTSExchangeIEC103_SetNde(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNde = Val;
    }

    internal static unsafe byte CTSExchangeIEC103_GetNog(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNog;
    }

    internal static unsafe void CTSExchangeIEC103_SetNog(CTSExchangeIEC103* o, byte Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APNog = Val;
    }

    internal static unsafe ushort CTSExchangeIEC103_GetGin(CTSExchangeIEC103* o)
    {
        return ((ExchangeIec103)amt((m*)((byte*)o + 4))).APGin;
    }

    internal static unsafe void CTSExchangeIEC103_SetGin(CTSExchangeIEC103* o, ushort Val)
    {
        ((ExchangeIec103)amt((m*)((byte*)o + 4))).APGin = Val;
    }

    /// <summary>
    /// Returns an address inside the wrapper rather than reading memory. Offset 96 plus 4 is the
    /// slot at 100 where BindVectors stored the GIN collection.
    /// </summary>
    internal static unsafe CLongVector* CTSExchangeIEC103_GetGinVector(CTSExchangeIEC103* o)
    {
        return (CLongVector*)((byte*)o + 96);
    }

    internal static unsafe CLongVector* CTSExchangeIEC103_GetKodVector(CTSExchangeIEC103* o)
    {
        return (CLongVector*)((byte*)o + 104);
    }

    internal static unsafe CLongVector* CTSExchangeIEC103_GetGddVector(CTSExchangeIEC103* o)
    {
        return (CLongVector*)((byte*)o + 112);
    }

    /// <summary>
    /// The GID vector is the only one typed CAseTypeDataVector, matching the AseTypeData collection
    /// bound at 124.
    /// </summary>
    internal static unsafe CAseTypeDataVector* CTSExchangeIEC103_GetGidVector(CTSExchangeIEC103* o)
    {
        return (CAseTypeDataVector*)((byte*)o + 120);
    }

    internal static unsafe CLongVector* CTSExchangeIEC103_GetSdvVector(CTSExchangeIEC103* o)
    {
        return (CLongVector*)((byte*)o + 128);
    }

    /// <summary>
    /// Replaces, not merges: the managed GIN collection is cleared, then every value from the
    /// collection at GIN plus 4 is appended in order.
    /// </summary>
    internal static unsafe void CTSExchangeIEC103_SetGinVector(CTSExchangeIEC103* o, CLongVector* GIN)
    {
        m* self = (m*)((byte*)o + 4);
        ((System.Collections.ObjectModel.Collection<int>)((ExchangeIec103)amt(self)).APGinCollection).Clear();
        // The source pointer must have its collection slot at offset 4 bound, as BindVectors does
        // for IEC 103 wrappers.
        LongCollection values = (LongCollection)amt((m*)((byte*)GIN + 4));
        ((ListCollection<int>)((ExchangeIec103)amt(self)).APGinCollection).AddRange((IEnumerable<int>)values);
    }

    /// <summary>
    /// Follows the same clear-then-append pattern as SetGinVector, applied to the KOD collection.
    /// </summary>
    internal static unsafe void CTSExchangeIEC103_SetKodVector(CTSExchangeIEC103* o, CLongVector* KOD)
    {
        m* self = (m*)((byte*)o + 4);
        ((System.Collections.ObjectModel.Collection<int>)((ExchangeIec103)amt(self)).APKodCollection).Clear();
        LongCollection values = (LongCollection)amt((m*)((byte*)KOD + 4));
        ((ListCollection<int>)((ExchangeIec103)amt(self)).APKodCollection).AddRange((IEnumerable<int>)values);
    }

    internal static unsafe void CTSExchangeIEC103_SetGddVector(CTSExchangeIEC103* o, CLongVector* GDD)
    {
        m* self = (m*)((byte*)o + 4);
        ((System.Collections.ObjectModel.Collection<int>)((ExchangeIec103)amt(self)).APGddCollection).Clear();
        LongCollection values = (LongCollection)amt((m*)((byte*)GDD + 4));
        ((ListCollection<int>)((ExchangeIec103)amt(self)).APGddCollection).AddRange((IEnumerable<int>)values);
    }

    /// <summary>
    /// Works like the int vector setters, but copies AseTypeData elements into the GID collection.
    /// </summary>
    internal static unsafe void CTSExchangeIEC103_SetGidVector(CTSExchangeIEC103* o, CAseTypeDataVector* GID)
    {
        m* self = (m*)((byte*)o + 4);
        ((System.Collections.ObjectModel.Collection<BaseData.AseTypeData>)((ExchangeIec103)amt(self)).APGidCollection).Clear();
        AseTypeDataCollection values = (AseTypeDataCollection)amt((m*)((byte*)GID + 4));
        ((ListCollection<BaseData.AseTypeData>)((ExchangeIec103)amt(self)).APGidCollection).AddRange((IEnumerable<BaseData.AseTypeData>)values);
    }

    internal static unsafe void CTSExchangeIEC103_SetSdvVector(CTSExchangeIEC103* o, CLongVector* SDV)
    {
        m* self = (m*)((byte*)o + 4);
        ((System.Collections.ObjectModel.Collection<int>)((ExchangeIec103)amt(self)).APSdvCollection).Clear();
        LongCollection values = (LongCollection)amt((m*)((byte*)SDV + 4));
        ((ListCollection<int>)((ExchangeIec103)amt(self)).APSdvCollection).AddRange((IEnumerable<int>)values);
    }

    /// <summary>
    /// Reads a byte stored in the wrapper's own memory at offset 136, outside the managed object.
    /// CTSExchangeIEC103_Assign copies it explicitly for that reason.
    /// </summary>
    internal static unsafe byte CTSExchangeIEC103_GetOption1(CTSExchangeIEC103* o)
    {
        return *((byte*)o + 136);
    }

    internal static unsafe void CTSExchangeIEC103_SetOption1(CTSExchangeIEC103* o, byte Val)
    {
        *((byte*)o + 136) = Val;
    }

    /// <summary>
    /// This option byte is the neighbour of Option1, at offset 137.
    /// </summary>
    internal static unsafe byte CTSExchangeIEC103_GetOption2(CTSExchangeIEC103* o)
    {
        return *((byte*)o + 137);
    }

    internal static unsafe void CTSExchangeIEC103_SetOption2(CTSExchangeIEC103* o, byte Val)
    {
        *((byte*)o + 137) = Val;
    }

    /// <summary>
    /// The copy is done entirely by cad on the CWrapObject view. TSForceError adds nothing of its
    /// own to the assignment.
    /// </summary>
    internal static unsafe CTSForceError* CTSForceError_Assign(CTSForceError* o, CTSForceError* r)
    {
        cad((CWrapObject*)o, (CWrapObject*)r);
        return o;
    }

    /// <summary>
    /// The managed Name receives a new string built from the pointer that ccv returns for name, so
    /// later changes to the caller's buffer do not affect it.
    /// </summary>
    internal static unsafe void CTSForceError_SetName(CTSForceError* o, aw* name)
    {
        ((TSForceError)amt((m*)((byte*)o + 4))).Name = new string(ccv((ay*)name));
    }

    internal static unsafe uint CTSForceError_GetValue(CTSForceError* o)
    {
        return ((TSForceError)amt((m*)((byte*)o + 4))).ForceErrorValue;
    }

    internal static unsafe void CTSForceError_SetValue(CTSForceError* o, uint value)
    {
        ((TSForceError)amt((m*)((byte*)o + 4))).ForceErrorValue = value;
    }

    /// <summary>
    /// Stores a clone of r's managed object in o's slot at offset 4 instead of sharing r's
    /// reference, so later calls on r do not act on the object o now holds.
    /// </summary>
    internal static unsafe CTSLineAnalyzerData* CTSLineAnalyzerData_Assign(CTSLineAnalyzerData* o, CTSLineAnalyzerData* r)
    {
        TSLineAnalyzerData source = (TSLineAnalyzerData)amt((m*)((byte*)r + 4));
        ams((m*)((byte*)o + 4), (Object)source.Clone());
        return o;
    }

    /// <summary>
    /// Set becomes the int set index, Y is passed as given, and X is widened from float to double,
    /// which is exact.
    /// </summary>
    internal static unsafe void CTSLineAnalyzerData_AddDataPoint(CTSLineAnalyzerData* o, uint Set, uint Y, float X)
    {
        ((TSLineAnalyzerData)amt((m*)((byte*)o + 4))).AddDataPoint((int)Set, Y, (double)(X));
    }

    internal static unsafe void CTSLineAnalyzerData_Clear(CTSLineAnalyzerData* o)
    {
        ((TSLineAnalyzerData)amt((m*)((byte*)o + 4))).Clear();
    }

    /// <summary>
    /// The refresh event is raised before the trigger event, so handlers of the second see the
    /// state after the first has run.
    /// </summary>
    internal static unsafe void CTSLineAnalyzerData_RaiseEvents(CTSLineAnalyzerData* o)
    {
        m* self = (m*)((byte*)o + 4);
        ((TSLineAnalyzerData)amt(self)).OnRaiseRefreshEvent();
        ((TSLineAnalyzerData)amt(self)).OnRaiseTriggerEvent();
    }

    /// <summary>
    /// Stores the managed ValueVector into the slot at offset 12, which is where the component
    /// vector pointer (offset 8) plus 4 leads.
    /// </summary>
    internal static unsafe void CTSMessage_BindValueVector(CTSMessage* o)
    {
        LongCollection values = ((TSExchangeMessage)amt((m*)((byte*)o + 4))).ValueVector;
        ams((m*)((byte*)o + 12), values);
    }

    /// <summary>
    /// The direction is converted by a plain enum cast, so TS_DIRECTION and MessageDirection must
    /// share numeric values.
    /// </summary>
    internal static unsafe void CTSMessage_SetDirection(CTSMessage* o, TS_DIRECTION Direction)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).Direction = (MessageDirection)Direction;
    }

    internal static unsafe TS_DIRECTION CTSMessage_GetDirection(CTSMessage* o)
    {
        return (TS_DIRECTION)((TSMessage)amt((m*)((byte*)o + 4))).Direction;
    }

    internal static unsafe void CTSMessage_SetType(CTSMessage* o, TS_MSG_TYPE Type)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).MessageType = (MessageType)Type;
    }

    internal static unsafe TS_MSG_TYPE CTSMessage_GetType(CTSMessage* o)
    {
        return (TS_MSG_TYPE)((TSMessage)amt((m*)((byte*)o + 4))).MessageType;
    }

    /// <summary>
    /// Turns an int flag into a bool: 0 gives false and any other value, such as -5 or 2, gives
    /// true.
    /// </summary>
    internal static unsafe void CTSMessage_SetCauseEvent(CTSMessage* o, int @event)
    {
        byte flag;
        if ((int)(@event) == 0)
        {
            flag = (byte)(0);
        }
        else
        {
            flag = (byte)(1);
        }
        bool value = (bool)(((int)(flag)) != 0);
        ((TSMessage)amt((m*)((byte*)o + 4))).CauseEvent = value;
    }

    /// <summary>
    /// Returns 1 or 0, so a nonzero value set earlier, such as 7, reads back as 1.
    /// </summary>
    internal static unsafe int CTSMessage_GetCauseEvent(CTSMessage* o)
    {
        return ((TSMessage)amt((m*)((byte*)o + 4))).CauseEvent ? 1 : 0;
    }

    /// <summary>
    /// Uses the same zero/nonzero conversion as SetCauseEvent, applied to Displayable.
    /// </summary>
    internal static unsafe void CTSMessage_SetDisplayable(CTSMessage* o, int display)
    {
        byte flag;
        if ((int)(display) == 0)
        {
            flag = (byte)(0);
        }
        else
        {
            flag = (byte)(1);
        }
        bool value = (bool)(((int)(flag)) != 0);
        ((TSMessage)amt((m*)((byte*)o + 4))).Displayable = value;
    }

    internal static unsafe int CTSMessage_GetDisplayable(CTSMessage* o)
    {
        return ((TSMessage)amt((m*)((byte*)o + 4))).Displayable ? 1 : 0;
    }

    internal static unsafe void CTSMessage_SetName(CTSMessage* o, aw* name)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).Name = new string(ccv((ay*)name));
    }

    /// <summary>
    /// The uint is widened to long and passed to the VelroNexSpan constructor, which sets the unit.
    /// </summary>
    internal static unsafe void CTSMessage_SetResponseTime(CTSMessage* o, uint time)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).ResponseTime = new VelroNexSpan((long)(time));
    }

    /// <summary>
    /// Reports the span's TimeSpan as whole milliseconds, dropping the fraction: 1.9 ms reads as 1.
    /// A value set through SetResponseTime reads back the same only if that constructor counts in
    /// milliseconds.
    /// </summary>
    internal static unsafe uint CTSMessage_GetResponseTime(CTSMessage* o)
    {
        TimeSpan responseTime = (TimeSpan)(((TSMessage)amt((m*)((byte*)o + 4))).ResponseTime.TimeSpan);
        return (uint)(responseTime.TotalMilliseconds);
    }

    /// <summary>
    /// ErrorCode is an int, and the casts keep the bits in both directions, so negative codes
    /// appear as large uints.
    /// </summary>
    internal static unsafe uint CTSMessage_GetErrorCode(CTSMessage* o)
    {
        return (uint)(((TSMessage)amt((m*)((byte*)o + 4))).ErrorCode);
    }

    internal static unsafe void CTSMessage_SetErrorCode(CTSMessage* o, uint code)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).ErrorCode = (int)(code);
    }

    internal static unsafe uint CTSMessage_GetFunction(CTSMessage* o)
    {
        return (uint)(((TSMessage)amt((m*)((byte*)o + 4))).Function);
    }

    internal static unsafe void CTSMessage_SetFunction(CTSMessage* o, uint code)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).Function = (int)(code);
    }

    /// <summary>
    /// The icon is converted through int, so the uint index and the MessageIcon enum values must
    /// share numbering.
    /// </summary>
    internal static unsafe uint CTSMessage_GetDisplayIcon(CTSMessage* o)
    {
        return (uint)(int)(((TSMessage)amt((m*)((byte*)o + 4))).DisplayIcon);
    }

    internal static unsafe void CTSMessage_SetDisplayIcon(CTSMessage* o, uint index)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).DisplayIcon = (MessageIcon)(int)(index);
    }

    /// <summary>
    /// ProtocolData is a ulong but only its low 32 bits are returned. For example, 0x100000005
    /// reads as 5.
    /// </summary>
    internal static unsafe uint CTSMessage_GetProtocolData(CTSMessage* o)
    {
        return (uint)(((TSMessage)amt((m*)((byte*)o + 4))).ProtocolData);
    }

    /// <summary>
    /// Widening to ulong is lossless, so any uint set here reads back unchanged.
    /// </summary>
    internal static unsafe void CTSMessage_SetProtocolData(CTSMessage* o, uint Data)
    {
        ((TSMessage)amt((m*)((byte*)o + 4))).ProtocolData = (ulong)(Data);
    }

    /// <summary>
    /// Returns the address at offset 8. Its collection slot at 12 is filled by
    /// CTSMessage_BindValueVector.
    /// </summary>
    internal static unsafe CLongVector* CTSMessage_GetComponentVector(CTSMessage* o)
    {
        return (CLongVector*)((byte*)o + 8);
    }

    /// <summary>
    /// Clears both the raw and the parsed element lists before byv applies the new size to the
    /// component vector at offset 8, so the element lists start empty after a resize.
    /// </summary>
    internal static unsafe void CTSMessage_SetComponentVectorSize(CTSMessage* o, uint ComponentVectorSize)
    {
        m* self = (m*)((byte*)o + 4);
        ((System.Collections.ObjectModel.Collection<MessageRawElement>)((TSExchangeMessage)amt(self)).RawElements).Clear();
        ((System.Collections.ObjectModel.Collection<MessageParsedElement>)((TSExchangeMessage)amt(self)).ParsedElements).Clear();
        byv((CLongVector*)((byte*)o + 8), ComponentVectorSize);
    }

    /// <summary>
    /// The index returned comes from the static TSExchangeMessage.BeginParseElement, not from this
    /// message's object. The amt result is not used.
    /// </summary>
    internal static unsafe uint CTSMessage_BeginParseElement(CTSMessage* o)
    {
        amt((m*)((byte*)o + 4));
        return (uint)(TSExchangeMessage.BeginParseElement());
    }

    /// <summary>
    /// Unlike the Begin call, this one ends the element on this message's own TSExchangeMessage and
    /// returns its result as uint.
    /// </summary>
    internal static unsafe uint CTSMessage_EndParseElement(CTSMessage* o)
    {
        return (uint)(((TSExchangeMessage)amt((m*)((byte*)o + 4))).EndParseElement());
    }

    /// <summary>
    /// The static TSExchangeMessage.BeginRawElement supplies the result here, not this message's
    /// object.
    /// </summary>
    internal static unsafe uint CTSMessage_BeginRawElement(CTSMessage* o)
    {
        amt((m*)((byte*)o + 4));
        return (uint)(TSExchangeMessage.BeginRawElement());
    }

    /// <summary>
    /// Ends the raw element on this message's own TSExchangeMessage and returns its int result as
    /// uint.
    /// </summary>
    internal static unsafe uint CTSMessage_EndRawElement(CTSMessage* o)
    {
        return (uint)(((TSExchangeMessage)amt((m*)((byte*)o + 4))).EndRawElement());
    }
}
