using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 3 Variations</summary>
    public enum APObj3Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Input</summary>
        [Description("Binary Input (2-bit)")]BinaryInput2=1,
        /// <summary>Binary Input with Status</summary>
        [Description("Binary Input (2-bit) with Status")]BinaryInputStatus2=2
    }
}
