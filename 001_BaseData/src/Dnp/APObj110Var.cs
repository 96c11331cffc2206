using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 110 Variations</summary>
    public enum APObj110Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0
    }
}
