using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 122 Variations</summary>
    public enum APObj122Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Protocol Statistic Exception (32-bit) without Time</summary>
        [Description("Protocol Statistic Exception (32-bit) without Time")]StatisticException32=1,
        /// <summary>Protocol Statistic Exception (32-bit) with Time</summary>
        [Description("Protocol Statistic Exception (32-bit) with Time")]StatisticException32Time=2
    }
}
