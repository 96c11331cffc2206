using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 0 Variations</summary>
    public enum APObj0Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Identifier of Support for User-Specific Attributes</summary>
        [Description("Identifier of support for user-specific attributes")]Var211=211,
        /// <summary>Number of Master-Defined Data Set Prototypes</summary>
        [Description("Number of master-defined data set prototypes")]Var212=212,
        /// <summary>Number of Outstation-Defined Data Set Prototypes</summary>
        [Description("Number of outstation-defined data set prototypes")]Var213=213,
        /// <summary>Number of Master-Defined Data Sets</summary>
        [Description("Number of master-defined data sets")]Var214=214,
        /// <summary>Number of Outstation-Defined Data Sets</summary>
        [Description("Number of outstation-defined data sets")]Var215=215,
        /// <summary>Max Number of Binary Outputs per Request</summary>
        [Description("Max number of binary outputs per request")]Var216=216,
        /// <summary>Local Timing Accuracy</summary>
        [Description("Local timing accuracy")]Var217=217,
        /// <summary>Duration of Timing Accuracy</summary>
        [Description("Duration of timing accuraccy")]Var218=218,
        /// <summary>Support for Analog Output Events</summary>
        [Description("Support for analog output events")]Var219=219,
        /// <summary>Max Analog Output Index</summary>
        [Description("Max analog output index")]Var220=220,
        /// <summary>Number of Analog Outputs</summary>
        [Description("Number of analog outputs")]Var221=221,
        /// <summary>Support for Binary Output Events</summary>
        [Description("Support for binary output events")]Var222=222,
        /// <summary>Max Binary Output Index</summary>
        [Description("Max binary output index")]Var223=223,
        /// <summary>Number of Binary Outputs</summary>
        [Description("Number of binary outputs")]Var224=224,
        /// <summary>Support for Frozen Counter Events</summary>
        [Description("Support for frozen counter events")]Var225=225,
        /// <summary>Support for Frozen Counters</summary>
        [Description("Support for frozen counters")]Var226=226,
        /// <summary>Support for Counter Events</summary>
        [Description("Support for counter events")]Var227=227,
        /// <summary>Max Counter Index</summary>
        [Description("Max counter index")]Var228=228,
        /// <summary>Number of Counter Points</summary>
        [Description("Number of counter points")]Var229=229,
        /// <summary>Support for Frozen Analog Inputs</summary>
        [Description("Support for frozen analog inputs")]Var230=230,
        /// <summary>Support for Analog Input Events</summary>
        [Description("Support for analog input events")]Var231=231,
        /// <summary>Maximum Analog Input Index</summary>
        [Description("Maximum analog input index")]Var232=232,
        /// <summary>Number of Analog Input Points</summary>
        [Description("Number of analog input points")]Var233=233,
        /// <summary>Support for Double-Bit Binary Input Events</summary>
        [Description("Support for double-bit binary input events")]Var234=234,
        /// <summary>Maximum Double-Bit Binary Input Index</summary>
        [Description("Maximum double-bit binary input index")]Var235=235,
        /// <summary>Number of Double-Bit Binary Input Points</summary>
        [Description("Number of double-bit binary input points")]Var236=236,
        /// <summary>Support for Binary Input Events</summary>
        [Description("Support for binary input events")]Var237=237,
        /// <summary>Max Binary Input Index</summary>
        [Description("Max binary input index")]Var238=238,
        /// <summary>Number of Binary Input Points</summary>
        [Description("Number of binary input points")]Var239=239,
        /// <summary>Max Transmit Fragment Size</summary>
        [Description("Max transmit fragment size")]Var240=240,
        /// <summary>Max Receive Fragment Size</summary>
        [Description("Max receive fragment size")]Var241=241,
        /// <summary>Device Manufacturers Software Version</summary>
        [Description("Device manufacturer’s software version")]Var242=242,
        /// <summary>Device Manufacturers Hardware Version</summary>
        [Description("Device manufacturer’s hardware version")]Var243=243,
        /// <summary>Reserved</summary>
        [Description("Reserved for future assignment")][System.ComponentModel.Browsable(false)]Var244=244,
        /// <summary>User-Assigned Location Name</summary>
        [Description("User-assigned location name")]Var245=245,
        /// <summary>User-Assigned ID Code</summary>
        [Description("User-assigned ID code/number")]Var246=246,
        /// <summary>User-Assigned Device Name</summary>
        [Description("User-assigned device name")]Var247=247,
        /// <summary>Device Serial Number</summary>
        [Description("Device serial number")]Var248=248,
        /// <summary>DNP Subset and Conformance</summary>
        [Description("DNP subset and conformance")]Var249=249,
        /// <summary>Device Manufacturers Product Name and Model</summary>
        [Description("Device manufacturer’s product name and model")]Var250=250,
        /// <summary>Reserved</summary>
        [Description("Reserved for future assignment")][System.ComponentModel.Browsable(false)]Var251=251,
        /// <summary>Device Manufacturers Name</summary>
        [Description("Device manufacturer’s name")]Var252=252,
        /// <summary>Reserved</summary>
        [Description("Reserved for future assignment")][System.ComponentModel.Browsable(false)]Var253=253,
        /// <summary>Non-Specific All Attributes Request</summary>
        [Description("Non-specific all attributes request")]Var254=254,
        /// <summary>List of Attribute Variations</summary>
        [Description("List of attribute variations")]Var255=255
    }
}
