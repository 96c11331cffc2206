using System;
using System.ComponentModel;

namespace BaseData.Iec103
{
    /// <summary>
    /// Function type byte of a 103 address. Only the listed codes have names; any other byte still
    /// casts to this enum without error. None is hidden from the property grid because zero is not
    /// a selectable type. The values fit in one byte, 0 to 255.
    /// </summary>
    public enum FunctionType
    {
        /// <summary>
        /// 无
        /// </summary>
        [Browsable(false)]
        None = 0,
        /// <summary>
        /// 方向距离保护t(z)
        /// </summary>
        [Description("Distance Protection t(z)")]
        FunType128 = 128,
        /// <summary>
        /// 过电流保护|>>
        /// </summary>
        [Description("Overcurrent Protection |>>")]
        FunType160 = 160,
        /// <summary>
        /// 变压器差动保护d|T
        /// </summary>
        [Description("Transformer Differential Protection d|T")]
        FunType176 = 176,
        /// <summary>
        /// 线路差动保护d|L
        /// </summary>
        [Description("Line Differential Protection d|L")]
        FunType192 = 192,
        /// <summary>
        /// 一般功能类型GEN
        /// </summary>
        [Description("Generic Function Type GEN")]
        FunType254 = 254,
        /// <summary>
        /// 全局功能类型GLB
        /// </summary>
        [Description("Global Function Type GLB")]
        FunType255 = 255
    }
}
