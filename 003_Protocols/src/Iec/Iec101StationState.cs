namespace Protocols.Iec
{
	/// <summary>
	/// The Iec101StationState enumeration defines the 
	/// states of the data link layer
	/// </summary>
    enum Iec101StationState : int
    {
		/// <summary>
		/// The values are not in transition order. ExecuteStatusLink and ExecuteResetLink come
		/// before LinkAvailable.
		/// </summary>
		LinkNotReset = 0,
        ExecuteStatusLink = 1,
        ExecuteResetLink = 2,
		LinkAvailable = 3,
		LinkBusy = 4,
		ExecuteRequestResponse = 5,
		ExecuteSendConfirm = 6,
        WaitResponse = 7,
    }
}
