using System;

namespace Protocols.Dnp3
{
	/// <summary>
	/// The ParseState enumeration defines the states
	/// for parsing the DNP3 APDUs
	/// </summary>
	public enum ParseState : int
	{
		/// <summary>
		/// Parse states run in the order Header, Index, Object, Done.
		/// </summary>
		Header = 0,
		Index = 1,
		Object = 2,
		Done = 3,
	}
}
