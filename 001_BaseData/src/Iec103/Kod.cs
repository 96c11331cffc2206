using System.ComponentModel;

namespace BaseData.Iec103
{
    /// <summary>
    /// 描述种类(KOD)
    /// </summary>
    [Description("Kind of Description")]
	public enum Kod
    {
        /// <summary>
        /// Zero has no description and is the default of a new field, so it stands for an unset
        /// kind. Codes 4, 11 and 15 to 18 are skipped, so those bytes cast to unnamed values.
        /// Members without a Description attribute show their bare name in the grid. The member
        /// named Description shares its name with the attribute but is only an ordinary enum value
        /// of 10.
        /// </summary>
        None = 0,
        /// <summary>
        /// 当前值
        /// </summary>
        [Description("Actual Value")]
        ActualValue = 1,
        /// <summary>
        /// 缺省值
        /// </summary>
        [Description("Default Value")]
        DefaultValue = 2,
        /// <summary>
        /// 范围
        /// </summary>
        Range = 3,
        /// <summary>
        /// 精度
        /// </summary>
        Precision = 5,
        /// <summary>
        /// 倍数
        /// </summary>
        Factor = 6,
        /// <summary>
        /// 百分比参照值
        /// </summary>
        [Description("Percent Reference")]
        PercentReference = 7,
        /// <summary>
        /// 枚举
        /// </summary>
        Enumeration = 8,
        /// <summary>
        /// 物理单位
        /// </summary>
        Dimension = 9,
        /// <summary>
        /// 描述
        /// </summary>
        Description = 10,
        /// <summary>
        /// 口令写入
        /// </summary>
        [Description("Password Entry")]
        PasswordEntry = 12,
        /// <summary>
        /// 只读
        /// </summary>
        [Description("Is Read Only")]
        ReadOnly = 13,
        /// <summary>
        /// 只写入
        /// </summary>
        [Description("Is Write Only")]
        WriteOnly = 14,
        /// <summary>
        /// 特征功能类型和信息编号
        /// </summary>
        [Description("Corresponding Function Type and Information Number")]
        CorrespondingFunctionInformation = 19,
        /// <summary>
        /// 特征事件
        /// </summary>
        [Description("Corresponding Event")]
        CorrespondingEvent = 20,
        /// <summary>
        /// 枚举文本数组
        /// </summary>
        [Description("Enumerated Text Array")]
        EnumeratedTextArray = 21,
        /// <summary>
        /// 枚举值数组
        /// </summary>
        [Description("Enumerated Value Array")]
        EnumeratedValueArray = 22,
        /// <summary>
        /// 相关条目
        /// </summary>
        [Description("Related Entries")]
        RelatedEntries = 23,
    }
}
