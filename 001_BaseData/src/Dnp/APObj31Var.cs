using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 31 Variations</summary>
    public enum APObj31Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Frozen Analog Input (32-bit)</summary>
        [Description("Frozen Analog (32-bit)")]FrozenAnalog32=1,
        /// <summary>Frozen Analog Input (16-bit)</summary>
        [Description("Frozen Analog (16-bit)")]FrozenAnalog16=2,
        /// <summary>Frozen Analog Input (32-bit) with Time of Freeze</summary>
        [Description("Frozen Analog (32-bit) with Time of Freeze")]FrozenAnalog32Time=3,
        /// <summary>Frozen Analog Input (16-bit) with Time of Freeze</summary>
        [Description("Frozen Analog (16-bit) with Time of Freeze")]FrozenAnalog16Time=4,
        /// <summary>Frozen Analog Input (32-bit) without Flag</summary>
        [Description("Frozen Analog (32-bit) without Flag")]FrozenAnalog32Noflag=5,
        /// <summary>Frozen Analog Input (16-bit) without Flag</summary>
        [Description("Frozen Analog (16-bit) without Flag")]FrozenAnalog16Noflag=6,
        /// <summary>Frozen Analog Input (Short)</summary>
        [Description("Frozen Analog (Short Float)")]FrozenAnalogFloat=7,
        /// <summary>Frozen Analog Input (Long)</summary>
        [Description("Frozen Analog (Long Float)")]AnalogDouble=8
    }
}
