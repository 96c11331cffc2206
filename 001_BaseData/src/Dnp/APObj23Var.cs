using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 23 Variations</summary>
    public enum APObj23Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Frozen Counter Event (32-bit) without Time</summary>
        [Description("Frozen Counter Exception (32-bit) without Time")]FrozenCounterException32=1,
        /// <summary>Frozen Counter Event (16-bit) without Time</summary>
        [Description("Frozen Counter (16-bit) without Time")]FrozenCounterException16=2,
        /// <summary>Frozen Delta Counter Event (32-bit) without Time</summary>
        [Description("Delta Counter (32-bit) without Time")]DeltaCounterException32=3,
        /// <summary>Frozen Delta Counter Event (16-bit) without Time</summary>
        [Description("Delta Counter (16-bit) without Time")]DeltaCounterException16=4,
        /// <summary>Frozen Counter Event (32-bit) with Time</summary>
        [Description("Frozen Counter Exception (32-bit) with Time")]FrozenCounterException32Time=5,
        /// <summary>Frozen Counter Event (16-bit) with Time</summary>
        [Description("Frozen Counter (16-bit) with Time")]FrozenCounterException16Time=6,
        /// <summary>Frozen Delta Counter Event (32-bit) with Time</summary>
        [Description("Delta Counter (32-bit) with Time")]DeltaCounterException32Time=7,
        /// <summary>Frozen Delta Counter Event (16-bit) with Time</summary>
        [Description("Delta Counter (16-bit) with Time")]DeltaCounterException16Time=8
    }
}
