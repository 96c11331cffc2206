using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 50 Variations</summary>
    public enum APObj50Var
    {
        /// <summary>Any</summary>
        [Description("Any")]Any=0,
        /// <summary>Time And Date</summary>
        [Description("Time and Date")]TimeDate=1,
        /// <summary>Time And Date With Interval</summary>
        [Description("Time and Date with Interval")]TimeDateInterval=2,
        /// <summary>Last Recorded Time</summary>
        [Description("Last Recorded Time")]LastRecordedTime=3
    }
}
