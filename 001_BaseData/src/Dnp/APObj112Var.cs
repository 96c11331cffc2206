using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 112 Variations</summary>
    public enum APObj112Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0
    }
}
