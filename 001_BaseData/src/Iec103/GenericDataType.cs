using System.ComponentModel;

namespace BaseData.Iec103
{
    /// <summary>
    /// 数据(DATA TYPE)
    /// </summary>
    [Description("Data Type")]
	public enum GenericDataType
    {
        /// <summary>
        /// 无数据
        /// </summary>
        [Description("No Data")]
        NoData = 0,
        /// <summary>
        /// Ascii
        /// </summary>
        [Description("Ascii")]
        Ascii = 1,
        /// <summary>
        /// 有符合比特流
        /// </summary>
        [Description("Packed Bit Stream")]
        PackedBitStream = 2,
        /// <summary>
        /// 无符合整数
        /// </summary>
        UI = 3,
        /// <summary>
        /// 带符合整数
        /// </summary>
        I = 4,
        /// <summary>
        /// 无符合浮点数
        /// </summary>
        UF = 5,
        /// <summary>
        /// 带符合浮点数
        /// </summary>
        F = 6,
        /// <summary>
        /// 浮点数
        /// </summary>
        Float = 7,
        /// <summary>
        /// 双精度浮点数
        /// </summary>
        Double = 8,
        /// <summary>
        /// 双点信息
        /// </summary>
        [Description("Double Point Information")]
        DoublePointInformation = 9,
        /// <summary>
        /// 单点信息
        /// </summary>
        [Description("Single Point Information")]
        SinglePointInformation = 10,
        /// <summary>
        /// 双点信息与瞬时状态、通讯错误共存
        /// </summary>
        [Description("Double Point Information with Transient and Error")]
        DoublePointTransientError = 11,
        /// <summary>
        /// 遥测值及品质指示符
        /// </summary>
        [Description("Measurand with Quality Descriptor")]
        MeasurandQuality = 12,
        /// <summary>
        /// 二进制时间
        /// </summary>
        [Description("Binary Time")]
        BinaryTime = 14,
        /// <summary>
        /// 通用识别号
        /// </summary>
        [Description("Generic Identification Number")]
        GenericIdentificationNumber = 15,
        /// <summary>
        /// 相对时间
        /// </summary>
        [Description("Relative Time")]
        RelativeTime = 16,
        /// <summary>
        /// 功能类型和信息编号
        /// </summary>
        [Description("Function Type and Information Number")]
        FunctionInformation = 17,
        /// <summary>
        /// 带时标报文
        /// </summary>
        [Description("Time Tagged Message")]
        TimeTagged = 18,
        /// <summary>
        /// 带相对时间的时标报文
        /// </summary>
        [Description("Time Tagged Message with Relative Time")]
        TimeTaggedRelative = 19,
        /// <summary>
        /// 带相对时间的时标遥测值
        /// </summary>
        [Description("Time Tagged Measurand with Relative Time")]
        TimeTaggedMeasurandRelative = 20,
        /// <summary>
        /// 外部标识
        /// </summary>
        [Description("External Text Number")]
        ExternalText = 21,
        /// <summary>
        /// 通用应答码
        /// </summary>
        [Description("Generic Reply Code")]
        GenericReply = 22,
        /// <summary>
        /// 数据结构
        /// </summary>
        [Description("Data Structure")]
        DataStructure = 23,
        /// <summary>
        /// 索引
        /// </summary>
        Index = 24
    }
}
