using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 20 Variations</summary>
    public enum APObj20Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Counter (32-bit)</summary>
        [Description("Binary Counter (32-bit)")]BinaryCounter32=1,
        /// <summary>Binary Counter (16-bit)</summary>
        [Description("Binary Counter (16-bit)")]BinaryCounter16=2,
        /// <summary>Delta Counter (32-bit)</summary>
        [Description("Delta Counter (32-bit)")]DeltaCounter32=3,
        /// <summary>Delta Counter (16-bit)</summary>
        [Description("Delta Counter (16-bit)")]DeltaCounter16=4,
        /// <summary>Binary Counter (32-bit) without Flag</summary>
        [Description("Binary Counter (32-bit) without Flag")]BinaryCounter32Noflag=5,
        /// <summary>Binary Counter (16-bit) without Flag</summary>
        [Description("Binary Counter (16-bit) without Flag")]BinaryCounter16Noflag=6,
        /// <summary>Delta Counter (32-bit) without Flag</summary>
        [Description("Delta Counter (32-bit) without Flag")]DeltaCounter32Noflag=7,
        /// <summary>Delta Counter (16-bit) without Flag</summary>
        [Description("Delta Counter (16-bit) without Flag")]DeltaCounter16Noflag=8
    }
}
