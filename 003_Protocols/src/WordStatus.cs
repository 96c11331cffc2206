using System;

namespace Protocols
{
    /// <summary>
    /// The WordStatus enumeration is used to define error conditions associated with
    /// receiving a byte from any port or communication.
    /// </summary>
    [Flags]
    public enum WordStatus : int
    {
        /// <summary>
        /// Zero, so None tests true for every status only when the status equals zero exactly.
        /// </summary>
        None = (0 << 0),
        Parity = (1 << 0),
        Frame = (1 << 1),
        Overrun = (1 << 2),
        Security = (1 << 3),
        Timeout = (1 << 4),
        ProtocolError = (1 << 5),
        /// <summary>
        /// Bit 6 is not used.
        /// </summary>
        SecurityWord = (1 << 7),
        Sdlcflag = (1 << 8),
        Disconnect = (1 << 9),
        PacketLoss = (1 << 10),
        /// <summary>
        /// Error equals 47, which combines Parity, Frame, Overrun, Security and ProtocolError. It
        /// leaves out Timeout, SecurityWord, Sdlcflag, Disconnect and PacketLoss.
        /// </summary>
        Error = (1 + 2 + 4 + 8 + 32),
    }
}
