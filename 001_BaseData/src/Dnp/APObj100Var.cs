using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 100 Variations</summary>
    public enum APObj100Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Short Floating Point</summary>
        [Description("Short Floating Point")]Float=1,
        /// <summary>Long Floating Point</summary>
        [Description("Long Floating Point")]Double=2,
        /// <summary>Extended Floating Point</summary>
        [Description("Extended Floating Point")]Extended=3
    }
}
