using System;

namespace BaseData
{
    /// <summary>
    /// The error flags OR-ed into TSMessage.ErrorCode.
    /// </summary>
    [Flags]
    public enum MessageError
    {
        None = 0,
        /// <summary>
        /// The message decodes, but what it carries reports an error.
        /// </summary>
        MESSAGE_FORMAT_ERROR = 0x01,
        /// <summary>
        /// The security code received does not match the one computed over the message.
        /// </summary>
        MESSAGE_SECURITY_ERROR = 0x02
    }
}
