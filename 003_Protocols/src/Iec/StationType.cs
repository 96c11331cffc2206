namespace Protocols.Iec
{
	/// <summary>
	/// The StationType enumeration is used to define the station type. If Primary (0) it is the
	/// master / client / batch / calling device; if Secondary (1) it is the slave / avr / called device.
	/// </summary>
	public enum StationType : int
	{
		Primary = 0,
		Secondary = 1,
		/// <summary>
		/// None has the value 2, so 0 and 1 stay the Primary and Secondary codes.
		/// </summary>
		None = 2
	}
}
