using System;
using System.ComponentModel;

namespace BaseData.Dnp
{
    /// <summary>Application Layer DNP Object 70 Variations</summary>
    public enum APObj70Var
    {
        /// <summary>None</summary>
        [System.ComponentModel.Browsable(false)]None=0,
        /// <summary>File Identifier</summary>
        [Description("File Identifier")]FileIdentifier=1,
        /// <summary>File Authentication</summary>
        [Description("File Authentication")]FileAuthentication=2,
        /// <summary>File Command</summary>
        [Description("File Command")]FileCommand=3,
        /// <summary>File Command Status</summary>
        [Description("File Command Status")]FileCommandStatus=4,
        /// <summary>File Transport</summary>
        [Description("File Transport")]FileTransport=5,
        /// <summary>File Transport Status</summary>
        [Description("File Transport Status")]FileTransportStatus=6,
        /// <summary>File Descriptor</summary>
        [Description("File Descriptor")]FileDescriptor=7,
        /// <summary>File Specification</summary>
        [Description("File Specification")]FileSpecification=8
    }
}
