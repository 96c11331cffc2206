using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 121 Variations</summary>
    public enum APObj121Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Protocol Statistic (32-bit)</summary>
        [Description("Protocol Statistic (32-bit)")]Statistic32=1
    }
}
