using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 40 Variations</summary>
    public enum APObj40Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Analog Output Status (32-bit)</summary>
        [Description("Analog Output Status (32-bit)")]AnalogOutputStatus32=1,
        /// <summary>Analog Output Status (16-bit)</summary>
        [Description("Analog Output Status (16-bit)")]AnalogOutputStatus16=2,
        /// <summary>Analog Output Status (Short)</summary>
        [Description("Analog Output Status (Short Float)")]AnalogOutputStatusFloat=3,
        /// <summary>Analog Output Status (Long)</summary>
        [Description("Analog Output Status (Long Float)")]AnalogOutputStatusDouble=4
    }
}
