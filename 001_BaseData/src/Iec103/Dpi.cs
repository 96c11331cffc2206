using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData.Iec103
{
    /// <summary>
    /// 双点信息(DPI)
    /// </summary>
    [XmlType(TypeName = "Dpi103")]
    [Description("Double Point Information")]
    public enum Dpi
    {
        /// <summary>
        /// 不用
        /// </summary>
        [Browsable(false)]
        [Description("Not Used")]
        Intermediate = 0,
        /// <summary>
        /// 分
        /// </summary>
        [Description("Off")]
        Off = 1,
        /// <summary>
        /// 合
        /// </summary>
        [Description("On")]
        On = 2,
        /// <summary>
        /// 不用
        /// </summary>
        [Description("Not Used")]
        [Browsable(false)]
        Indeterminate = 3,
    }
}
