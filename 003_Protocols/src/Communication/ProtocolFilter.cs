using System;

namespace Protocols.Communication
{
    /// <summary>
    /// The ProtocolFilter enumeration is used to define the protocols to filter
    /// </summary>
	[Flags]
    public enum ProtocolFilter : int
    {
        /// <summary>
        /// Flags, so TCP | UDP (value 3) selects both protocols.
        /// </summary>
        TCP = (1 << 0),
        UDP = (1 << 1),
    }
}
