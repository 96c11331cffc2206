using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData.Iec103
{
    /// <summary>
    /// Cause of transmission for IEC 60870-5-103. Monitor-direction members (M_) and
    /// control-direction members (C_) share numeric values, for example M_Cot8 and C_Cot8 are both
    /// 8. Because of that, parsing or Enum.ToString on a value returns whichever name the runtime
    /// picks, so the direction of the frame has to decide which meaning applies. The XmlType name
    /// keeps this type apart from causes of other protocols when serialized. Values 13 to 19 and 22
    /// to 30 have no member here, so a cast of such a byte yields an unnamed value.
    /// </summary>
    [XmlType(TypeName = "Cause103")]
    public enum Cause
    {
        /// <summary>
        /// 未定义
        /// </summary>
        [Description("Not Defined")]
        M_Cot0 = 0,
        /// <summary>
        /// 自发
        /// </summary>
        [Description("Spontaneous")]
        M_Cot1 = 1,
        /// <summary>
        /// 循环
        /// </summary>
        [Description("Cyclic")]
        M_Cot2 = 2,
        /// <summary>
        /// 复位FCB
        /// </summary>
        [Description("Reset Frame Count Bit (FCB)")]
        M_Cot3 = 3,
        /// <summary>
        /// 复位CU
        /// </summary>
        [Description("Reset Communications Unit (CU)")]
        M_Cot4 = 4,
        /// <summary>
        /// 启动/重新启动
        /// </summary>
        [Description("Start/Restart")]
        M_Cot5 = 5,
        /// <summary>
        /// 上电
        /// </summary>
        [Description("Power On")]
        M_Cot6 = 6,
        /// <summary>
        /// 测试方式
        /// </summary>
        [Description("Test Mode")]
        M_Cot7 = 7,
        /// <summary>
        /// 时间同步
        /// </summary>
        [Description("Time Synchronization")]
        M_Cot8 = 8,
        /// <summary>
        /// 总召唤
        /// </summary>
        [Description("General Interrogation")]
        M_Cot9 = 9,
        /// <summary>
        /// 总召唤终止
        /// </summary>
        [Description("Termination of General Interrogation")]
        M_Cot10 = 10,
        /// <summary>
        /// 当地操作
        /// </summary>
        [Description("Local Operation")]
        M_Cot11 = 11,
        /// <summary>
        /// 远方操作
        /// </summary>
        [Description("Remote Operation")]
        M_Cot12 = 12,
        /// <summary>
        /// 命令的正确认定
        /// </summary>
        [Description("Positive Ack of Command")]
        M_Cot20 = 20,
        /// <summary>
        /// 命令的错误认定
        /// </summary>
        [Description("Negative Ack of Command")]
        M_Cot21 = 21,
        /// <summary>
        /// 故障数据传输
        /// </summary>
        [Description("Transmission of Disturbance Data")]
        M_Cot31 = 31,
        /// <summary>
        /// 写命令的正确认定
        /// </summary>
        [Description("Positive Ack of Generic Write Command")]
        M_Cot40 = 40,
        /// <summary>
        /// 写命令的错误认定
        /// </summary>
        [Description("Negative Ack of Generic Write Command")]
        M_Cot41 = 41,
        /// <summary>
        /// 通用分类读命令的有效数据响应
        /// </summary>
        [Description("Valid Data Response to Generic Read Command")]
        M_Cot42 = 42,
        /// <summary>
        /// 通用分类读命令的无效数据响应
        /// </summary>
        [Description("Invalid Data Response to Generic Read Command")]
        M_Cot43 = 43,
        /// <summary>
        /// 通用分类写确认
        /// </summary>
        [Description("Generic Write Confirmation")]
        M_Cot44 = 44,

        /// <summary>
        /// 时间同步
        /// </summary>
        [Description("Time Synchronization")]
        C_Cot8 = 8,
        /// <summary>
        /// 总召唤的理由
        /// </summary>
        [Description("Initiation of General Interrogation")]
        C_Cot9 = 9,
        /// <summary>
        /// 一般命令
        /// </summary>
        [Description("General Command")]
        C_Cot20 = 20,
        /// <summary>
        /// 故障数据传输
        /// </summary>
        [Description("Transmission of Disturbance Data")]
        C_Cot31 = 31,
        /// <summary>
        /// 通用分类写命令
        /// </summary>
        [Description("Generic Write Command")]
        C_Cot40 = 40,
        /// <summary>
        /// 通用分类读命令
        /// </summary>
        [Description("Generic Read Command")]
        C_Cot42 = 42
    }
}
