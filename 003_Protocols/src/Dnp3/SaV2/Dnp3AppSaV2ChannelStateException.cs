using System;

namespace Protocols.Dnp3.SaV2
{
	/// <summary>
	/// Exception raised by a channel state.
	/// </summary>
	public class Dnp3AppSaV2ChannelStateException : Exception
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public Dnp3AppSaV2ChannelStateException( string message )
			: base( message )
		{}

		#endregion
	}
}
