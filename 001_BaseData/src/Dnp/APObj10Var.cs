using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 10 Variations</summary>
    public enum APObj10Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Binary Output</summary>
        [Description("Binary Output")]BinaryOutput=1,
        /// <summary>Binary Output with Status</summary>
        [Description("Binary Output with Status")]BinaryOutputStatus=2
    }
}
