namespace Protocols.Iec
{
	/// <summary>
	/// The APState enumeration defines the two states
	/// of the application layer
	/// </summary>
    enum APState : int
    {
        Idle = 0,
        /// <summary>
        /// The layer stays in this state from sending until the confirm arrives, then returns to
        /// Idle.
        /// </summary>
        AwaitConfirm = 1,
    }
}
