using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData.Dnp
{
    /// <summary>
    /// Describes the DNP Application Function Codes.
    /// </summary>
    /// <remarks>
    /// This is simply an enumeration of the codes currently in effect.
    /// Obsolete or unused codes have not been included.
    /// </remarks>
    public enum APFunction
    {
        /// <summary>
        /// Confirm
        /// </summary>
        [Description("Confirm")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        Confirm = 0,
        /// <summary>
        /// Read
        /// </summary>
        [Description("Read")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        Read = 1,
        /// <summary>
        /// Write
        /// </summary>
        [Description("Write")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        Write=2,
        /// <summary>
        /// Select
        /// </summary>
        [Description("Select")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        Select=3,
        /// <summary>
        /// Operate
        /// </summary>
        [Description("Operate")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        Operate=4,
        /// <summary>
        /// Direct Operate
        /// </summary>
        [Description("Direct Operate")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        Direct=5,
        /// <summary>
        /// Direct Operate (no Ack)
        /// </summary>
        [Description("Direct Operate (no Ack)")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        DirectNA=6,
        /// <summary>
        /// Immediate Freeze
        /// </summary>
        [Description("Immediate Freeze")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        Freeze=7,
        /// <summary>
        /// Immediate Freeze (no Ack)
        /// </summary>
        [Description("Immediate Freeze (no Ack)")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        FreezeNA=8,
        /// <summary>
        /// Freeze and Clear
        /// </summary>
        [Description("Freeze and Clear")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        FreezeReset=9,
        /// <summary>
        /// Freeze and Clear (no ack)
        /// </summary>
        [Description("Freeze and Clear (no Ack)")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        FreezeResetNA=10,
        /// <summary>
        /// Freeze with Time
        /// </summary>
        [Description("Freeze with Time")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        FreezeTime=11,
        /// <summary>
        /// Freeze with Time (no ack)
        /// </summary>
        [Description("Freeze with Time (no Ack)")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        FreezeTimeNA=12,
        /// <summary>
        /// Cold Restart
        /// </summary>
        [Description("Cold Restart")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        ColdRestart=13,
        /// <summary>
        /// Warm Restart
        /// </summary>
        [Description("Warm Restart")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        WarmRestart=14,
        /// <summary>
        /// Initialize Data to Defaults
        /// </summary>
        [Description("Intitalize Data to Defaults")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        InitData=15,
        /// <summary>
        /// Initialize Application
        /// </summary>
        [XmlEnum(Name="InitAppl")]
        [Description("Intitalize Application")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        InitApplication=16,
        /// <summary>
        /// Start Application
        /// </summary>
        [XmlEnum(Name="StartAppl")]
        [Description("Start Application")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        StartApplication=17,
        /// <summary>
        /// Stop Application
        /// </summary>
        [XmlEnum(Name="StopAppl")]
        [Description("Stop Application")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        StopApplication=18,
        /// <summary>
        /// Save Configuration
        /// </summary>
        [XmlEnum(Name="SaveConf")]
        [Description("Save Configuration")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        SaveConfiguration=19,
        /// <summary>
        /// Enable Unsolicited Messages
        /// </summary>
        [XmlEnum(Name="EnblUnsol")]
        [Description("Enable Unsolicited Messages")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        EnableUnsolicited=20,
        /// <summary>
        /// Disable Unsolicited Messages
        /// </summary>
        [XmlEnum(Name="DsblUnsol")]
        [Description("Disable Unsolicited Messages")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        DisableUnsolicited=21,
        /// <summary>
        /// Assign Class
        /// </summary>
        [XmlEnum(Name="AsgnClass")]
        [Description("Assign Class")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        AssignClass=22,
        /// <summary>
        /// Time Delay
        /// </summary>
        [Description("Delay Measurement")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        TimeDelay=23,
        /// <summary>
        /// Record Time
        /// </summary>
        [Description("Record Current Time")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        RecordTime=24,
        /// <summary>
        /// Open File
        /// </summary>
        [Description("Open File")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        FileOpen=25,
        /// <summary>
        /// Close File
        /// </summary>
        [Description("Close File")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        FileClose=26,
        /// <summary>
        /// Delete File
        /// </summary>
        [Description("Delete File")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        FileDelete=27,
        /// <summary>
        /// Get File Info
        /// </summary>
        [Description("Get File Info")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        FileInfo=28,
        /// <summary>
        /// Authenticate File
        /// </summary>
        [Description("Authenticate File")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        FileAuthenticate=29,
        /// <summary>
        /// Abort File
        /// </summary>
        [Description("Abort File")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        FileAbort=30,
        /// <summary>
        /// Activate Configuration
        /// </summary>
        [Description("Activate Configuration")]
        [AuthenticationClass(AuthenticationClass.Mandatory)]
        ActivateConfiguration=31,
        /// <summary>
        /// Secure Authentication Request
        /// </summary>
        [Description("Secure Authentication Request")]
        [AuthenticationClass(AuthenticationClass.NotApplicable)]
        AuthenticationRequest=32,
        /// <summary>
        /// Secure Authentication Request (no Ack)
        /// </summary>
        [Description("Secure Authentication Request (no Ack)")]
        [AuthenticationClass(AuthenticationClass.NotApplicable)]
        AuthenticationRequestNA=33,
        /// <summary>
        /// Response
        /// </summary>
        [Description("Response")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        Response=129,
        /// <summary>
        /// Unsolicited Message
        /// </summary>
        [Description("Unsolicited Message")]
        [AuthenticationClass(AuthenticationClass.Optional)]
        Unsolicited=130,
        /// <summary>
        /// Secure Authentication Response
        /// </summary>
        [Description("Secure Authentication Response")]
        [AuthenticationClass(AuthenticationClass.NotApplicable)]
        AuthenticationResponse=131,
        /// <summary>
        /// Certification Test Procedure Bad Function Code
        /// </summary>
        [Description("Certification test procedure bad function code")]
        [System.ComponentModel.Browsable(false)]
        [AuthenticationClass(AuthenticationClass.NotApplicable)]
        TestBadFunction=112,
        /// <summary>
        /// None
        /// </summary>
        None=255
    }
}
