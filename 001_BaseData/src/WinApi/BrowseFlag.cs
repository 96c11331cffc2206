using System;

namespace BaseData.WinApi
{
    /// <summary>
    /// 窗口标志.
    /// </summary>
    [Serializable()]
    [Flags()]
    public enum BrowseFlag
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 没有返回文件夹。只返回计算机中的物理文件夹
        /// </summary>
        BrowseForComputer = 4096,
        /// <summary>
        /// 没有返回文件夹。只返回打印机或打印机文件夹
        /// </summary>
        BrowseForPrinter = 8192,
        /// <summary>
        /// 显示在浏览器中的文件夹和文件对话框
        /// </summary>
        BrowseIncludeFiles = 16384,
        /// <summary>
        /// <c>0x0080</c>
        /// 窗口有一个编辑控制允许用户直接输入项目名称
        /// </summary>
        BrowseIncludeUrls = 128,
        /// <summary>
        /// <c>0x0002</c>
        /// 浏览窗口只显示域级别 双击域时不打开他们的子窗口
        /// </summary>
        DontGoBelowDomain = 2,
        /// <summary>
        /// <c>0x0010</c>
        /// 浏览窗口有一个编辑控制 使用者可以直接输入文件夹名称
        /// </summary>
        EditBox = 16,
        /// <summary>
        /// <c>0x0040</c>
        /// 使用新的浏览窗口
        /// </summary>
        NewDialogStyle = 64,
        /// <summary>
        /// <c>0x0200</c>
        /// 浏览窗口不包括新文件夹按钮
        /// </summary>
        NoNewFolderButton = 512,
        /// <summary>
        /// <c>0x0008</c>
        /// 只有返回的文件系统一个文件夹双击这些地址没有子目录
        /// </summary>
        ReturnFSAncestors = 8,
        /// <summary>
        /// <c>0x0001</c>
        /// 将返回下文系统目录
        /// </summary>
        ReturnOnlyFSDirs = 1,
        /// <summary>
        /// <c>0x8000</c>
        /// 当使用此标志时,只要指定文件开口共享冲突发生 浏览库内部处理
        /// </summary>
        Shareable = 32768,
        /// <summary>
        /// <c>0x0004</c>
        /// <para>包括将浏览对话框底部一个喜庆的文本区域</para>
        /// 只有在设置了 BIF_NEWDIALOGSTYLE 位有效
        /// </summary>
        StatusText = 4,
        /// <summary>
        /// <c>0x0100</c>
        /// 提供统一的互联网资源定位器提示
        /// </summary>
        UAHint = 256,
        /// <summary>
        /// <c>0x0020</c>
        /// 验证使用者类型的文件或目录
        /// </summary>
        Validate = 32,
        /// <summary>
        /// <c>0x0400</c>
        /// returned PIDLs to shell namespace folders are properly translated 
        /// If the calling application has translate messages in its message loop
        /// </summary>
        NoTranslateTargets = 1024
    }
}
