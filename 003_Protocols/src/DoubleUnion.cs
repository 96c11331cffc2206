/*
 * Overlays a ulong and a double at offset 0 to reinterpret their bits.
 */
using System.Runtime.InteropServices;

namespace Protocols
{
    [StructLayout(LayoutKind.Explicit)]
    struct DoubleUnion
    {
        [FieldOffset(0)]
        public ulong i;
        [FieldOffset(0)]
        public double d;
    }
}
