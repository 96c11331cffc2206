using System.ComponentModel;

namespace BaseData.Messages
{
    /// <summary>
    /// 协议数据包的类型
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Zero is the normal data frame and also the default for a new record. Monitor is hidden
        /// from the property grid, so users cannot select it.
        /// </summary>
        Message = 0,
        Timeout = 1,
        Event = 2,
        Modem = 3,
        /// <summary>
        /// 错误响应
        /// </summary>
        [Description("Bad Response")]
        BadResponse = 4,
        /// <summary>
        /// 监视数据
        /// </summary>
        [Browsable(false)]
        Monitor = 5
    }
}
