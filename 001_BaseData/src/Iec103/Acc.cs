using System.ComponentModel;

namespace BaseData.Iec103
{
    /// <summary>
    /// 故障通道(ACC)
    /// </summary>
    [Description("Actual Channel")]
	public enum Acc
    {
        /// <summary>
        /// 没有与指定的故障联系起来的通道
        /// </summary>
        [Description("global")]
        Global = 0,
        /// <summary>
        /// 电流 IL1
        /// </summary>
        [Description("I(L1)")]
        IL1 = 1,
        /// <summary>
        /// 电流 IL2
        /// </summary>
        [Description("I(L2)")]
        IL2 = 2,
        /// <summary>
        /// 电流 IL3
        /// </summary>
        [Description("I(L3)")]
        IL3 = 3,
        /// <summary>
        /// 电流
        /// </summary>
        [Description("I(LN)")]
        Iln = 4,
        /// <summary>
        /// 电压 VL1E
        /// </summary>
        [Description("V(L1E)")]
        VL1E = 5,
        /// <summary>
        /// 电压 VL2E
        /// </summary>
        [Description("V(L2E)")]
        VL2E = 6,
        /// <summary>
        /// 电压 VL3E
        /// </summary>
        [Description("V(L3E)")]
        VL3E = 7,
        /// <summary>
        /// 电压 VEN
        /// </summary>
        [Description("V(EN)")]
        Ven = 8,
    }
}
