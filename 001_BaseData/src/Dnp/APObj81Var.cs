using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 81 Variations</summary>
    public enum APObj81Var
    {
        /// <summary>None</summary>
        [System.ComponentModel.Browsable(false)]None=0,
        /// <summary>Storage Object</summary>
        [Description("Storage Object")]StorageObject=1
    }
}
