using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 12 Variations</summary>
    public enum APObj12Var
    {
        /// <summary>Any</summary>
        [Description("Any")][System.ComponentModel.Browsable(false)]Any=0,
        /// <summary>Control Relay Output Blocks</summary>
        [Description("Control Relay Output Block")]ControlRelayOutputBlock=1,
        /// <summary>Pattern Control Block</summary>
        [Description("Pattern Control Block")]PatternControlBlock=2,
        /// <summary>Pattern Mask</summary>
        [Description("Pattern Mask")]PatternMask=3
    }
}
