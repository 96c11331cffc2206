using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 32 Variations</summary>
    public enum APObj32Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Analog Input Event (32-bit) without Time</summary>
        [Description("Analog (32-bit) without Time")]AnalogException32=1,
        /// <summary>Analog Input Event (16-bit) without Time</summary>
        [Description("Analog (16-bit) without Time")]AnalogException16=2,
        /// <summary>Analog Input Event (32-bit) with Time</summary>
        [Description("Analog (32-bit) with Time")]AnalogException32Time=3,
        /// <summary>Analog Input Event (16-bit) with Time</summary>
        [Description("Analog (16-bit) with Time")]AnalogException16Time=4,
        /// <summary>Analog Input Event (Short) without Time</summary>
        [Description("Analog (Short Float) without Time")]AnalogExceptionFloat=5,
        /// <summary>Analog Input Event (Long) without Time</summary>
        [Description("Analog (Long Float) without Time")]AnalogExceptionDouble=6,
        /// <summary>Analog Input Event (Short) with Time</summary>
        [Description("Analog (Short Float) with Time")]AnalogExceptionFloatTime=7,
        /// <summary>Analog Input Event (Long) with Time</summary>
        [Description("Analog (Long Float) with Time")]AnalogExceptionDoubleTime=8
    }
}
