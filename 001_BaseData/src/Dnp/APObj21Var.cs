using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 21 Variations</summary>
    public enum APObj21Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Frozen Counter (32-bit)</summary>
        [Description("Frozen Counter (32-bit)")]FrozenCounter32=1,
        /// <summary>Frozen Counter (16-bit)</summary>
        [Description("Frozen Counter (16-bit)")]FrozenCounter16=2,
        /// <summary>Frozen Delta Counter (32-bit)</summary>
        [Description("Frozen Delta Counter (32-bit)")]FrozenDeltaCounter32=3,
        /// <summary>Frozen Delta Counter (16-bit)</summary>
        [Description("Frozen Delta Counter (16-bit)")]FrozenDeltaCounter16=4,
        /// <summary>Frozen Counter (32-bit) with Time of Freeze</summary>
        [Description("Frozen Counter (32-bit) with Time of Freeze")]FrozenCounter32Time=5,
        /// <summary>Frozen Counter (16-bit) with Time of Freeze</summary>
        [Description("Frozen Counter (16-bit) with Time of Freeze")]FrozenCounter16Time=6,
        /// <summary>Frozen Delta Counter (32-bit) with Time of Freeze</summary>
        [Description("Frozen Delta Counter (32-bit) with Time of Freeze")]FrozenDeltaCounter32Time=7,
        /// <summary>Frozen Delta Counter (16-bit) with Time of Freeze</summary>
        [Description("Frozen Delta Counter (16-bit) with Time of Freeze")]FrozenDeltaCounter16Time=8,
        /// <summary>Frozen Counter (32-bit) without Flag</summary>
        [Description("Frozen Counter (32-bit) without Flag")]FrozenCounter32Noflag=9,
        /// <summary>Frozen Counter (16-bit) without Flag</summary>
        [Description("Frozen Counter (16-bit) without Flag")]FrozenCounter16Noflag=10,
        /// <summary>Frozen Delta Counter (32-bit) without Flag</summary>
        [Description("Frozen Delta Counter (32-bit) without Flag")]FrozenDeltaCounter32Noflag=11,
        /// <summary>Frozen Delta Counter (16-bit) without Flag</summary>
        [Description("Frozen Delta Counter (16-bit) without Flag")]FrozenDeltaCounter16Noflag=12
    }
}
