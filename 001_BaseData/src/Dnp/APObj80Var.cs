using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 80 Variations</summary>
    public enum APObj80Var
    {
        /// <summary>None</summary>
        [System.ComponentModel.Browsable(false)]None=0,
        /// <summary>Internal Indications</summary>
        [Description("Internal Indications")]InternalIndications=1
    }
}
