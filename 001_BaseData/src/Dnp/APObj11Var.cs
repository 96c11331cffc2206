using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 11 Variations</summary>
    public enum APObj11Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Output Event without Time</summary>
        [Description("Binary Output Event without Time")]BinaryException=1,
        /// <summary>Binary Output Event with Time</summary>
        [Description("Binary Output Event with Time")]BinaryExceptionTime=2
    }
}
