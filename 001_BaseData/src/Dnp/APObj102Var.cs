using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 102 Variations</summary>
    public enum APObj102Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any = 0,
        /// <summary>Byte Value</summary>
        [Description("Byte Value")]Byte = 1
    }
}
