/*
 * Provides getters and setters over unmanaged DNP, IEC and exchange-element objects by reading and
 * writing at fixed byte offsets from the pointer passed in. Most calls pass the address at offset
 * 4 to amt, cast the result to a managed type such as ExchangeDnp, ExchangeIec, TSExchangeElement
 * or Collection<TSExchangeElement>, and then use that object's properties. Other offsets hold
 * plain int fields, or embedded vector and deque objects whose addresses are returned directly.
 * The collection-backed vector getters and setters pass the current managed collection to ams at
 * the slot four bytes past the vector they return, and IecRefresh repeats that step for all four
 * IEC collections. CreateExchange picks an allocation size and an initialiser from the exact
 * runtime type of a TSExchange, and frees the block if initialisation throws.
 */
using BaseData;
using BaseDataWrap;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// TPStart lives on the object amt returns for offset 4, not in the raw block, and the cast
    /// throws InvalidCastException if that object is not an ExchangeDnp.
    /// </summary>
    internal static unsafe uint DnpGetTPStart(CTSExchangeDNP* o) => ((ExchangeDnp) amt((m*)((nint)o + (nint) 4))).TPStart;

    internal static unsafe void DnpSetTPStart(CTSExchangeDNP* o, uint Start)
    {
        ((ExchangeDnp) amt((m*)((nint) o + 4))).TPStart = Start;
    }

    internal static unsafe uint DnpGetTPStop(CTSExchangeDNP* o) => ((ExchangeDnp) amt((m*)((nint)o + (nint) 4))).TPStop;

    internal static unsafe void DnpSetTPStop(CTSExchangeDNP* o, uint Stop)
    {
        ((ExchangeDnp) amt((m*)((nint) o + 4))).TPStop = Stop;
    }

    /// <summary>
    /// Only the first byte of *header is written, from APControl, and the caller's own pointer is
    /// returned so the call can be used inline.
    /// </summary>
    internal static unsafe DNP_AP_HEADER* DnpGetAPControl(CTSExchangeDNP* o, DNP_AP_HEADER* header)
    {
        ExchangeDnp exchange = (ExchangeDnp) amt((m*)((nint)o + (nint) 4));
        *(byte*) header = exchange.APControl;
        return header;
    }

    /// <summary>
    /// DNP_AP_FUNC and BaseData.Dnp.APFunction are converted by numeric value, so the two enums
    /// must share values for this getter and DnpSetAPFunction to round-trip.
    /// </summary>
    internal static unsafe DNP_AP_FUNC DnpGetAPFunction(CTSExchangeDNP* o) => (DNP_AP_FUNC) ((ExchangeDnp) amt((m*)((nint)o + (nint) 4))).APFunction;

    internal static unsafe void DnpSetAPFunction(CTSExchangeDNP* o, DNP_AP_FUNC Func)
    {
        ((ExchangeDnp) amt((m*)((nint) o + 4))).APFunction = (BaseData.Dnp.APFunction) Func;
    }

    /// <summary>
    /// These return the addresses of vectors embedded at 8-byte steps from 24 to 56, with no call
    /// to ams, unlike the object value, increment and index getters below.
    /// </summary>
    internal static unsafe CLongVector* DnpGetAddressVector(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 24);

    internal static unsafe CLongVector* DnpGetVector32(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 32);

    internal static unsafe CLongVector* DnpGetVector40(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 40);

    internal static unsafe CLongVector* DnpGetVector48(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 48);

    internal static unsafe CLongVector* DnpGetVector56(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 56);

    /// <summary>
    /// Each of the three getters here reads a collection from the managed exchange and passes it to
    /// ams at the slot four bytes past the vector it returns. Only then does it hand out the
    /// vector's address. The matching setters use the same offset pairs: 64/68, 72/76 and 80/84.
    /// </summary>
    internal static unsafe CAseTypeDataVector2* DnpGetObjValueVector(CTSExchangeDNP* o)
    {
        AseTypeDataVectorCollection values = ((ExchangeDnp) amt((m*)((nint)o + (nint) 4))).APObjValue;
        ams((m*)((nint)o + (nint) 68), values);
        return (CAseTypeDataVector2*)((nint)o + (nint) 64);
    }

    internal static unsafe CAseTypeDataVector2* DnpGetObjIncrementVector(CTSExchangeDNP* o)
    {
        AseTypeDataVectorCollection values = ((ExchangeDnp) amt((m*)((nint)o + (nint) 4))).APObjIncrement;
        ams((m*)((nint)o + (nint) 76), values);
        return (CAseTypeDataVector2*)((nint)o + (nint) 72);
    }

    internal static unsafe CLongVector2* DnpGetObjIndexVector(CTSExchangeDNP* o)
    {
        LongVectorCollection values = ((ExchangeDnp) amt((m*)((nint)o + (nint) 4))).APObjIndex;
        ams((m*)((nint)o + (nint) 84), values);
        return (CLongVector2*)((nint)o + (nint) 80);
    }

    internal static unsafe void DnpSetObjValueVector(CTSExchangeDNP* o, CAseTypeDataVector2* ValueVector)
    {
        CTSExchangeDNP* exchangeRef;
        AseTypeDataVectorCollection stored;

        // The incoming vector's own offset 4 is passed to amt and cast, so ValueVector must have
        // its collection slot there, as the vectors returned by DnpGetObjValueVector do.
        AseTypeDataVectorCollection values = (AseTypeDataVectorCollection) amt((m*)((nint) ValueVector + 4));
        exchangeRef = (CTSExchangeDNP*) ((nint) o + 4);
        ((ExchangeDnp) amt((m*) exchangeRef)).APObjValue = values;
        // The value read back from the property, not the local values, goes to ams, so the slot at
        // 68 receives whatever the APObjValue setter actually stored.
        stored = ((ExchangeDnp) amt((m*) exchangeRef)).APObjValue;
        ams((m*)((nint)o + (nint) 68), stored);
    }

    /// <summary>
    /// Follows the same store, read-back and ams order as DnpSetObjValueVector, using
    /// APObjIncrement and the slot at 76.
    /// </summary>
    internal static unsafe void DnpSetObjIncrementVector(CTSExchangeDNP* o, CAseTypeDataVector2* IncrVector)
    {
        CTSExchangeDNP* exchangeRef;
        AseTypeDataVectorCollection stored;

        AseTypeDataVectorCollection values = (AseTypeDataVectorCollection) amt((m*)((nint) IncrVector + 4));
        exchangeRef = (CTSExchangeDNP*) ((nint) o + 4);
        ((ExchangeDnp) amt((m*) exchangeRef)).APObjIncrement = values;
        stored = ((ExchangeDnp) amt((m*) exchangeRef)).APObjIncrement;
        ams((m*)((nint)o + (nint) 76), stored);
    }

    /// <summary>
    /// Same order again for APObjIndex and the slot at 84, here with a LongVectorCollection instead
    /// of an AseTypeDataVectorCollection.
    /// </summary>
    internal static unsafe void DnpSetObjIndexVector(CTSExchangeDNP* o, CLongVector2* IndexVector)
    {
        CTSExchangeDNP* exchangeRef;
        LongVectorCollection stored;

        LongVectorCollection values = (LongVectorCollection) amt((m*)((nint) IndexVector + 4));
        exchangeRef = (CTSExchangeDNP*) ((nint) o + 4);
        ((ExchangeDnp) amt((m*) exchangeRef)).APObjIndex = values;
        stored = ((ExchangeDnp) amt((m*) exchangeRef)).APObjIndex;
        ams((m*)((nint)o + (nint) 84), stored);
    }

    /// <summary>
    /// The vector at 88 is the one DnpGetData and DnpSetData index. DnpAddAPData appends to the
    /// managed APData list instead, and no call in this file copies between the two.
    /// </summary>
    internal static unsafe CLongVector* DnpGetDataVector(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 88);

    internal static unsafe void DnpAddAPData(CTSExchangeDNP* o, uint APData) =>
        ((ListCollection<int>) ((ExchangeDnp) amt((m*)((nint)o + (nint) 4))).APData)
        .Add((int) APData);

    /// <summary>
    /// Reads element Idx through bys with no bounds check of its own, unlike DnpSetData, and
    /// reinterprets the int result as uint.
    /// </summary>
    internal static unsafe uint DnpGetData(CTSExchangeDNP* o, uint Idx) =>
        (uint) bys((CLongVector*)((nint)o + (nint) 88), Idx);

    internal static unsafe void DnpSetData(CTSExchangeDNP* o, uint Idx, uint Data)
    {
        CTSExchangeDNP* dataVector = (CTSExchangeDNP*)((nint) o + 88);
        // An Idx equal to or past the count byt returns is ignored without error. With three
        // elements, only indices 0 to 2 are written.
        if (Idx >= byt((CLongVector*) dataVector))
            return;
        byr((CLongVector*) dataVector, Idx, (int) Data);
    }

    /// <summary>
    /// Source and destination share the vector bgf returns for the base exchange: index 1 is the
    /// source and index 0 the destination. IecGetCommonAddress reads the same index 1.
    /// </summary>
    internal static unsafe uint DnpGetSource(CTSExchangeDNP* o) => (uint) bys(bgf((CTSExchange*) o), 1u);

    internal static unsafe uint DnpGetDestination(CTSExchangeDNP* o) => (uint) bys(bgf((CTSExchange*) o), 0u);

    internal static unsafe void DnpSetSource(CTSExchangeDNP* o, uint Source) => byr(bgf((CTSExchange*) o), 1u, (int) Source);

    internal static unsafe void DnpSetDestination(CTSExchangeDNP* o, uint Dest) => byr(bgf((CTSExchange*) o), 0u, (int) Dest);

    /// <summary>
    /// The first index, second index and stored function are plain ints at offsets 96, 100 and 104
    /// of the block, held apart from the managed exchange.
    /// </summary>
    internal static unsafe uint DnpGetFirstIndex(CTSExchangeDNP* o) => (uint) (*(int*)((nint) o + 96));

    internal static unsafe void DnpSetFirstIndex(CTSExchangeDNP* o, uint Idx)
    {
        *(int*)((nint) o + 96) = (int) Idx;
    }

    internal static unsafe uint DnpGetSecondIndex(CTSExchangeDNP* o) => (uint) (*(int*)((nint) o + 100));

    internal static unsafe void DnpSetSecondIndex(CTSExchangeDNP* o, uint Idx)
    {
        *(int*)((nint) o + 100) = (int) Idx;
    }

    /// <summary>
    /// Independent of DnpGetAPFunction; setting one never changes the other in the code shown.
    /// </summary>
    internal static unsafe DNP_AP_FUNC DnpGetStoredFunction(CTSExchangeDNP* o) => (DNP_AP_FUNC) (*(int*)((nint)o + (nint) 104));

    internal static unsafe void DnpSetStoredFunction(CTSExchangeDNP* o, DNP_AP_FUNC Func)
    {
        *(int*)((nint) o + 104) = (int) Func;
    }

    /// <summary>
    /// More embedded vectors at 8-byte steps from 108 to 140, followed by the value vector at 148
    /// and the index vector at 156. All are returned without any ams step.
    /// </summary>
    internal static unsafe CLongVector* DnpGetVector108(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 108);

    internal static unsafe CLongVector* DnpGetVector116(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 116);

    internal static unsafe CLongVector* DnpGetVector124(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 124);

    internal static unsafe CLongVector* DnpGetVector132(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 132);

    internal static unsafe CLongVector* DnpGetVector140(CTSExchangeDNP* o) => (CLongVector*)((nint)o + (nint) 140);

    internal static unsafe CAseTypeDataVector* DnpGetValueVector(CTSExchangeDNP* o) => (CAseTypeDataVector*)((nint)o + (nint) 148);

    internal static unsafe CLongVector2* DnpGetIndexVector(CTSExchangeDNP* o) => (CLongVector2*)((nint)o + (nint) 156);

    /// <summary>
    /// Clears the cached pointer at offset 8 before any check. An element that is not linked, or
    /// whose LinkExchange is null, therefore ends with 0 rather than keeping an earlier pointer.
    /// </summary>
    internal static unsafe void ElementUpdateLinkExchange(CTSExchangeElement* o)
    {
        *(int*)((nint) o + 8) = 0;
        CTSExchangeElement* elementRef = (CTSExchangeElement*)((nint) o + 4);
        // Both conditions must hold before an exchange is built: IsLinked() must return true and
        // LinkExchange must be non-null.
        if (!((TSExchangeElement) amt((m*) elementRef)).IsLinked() ||
            ((TSExchangeElement) amt((m*) elementRef)).LinkExchange == null) return;
        // The pointer CreateExchange returns is stored as an int at offset 8, which is the form
        // ElementGetLinkExchange reads back.
        TSExchangeElement element = (TSExchangeElement) amt((m*) elementRef);
        *(int*)((nint) o + 8) = (int) CreateExchange(element.LinkExchange);
    }

    /// <summary>
    /// Direction, element type and display format are converted between the CTS_EXCH_ELEM_* enums
    /// and the managed enums by numeric value in both directions.
    /// </summary>
    internal static unsafe CTS_EXCH_ELEM_FLAG ElementGetDirection(CTSExchangeElement* o) => (CTS_EXCH_ELEM_FLAG) ((TSExchangeElement) amt((m*)((nint)o + (nint) 4))).Direction;

    internal static unsafe void ElementSetDirection(CTSExchangeElement* o, CTS_EXCH_ELEM_FLAG direction)
    {
        ((TSExchangeElement) amt((m*) ((nint) o + 4))).Direction = (Direction) direction;
    }

    internal static unsafe CTS_EXCH_ELEM_TYPE ElementGetType(CTSExchangeElement* o) => (CTS_EXCH_ELEM_TYPE) ((TSExchangeElement) amt((m*)((nint)o + (nint) 4))).ExchangeElementType;

    internal static unsafe void ElementSetType(CTSExchangeElement* o, CTS_EXCH_ELEM_TYPE type)
    {
        ((TSExchangeElement) amt((m*) ((nint) o + 4))).ExchangeElementType = (ExchangeElementType) type;
    }

    internal static unsafe CTS_EXCH_ELEM_DISPLAY ElementGetDisplayFormat(CTSExchangeElement* o) => (CTS_EXCH_ELEM_DISPLAY) ((TSExchangeElement) amt((m*)((nint)o + (nint) 4))).DisplayFormat;

    internal static unsafe void ElementSetDisplayFormat(CTSExchangeElement* o, CTS_EXCH_ELEM_DISPLAY disp)
    {
        ((TSExchangeElement) amt((m*) ((nint) o + 4))).DisplayFormat = (DisplayFormat) disp;
    }

    /// <summary>
    /// The setter below widens the mask to ulong and this getter casts back to uint, so only the
    /// low 32 bits are ever seen through these calls.
    /// </summary>
    internal static unsafe uint ElementGetValueMask(CTSExchangeElement* o) => (uint) ((TSExchangeElement) amt((m*)((nint)o + (nint) 4))).ValueMask;

    internal static unsafe void ElementSetValueMask(CTSExchangeElement* o, uint mask) =>
        ((TSExchangeElement) amt((m*) ((nint) o + 4))).ValueMask = (ulong) mask;

    internal static unsafe uint ElementGetRepeatCount(CTSExchangeElement* o) => ((TSExchangeElement) amt((m*)((nint)o + (nint) 4))).RepeatCount;

    internal static unsafe void ElementSetRepeatCount(CTSExchangeElement* o, uint count)
    {
        ((TSExchangeElement) amt((m*) ((nint) o + 4))).RepeatCount = count;
    }

    /// <summary>
    /// Returns 1 or 0 instead of a bool, as the three ElementIsComponent* calls below also do.
    /// </summary>
    internal static unsafe int ElementIsLinked(CTSExchangeElement* o) => ((TSExchangeElement) amt((m*)((nint) o + (nint) 4))).IsLinked() ? 1 : 0;

    /// <summary>
    /// Link is replaced with a managed string built from the characters ccv returns for Name. The
    /// cached pointer at offset 8 stays as it is until ElementUpdateLinkExchange runs.
    /// </summary>
    internal static unsafe void ElementSetLink(CTSExchangeElement* o, ATL.aw* Name) =>
        ((TSExchangeElement) amt((m*) ((nint) o + 4))).Link = new string (ccv((ATL.ay*) Name));

    /// <summary>
    /// Returns whatever ElementUpdateLinkExchange last stored, which is 0 after a reset or a failed
    /// link check.
    /// </summary>
    internal static unsafe CTSExchange* ElementGetLinkExchange(CTSExchangeElement* o) => (CTSExchange*)(*(int*)((nint) o + (nint) 8));

    /// <summary>
    /// CompomentId, ValueIdx and PointIdx are cast from uint to int before the managed checks are
    /// called.
    /// </summary>
    internal static unsafe int ElementIsComponentReferenced(CTSExchangeElement* o, uint CompomentId) =>
        ((TSExchangeElement) amt((m*)((nint) o + (nint) 4))).IsComponentReferenced((int) CompomentId) ? 1 : 0;

    internal static unsafe int ElementIsComponentValue(CTSExchangeElement* o, uint ValueIdx, uint CompomentId) =>
        ((TSExchangeElement) amt((m*)((nint) o + (nint) 4))).IsComponentValue((int) ValueIdx, (int) CompomentId) ? 1 : 0;

    internal static unsafe int ElementIsComponentPoint(CTSExchangeElement* o, uint PointIdx, uint CompomentId) =>
        ((TSExchangeElement) amt((m*)((nint) o + (nint) 4))).IsComponentPoint((int) PointIdx, (int) CompomentId) ? 1 : 0;

    /// <summary>
    /// Count, clear and the emptiness test all act on the Collection&lt;TSExchangeElement&gt; that
    /// amt returns for offset 4.
    /// </summary>
    internal static unsafe uint ElementListGetCount(CTSExchangeElementList* o) => (uint) ((Collection<TSExchangeElement>) amt((m*)((nint) o + (nint) 4))).Count;

    internal static unsafe void ElementListClear(CTSExchangeElementList* o)
    {
        ((Collection<TSExchangeElement>) amt((m*) ((nint) o + 4))).Clear();
    }

    /// <summary>
    /// The bool is marshalled as a single byte (UnmanagedType.U1), so a native caller sees 1 or 0
    /// in one byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ElementListIsEmpty(CTSExchangeElementList* o) =>
        ((Collection<TSExchangeElement>) amt((m*)((nint) o + (nint) 4))).Count == 0;

    /// <summary>
    /// Only offset 4 of the deque is passed to amr; no other field is touched here.
    /// </summary>
    internal static unsafe void LongDequeInit(CLongDeque* o) =>
        amr((m*)((nint)o + (nint) 4));

    /// <summary>
    /// A null exchange returns null. Otherwise the exact runtime type is matched, so a subclass of
    /// ExchangeDnp or of an IEC type falls through to the generic 24-byte branch at the end.
    /// </summary>
    internal static unsafe CTSExchange* CreateExchange(TSExchange exchange)
    {
        if (exchange == null)
        {
            return null;
        }

        // DNP exchanges get a 172-byte block, initialised by bhx with the typed exchange.
        if (exchange.GetType() == typeof(ExchangeDnp))
        {
            CTSExchangeDNP* o = (CTSExchangeDNP*) @new(172u);
            // flag becomes true only after the initialiser returns, or when @new gave null. The
            // finally block therefore deletes the block only when bhx throws, and the exception
            // still reaches the caller.
            bool flag = false;
            CTSExchangeDNP* result;
            try
            {
                if (o!=null)
                {
                    result = bhx(o, (ExchangeDnp) exchange);
                    flag = true;
                }
                else
                {
                    // A null block yields a null result without calling bhx.
                    result = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                    delete((void*) o);
            }
            return (CTSExchange*)result;
        }

        if (exchange.GetType() == typeof(ExchangeIec))
        {
            // IEC gets 96 bytes with blq, IEC 103 gets 140 with blx, and IEC 104 gets 96 with blu.
            // Each branch uses the same flag-and-finally cleanup as the DNP branch.
            CTSExchangeIEC* o = (CTSExchangeIEC*) @new(96u);
            bool flag = false;
            CTSExchangeIEC* result;
            try
            {
                if (o!=null)
                {
                    result = blq(o, (ExchangeIec) exchange);
                    flag = true;
                }
                else
                {
                    result = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                    delete((void*) o);
            }
            return (CTSExchange*)result;
        }

        if (exchange.GetType() == typeof(ExchangeIec103))
        {
            CTSExchangeIEC103* o = (CTSExchangeIEC103*) @new(140u);
            bool flag = false;
            CTSExchangeIEC103* result;
            try
            {
                if (o!=null)
                {
                    result = blx(o, (ExchangeIec103) exchange);
                    flag = true;
                }
                else
                {
                    result = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                    delete((void*) o);
            }
            return (CTSExchange*)result;
        }

        if (exchange.GetType() == typeof(ExchangeIec104))
        {
            CTSExchangeIEC104* o = (CTSExchangeIEC104*) @new(96u);
            bool flag = false;
            CTSExchangeIEC104* result;
            try
            {
                if (o!=null)
                {
                    result = blu(o, (ExchangeIec104) exchange);
                    flag = true;
                }
                else
                {
                    result = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                    delete((void*) o);
            }
            return (CTSExchange*)result;
        }

        // Any other type, including TSExchange itself, gets a 24-byte block initialised by bfo.
        CTSExchange* o1 = (CTSExchange*) @new(24u);
        bool flag1 = false;
        CTSExchange* ctsExchangePtr;
        try
        {
            if (o1!=null)
            {
                ctsExchangePtr = bfo(o1, exchange);
                flag1 = true;
            }
            else
            {
                ctsExchangePtr = null;
                flag1 = true;
            }
        }
        finally
        {
            if (!flag1)
                delete((void*) o1);
        }
        return ctsExchangePtr;
    }

    /// <summary>
    /// Calls bfr on the base exchange first, then passes the four IEC collections to ams at 28, 36,
    /// 44 and 52. These are the same slots the single getters below use, so one call does the step
    /// each of them repeats.
    /// </summary>
    internal static unsafe void IecRefresh(CTSExchangeIEC* o)
    {
        bfr((CTSExchange*) o);
        CTSExchangeIEC* exchangeRef = (CTSExchangeIEC*) ((nint) o + 4);
        AseTypeDataCollection objectData;
        AseTypeDataCollection objectIncrement;
        LongCollection apData;
        LongCollection objectAddress;
        objectData = ((ExchangeIec) amt((m*) exchangeRef)).APObjectData;
        ams((m*)((nint)o + (nint) 28), objectData);
        objectIncrement = ((ExchangeIec) amt((m*) exchangeRef)).APObjectIncrement;
        ams((m*)((nint)o + (nint) 36), objectIncrement);
        objectAddress = ((ExchangeIec) amt((m*) exchangeRef)).APObjectAddress;
        ams((m*)((nint)o + (nint) 44), objectAddress);
        apData = ((ExchangeIec) amt((m*) exchangeRef)).APData;
        ams((m*)((nint)o + (nint) 52), apData);
    }

    /// <summary>
    /// Like DnpGetAPControl, this writes only the first byte of *control, from DLControl, and
    /// returns the caller's pointer.
    /// </summary>
    internal static unsafe CIECDLControl* IecGetDLControl(CTSExchangeIEC* o, CIECDLControl* control)
    {
        ExchangeIec exchange = (ExchangeIec) amt((m*)((nint) o + (nint) 4));
        *(byte*) control = exchange.DLControl;
        return control;
    }

    internal static unsafe uint IecGetDLLength(CTSExchangeIEC* o) => ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).DLLength;

    internal static unsafe void IecSetDLLength(CTSExchangeIEC* o, uint Length) =>
        ((ExchangeIec) amt((m*) ((nint) o + 4))).DLLength = Length;

    /// <summary>
    /// IEC_FRAME and BaseData.Iec101.FrameType are converted by numeric value in both directions.
    /// </summary>
    internal static unsafe IEC_FRAME IecGetDLFrame(CTSExchangeIEC* o) => (IEC_FRAME) ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).DLFrame;

    internal static unsafe void IecSetDLFrame(CTSExchangeIEC* o, IEC_FRAME Frame) =>
        ((ExchangeIec) amt((m*) ((nint) o + 4))).DLFrame = (BaseData.Iec101.FrameType) Frame;

    internal static unsafe IEC_ASDU_TID IecGetTypeIdentification(CTSExchangeIEC* o) => (IEC_ASDU_TID) ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APTypeIdentification;

    /// <summary>
    /// Tid is narrowed to a byte, so only its low 8 bits are stored.
    /// </summary>
    internal static unsafe void IecSetTypeIdentification(CTSExchangeIEC* o, IEC_ASDU_TID Tid)
    {
        ((ExchangeIec) amt((m*) ((nint) o + 4))).APTypeIdentification = (byte) Tid;
    }

    internal static unsafe IEC_ASDU_VSQ* IecGetVsq(CTSExchangeIEC* o, IEC_ASDU_VSQ* vsq)
    {
        ExchangeIec exchange = (ExchangeIec) amt((m*)((nint) o + (nint) 4));
        *(byte*) vsq = exchange.APVsq;
        return vsq;
    }

    internal static unsafe IEC_ASDU_COT* IecGetCot(CTSExchangeIEC* o, IEC_ASDU_COT* cot)
    {
        ExchangeIec exchange = (ExchangeIec) amt((m*)((nint) o + (nint) 4));
        *(byte*) cot = exchange.APCot;
        return cot;
    }

    /// <summary>
    /// Keeps the low 6 bits of the cause-of-transmission byte. For example, an APCot of 0x47 gives
    /// 0x47 &amp; 63 = 7.
    /// </summary>
    internal static unsafe IEC_ASDU_CAUSE IecGetCause(CTSExchangeIEC* o) => (IEC_ASDU_CAUSE) (((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APCot & 63);

    internal static unsafe uint IecGetCotOrigin(CTSExchangeIEC* o) => ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APCotOrigin;

    internal static unsafe void IecSetCotOrigin(CTSExchangeIEC* o, uint Origin) =>
        ((ExchangeIec) amt((m*) ((nint) o + 4))).APCotOrigin = Origin;

    /// <summary>
    /// Reads index 1 of the base vector from bgf, not APCoa. IecSetCommonAddress writes both, so
    /// they agree only when set through that setter.
    /// </summary>
    internal static unsafe uint IecGetCommonAddress(CTSExchangeIEC* o) => (uint) bys(bgf((CTSExchange*) o), 1u);

    internal static unsafe void IecSetCommonAddress(CTSExchangeIEC* o, uint CommonAddress)
    {
        ((ExchangeIec) amt((m*) ((nint) o + 4))).APCoa = CommonAddress;
        // The vector slot is written as well so that IecGetCommonAddress returns the new value.
        byr(bgf((CTSExchange*) o), 1u, (int) CommonAddress);
    }

    internal static unsafe uint IecGetClass(CTSExchangeIEC* o) => ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APClass;

    internal static unsafe void IecSetClass(CTSExchangeIEC* o, uint Class) => ((ExchangeIec) amt((m*) ((nint) o + 4))).APClass = Class;

    internal static unsafe int IecGetInterrogate(CTSExchangeIEC* o) => ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APInterrogate ? 1 : 0;

    internal static unsafe void IecSetInterrogate(CTSExchangeIEC* o, int val)
    {
        // Any nonzero val sets APInterrogate to true; both 2 and -1 count as set.
        byte interrogate = val == 0 ? (byte) 0 : (byte) 1;
        ((ExchangeIec) amt((m*) ((nint) o + 4))).APInterrogate = interrogate > 0;
    }

    /// <summary>
    /// Returns the vector at 40 after passing APObjectAddress to ams at 44. The data and increment
    /// getters use 24/28 and 32/36.
    /// </summary>
    internal static unsafe CLongVector* IecGetObjectAddressVector(CTSExchangeIEC* o)
    {
        LongCollection values = ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APObjectAddress;
        ams((m*)((nint)o + (nint) 44), values);
        return (CLongVector*)((nint)o + (nint) 40);
    }

    internal static unsafe CAseTypeDataVector* IecGetObjectDataVector(CTSExchangeIEC* o)
    {
        AseTypeDataCollection values = ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APObjectData;
        ams((m*)((nint)o + (nint) 28), values);
        return (CAseTypeDataVector*)((nint)o + (nint) 24);
    }

    internal static unsafe CAseTypeDataVector* IecGetObjectIncrementVector(CTSExchangeIEC* o)
    {
        AseTypeDataCollection values = ((ExchangeIec) amt((m*)((nint) o + (nint) 4))).APObjectIncrement;
        ams((m*)((nint)o + (nint) 36), values);
        return (CAseTypeDataVector*)((nint)o + (nint) 32);
    }

    internal static unsafe void IecSetObjectAddressVector(CTSExchangeIEC* o, CLongVector* ObjIdVector)
    {
        CTSExchangeIEC* exchangeRef;
        LongCollection stored;

        // Same store, read-back and ams order as the DNP setters. ObjIdVector's offset 4 is passed
        // to amt and cast to LongCollection.
        LongCollection values = (LongCollection) amt((m*)((nint) ObjIdVector + 4));
        exchangeRef = (CTSExchangeIEC*) ((nint) o + 4);
        ((ExchangeIec) amt((m*) exchangeRef)).APObjectAddress = values;
        stored = ((ExchangeIec) amt((m*) exchangeRef)).APObjectAddress;
        ams((m*)((nint)o + (nint) 44), stored);
    }

    internal static unsafe void IecSetObjectDataVector(CTSExchangeIEC* o, CAseTypeDataVector* ObjValueVector)
    {
        CTSExchangeIEC* exchangeRef;
        AseTypeDataCollection stored;

        // The source collection comes from offset 4 of ObjValueVector, and the read-back value
        // goes to ams at 28.
        AseTypeDataCollection values = (AseTypeDataCollection) amt((m*)((nint) ObjValueVector + 4));
        exchangeRef = (CTSExchangeIEC*) ((nint) o + 4);
        ((ExchangeIec) amt((m*) exchangeRef)).APObjectData = values;
        stored = ((ExchangeIec) amt((m*) exchangeRef)).APObjectData;
        ams((m*)((nint)o + (nint) 28), stored);
    }

    internal static unsafe void IecSetObjectIncrementVector(CTSExchangeIEC* o, CAseTypeDataVector* ObjIncrVector)
    {
        CTSExchangeIEC* exchangeRef;
        AseTypeDataCollection stored;

        AseTypeDataCollection values = (AseTypeDataCollection) amt((m*)((nint) ObjIncrVector + 4));
        exchangeRef = (CTSExchangeIEC*) ((nint) o + 4);
        ((ExchangeIec) amt((m*) exchangeRef)).APObjectIncrement = values;
        stored = ((ExchangeIec) amt((m*) exchangeRef)).APObjectIncrement;
        ams((m*)((nint)o + (nint) 36), stored);
    }

    /// <summary>
    /// Appends to the managed APData, while indexed reads and writes below go through the deque at
    /// 48.
    /// </summary>
    internal static unsafe void IecAddAPData(CTSExchangeIEC* o, uint APData) =>
        ((ListCollection<int>) ((ExchangeIec) amt((m*)((nint)o + (nint) 4))).APData)
        .Add((int) APData);

    internal static unsafe void IecInsertAPData(CTSExchangeIEC* o, uint APData)
    {
        // Emptiness is taken from the collection amt returns for offset 52, the slot IecRefresh
        // passes APData to, not from APData itself. When that count is zero the value is appended;
        // otherwise it is inserted at position 0.
        if (((Collection<int>) amt((m*)((nint) o + 52))).Count == 0)
            ((ListCollection<int>) ((ExchangeIec) amt((m*) ((nint) o + 4))).APData)
            .Add((int) APData);
        else
            ((Collection<int>) ((ExchangeIec) amt((m*) ((nint) o + 4))).APData).Insert(0, (int) APData);
    }

    /// <summary>
    /// Appends cnt entries, the i-th being APData shifted right by 8·i bits with no mask. For
    /// example, APData 0x1234 with cnt 2 adds 0x1234 and then 0x12. A cnt of zero or less adds
    /// nothing.
    /// </summary>
    internal static unsafe void IecAddAPData(CTSExchangeIEC* o, uint APData, int cnt)
    {
        if (cnt <= 0)
            return;
        CTSExchangeIEC* exchangeRef = (CTSExchangeIEC*) ((nint) o + 4);
        int shift = 0;
        for (int remaining = cnt; remaining > 0; remaining--)
        {
            ((ListCollection<int>) ((ExchangeIec) amt((m*) exchangeRef)).APData)
            .Add((int) (APData >> shift));
            // Past four entries the shift reaches 32, and C# uses only the low 5 bits of a uint
            // shift count, so a fifth entry repeats APData unshifted.
            shift = shift + 8;
        }
    }

    /// <summary>
    /// Indexed access goes through the deque at 48 via bzc and bzb, while IecGetAPDataCount counts
    /// the collection amt returns for offset 52.
    /// </summary>
    internal static unsafe uint IecGetAPData(CTSExchangeIEC* o, uint Idx) =>
        (uint) bzc((CLongDeque*)((nint)o + (nint) 48), Idx);

    internal static unsafe void IecSetAPData(CTSExchangeIEC* o, uint Idx, uint Data) =>
        bzb((CLongDeque*)((nint)o + (nint) 48), Idx, (int) Data);

    internal static unsafe uint IecGetAPDataCount(CTSExchangeIEC* o) => (uint) ((Collection<int>) amt((m*)((nint) o + 52))).Count;

    /// <summary>
    /// Exposes the deque at 48 itself rather than a copy of its elements.
    /// </summary>
    internal static unsafe CLongDeque* IecGetAPDataDeque(CTSExchangeIEC* o) => (CLongDeque*)((nint)o + (nint) 48);

    internal static unsafe CLongVector* IecGetVector72(CTSExchangeIEC* o) => (CLongVector*)((nint)o + (nint) 72);

    /// <summary>
    /// Returned without an ams step, like the vector at 72.
    /// </summary>
    internal static unsafe CAseTypeDataVector* IecGetValueVector(CTSExchangeIEC* o) => (CAseTypeDataVector*)((nint)o + (nint) 80);

    /// <summary>
    /// CommAddress at 88 is a plain int, separate from the common address kept by
    /// IecSetCommonAddress.
    /// </summary>
    internal static unsafe void IecSetCommAddress(CTSExchangeIEC* o, uint CommAddress)
    {
        *(int*)((nint) o + 88) = (int) CommAddress;
    }

    internal static unsafe uint IecGetCommAddress(CTSExchangeIEC* o) => (uint) (*(int*)((nint) o + 88));

    /// <summary>
    /// The address at 56 and the type at 60 are plain ints, separate from APObjectAddress and
    /// APTypeIdentification on the managed exchange.
    /// </summary>
    internal static unsafe uint IecGetAddress(CTSExchangeIEC* o) => (uint) (*(int*)((nint) o + 56));

    internal static unsafe void IecSetAddress(CTSExchangeIEC* o, uint Address)
    {
        *(int*)((nint) o + 56) = (int) Address;
    }

    internal static unsafe IEC_ASDU_TID IecGetType(CTSExchangeIEC* o) => (IEC_ASDU_TID) (*(int*)((nint) o + 60));

    internal static unsafe void IecSetType(CTSExchangeIEC* o, IEC_ASDU_TID Type)
    {
        *(int*)((nint) o + 60) = (int) Type;
    }

    /// <summary>
    /// Reads only the low 6 bits of the byte at 64, as IecGetCause does for APCot.
    /// </summary>
    internal static unsafe IEC_ASDU_CAUSE IecGetStoredCause(CTSExchangeIEC* o) => (IEC_ASDU_CAUSE) (*(byte*)((nint) o + 64) & 63);

    /// <summary>
    /// x ^ ((x ^ c) &amp; 63) takes bits 0 to 5 from Cause and keeps bits 6 and 7 of the stored
    /// byte. With 0xC5 stored and Cause 3: 0xC5 ^ 3 = 0xC6, &amp; 63 = 0x06, then ^ 0xC5 = 0xC3.
    /// </summary>
    internal static unsafe void IecSetStoredCause(CTSExchangeIEC* o, IEC_ASDU_CAUSE Cause) =>
        *(sbyte*)((nint) o + 64) = (sbyte) ((*(byte*)((nint) o + 64) ^ (int) Cause) & 63 ^ *(byte*)((nint) o + 64));

    /// <summary>
    /// Writes the whole byte, replacing bits 6 and 7 along with the cause, and keeps only the low 8
    /// bits of COT.
    /// </summary>
    internal static unsafe void IecSetCot(CTSExchangeIEC* o, uint COT)
    {
        *(sbyte*)((nint) o + 64) = (sbyte) COT;
    }
}
