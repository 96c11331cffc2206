using System.ComponentModel;

namespace BaseData.Messages
{
    /// <summary>
    /// 协议数据包的传送方向
    /// </summary>
	public enum MessageDirection
    {
        /// <summary>
        /// 主站到从站
        /// </summary>
        [Description("Master to Slave")]
        MasterSlave = 0,
        /// <summary>
        /// 从站到主站
        /// </summary>
        [Description("Slave to Master")]
        SlaveMaster = 1,
        /// <summary>
        /// 无
        /// </summary>
        [Browsable(false)]
        None = 2
    }
}
