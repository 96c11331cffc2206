using System;

namespace BaseData.Iec104
{
    /// <summary>
    /// U格式的命令
    /// </summary>
    [Flags()]
    public enum UFormatTypes
    {
        /// <summary>
        /// These are the bit positions within the U-format control octet, so several can be tested
        /// with a mask. None means no U command bit is set.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// 启动命令
        /// </summary>
        StartDTAct = 0x04,
        /// <summary>
        /// 启动响应命令
        /// </summary>
        StartDTCon = 0x08,
        /// <summary>
        /// 停止命令
        /// </summary>
        StopDTAct = 0x10,
        /// <summary>
        /// 停止响应命令
        /// </summary>
        StopDTCon = 0x20,
        /// <summary>
        /// 测试命令
        /// </summary>
        TestFRAct = 0x40,
        /// <summary>
        /// 测试确认命令
        /// </summary>
        TestFRCon = 0x80
    }
}
