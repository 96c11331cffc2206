using System;

namespace BaseData.WinApi
{
    /// <summary>
    /// 特殊文件夹
    /// </summary>
    [Serializable]
    public enum FolderId
    {
        /// <summary>
        /// 桌面
        /// </summary>
        Desktop = 0,
        /// <summary>
        /// 打印机
        /// </summary>
        Printers = 4,
        /// <summary>
        /// 我的文档
        /// </summary>
        MyDocuments = 5,
        /// <summary>
        /// 收藏夹
        /// </summary>
        Favorites = 6,
        /// <summary>
        /// 最近
        /// </summary>
        Recent = 8,
        /// <summary>
        /// 发送到
        /// </summary>
        SendTo = 9,
        /// <summary>
        /// 开始菜单
        /// </summary>
        StartMenu = 11,
        /// <summary>
        /// 我的电脑
        /// </summary>
        MyComputer = 17,
        /// <summary>
        /// 网上邻居
        /// </summary>
        NetworkNeighborhood = 18,
        /// <summary>
        /// 模板目录
        /// </summary>
        Templates = 21,
        /// <summary>
        /// “我的图片”文件夹
        /// </summary>
        MyPictures = 39,
        /// <summary>
        /// 网络和拨号连接
        /// </summary>
        NetAndDialUpConnections = 49
    }
}
