using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 51 Variations</summary>
    public enum APObj51Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Time And Date CTO</summary>
        [Description("Time and Date CTO")]TimeDateCto=1,
        /// <summary>Unsynch Time And Date CTO</summary>
        [Description("Time and Date CTO Un-synchronized")]TimeDateCtoUNSynch=2
    }
}
