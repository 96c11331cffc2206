using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 13 Variations</summary>
    public enum APObj13Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Command Status without Time</summary>
        [Description("Command Status without Time")]CommandStatus=1,
        /// <summary>Command Status with Time</summary>
        [Description("Command Status with Time")]CommandStatusTime=2
    }
}
