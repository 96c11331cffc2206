/*
 * The same bit overlay for a float and a uint, which share four bytes.
 */
using System.Runtime.InteropServices;

namespace Protocols
{
    [StructLayout(LayoutKind.Explicit)]
	struct FloatUnion 
	{
        [FieldOffset(0)]
        public uint i;
        [FieldOffset(0)]
        public float f;
	}
}
