using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 2 Variations</summary>
    public enum APObj2Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Input Event without Time</summary>
        [Description("Binary Exception without Time")]BinaryException=1,
        /// <summary>Binary Input Event with Time</summary>
        [Description("Binary Exception with Time")]BinaryExceptionTime=2,
        /// <summary>Binary Input Event with Relative Time</summary>
        [Description("Binary Exception with Relative Time")]BinaryExceptionRelative=3
    }
}
