/*
 * Declares the shared enumerations, small interfaces and one native header struct that other
 * BaseData types use for settings, display choices, point and exchange classification, statistics
 * and collection-change notification. Many members carry System.ComponentModel.Description text or
 * Browsable(false), which attach labels or hide values through the standard attribute classes. A
 * few carry XmlEnum names that change how they are spelled in XML. The [Flags] enums give each
 * member its own bit so values can be combined with |. The plain enums count up from zero in
 * declaration order, so inserting or reordering members shifts every later numeric value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData
{
    public enum AnalogEUType
    {
        Volts,
        MA
    }

    /// <summary>
    /// Values run 0 (TwosCompliment) to 9 (Float) in declaration order; every member except GetacLP
    /// and Unsigned carries a Description label.
    /// </summary>
    public enum AnalogType
    {
        [System.ComponentModel.Description("2's compliment")]
        TwosCompliment,
        [System.ComponentModel.Description("Sign Magnitude")]
        SignMagnitude,
        [System.ComponentModel.Description("Redac Special")]
        RedacSpecial,
        [System.ComponentModel.Description("Bias 2048")]
        Bias2048,
        GetacLP,
        [System.ComponentModel.Description("BCD")]
        Bcd,
        [System.ComponentModel.Description("1's compliment")]
        OnesCompliment,
        Unsigned,
        [System.ComponentModel.Description("Reverse Bias 2048")]
        ReverseBias2048,
        [System.ComponentModel.Description("Floating Point")]
        Float
    }

    public enum CableOption
    {
        [System.ComponentModel.Description("To RTU")]
        AToRtu,
        [System.ComponentModel.Description("To Master")]
        AToMaster
    }

    public enum CarrierOption
    {
        Constant,
        Switched,
        [System.ComponentModel.Description("Switched RTU Only")]
        RtuSwitched,
        [System.ComponentModel.Description("Switched RS485")]
        RS485
    }

    /// <summary>
    /// Unlike ServerModes this is not a [Flags] enum, so a client value names one of its three
    /// modes rather than a combination.
    /// </summary>
    public enum ClientModes
    {
        Stream,
        [System.ComponentModel.Description("SSL Stream")]
        SslStream,
        Datagram
    }

    public enum ComponentAddress
    {
        None,
        Event
    }

    public enum ComponentFormat
    {
        Normal,
        Bcd,
        BitLeft,
        BitRight,
        Decimal
    }

    /// <summary>
    /// The four flags sit in bits 8 to 11 (0x0100 to 0x0800) and leave the low byte clear; for
    /// example InvertReq | NegateRsp is 0x0900.
    /// </summary>
    [Flags()]
    public enum ComponentInversions
    {
        None = 0x0000,
        InvertReq = 0x0100,
        InvertRsp = 0x0200,
        NegateReq = 0x0400,
        NegateRsp = 0x0800
    }

    /// <summary>
    /// Values are fixed explicitly at 0 and 1, so they do not depend on declaration order.
    /// </summary>
    public enum DeviceChangeEventType
    {
        DeviceInserted = 0,
        DeviceRemoved = 1
    }

    /// <summary>
    /// Mirrors the dbch_devicetype codes of the Win32 DEV_BROADCAST_HDR header; the uint base keeps
    /// the field at 4 bytes like the native DWORD. With no access modifier, the enum is internal to
    /// this assembly.
    /// </summary>
    enum DeviceType : uint
    {
        DBT_DEVTYP_OEM = 0x00000000,
        DBT_DEVTYP_DEVNODE = 0x00000001,
        DBT_DEVTYP_VOLUME = 0x00000002,
        DBT_DEVTYP_PORT = 0x00000003,
        DBT_DEVTYP_NET = 0x00000004
    }

    /// <summary>
    /// Laid out as the Win32 DEV_BROADCAST_HDR header that begins device-change broadcasts. A C#
    /// struct uses sequential layout by default, so the three 32-bit fields keep their native order
    /// and the struct is 12 bytes.
    /// </summary>
    struct DEV_BROADCAST_HDR
    {
        public uint dbch_size;
        public DeviceType dbch_devicetype;
        /// <summary>
        /// Private and not read in this code; it keeps the managed layout in step with the native
        /// reserved DWORD.
        /// </summary>
        uint dbch_reserved;
    }

    public enum Direction
    {
        [System.ComponentModel.Description("Request")]
        Req,
        [System.ComponentModel.Description("Response")]
        Rsp
    }

    /// <summary>
    /// The 17 members run 0 (Default) to 16 (Float), and each display attribute in TSPointInfo
    /// pairs every one of them with a label or null.
    /// </summary>
    public enum DisplayFormat
    {
        Default,
        Decimal,
        Octal,
        Hex,
        [System.ComponentModel.Description("ASCII")]
        Ascii,
        Percent,
        Bcd,
        Digital,
        [System.ComponentModel.Description("1 Bit per Point")]
        Dig1,
        [System.ComponentModel.Description("2 Bits per Point")]
        Dig2,
        NotUsed,
        Binary,
        None,
        Tenths,
        Positive,
        [System.ComponentModel.Description("Volts per MA")]
        VoltsMA,
        Float
    }

    /// <summary>
    /// Each of the 18 counters has a Description label; values run 0 to 17 in the order listed.
    /// </summary>
    [Serializable()]
    public enum Dnp3SecurityStatistics
    {
        [System.ComponentModel.Description("Unexpected Messages")]
        UnexpectedMessages,
        [System.ComponentModel.Description("Authorization Failures")]
        AuthorizationFailures,
        [System.ComponentModel.Description("Authentication Failures")]
        AuthenticationFailures,
        [System.ComponentModel.Description("Reply Timeouts")]
        ReplyTimeouts,
        [System.ComponentModel.Description("Rekeys due to Authentication Failure")]
        RekeysAuthenticationFailure,
        [System.ComponentModel.Description("Total Messages Sent")]
        TotalMessagesSent,
        [System.ComponentModel.Description("Total Messages Received")]
        TotalMessagesReceived,
        [System.ComponentModel.Description("Critical Messages Sent")]
        CriticalMessagesSent,
        [System.ComponentModel.Description("Critical Messages Received")]
        CriticalMessagesReceived,
        [System.ComponentModel.Description("Discarded Messages")]
        DiscardedMessages,
        [System.ComponentModel.Description("Error Messages Sent")]
        ErrorMessagesSent,
        [System.ComponentModel.Description("Error Messages received")]
        ErrorMessagesReceived,
        [System.ComponentModel.Description("Successful Authentication")]
        SuccessfulAuthentication,
        [System.ComponentModel.Description("Session Key Changes")]
        SessionKeyChanges,
        [System.ComponentModel.Description("Failed Session Key Changes")]
        FailedSessionKeyChanges,
        [System.ComponentModel.Description("Update Key Changes")]
        UpdateKeyChanges,
        [System.ComponentModel.Description("Failed Update Key Changes")]
        FailedUpdateKeyChanges,
        [System.ComponentModel.Description("Rekeys due to Restarts")]
        RekeysRestarts
    }

    [Flags()]
    public enum EventOptions
    {
        /// <summary>
        /// None is hidden from property browsers, so only Log, Display and Audible appear as
        /// choices; all three together are 0x0007.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        None = 0,
        Log = 0x0001,
        Display = 0x0002,
        Audible = 0x0004
    }

    /// <summary>
    /// AnalogCtl takes bit 7 and Sbo and DigitalCtl take bits 8 and 9, so Sbo | DigitalCtl is
    /// 0x0300.
    /// </summary>
    [Flags()]
    public enum ExchangeControls
    {
        None = 0x0000,
        AnalogCtl = 0x0080,
        Sbo = 0x0100,
        DigitalCtl = 0x0200
    }

    /// <summary>
    /// Values are implicit, from None = 0 to Number = 29, so Number equals the count of members
    /// declared before it; inserting a member above it raises Number and every later value by one.
    /// </summary>
    public enum ExchangeElementType
    {
        [System.ComponentModel.Browsable(false)]
        None,
        Constant,
        Data,
        Analog,
        Digital,
        Pulse,
        [System.ComponentModel.Description("Analog Exception")]
        XAnalog,
        [System.ComponentModel.Description("Digital Exception")]
        XDigital,
        [System.ComponentModel.Description("Pulse Exception")]
        XPulse,
        Points,
        [System.ComponentModel.Description("Exception Point")]
        Exception,
        Optional,
        NoSecurity,
        Block,
        Repeat,
        FillIn,
        OptionalId,
        [System.ComponentModel.Description("MCD")]
        Mcd,
        [System.ComponentModel.Description("MCD Exception")]
        XMcd,
        Link,
        [System.ComponentModel.Description("Digital Control")]
        DigitalCtl,
        [System.ComponentModel.Description("Analog Control")]
        AnalogCtl,
        [System.ComponentModel.Description("Pulse Control")]
        PulseCtl,
        [System.ComponentModel.Description("Date Time")]
        DateTime,
        [System.ComponentModel.Description("TimeDelay")]
        TimeDelay,
        /// <summary>
        /// XmlSerializer writes and reads this member as "Deadband" rather than its C# name, and
        /// likewise XDeadBand as "XDeadband"; the XML spelling stays fixed only while these
        /// attributes stay.
        /// </summary>
        [XmlEnum(Name = "Deadband")]
        DeadBand,
        Soe,
        [XmlEnum(Name = "XDeadband")]
        [System.ComponentModel.Description("Deadband Exception")]
        XDeadBand,
        [System.ComponentModel.Description("SOE")]
        Unknown,
        [System.ComponentModel.Browsable(false)]
        Number
    }

    public enum ExchangeIcon
    {
        Default,
        Scan,
        Analog,
        Digital,
        Pulse,
        AnalogCtl,
        DigitalCtl,
        PulseCtl,
        Clock,
        SoeLog,
        DigitalCtlSbo,
        AnalogCtlSbo,
        File,
        XmlFile,
        PulseCtlFrz,
        PulseCtlFrzClr,
        DigitalCtlExe,
        AnalogCtlExe,
        RaiseLower,
        Key
    }

    [Flags()]
    public enum ForceErrorOptions
    {
        None = 0x0000,
        Word = 0x0001,
        Msg = 0x0002,
        Frame = 0x0004,
        /// <summary>
        /// The unchecked cast puts Random in the sign bit, giving the int value -2147483648
        /// (int.MinValue); it does not overlap Word, Msg or Frame, so Random | Msg is 0x80000002 as
        /// a bit pattern.
        /// </summary>
        Random = unchecked((int)0x80000000)
    }

    /// <summary>
    /// Only declares the two events: CollectionChanged carries typed details of a change to a list
    /// of T, and EmptyStateChanged uses plain EventArgs; when each is raised is up to the
    /// implementer.
    /// </summary>
    public interface ICollectionChanged<T>
    {
        event EventHandler<ListCollectionChangedEventArgs<T>> CollectionChanged;

        event EventHandler EmptyStateChanged;
    }

    public interface IDataItem
    {
        object Item { get; set; }
    }

    public interface IQuality
    {
        byte Quality { get; }
    }

    public enum ListCollectionChangeType
    {
        Added,
        Removed,
        Replaced,
        Cleared,
        Refresh,
        LockUpdate,
        UnlockUpdate
    }

    /// <summary>
    /// Not marked [Flags], yet Pre = 1 and Post = 2 make Both = 3, the same value as Pre | Post.
    /// </summary>
    public enum MarkFavor
    {
        None,
        [System.ComponentModel.Description("Pre-Mark")]
        Pre,
        [System.ComponentModel.Description("Post-Mark")]
        Post,
        [System.ComponentModel.Description("Pre and Post-Mark")]
        Both
    }

    /// <summary>
    /// Values run 0 (LineId) to 5 (PointId) in declaration order.
    /// </summary>
    public enum ObjectIdIndex
    {
        LineId,
        RtuId,
        GroupType,
        GroupId,
        PointType,
        PointId
    }

    public enum ParityType
    {
        None,
        Odd,
        Ignore,
        Even
    }

    /// <summary>
    /// Has no zero member, so an empty selection exists only as the numeric 0; each header is one
    /// bit, for example Rtu | Point | Value is 0x0025.
    /// </summary>
    [Flags()]
    public enum PointHeaders
    {
        Rtu = 0x0001,
        Group = 0x0002,
        Point = 0x0004,
        Name = 0x0008,
        Raw = 0x0010,
        Value = 0x0020,
        Quality = 0x0040,
        Time = 0x0080,
        Limit = 0x0100
    }

    /// <summary>
    /// The browsable members run 0 (StatusMemoryInput) to 8 (AccumulatorOutputStatus), and the
    /// hidden ones 9 (DigitalOutput) to 14 (Statistic).
    /// </summary>
    public enum PointType
    {
        [System.ComponentModel.Description("Digital Input 2-Bit with Change Detect")]
        StatusMemoryInput,
        [System.ComponentModel.Description("Digital Input")]
        DigitalInput,
        [System.ComponentModel.Description("Digital Input 2-Bit ")]
        DigitalInput2,
        [System.ComponentModel.Description("Digital Output Status")]
        DigitalOutputStatus,
        [System.ComponentModel.Description("Analog Input")]
        AnalogInput,
        [System.ComponentModel.Description("Analog Output Status")]
        AnalogOutputStatus,
        [System.ComponentModel.Description("Accumulator Input")]
        AccumulatorInput,
        [System.ComponentModel.Description("Accumulator Input Current")]
        AccumulatorInputCurrent,
        [System.ComponentModel.Description("Accumulator Output Status")]
        AccumulatorOutputStatus,
        [System.ComponentModel.Browsable(false)]
        DigitalOutput,
        [System.ComponentModel.Browsable(false)]
        AnalogOutput,
        [System.ComponentModel.Browsable(false)]
        PulseOutput,
        [System.ComponentModel.Browsable(false)]
        DeadBand,
        [System.ComponentModel.Browsable(false)]
        Unknown,
        [System.ComponentModel.Browsable(false)]
        Statistic,
        /// <summary>
        /// Any is set to int.MinValue through the unchecked cast, far from the 0 to 14 of the other
        /// members; since the enum has no [Flags], Any is a separate value and not a mask.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        Any = unchecked((int)0x80000000)
    }

    [Flags()]
    public enum ProtocolDefaultProperties
    {
        LowByteFirst = 0x0001,
        LowBitFirst = 0x0002,
        IdleMark = 0x0004,
        InvertSeqReq = 0x0100,
        InvertSeqRsp = 0x0200,
        Nrzi = 0x0400,
        Invert = 0x2000,

        DIMsbFirst = 0x00010000,
        DOMsbFirst = 0x00020000,
        ReverseSeqReq = 0x00040000,
        ReverseSeqRsp = 0x00080000,
        ReverseSeqMsb = 0x00100000,
        Frame = 0x00200000,
        SwapWord = 0x00400000,
        SwapByte = 0x00800000,

        /// <summary>
        /// Equals 0x00FF2707: the low-word bits 0x0001, 0x0002, 0x0004, 0x0100, 0x0200, 0x0400 and
        /// 0x2000 give 0x2707, and the eight bits 0x00010000 through 0x00800000 give 0x00FF0000. A
        /// new member is part of All only if it is added to this expression.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        All = (LowByteFirst | LowBitFirst | IdleMark | InvertSeqReq | InvertSeqRsp | Nrzi | Invert | DIMsbFirst | DOMsbFirst | ReverseSeqReq | ReverseSeqRsp | ReverseSeqMsb | Frame | SwapWord | SwapByte)
    }

    /// <summary>
    /// The three kinds occupy bits 8 to 10, so 0x0700 is all three combined.
    /// </summary>
    [Flags()]
    public enum ProtocolNodeItemTypes
    {
        None = 0x0000,
        Node = 0x100,
        FieldNode = 0x200,
        FieldLeaf = 0x400
    }

    public enum QueryListAction
    {
        Add,
        Remove,
        Replace,
        Refresh
    }

    [Description("Relay Command")]
    public enum RelayCommand
    {
        [Description("Trip")]
        Trip,
        [Description("Close")]
        Close
    }

    /// <summary>
    /// As flags, Stream | Datagram combines both modes into 0x0003.
    /// </summary>
    [Flags()]
    public enum ServerModes
    {
        None = 0x0000,
        Stream = 0x0001,
        Datagram = 0x0002
    }

    public enum StatisticItem
    {
        TotalRequest,
        TotalResponse,
        NoErrorRequest,
        NoErrorResponse,
        NoResponse,
        LineErrorRequest,
        LineErrorResponse,
        SecurityErrorRequest,
        SecurityErrorResponse
    }

    /// <summary>
    /// Each value's number equals its member name's count: Zero is 0, One is 1, Two is 2.
    /// </summary>
    public enum StopBitsType
    {
        Zero,
        One,
        Two
    }

    public enum TimestampType
    {
        DateTime,
        DateTimeSeconds,
        Date,
        Time,
        ShortTime,
        TimeSeconds,
        TimeSecondsMilliseconds,
        TimeSecondsHundreds,
        Source
    }
}
