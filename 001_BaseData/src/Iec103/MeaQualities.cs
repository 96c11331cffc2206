using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Iec103
{
    /// <summary>
    /// 遥测值及品质描述符 (MEA QUALITIES) 
    /// </summary>
    [Description("Quality")]
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Flags()]
	public enum MeaQualities
    {
        /// <summary>
        /// 溢出,正确
        /// </summary>
        [PropertyValueDisplayedAs("Overflow", "No Overflow")]
        OV = 0x01,
        /// <summary>
        /// 无效,有效
        /// </summary>
        [PropertyValueDisplayedAs("Invalid", "Valid")]
        [Description("Invalid")]
        ER = 0x02,
        /// <summary>
        /// 保留
        /// </summary>
        [Description("Reserved")]
        [Browsable(false)]
        Res = 4,
    }
}
