using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 4 Variations</summary>
    public enum APObj4Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Input Event without Time</summary>
        [Description("Binary Exception (2-bit) without Time")]BinaryException2=1,
        /// <summary>Binary Input Event with Time</summary>
        [Description("Binary Exception (2-bit) with Time")]BinaryExceptionTime2=2,
        /// <summary>Binary Input Event with Relative Time</summary>
        [Description("Binary Exception (2-bit) with Relative Time")]BinaryExceptionRelative2=3
    }
}
