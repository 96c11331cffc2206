using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 34 Variations</summary>
    public enum APObj34Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Analog Deadband</summary>
        [Description("Analog Deadband (16-bit)")]AnalogDeadBand16=1,
        /// <summary>Analog Deadband (32-bit)</summary>
        [Description("Analog Deadband (32-bit)")]AnalogDeadBand32=2,
        /// <summary>Analog Deadband (Short)</summary>
        [Description("Analog Deadband (Short Float)")]AnalogDeadBandFloat=3
    }
}
