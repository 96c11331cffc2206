using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 42 Variations</summary>
    public enum APObj42Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Analog Output Event (32-bit)</summary>
        [Description("Analog Output Event (32-bit)")]AnalogOutputEvent32=1,
        /// <summary>Analog Outout Event (16-bit)</summary>
        [Description("Analog Output Event (16-bit)")]AnalogOutputEvent16=2,
        /// <summary>Analog Output Event (32-bit) with Time</summary>
        [Description("Analog Output Event (32-bit) with Time")]AnalogOutputEventTime32=3,
        /// <summary>Analog Output Event (16-bit)with Time</summary>
        [Description("Analog Output Event (16-bit)with Time")]AnalogOutputEventTime16=4,
        /// <summary>Analog Output Event (Short)</summary>
        [Description("Analog Output Event (Short Float)")]AnalogOutputEventFloat=5,
        /// <summary>Analog Output Event (Long)</summary>
        [Description("Analog Output Event (Long Float)")]AnalogOutputEventDouble=6,
        /// <summary>Analog Output Event (Short) with Time</summary>
        [Description("Analog Output Event (Short Float) with Time")]AnalogOutputEventTimeFloat=7,
        /// <summary>Analog Output Event (Long) with Time</summary>
        [Description("Analog Output Event (Long Float) with Time")]AnalogOutputEventTimeDouble=8
    }
}
