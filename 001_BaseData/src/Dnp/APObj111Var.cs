using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 111 Variations</summary>
    public enum APObj111Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0
    }
}
