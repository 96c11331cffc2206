using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 1 Variations</summary>
    public enum APObj1Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Input</summary>
        [Description("Binary Input")]BinaryInput=1,
        /// <summary>Binary Input with Status</summary>
        [Description("Binary Input with Status")]BinaryInputStatus=2
    }
}
