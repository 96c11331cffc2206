/*
 * Defines the DNP3 value sets that BaseData shares: object groups and their variations, quality
 * and indication bits, control and file status codes, and secure-authentication settings. Most
 * members carry a Description with their display text, and members marked Browsable(false) are
 * meant to stay out of choice lists. APObjectType ties the sets together: each group member names
 * its variation enum and its quality flags enum as strings, and states its GroupClass. Those
 * strings must keep matching the enum type names declared here. In the [Flags] enums each member
 * owns one bit, so values are combined with | and tested with &.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Dnp
{
    #region DNP 3 Enums

    /// <summary>
    /// Variations of group 82, the enum named by APObjectType.DevProfile's Variation string. None
    /// takes 0, so default(APObj82Var) is None and DeviceProfile gets 1 implicitly. The other
    /// APObjNNVar enums below follow the same pattern.
    /// </summary>
    public enum APObj82Var
    {
        [Browsable(false)]
        None,
        [Description("Device Profile")]
        DeviceProfile
    }

    /// <summary>
    /// The variation enum for Registration (group 83). Implicit numbering gives
    /// PrivateRegistrationObject = 1 and PrivateRegistrationObjectDescriptor = 2, so inserting a
    /// member before them would shift both values.
    /// </summary>
    public enum APObj83Var
    {
        [Browsable(false)]
        None,
        [Description("Private Registration Object")]
        PrivateRegistrationObject,
        [Description("Private Registration Object Descriptor")]
        PrivateRegistrationObjectDescriptor
    }

    public enum APObj85Var
    {
        [Browsable(false)]
        None,
        [Description("Dataset Prototype with UUID")]
        DataSetPrototypeUuid
    }

    /// <summary>
    /// With None at 0, the implicit values run DataSetContents = 1, Characteristics = 2 and
    /// PointIndexAttributes = 3, so member order decides each value.
    /// </summary>
    public enum APObj86Var
    {
        [Browsable(false)]
        None,
        [Description("Data Set Contents")]
        DataSetContents,
        [Description("Characteristics")]
        Characteristics,
        [Description("Point Index Attributes")]
        PointIndexAttributes
    }

    public enum APObj87Var
    {
        [Browsable(false)]
        None,
        [Description("Present Value")]
        PresentValue
    }

    public enum APObj88Var
    {
        [Browsable(false)]
        None,
        [Description("Snapshot")]
        Snapshot
    }

    public enum APObj90Var
    {
        [Browsable(false)]
        None,
        [Description("Application Identifier")]
        ApplicationIdentifier
    }

    /// <summary>
    /// Quality bits for Analog, FrozenAnalog and their exception groups, as named by APObjectType's
    /// Quality strings. Each member is one bit, so Online | CommLost is 0x05, and (q &amp;
    /// APObjAIQualities.OverRange) != 0 tests a single bit. The checkbox look and feel present the
    /// value as one checkbox per flag.
    /// </summary>
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Flags]
    public enum APObjAIQualities
    {
        /// <summary>
        /// The two strings label the set and cleared states of this bit, so a cleared Online bit is
        /// shown as Off-line.
        /// </summary>
        [Description("On-line")]
        [PropertyValueDisplayedAs("On-line", "Off-line")]
        Online = 0x01,
        [Description("Restart")]
        Restart = 0x02,
        [Description("Communications lost")]
        CommLost = 0x04,
        [Description("Remote forced data")]
        RemoteForced = 0x08,
        [Description("Local forced data")]
        LocalForced = 0x10,
        [Description("Over-range")]
        OverRange = 0x20,
        [Description("Reference check")]
        ReferenceCheck = 0x40
    }

    /// <summary>
    /// Has the same bit layout as APObjAIQualities and is used by the analog output status and
    /// event groups. The two are separate types, so a value of one needs a cast to become the
    /// other.
    /// </summary>
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Flags]
    public enum APObjAosQualities
    {
        [Description("On-line")]
        [PropertyValueDisplayedAs("On-line", "Off-line")]
        Online = 0x01,
        [Description("Restart")]
        Restart = 0x02,
        [Description("Communications lost")]
        CommLost = 0x04,
        [Description("Remote forced data")]
        RemoteForced = 0x08,
        [Description("Local forced data")]
        LocalForced = 0x10,
        [Description("Over-range")]
        OverRange = 0x20,
        [Description("Reference check")]
        ReferenceCheck = 0x40
    }

    /// <summary>
    /// Binary input qualities. Bit 0x20 is Chatter here instead of OverRange, there is no member at
    /// 0x40, and State takes 0x80.
    /// </summary>
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Flags]
    public enum APObjDIQualities
    {
        [Description("On-line")]
        [PropertyValueDisplayedAs("On-line", "Off-line")]
        Online = 0x01,
        [Description("Restart")]
        Restart = 0x02,
        [Description("Communications lost")]
        CommLost = 0x04,
        [Description("Remote forced data")]
        RemoteForced = 0x08,
        [Description("Local forced data")]
        LocalForced = 0x10,
        [Description("Chatter filter")]
        Chatter = 0x20,
        /// <summary>
        /// The 0x80 bit stays part of the flags value when set, but Browsable(false) keeps it out
        /// of the checkbox list.
        /// </summary>
        [Description("State")]
        [Browsable(false)]
        State = 0x80
    }

    /// <summary>
    /// Binary output qualities stop at LocalForced (0x10). The upper three bits have no member, so
    /// the mask of all defined bits is 0x1F.
    /// </summary>
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Flags]
    public enum APObjDosQualities
    {
        [Description("On-line")]
        [PropertyValueDisplayedAs("On-line", "Off-line")]
        Online = 0x01,
        [Description("Restart")]
        Restart = 0x02,
        [Description("Communications lost")]
        CommLost = 0x04,
        [Description("Remote forced data")]
        RemoteForced = 0x08,
        [Description("Local forced data")]
        LocalForced = 0x10
    }

    /// <summary>
    /// Counter qualities, also used by SecurityStatistics and its event group. Rollover uses the
    /// same 0x20 bit as OverRange in the analog enums, so a raw byte means different things
    /// depending on which enum it is cast to.
    /// </summary>
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Flags]
    public enum APObjPIQualities
    {
        [Description("On-line")]
        [PropertyValueDisplayedAs("On-line", "Off-line")]
        Online = 0x01,
        [Description("Restart")]
        Restart = 0x02,
        [Description("Communications lost")]
        CommLost = 0x04,
        [Description("Remote forced data")]
        RemoteForced = 0x08,
        [Description("Local forced data")]
        LocalForced = 0x10,
        [Description("Rollover")]
        Rollover = 0x20,
        [Description("Reference check")]
        ReferenceCheck = 0x40
    }

    /// <summary>
    /// Each value is the DNP3 object group number and matches the digits in its Variation string,
    /// for example Binary = 1 with "APObj1Var" and AnalogOutputStatus = 40 with "APObj40Var". The
    /// values skip (4 to 10, 13 to 20 and so on), so casting an arbitrary int can give an undefined
    /// member; Enum.IsDefined tells them apart. default(APObjectType) is DeviceAttribute.
    /// </summary>
    public enum APObjectType
    {
        [Description("Device Attribute")]
        [Variation("APObj0Var")]
        [GroupClass(GroupClass.Attrib)]
        DeviceAttribute = 0,
        [Description("Binary")]
        [Variation("APObj1Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjDIQualities")]
        Binary = 1,
        [Description("Binary Exception")]
        [Variation("APObj2Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjDIQualities")]
        BinaryException = 2,
        [Description("Binary (2-bit)")]
        [Variation("APObj3Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjDIQualities")]
        Binary2 = 3,
        [Description("Binary Exception (2-bit)")]
        [Variation("APObj4Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjDIQualities")]
        BinaryException2 = 4,
        [Description("Binary Output Status")]
        [Variation("APObj10Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjDosQualities")]
        BinaryOutputStatus = 10,
        [Description("Binary Output Event")]
        [Variation("APObj11Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjDosQualities")]
        BinaryOutputEvent = 11,
        /// <summary>
        /// ControlBlock and AnalogBlock are the two Command-class members, and neither carries a
        /// Quality string.
        /// </summary>
        [Description("Control Relay Output Block")]
        [Variation("APObj12Var")]
        [GroupClass(GroupClass.Command)]
        ControlBlock = 12,
        [Description("Binary Output Command Event")]
        [Variation("APObj13Var")]
        [GroupClass(GroupClass.Event)]
        BinaryOutputCommandEvent = 13,
        [Description("Binary Counter")]
        [Variation("APObj20Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjPIQualities")]
        BinaryCounter = 20,
        [Description("Frozen Counter")]
        [Variation("APObj21Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjPIQualities")]
        FrozenCounter = 21,
        [Description("Binary Counter Exception")]
        [Variation("APObj22Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjPIQualities")]
        BinaryCounterException = 22,
        [Description("Frozen Counter Exception")]
        [Variation("APObj23Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjPIQualities")]
        FrozenCounterException = 23,
        [Description("Analog")]
        [Variation("APObj30Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjAIQualities")]
        Analog = 30,
        [Description("Frozen Analog")]
        [Variation("APObj31Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjAIQualities")]
        FrozenAnalog = 31,
        [Description("Analog Exception")]
        [Variation("APObj32Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjAIQualities")]
        AnalogException = 32,
        [Description("Frozen Analog Exception")]
        [Variation("APObj33Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjAIQualities")]
        FrozenAnalogException = 33,
        /// <summary>
        /// XmlEnum keeps the serialized name as AnalogDeadband, so the member can be spelled
        /// AnalogDeadBand in code without changing the XML. This member carries only a Variation
        /// attribute, with no GroupClass or Quality.
        /// </summary>
        [Description("Analog Deadband")]
        [XmlEnum("AnalogDeadband")]
        [Variation("APObj34Var")]
        AnalogDeadBand = 34,
        [Description("Analog Output Status")]
        [Variation("APObj40Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjAosQualities")]
        AnalogOutputStatus = 40,
        [Description("Analog Block")]
        [Variation("APObj41Var")]
        [GroupClass(GroupClass.Command)]
        AnalogBlock = 41,
        [Description("Analog Output Event")]
        [Variation("APObj42Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjAosQualities")]
        AnalogOutputEvent = 42,
        [Description("Analog Output Command Event")]
        [Variation("APObj43Var")]
        [GroupClass(GroupClass.Event)]
        AnalogOutputCommandEvent = 43,
        [Description("Time and Date")]
        [Variation("APObj50Var")]
        [GroupClass(GroupClass.Info)]
        TimeDate = 50,
        [Description("Time and Date CTO")]
        [Variation("APObj51Var")]
        [GroupClass(GroupClass.Info)]
        TimeDateCto = 51,
        [Description("Time Delay")]
        [Variation("APObj52Var")]
        [GroupClass(GroupClass.Info)]
        TimeDelay = 52,
        [Description("Class")]
        [Variation("APObj60Var")]
        [GroupClass(GroupClass.Info)]
        Class = 60,
        /// <summary>
        /// XmlSerializer writes and reads this member as FileIdent. Renaming the member in code
        /// leaves stored XML readable, but changing the XmlEnum text does not.
        /// </summary>
        [Description("File Identifier")]
        [XmlEnum("FileIdent")]
        [Variation("APObj70Var")]
        [GroupClass(GroupClass.Info)]
        FileIdentifier = 70,
        [Description("Indication")]
        [Variation("APObj80Var")]
        [GroupClass(GroupClass.Static)]
        Indication = 80,
        [Description("Storage")]
        [Variation("APObj81Var")]
        [GroupClass(GroupClass.Info)]
        Storage = 81,
        [Description("Device Profile")]
        [Variation("APObj82Var")]
        [GroupClass(GroupClass.Info)]
        DevProfile = 82,
        /// <summary>
        /// This is the only group marked GroupClass.Any.
        /// </summary>
        [Description("Registration")]
        [Variation("APObj83Var")]
        [GroupClass(GroupClass.Any)]
        Registration = 83,
        [Description("Data Set Prototype")]
        [Variation("APObj85Var")]
        [GroupClass(GroupClass.Info)]
        DataSetPrototype = 85,
        [Description("Data Set Descriptor")]
        [Variation("APObj86Var")]
        [GroupClass(GroupClass.Info)]
        DataSetDescriptor = 86,
        [Description("Data Set")]
        [Variation("APObj87Var")]
        [GroupClass(GroupClass.Static)]
        DataSet = 87,
        [Description("Dataset Event")]
        [Variation("APObj88Var")]
        [GroupClass(GroupClass.Event)]
        DataSetEvent = 88,
        [Description("Application Identifier")]
        [Variation("APObj90Var")]
        [GroupClass(GroupClass.Info)]
        AppObject = 90,
        [Description("Float")]
        [Variation("APObj100Var")]
        [GroupClass(GroupClass.Static)]
        Float = 100,
        [Description("BCD")]
        [Variation("APObj101Var")]
        [GroupClass(GroupClass.Static)]
        Bcd = 101,
        [Description("Unsigned Integer")]
        [Variation("APObj102Var")]
        [GroupClass(GroupClass.Static)]
        UnsignedInteger = 102,
        [Description("Octet String")]
        [Variation("APObj110Var")]
        [GroupClass(GroupClass.Static)]
        OctetString = 110,
        [Description("Octet String Exception")]
        [Variation("APObj111Var")]
        [GroupClass(GroupClass.Event)]
        OctetStringException = 111,
        [Description("Virtual Terminal")]
        [Variation("APObj112Var")]
        [GroupClass(GroupClass.Static)]
        VirtualTerminal = 112,
        [Description("Virtual Terminal Exception")]
        [Variation("APObj113Var")]
        [GroupClass(GroupClass.Event)]
        VirtualTerminalException = 113,
        [Description("Authentication")]
        [Variation("APObj120Var")]
        [GroupClass(GroupClass.Info)]
        Authentication = 120,
        /// <summary>
        /// Both security statistics groups reuse the counter quality enum instead of having a type
        /// of their own.
        /// </summary>
        [Description("Security Statistics")]
        [Variation("APObj121Var")]
        [GroupClass(GroupClass.Static)]
        [Quality("APObjPIQualities")]
        SecurityStatistics = 121,
        [Description("Security Statistics Events")]
        [Variation("APObj122Var")]
        [GroupClass(GroupClass.Event)]
        [Quality("APObjPIQualities")]
        SecurityStatisticsException = 122,
    }

    /// <summary>
    /// The values are explicit and out of declaration order. Enum.GetValues sorts by value, so it
    /// returns Close (65) before Trip (129).
    /// </summary>
    [Description("Breaker Relay / Transformer Tap Command")]
    public enum APRelayBreaker
    {
        [Description("Trip")]
        Trip = 129,
        [Description("Close")]
        Close = 65
    }

    /// <summary>
    /// LatchOn is 3 and LatchOff is 4, the reverse of declaration order, so Enum.GetValues returns
    /// LatchOn first.
    /// </summary>
    [Description("Latching Relay Command")]
    public enum APRelayLatch
    {
        [Description("Latch Off")]
        LatchOff = 4,
        [Description("Latch On")]
        LatchOn = 3
    }

    /// <summary>
    /// Breaker is 0, so default(APRelayType) and any unset field of this type read as Breaker, not
    /// None. Echo is labeled Other.
    /// </summary>
    public enum APRelayType
    {
        [Description("Breaker Relay / Transformer Tap")]
        Breaker = 0,
        [Description("Latching Relay")]
        Latching = 1,
        [Description("Momentary Relay")]
        Momentary = 2,
        [Description("Other")]
        Echo = 3,
        [Browse(false)]
        None = 4
    }

    /// <summary>
    /// Each value equals its key length in bits, so (int)AsymKeySize.KeySize2048 is 2048 and can be
    /// used directly as a size. default(AsymKeySize) is 0, which matches no member.
    /// </summary>
    public enum AsymKeySize
    {
        [Description("128")]
        KeySize128 = 128,
        [Description("256")]
        KeySize256 = 256,
        [Description("1024")]
        KeySize1024 = 1024,
        [Description("2048")]
        KeySize2048 = 2048,
        [Description("3072")]
        KeySize3072 = 3072
    }

    /// <summary>
    /// The : int base is what an enum uses anyway, so it does not change storage. NotApplicable is
    /// the default value.
    /// </summary>
    public enum AuthenticationClass : int
    {
        NotApplicable = 0,
        Mandatory = 1,
        Optional = 2
    }

    /// <summary>
    /// Each value equals its version number: (int)V5 == 5, so Enum.Parse on "5" gives V5. The
    /// values 1, 3 and 4 have no member.
    /// </summary>
    public enum AuthenticationVersion
    {
        [Browsable(false)]
        None = 0,
        V2 = 2,
        V5 = 5
    }

    /// <summary>
    /// None is 0 and hidden, so both default and unset values read as Not used.
    /// </summary>
    [Description("Certificate Type")]
    public enum CertificateType : int
    {
        [Description("Not used")]
        [Browsable(false)]
        None = 0,
        [Description("ID Certificate")]
        Id = 1,
        [Description("Attribute Certificate")]
        Attribute = 2
    }

    /// <summary>
    /// Success is 0, so an uninitialized ControlStatus reads as Accepted. Codes 13 to 125 have no
    /// member, and a cast from such a number stays undefined.
    /// </summary>
    public enum ControlStatus
    {
        [Description("Accepted")]
        Success = 0,
        [Description("Timeout")]
        Timeout = 1,
        [Description("No Select")]
        NoSelect = 2,
        [Description("Format Error")]
        FormatError = 3,
        [Description("Not Supported")]
        NotSupported = 4,
        [Description("Already Active")]
        AlreadyActive = 5,
        [Description("Hardware Error")]
        HardwareError = 6,
        [Description("Local")]
        Local = 7,
        [Description("Too Many Objects")]
        TooManyObjects = 8,
        [Description("Not Authorized")]
        NotAuthorized = 9,
        [Description("Automation Inhibit")]
        AutomationInhibit = 10,
        [Description("Processing Limited")]
        ProcessingLimited = 11,
        [Description("Out of Range")]
        OutOfRange = 12,
        [Description("NonParticipating")]
        NonParticipating = 126,
        [Description("Undefined")]
        Undefined = 127
    }

    /// <summary>
    /// The two list types sit at 0xFE and 0xFF, apart from the 0 to 8 codes, and every value fits
    /// in one byte. OctetString, Time, UnicodeString and the extended list are marked
    /// Browsable(false).
    /// </summary>
    [Description("DNP Data Types")]
    public enum DataType
    {
        [Browsable(false)]
        None = 0,
        [Description("Visible String")]
        VisibleString = 1,
        [Description("Unsigned Integer")]
        UnsignedInteger = 2,
        [Description("Signed Integer")]
        SignedInteger = 3,
        [Description("Floating Point")]
        FloatingPoint = 4,
        [Browsable(false)]
        [Description("Octet String")]
        OctetString = 5,
        [Description("Bit String")]
        BitString = 6,
        [Browsable(false)]
        [Description("DNP3 Time")]
        Time = 7,
        [Browsable(false)]
        [Description("Unicode String")]
        UnicodeString = 8,
        [Description("List of UINT8 - BSTR8 Pairs")]
        U8BS8List = 0xFE,
        [Browsable(false)]
        [Description("Extended List of UINT8 - BSTR8 Pairs")]
        U8BS8ExtList = 0xFF
    }

    /// <summary>
    /// NotUsed at 0 is the default value, so an unset code reads as no error.
    /// </summary>
    public enum ErrorCode
    {
        [Description("Not Used")]
        NotUsed = 0,
        [Description("Authentication Failed")]
        AuthenticationFailed = 1,
        [Description("Unexpected Response")]
        UnexpectedResponse = 2,
        [Description("No Response")]
        NoResponse = 3,
        [Description("Aggressive Mode not Supported")]
        AggressiveModeNotSupported = 4,
        [Description("Mac Algorithm not Supported")]
        MacNotSupported = 5,
        [Description("Key Wrap Algorithm not Supported")]
        KeyWrapNotSupported = 6,
        [Description("Authorization Failed")]
        AuthorizationFailed = 7,
        [Description("Update Key Change Method not Permitted")]
        UpdateKeyChangeMethodNotPermitted = 8,
        [Description("Invalid Signature")]
        InvalidSignature = 9,
        [Description("Invalid Certification Data")]
        InvalidCertificationData = 10,
        [Description("Unknown User")]
        UnknownUser = 11,
        [Description("Max Session Key Status Requests Exceeded")]
        MaxSessionKeyStatusRequestsExceeded = 12
    }

    /// <summary>
    /// Null at 0 is the default mode.
    /// </summary>
    public enum FileOperationalModes
    {
        Null = 0,
        Read = 1,
        Write = 2,
        Append = 3
    }

    /// <summary>
    /// Three bits each for world, group and user, in that order from the low bit up. For example,
    /// UserRead | UserWrite | GroupRead | WorldRead is 0x100 + 0x80 + 0x20 + 0x04 = 0x1A4, which is
    /// octal 644. There is no zero member, so a value with no permissions prints as 0.
    /// </summary>
    [Flags]
    public enum FilePermissions
    {
        [Description("World Execute")]
        WorldExecute = 0x0001,
        [Description("World Write")]
        WorldWrite = 0x0002,
        [Description("World Read")]
        WorldRead = 0x0004,
        [Description("Group Execute")]
        GroupExecute = 0x0008,
        [Description("Group Write")]
        GroupWrite = 0x0010,
        [Description("Group Read")]
        GroupRead = 0x0020,
        [Description("User Execute")]
        UserExecute = 0x0040,
        [Description("User Write")]
        UserWrite = 0x0080,
        [Description("User Read")]
        UserRead = 0x0100
    }

    /// <summary>
    /// The values jump from CannotAbort (9) to NotOpened (16), so 10 to 15 are undefined. Success
    /// and Fatal carry no Description.
    /// </summary>
    public enum FileStatus
    {
        Success = 0,
        [Description("Permission Denied")]
        PermissionDenied = 1,
        [Description("Invalid Mode")]
        InvalidMode = 2,
        [Description("File Not Found")]
        FileNotFound = 3,
        [Description("File Locked")]
        FileLocked = 4,
        [Description("Too Many Open")]
        TooManyOpen = 5,
        [Description("Invalid Handle")]
        InvalidHandle = 6,
        [Description("Write Block Size")]
        WriteBlockSize = 7,
        [Description("Comm Lost")]
        CommLost = 8,
        [Description("Cannot Abort")]
        CannotAbort = 9,
        [Description("Not Opened")]
        NotOpened = 16,
        [Description("Handle Expired")]
        HandleExpired = 17,
        [Description("Buffer Overrun")]
        BufferOverrun = 18,
        Fatal = 19,
        [Description("Block Sequence")]
        BlockSequence = 20
    }

    public enum FileTypes
    {
        Directory = 0,
        Simple = 1
    }

    /// <summary>
    /// These are the values passed to the GroupClass attribute on APObjectType members. Attrib = 0
    /// is the default.
    /// </summary>
    public enum GroupClass
    {
        Attrib = 0,
        Static = 1,
        Event = 2,
        Info = 3,
        Command = 4,
        Any = 5
    }

    /// <summary>
    /// Fourteen single-bit flags from 0x0001 to 0x2000, plus None at 0. For example, DevRestart |
    /// TimeSynch is 0x0090. Bits 0x4000 and 0x8000 have no member.
    /// </summary>
    [Flags]
    public enum Indications
    {
        [Browsable(false)]
        None = 0x0000,
        [Description("All Stations")]
        AllStation = 0x0001,
        [Description("Class 1")]
        Class1 = 0x0002,
        [Description("Class 2")]
        Class2 = 0x0004,
        [Description("Class 3")]
        Class3 = 0x0008,
        [Description("Time Synch")]
        TimeSynch = 0x0010,
        [Description("Local Control")]
        Local = 0x0020,
        [Description("Dev Trouble")]
        DevTrouble = 0x0040,
        [Description("Dev Restart")]
        DevRestart = 0x0080,
        [Description("Function Bad")]
        FunctionBad = 0x0100,
        [Description("Object Bad")]
        ObjectBad = 0x0200,
        [Description("Parameter Bad")]
        ParameterBad = 0x0400,
        [Description("Buffer Overflow")]
        BufferOverflow = 0x0800,
        [Description("Operation Busy")]
        OperationBusy = 0x1000,
        [Description("Config Corrupt")]
        ConfigBad = 0x2000
    }

    /// <summary>
    /// None is 0 but labeled Shared. The symmetric methods take 3 to 5 and the asymmetric ones 67
    /// to 71. The Asym members carry an OsVersion string: 6.0.1 for 67 and 6.2.0 for the rest.
    /// </summary>
    public enum KeyChangeMethod
    {
        [Description("Shared")]
        None = 0,
        [Description("Sym AES-128 / SHA-1-HMAC")]
        Sym_3 = 3,
        [Description("Sym AES-256 / SHA-256-HMAC")]
        Sym_4 = 4,
        [Description("Sym AES-256 / AES-GMAC")]
        Sym_5 = 5,
        [Description("Asym RSA-1024 / DSA SHA-1 / HMAC-SHA-1")]
        [OsVersion("6.0.1")]
        Asym_67 = 67,
        [Description("Asym RSA-2048 / DSA SHA-256 / HMAC-SHA-256")]
        [OsVersion("6.2.0")]
        Asym_68 = 68,
        [Description("Asym RSA-3072 / DSA SHA-256 / HMAC-SHA-256")]
        [OsVersion("6.2.0")]
        Asym_69 = 69,
        [Description("Asym RSA-2048 / DSA SHA-256 / AES-GMAC")]
        [OsVersion("6.2.0")]
        Asym_70 = 70,
        [Description("Asym RSA-3072 / DSA SHA-256 / AES-GMAC")]
        [OsVersion("6.2.0")]
        Asym_71 = 71
    }

    /// <summary>
    /// Follows the same rule as AsymKeySize, where the value equals the bit length, limited to 128
    /// and 256.
    /// </summary>
    public enum KeySize
    {
        [Description("128")]
        KeySize128 = 128,
        [Description("256")]
        KeySize256 = 256
    }

    /// <summary>
    /// None at 0 is hidden and is the default.
    /// </summary>
    public enum KeyWrapAlgorithm : int
    {
        [Description("Not used")]
        [Browsable(false)]
        None = 0,
        [Description("AES-128")]
        Aes128 = 1,
        [Description("AES-256")]
        Aes256 = 2
    }

    /// <summary>
    /// Only HMacSha1Serial (Version 2), HMacSha1Serial8 and HMacAesGmac (Version 5) carry a Version
    /// attribute. HMacAesGmac also carries OsVersion 6.0.1.
    /// </summary>
    public enum MacAlgorithm : int
    {
        [Description("Not used")]
        [Browsable(false)]
        None = 0,
        [Description("SHA-1 4 octets (serial)")]
        [Version(2)]
        HMacSha1Serial = 1,
        [Description("SHA-1 10 octets (net)")]
        HMacSha1Net = 2,
        [Description("SHA-256 8 octets (serial)")]
        HMacSha256Serial = 3,
        [Description("SHA-256 16 octets (net)")]
        HMacSha256Net = 4,
        [Description("SHA-1 8 octets (serial)")]
        [Version(5)]
        HMacSha1Serial8 = 5,
        [Description("AES-GMAC 12 octets")]
        [Version(5)]
        [OsVersion("6.0.1")]
        HMacAesGmac = 6
    }

    /// <summary>
    /// The digit in each name is an octet count, not the code: Index4 is 3 and Object4 is 6. So
    /// (int)ObjectPrefixCode.Index4 cannot be used as a width.
    /// </summary>
    public enum ObjectPrefixCode
    {
        [Description("No Index")]
        Index0 = 0,
        [Description("1 Octet Index")]
        Index1 = 1,
        [Description("2 Octet Index")]
        Index2 = 2,
        [Description("4 Octet Index")]
        Index4 = 3,
        [Description("1 Octet Object Size")]
        Object1 = 4,
        [Description("2 Octet Object Size")]
        Object2 = 5,
        [Description("4 Octet Object Size")]
        Object4 = 6
    }

    /// <summary>
    /// The sized forms come in 8, 16 and 32-bit triples: ranges at 0 to 2, addresses at 3 to 5 and
    /// singles at 7 to 9, with All at 6 between them. Code 10 is reserved and hidden, and Variable
    /// is 11.
    /// </summary>
    public enum RangeSpecifierCode
    {
        [Description("8-bit Start-Stop")]
        Range8 = 0,
        [Description("16-bit Start-Stop")]
        Range16 = 1,
        [Description("32-bit Start-Stop")]
        Range32 = 2,
        [Description("8-bit Address")]
        Address8 = 3,
        [Description("16-bit Address")]
        Address16 = 4,
        [Description("32-bit Address")]
        Address32 = 5,
        [Description("All Objects")]
        All = 6,
        [Description("8-bit Single")]
        Single8 = 7,
        [Description("16-bit Single")]
        Single16 = 8,
        [Description("32-bit Single")]
        Single32 = 9,
        [Description("Reserved")]
        [Browsable(false)]
        NotUsed = 10,
        [Description("Variable Format")]
        Variable = 11
    }

    /// <summary>
    /// None at 0 is the default value.
    /// </summary>
    public enum UpdateKeyStatus
    {
        None = 0,
        OK = 1,
        NotInit = 2,
        LinkFail = 3,
        AuthFail = 4
    }

    /// <summary>
    /// SingleUser is 0x8000 (32768), far above the 0 to 6 roles, so a range check such as role
    /// &lt;= RbacMnt excludes it.
    /// </summary>
    [Description("User Role")]
    public enum UserRole
    {
        Viewer = 0,
        Operator = 1,
        Engineer = 2,
        Installer = 3,
        SecAdm = 4,
        SecAud = 5,
        RbacMnt = 6,
        SingleUser = 0x8000
    }

    /// <summary>
    /// None at 0 is hidden and is the default value.
    /// </summary>
    [Description("Operation")]
    public enum UserStatusOperation
    {
        [Browsable(false)]
        [Description("Not used")]
        None = 0,
        Add = 1,    // for user maintenance action request
        Delete = 2,    // for user maintenance action request
        Change = 3    // for user maintenance action request
    }

    #endregion

    /// <summary>
    /// Reason for a challenge (g120v1), IEEE 1815: 1 is the only reason defined, a critical
    /// request to be authenticated.
    /// </summary>
    public enum ReasonCode
    {
        INITIAL = 1
    }
}
