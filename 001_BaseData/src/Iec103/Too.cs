/*
 * Enumerates the type-of-order codes used in IEC 60870-5-103 disturbance-data transfer, and gives
 * each code a display text through its Description attribute. Codes 1 to 3 select, request or
 * abort a fault record, 8 and 9 request or abort a channel, 16 and 17 request or abort the tags,
 * and 24 asks for the list of recorded faults. Codes 32 to 40 are end-of-transmission indications
 * in three groups of three, for fault data, channels and tags. Each group is ordered as ended
 * normally, aborted by the control system, then aborted by the protection equipment. Codes 64 to
 * 69 report fault, channel and tag transfers as success and failure pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BaseData.Iec103
{
    /// <summary>
    /// The values are sparse, so casting an unlisted code such as 4 or 50 still gives a Too, but
    /// that value matches no named member and has no Description.
    /// </summary>
    [Description("Type of Order")]
    public enum Too
    {
        /// <summary>
        /// Zero means no order and is also what default(Too) yields; Browsable(false) keeps it out
        /// of property-grid value lists, so users cannot pick it as a code.
        /// </summary>
        [Browsable(false)]
        None = 0,
        /// <summary>
        /// 指定故障的选择
        /// </summary>
        [Description("Selection of fault")]
        Select = 1,
        /// <summary>
        /// 编码完成的故障数据请求
        /// </summary>
        [Description("Request Disturbance Data")]
        RequestDisturbanceData = 2,
        /// <summary>
        /// 放弃故障数据
        /// </summary>
        [Description("Abort Disturbance Data")]
        AbortDisturbanceData = 3,
        /// <summary>
        /// 一个特殊通道的请求
        /// </summary>
        [Description("Request for Channel")]
        RequestChannel = 8,
        /// <summary>
        /// 终止一个特殊通道
        /// </summary>
        [Description("Abort of Channel")]
        AbortChannel = 9,
        /// <summary>
        /// 主站请求可能与描述和标志放在一起
        /// </summary>
        [Description("Request for Tags")]
        RequestTags = 16,
        /// <summary>
        /// 放弃标志
        /// </summary>
        [Description("Abort of Tags")]
        AbortTags = 17,
        /// <summary>
        /// 列出被记录的故障
        /// </summary>
        [Description("Request for a List of Disturbance Data")]
        RequestListDisturbanceData = 24,
        /// <summary>
        /// 在故障数据传送过程中的结束指示（从装置至系统），如没有放弃信号
        /// </summary>
        [Description("End of Disturbance Data Transmission without Abortion")]
        EndDisturbanceData = 32,
        /// <summary>
        /// 在故障数据传送过程中的结束指示（从控制系统到装置）
        /// </summary>
        [Description("End of Disturbance Data Transmission with Abortion by Control System")]
        EndDisturbanceDataAbortCtl = 33,
        /// <summary>
        /// 在故障数据传送过程中的结束指示（从装置至系统）
        /// </summary>
        [Description("End of Disturbance Data Transmission with Abortion by Protection Equipment")]
        EndDisturbanceDataAbortPE = 34,
        /// <summary>
        /// 在通道传送过程中的结束指示（从装置至系统），如没有放弃信号
        /// </summary>
        [Description("End of Channel Transmission without Abortion")]
        EndChannelData = 35,
        /// <summary>
        /// 在通道传送过程中的结束指示（从控制系统到装置
        /// </summary>
        [Description("End of Channel Transmission with Abortion by Control System")]
        EndChannelDataAbortCtl = 36,
        /// <summary>
        /// 在通道数据传送过程中的结束指示（从装置至系统）
        /// </summary>
        [Description("End of Channel Data Transmission with Abortion by Protection Equipment")]
        EndChannelDataAbortPE = 37,
        /// <summary>
        /// 在标志传送过程中的结束指示（从装置至系统），如没有放弃信号
        /// </summary>
        [Description("End of Tag Transmission without Abortion")]
        EndTagData = 38,
        /// <summary>
        /// 在标志传送过程中的结束指示（从控制系统到装置）
        /// </summary>
        [Description("End of Tag Transmission with Abortion by Control System")]
        EndTagDataAbortCtl = 39,
        /// <summary>
        /// 在标志数据传送过程中的结束指示（从装置至系统）
        /// </summary>
        [Description("End of Tag Data Transmission with Abortion by Protection Equipment")]
        EndTagDataAbortPE = 40,
        /// <summary>
        /// 故障数据成功传送
        /// </summary>
        [Description("Disturbance Data Transmitted Successfully")]
        DisturbanceDataTransmittedSuccess = 64,
        /// <summary>
        /// 故障数据没有成功传送
        /// </summary>
        [Description("Disturbance Data Transmitted not Successfully")]
        DisturbanceDataTransmittedNotSuccess = 65,
        /// <summary>
        /// 通道数据成功传送
        /// </summary>
        [Description("Channel Data Transmitted Successfully")]
        ChannelDataTransmittedSuccess = 66,
        /// <summary>
        /// 通道数据没有成功传送
        /// </summary>
        [Description("Channel Data Transmitted not Successfully")]
        ChannelDataTransmittedNotSuccess = 67,
        /// <summary>
        /// 标志数据成功传送
        /// </summary>
        [Description("Tag Data Transmitted Successfully")]
        TagDataTransmittedSuccess = 68,
        /// <summary>
        /// 标志数据没有成功传送
        /// </summary>
        [Description("Tag Data Transmitted not Successfully")]
        TagDataTransmittedNotSuccess = 69
    }
}
