using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 60 Variations</summary>
    public enum APObj60Var
    {
        /// <summary>None</summary>
        [System.ComponentModel.Browsable(false)]None=0,
        /// <summary>Class 0</summary>
        [Description("Class 0")]Class0=1,
        /// <summary>Class 1</summary>
        [Description("Class 1")]Class1=2,
        /// <summary>Class 2</summary>
        [Description("Class 2")]Class2=3,
        /// <summary>Class 3</summary>
        [Description("Class 3")]Class3=4
    }
}
