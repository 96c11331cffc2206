using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData.Iec103
{
    /// <summary>
    /// 双命令(DCO)
    /// </summary>
    [Description("Double Command")]
    [XmlType(TypeName = "Dco103")]
	public enum Dco
    {
        /// <summary>
        /// 不使用
        /// </summary>
        [Description("Not Used")]
        [Browsable(false)]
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
        /// 不使用
        /// </summary>
        [Description("Not Used")]
        [Browsable(false)]
        Indeterminate = 3,
    }
}
