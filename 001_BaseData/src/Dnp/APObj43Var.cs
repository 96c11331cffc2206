using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 43 Variations</summary>
    public enum APObj43Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Analog Output Command (32-bit)</summary>
        [Description("Analog Output Command (32-bit)")]AnalogOutputCommand32=1,
        /// <summary>Analog Outout Command (16-bit)</summary>
        [Description("Analog Output Command (16-bit)")]AnalogOutputCommand16=2,
        /// <summary>Analog Output Command (32-bit) with Time</summary>
        [Description("Analog Output Command (32-bit) with Time")]AnalogOutputCommandTime32=3,
        /// <summary>Analog Output Command (16-bit)with Time</summary>
        [Description("Analog Output Command (16-bit)with Time")]AnalogOutputCommandTime16=4,
        /// <summary>Analog Output Command (Short)</summary>
        [Description("Analog Output Command (Short Float)")]AnalogOutputCommandFloat=5,
        /// <summary>Analog Output Command (Long)</summary>
        [Description("Analog Output Command (Long Float)")]AnalogOutputCommandDouble=6,
        /// <summary>Analog Output Command (Short) with Time</summary>
        [Description("Analog Output Command (Short Float) with Time")]AnalogOutputCommandTimeFloat=7,
        /// <summary>Analog Output Command (Long) with Time</summary>
        [Description("Analog Output Command (Long Float) with Time")]AnalogOutputCommandTimeDouble=8
    }
}
