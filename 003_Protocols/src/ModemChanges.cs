/*
 * Flags that hold the CD and CTS bits at positions 3 and 5.
 */
using System;

namespace Protocols
{
    [Flags]
    enum ModemChanges : int
    {
        CD = (1 << 3),
        CTS = (1 << 5),
    }
}
