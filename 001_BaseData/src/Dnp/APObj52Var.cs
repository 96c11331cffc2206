using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 52 Variations</summary>
    public enum APObj52Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Delay Coarse</summary>
        [Description("Time Delay Course")]TimeDelayCourse=1,
        /// <summary>Delay Fine</summary>
        [Description("Time Delay Fine")]TimeDelayFine=2
    }
}
