using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 101 Variations</summary>
    public enum APObj101Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Small-Packed BCD</summary>
        [Description("Small-Packed BCD")]SmallBcd=1,
        /// <summary>Medium-Packed BCD</summary>
        [Description("Medium-Packed BCD")]MediumBcd=2,
        /// <summary>Large-Packed BCD</summary>
        [Description("Large-Packed BCD")]LargeBcd=3
    }
}
