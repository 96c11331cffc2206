/*
 * Flag set with one bit per member, so several line conditions combine in one value; None is zero
 * and no member uses 0x40.
 */
using System;

namespace BaseData.Messages
{
    [Flags()]
    public enum LineStatus
    {
        None = 0x00,
        Parity = 0x01,
        Frame = 0x02,
        Overrun = 0x04,
        Security = 0x08,
        Timeout = 0x10,
        Protocol = 0x20,
        SecurityWord = 0x80,
        SdlcflagWord = 0x100,
        Disconnect = 0x200,
        SequenceError = 0x400,
    }
}
