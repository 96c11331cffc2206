using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 30 Variations</summary>
    public enum APObj30Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Analog Input (32-bit)</summary>
        [Description("Analog (32-bit)")]Analog32=1,
        /// <summary>Analog Input (16-bit)</summary>
        [Description("Analog (16-bit)")]Analog16=2,
        /// <summary>Analog Input (32-bit) without Flag</summary>
        [Description("Analog (32-bit) without Flag")]Analog32Noflag=3,
        /// <summary>Analog Input (16-bit) without Flag</summary>
        [Description("Analog (16-bit) without Flag")]Analog16Noflag=4,
        /// <summary>Analog Input (Short)</summary>
        [Description("Analog (Short Float)")]AnalogFloat=5,
        /// <summary>Analog Input (Long)</summary>
        [Description("Analog (Long Float)")]AnalogDouble=6
    }
}
