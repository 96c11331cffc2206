using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 22 Variations</summary>
    public enum APObj22Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Counter Event (32-bit) without Time</summary>
        [Description("Binary Counter Exception (32-bit) without Time")]BinaryCounterException32=1,
        /// <summary>Binary Counter Event (16-bit) without Time</summary>
        [Description("Binary Counter (16-bit) without Time")]BinaryCounterException16=2,
        /// <summary>Delta Counter Event (32-bit) without Time</summary>
        [Description("Delta Counter (32-bit) without Time")]DeltaCounterException32=3,
        /// <summary>Delta Counter Event (16-bit) without Time</summary>
        [Description("Delta Counter (16-bit) without Time")]DeltaCounterException16=4,
        /// <summary>Binary Counter Event (32-bit) with Time</summary>
        [Description("Binary Counter Exception (32-bit) with Time")]BinaryCounterException32Time=5,
        /// <summary>Binary Counter Event (16-bit) with Time</summary>
        [Description("Binary Counter (16-bit) with Time")]BinaryCounterException16Time=6,
        /// <summary>Delta Counter Event (32-bit) with Time</summary>
        [Description("Delta Counter (32-bit) with Time")]DeltaCounterException32Time=7,
        /// <summary>Delta Counter Event (16-bit) with Time</summary>
        [Description("Delta Counter (16-bit) with Time")]DeltaCounterException16Time=8
    }
}
