using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 33 Variations</summary>
    public enum APObj33Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Frozen Analog Input Event (32-bit) without Time</summary>
        [Description("Frozen Analog (32-bit) without Time")]FrozenAnalogException32=1,
        /// <summary>Frozen Analog Input Event (16-bit) without Time</summary>
        [Description("Frozen Analog (16-bit) without Time")]FrozenAnalogException16=2,
        /// <summary>Frozen Analog Input Event (32-bit) with Time</summary>
        [Description("Frozen Analog (32-bit) with Time")]FrozenAnalogException32Time=3,
        /// <summary>Frozen Analog Input Event (16-bit) with Time</summary>
        [Description("Frozen Analog (16-bit) with Time")]FrozenAnalogException16Time=4,
        /// <summary>Frozen Analog Input Event (Short) without Time</summary>
        [Description("Frozen Analog (Short Float) without Time")]FrozenAnalogExceptionFloat=5,
        /// <summary>Frozen Analog Input Event (Long) without Time</summary>
        [Description("Frozen Analog (Long Float) without Time")]FrozenAnalogExceptionDouble=6,
        /// <summary>Frozen Analog Input Event (Short) with Time</summary>
        [Description("Frozen Analog (Short Float) with Time")]FrozenAnalogExceptionFloatTime=7,
        /// <summary>Frozen Analog Input Event (Long) with Time</summary>
        [Description("Frozen Analog (Long Float) with Time")]FrozenAnalogExceptionDoubleTime=8
    }
}
