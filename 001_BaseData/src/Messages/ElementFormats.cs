/*
 * NL and NLForced are flags in bits 16 and 17; None means neither is set.
 */
using System;

namespace BaseData.Messages
{
    [Flags()]
    public enum ElementFormats
    {
        None = 0,
        NL = 0x10000,
        NLForced = 0x20000,
    }
}
