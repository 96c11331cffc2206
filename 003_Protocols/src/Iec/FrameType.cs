namespace Protocols.Iec
{
	/// <summary>
	/// The FrameType enumeration is used to define the union types
	/// associated with IEC and UCA.
	/// </summary>
	public enum FrameType : int
	{
		None = 0,
		/// <summary>
		/// Each frame type value equals the start byte that identifies the frame on the wire. None
		/// has the value 0, and Tpkt has the value 3.
		/// </summary>
		Fixed = 0x10,
		Variable = 0x68,
		Nack = 0xA2,
		Ack = 0xE5,
		Tpkt = 3,
	}
}
