using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 113 Variations</summary>
    public enum APObj113Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0
    }
}
