using System;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;

namespace BaseData.Iec103
{
    /// <summary>
    /// 故障状态(SOF)
    /// </summary>
	[Description("Status of Fault")]
    [PropertyLook(typeof(PropertyCheckboxLook))]
    [PropertyFeel("checkbox")]
    [Flags()]
    public enum Sof
    {
        /// <summary>
        /// 一个带有跳闸调用的故障
        /// </summary>
		[Description("Recorded Fault With Trip")]
        TP = 0x01,
        /// <summary>
        /// 当前正在传送
        /// </summary>
        [Description("Currently being Transmitting")]
        TM = 0x02,
        /// <summary>
        /// 测试方式
        /// </summary>
        [Description("Test Mode")]
        Test = 0x04,
        /// <summary>
        /// 事件引发的其它指明
        /// </summary>
        [Description("Initiated by Other events")]
        OtherEV = 0x08,
    }
}
