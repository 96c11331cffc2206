using BaseData.Iec101;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData.Iec103
{
    /// <summary>
    /// 类型标识(TI)
    /// </summary>
    [Description("Type Identification")]
    [XmlType(TypeName = "TypeIdent103")]
	public enum TypeIdentification
    {

        /// <summary>
        /// 未定义
        /// </summary>
        [Description("Not Defined")]
        M_Tid_0 = 0,
        /// <summary>
        /// 带时标报文
        /// </summary>
        [Description("Time-Tagged Message")]
        [Class(ClassType.Class1)]
        M_Tid_1 = 0x01,
        /// <summary>
        /// 带相对时间的时标报文
        /// </summary>
        [Description("Time-Tagged Message with Relative Time")]
        [Class(ClassType.Class1)]
        M_Tid_2 = 0x02,
        /// <summary>
        /// 测量值Ⅰ
        /// </summary>
        [Description("Measurands I")]
        [Class(ClassType.Class1)]
        M_Tid_3 = 0x03,
        /// <summary>
        /// 带相对时间的时标遥测值
        /// </summary>
        [Description("Time-Tagged Measurands with Relative Time")]
        [Class(ClassType.Class1)]
        M_Tid_4 = 4,
        /// <summary>
        /// 标识
        /// </summary>
        [Description("Identification")]
        [Class(ClassType.Class1)]
        M_Tid_5 = 5,
        /// <summary>
        /// 时间同步
        /// </summary>
        [Description("Time Synchronization")]
        M_Tid_6 = 6,
        /// <summary>
        /// 总查询的结束
        /// </summary>
        [Description("General Interrogation Termination")]
        [Class(ClassType.Class1)]
        M_Tid_8 = 8,
        /// <summary>
        /// 遥测值Ⅱ
        /// </summary>
        [Description("Measurands II")]
        [Class(ClassType.Class1)]
        M_Tid_9 = 9,
        /// <summary>
        /// 通用分类数据
        /// </summary>
        [Description("Generic Data")]
        M_Tid_10 = 10,
        /// <summary>
        /// 通用分类标识
        /// </summary>
        [Description("Generic Identification")]
        M_Tid_11 = 11,
        /// <summary>
        /// 记录的故障列表
        /// </summary>
        [Description("List of Recorded Disturbances")]
        [Class(ClassType.Class1)]
        M_Tid_23 = 23,
        /// <summary>
        /// 一个通道传输的故障数据的准备
        /// </summary>
        [Description("Ready for Transmission of Disturbance Data")]
        [Class(ClassType.Class1)]
        M_Tid_26 = 26,
        /// <summary>
        /// 传送一个通道的准备就绪
        /// </summary>
        [Description("Ready for Transmission of a Channel")]
        [Class(ClassType.Class1)]
        M_Tid_27 = 27,
        /// <summary>
        /// 传送电量的准备就绪
        /// </summary>
        [Description("Ready for Transmission of Tags")]
        [Class(ClassType.Class1)]
        M_Tid_28 = 28,
        /// <summary>
        /// 电量的传送
        /// </summary>
        [Description("Transmission of Tags")]
        [Class(ClassType.Class1)]
        M_Tid_29 = 29,
        /// <summary>
        /// 故障数据的传送
        /// </summary>
        [Description("Transmission of Disturbance Data")]
        [Class(ClassType.Class1)]
        M_Tid_30 = 30,
        /// <summary>
        /// 传送的结束
        /// </summary>
        [Description("End of Transmission")]
        [Class(ClassType.Class1)]
        M_Tid_31 = 31,


        /// <summary>
        /// 未定义
        /// </summary>
        [Description("Not Defined")]
        C_Tid_0 = 0,
        /// <summary>
        /// 时间同步
        /// </summary>
        [Description("Time Synchronization")]
        C_Tid_6 = 6,
        /// <summary>
        /// 总查询指令
        /// </summary>
        [Description("General Interrogation")]
        C_Tid_7 = 7,
        /// <summary>
        /// 通用分类数据
        /// </summary>
        [Description("Generic Data")]
        C_Tid_10 = 0x0a,
        /// <summary>
        /// 一般命令
        /// </summary>
        [Description("General Command")]
        C_Tid_20 = 20,
        /// <summary>
        /// 通用命令
        /// </summary>
        [Description("Generic Command")]
        C_Tid_21 = 21,
        /// <summary>
        /// 命令故障数据的传送
        /// </summary>
        [Description("Order for Disturbance Data Transmission")]
        C_Tid_24 = 24,
        /// <summary>
        /// 故障数据传送的响应（认可）
        /// </summary>
        [Description("Acknowledgement for Disturbance Data Transmission")]
        C_Tid_25 = 25
    }
}
