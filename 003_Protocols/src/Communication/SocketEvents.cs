using System;
using System.Net;
using System.Net.Security;

using BaseData;
using BaseData.Messages;

namespace Protocols.Communication {
	/// <summary>
	/// Summary description for CommunicationEventArgs.
	/// </summary>
	public class CommunicationEventArgs : EventArgs {

		/// <summary>
		/// Error value of the operation
		/// - if greater or equal to zero, it returns the number of bytes received or sent
		/// - if less than zero, it returns a negative value that shows the error
		/// </summary>
		private int error;


		/// <summary>
		/// Number of bytes sent or received
		/// </summary>
		private int numberOfBytes;

		/// <summary>
		/// Buffer
		/// </summary>
		private byte[] dataBuffer;

		/// <summary>
		/// Direction of the Packet
		/// </summary>
		private MessageDirection direction;

		/// <summary>
		/// Remote IP address and port
		/// </summary>
		private IPEndPoint remoteEP;

		/// <summary>
		/// User based information
		/// </summary>
		private object context;

		/// <summary>
		/// Time the send or recieve operation is initialted
		/// </summary>
		private VelroNex startTime;

		/// <summary>
		/// Time the send or recieve operation is completed
		/// </summary>
		private VelroNex endTime;


		/// <summary>
		/// gets or sets the orror number
		/// </summary>
		public int Error {
			get {
				return error;
			}
			set {
				error = value;
			}
		}

		/// <summary>
		/// gets or sets the number of bytes
		/// </summary>
		public int NumberOfBytes {
			get {
				return numberOfBytes;
			}
			set {
				numberOfBytes = value;
			}
		}

		/// <summary>
		/// gets or sets the buffer
		/// </summary>
		private byte[] DataBuffer {
			get {
				return dataBuffer;
			}
			set {
				dataBuffer = value;
			}
		}

		/// <summary>
		/// get or sets the direction
		/// </summary>
		public MessageDirection Direction {
			get {
				return direction;
			}
			set {
				direction = value;
			}
		}

		/// <summary>
		/// gets or sets a context
		/// </summary>
		public Object Context {
			get {
				return context;
			}
			set {
				context = value;
			}
		}

		/// <summary>
		/// Gets or Sets the Remote Endpoint
		/// </summary>
		public IPEndPoint RemoteEP {
			get {
				return remoteEP;
			}
			set {
				remoteEP = value;
			}
		}


		/// <summary>
		/// Time the send or recieve operation is initialted
		/// </summary>
		public VelroNex StartTime {
			get {
				return startTime;
			}
			set {
				startTime = value;
			}
		}

		/// <summary>
		/// Time the send or recieve operation is completed
		/// </summary>
		public VelroNex EndTime {
			get {
				return endTime;
			}
			set {
				endTime = value;
			}
		}


		/// <summary>
		/// Returns the Data Buffer
		/// </summary>
		public byte[] GetRcvBuffer() {
			// Returns the stored array itself, not a copy, so a handler that changes it also
			// changes what other handlers of the same event see.
			return DataBuffer;
		}


		/// CommunicationEventArgs ////////////////////////////////////////////////////////
		/// <summary>
		/// Default constructor
		/// </summary>
		public CommunicationEventArgs() {
			// Starts as an empty array, never null, so GetRcvBuffer returns a zero-length buffer
			// when no data was given. The data constructors overwrite this with their argument,
			// which may be null.
			DataBuffer = new byte[0];
			Direction = MessageDirection.SlaveMaster;
			StartTime = new VelroNex();
			// Both times share one value, so a default-built event reports zero elapsed time until
			// EndTime is set.
			EndTime   = StartTime;
		}


		/// <summary>
		/// Constructor that takes data and error as paramters
		/// </summary>
		public CommunicationEventArgs(byte[] dataBuffer, int numberOfBytes, int error, object context) : this() {			     
			DataBuffer    = dataBuffer;
			NumberOfBytes = numberOfBytes;
			// Error and NumberOfBytes are stored separately. The rule "zero or more means a byte
			// count, negative means an error" is not enforced here, and the two values are never
			// checked against each other.
			Error = error;
			// Repeats the timestamps already set by this(). The constructors that take explicit
			// times overwrite them afterwards, because their bodies run after this chained body.
			StartTime = new VelroNex();
			EndTime   = StartTime;
			Context = context;
		}


		/// <summary>
		/// Constructor that takes data, error and direction ad paramters
		/// </summary>
		public CommunicationEventArgs(byte[] dataBuffer, int numberOfBytes, int error, MessageDirection direction, object context) : this(dataBuffer, numberOfBytes, error, context) {
			Direction     = direction;
		}


		/// <summary>
		/// Constructor that takes data, error and call date time ad paramters
		/// </summary>
		public CommunicationEventArgs(byte[] dataBuffer, int numberOfBytes, int error, VelroNex startTime, VelroNex endTime, object context) : this(dataBuffer, numberOfBytes, error, context) {
			// Runs after the chained constructor, so the caller's times replace the ones taken at
			// construction.
			StartTime = startTime;
			EndTime = endTime;
		}


		/// <summary>
		/// Chains through the timed constructor, then sets Direction last, so the direction given
		/// here wins over the Inbound default.
		/// </summary>
		public CommunicationEventArgs(byte[] dataBuffer, int numberOfBytes, int error, MessageDirection direction, VelroNex startTime, VelroNex endTime, object context) : this(dataBuffer, numberOfBytes, error, startTime, endTime, context) {
			Direction = direction;
		}


		/// <summary>
		/// Constructor that takes data, error and remote EndPoint ad paramters
		/// </summary>
		public CommunicationEventArgs(IPEndPoint remoteEP, byte[] rcvBuffer, int numberOfBytes, int error, object context) : this(rcvBuffer, numberOfBytes, error, context) {
			// The endpoint is set only by these two constructors. In every other case RemoteEP
			// stays null.
			RemoteEP = remoteEP;
		}

		public CommunicationEventArgs(IPEndPoint remoteEP, byte[] rcvBuffer, int numberOfBytes, int error, VelroNex startTime, VelroNex endTime, object context) : this(rcvBuffer, numberOfBytes, error, startTime, endTime, context) {
			RemoteEP = remoteEP;
		}

	}


	/// AcceptEventArgs ///////////////////////////////////////////////////////////////
	public class AcceptEventArgs : CommunicationEventArgs {          
		private IClientPort socket;
            
		public IClientPort Socket {
			get {
				return socket;
			}
			set {
				socket = value;
			}
		}
            
		#region Constructor
		/// <summary>
		/// Uses the parameterless base constructor, so the buffer is empty, the direction is
		/// Inbound, and Error and NumberOfBytes are 0.
		/// </summary>
		public AcceptEventArgs(IClientPort socket) {
			Socket = socket;
		}

		public AcceptEventArgs(IClientPort socket, byte[] rcvBuffer, int bytesReceived, int error, object context) : base (rcvBuffer, bytesReceived, error, context) {
			Socket = socket;
		}
		#endregion
	}




	public class ErrorEventArgs : EventArgs
	{          
		private Exception exception;
            
		public Exception Exception
		{
			get
			{
				return exception;
			}
			set
			{
				exception = value;
			}
		}
            
		#region Constructor
		public ErrorEventArgs(Exception exception)
		{
			// Stored as given. Null is not rejected, so handlers cannot assume an exception is
			// present.
			Exception = exception;
		}
		#endregion
	}



}
