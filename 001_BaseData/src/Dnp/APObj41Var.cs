using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 41 Variations</summary>
    public enum APObj41Var
    {
        /// <summary>Any</summary>
        [Description("Any")][System.ComponentModel.Browsable(false)]Any=0,
        /// <summary>Analog Output Block (32-bit)</summary>
        [Description("Analog Output Block (32-bit)")]AnalogOutputBlock32=1,
        /// <summary>Analog Output Block (16-bit)</summary>
        [Description("Analog Output Block (16-bit)")]AnalogOutputBlock16=2,
        /// <summary>Analog Output Block (Short)</summary>
        [Description("Analog Output Block (Short Float)")]AnalogOutputBlockFloat=3,
        /// <summary>Analog Output Block (Long)</summary>
        [Description("Analog Output Block (Long Float)")]AnalogOutputBlockDouble=4
    }
}
