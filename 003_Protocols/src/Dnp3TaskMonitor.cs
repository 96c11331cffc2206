using System;
using System.Linq;
using System.Net;

using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using Protocols.Communication;
using Protocols.Dnp3;
using Protocols.Iec;

namespace Protocols
{
	/// <summary>
	/// DNP3 WAN task monitor for communicating with DNP3 ping stations, either serially or over LAN, for real time SCADA support.
	/// (Supports connect LAN, listen serial, listen LAN, listen network monitor)
	/// </summary>
	public class Dnp3TaskMonitor : TaskMonitor
	{
		#region Private instance fields

		private Dnp3DataLinkOptions dlOptions;
		private bool buildUtcDateTime;
		private int applicationTimeout;

		private DnpSecureAuthenticationOptions authenticationOptions;
		private Dnp3KeyStates authenticationKeyState;
		private Dnp3AsymmetricKeys authenticationAsymmetricKeys;

		private uint lastTime;

		#endregion Private instance fields

		#region Public events

		/// <summary>
		/// Raised when a datalink confirm is received.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> DatalinkConfirmReceivedHandler;

		/// <summary>
		/// Raised when a datalink request is received.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> DatalinkRequestReceivedHandler;

		/// <summary>
		/// Raised when a datalink confirm is sent.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> DatalinkConfirmSentHandler;

		/// <summary>
		/// Raised when a transport segment is received.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> TransportSegmentReceivedHandler;

		/// <summary>
		/// Raised when an application fragment is received.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> ApplicationFragmentReceivedHandler;

		/// <summary>
		/// Raised when an application confirm is received.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> ApplicationConfirmReceivedHandler;

		/// <summary>
		/// Raised when an authentication error occurs.
		/// </summary>
		public event EventHandler<ProtocolDataEventArgs> AuthenticationErrorHandler;

		#endregion Public events

		#region Public instance properties

		/// <summary>
		/// Datalink options.
		/// </summary>
		/// <value>Datalink options.</value>
		public Dnp3DataLinkOptions DLOptions
		{
			// Setting this before a protocol exists only stores the value. CreateProtocol later
			// hands the stored options to the new protocol.
			get { return this.dlOptions; }
			set
			{
				this.dlOptions = value;

				// When a DNP3 protocol already exists, the new options are pushed to it at once so
				// both stay in step.
				IDnp3 dnpProtocol = this.Protocol as IDnp3;
				if (dnpProtocol != null)
				{
					dnpProtocol.DLOptions = this.DLOptions;
				}
			}
		}

		/// <summary>
		/// Build a UTC timestamp.
		/// </summary>
		/// <value>Build a UTC timestamp.</value>
		public bool BuildUtcDateTime
		{
			get { return this.buildUtcDateTime; }
			set { this.buildUtcDateTime = value; }
		}

		/// <summary>
		/// Application layer timeout.
		/// </summary>
		/// <value>Application layer timeout</value>
		public int ApplicationTimeout
		{
			get { return this.applicationTimeout; }
			set { this.applicationTimeout = value; }
		}

		/// <summary>
		/// Initial Sequence number
		/// </summary>
		/// <value>Initial Sequence number</value>
		public uint InitialSequence { get; set; }

		/// <summary>
		/// DNP3 SAv5 authentication options
		/// </summary>
		/// <value>DNP3 SAv5 authentication options</value>
		public DnpSecureAuthenticationOptions AuthenticationOptions
		{
			get { return this.authenticationOptions; }
			set
			{
				this.authenticationOptions = value;

				// As with DLOptions, the options are forwarded only when the current protocol is
				// DNP3; otherwise they are only stored.
				IDnp3 dnpProtocol = this.Protocol as IDnp3;
				if (dnpProtocol != null)
				{
					dnpProtocol.AuthenticationOptions = this.AuthenticationOptions;
				}
			}
		}

		/// <summary>
		/// DNP3 SAv5 authentication key status
		/// </summary>
		/// <value>DNP3 SAv5 authentication key status</value>
		public Dnp3KeyStates AuthenticationKeyState
		{
			get { return this.authenticationKeyState; }
			set
			{
				this.authenticationKeyState = value;

				// A null key state is stored but never forwarded, so the protocol keeps whatever
				// key state it held before.
				if (this.AuthenticationKeyState != null)
				{
					IDnp3 dnpProtocol = this.Protocol as IDnp3;
					if (dnpProtocol != null)
					{
						dnpProtocol.AuthenticationKeyState = this.AuthenticationKeyState;
					}
				}
			}
		}

		/// <summary>
		/// DNP3 SAv5 authentication asymmetric key pair
		/// </summary>
		/// <value>DNP3 SAv5 authentication asymmetric key pair</value>
		public Dnp3AsymmetricKeys AuthenticationAsymmetricKeys
		{
			get { return this.authenticationAsymmetricKeys; }
			set
			{
				this.authenticationAsymmetricKeys = value;

				// A null key pair is stored but never forwarded, so the protocol keeps its
				// previous key pair.
				if (this.AuthenticationAsymmetricKeys != null)
				{
					IDnp3 dnpProtocol = this.Protocol as IDnp3;
					if (dnpProtocol != null)
					{
						dnpProtocol.AuthenticationAsymmetricKeys = this.AuthenticationAsymmetricKeys;
					}
				}
			}
		}

		/// <summary>
		/// Last timestamp
		/// </summary>
		/// <value>Last timestamp</value>
		private uint LastTime
		{
			get { return this.lastTime; }
			set { this.lastTime = value; }
		}

		private bool DualEndPoints { get; set; }

		#endregion Public instance properties

		#region Public instance constructor

		/// <summary>
		/// Dnp3 task monitor constructor.
		/// </summary>
		public Dnp3TaskMonitor() { }

		/// <summary>
		/// Dnp3 task monitor constructor.
		/// </summary>
		/// <param name="dlOptions">Data Link options.</param>
		/// <param name="buildUtcDateTime">Build a UTC timestamp.</param>
		/// <param name="applicationTimeout">Application layer timeout.</param>
		/// <param name="initialSequence">Initial sequence number.</param>
		public Dnp3TaskMonitor(Dnp3DataLinkOptions dlOptions, bool buildUtcDateTime, int applicationTimeout, uint initialSequence)
			: this()
		{
			// dlOptions must not be null, because its station type and monitor flag are read
			// straight after.
			this.DLOptions = dlOptions;

			this.StationType = this.DLOptions.StationType;
			this.Monitor = this.DLOptions.Monitor;
			// Only a primary station may reconnect. This must be set before a factory creates a
			// PortMonitor, since the value is passed to its constructor.
			this.AllowReconnect = dlOptions.StationType == StationType.Primary;

			this.BuildUtcDateTime = buildUtcDateTime;
			this.ApplicationTimeout = applicationTimeout;
			this.InitialSequence = initialSequence;
		}

		/// <summary>
		/// Dnp3 task monitor constructor (authentication variant).
		/// </summary>
		/// <param name="dlOptions">Data Link options.</param>
		/// <param name="buildUtcDateTime">Build a UTC timestamp.</param>
		/// <param name="applicationTimeout">Application layer timeout.</param>
		/// <param name="initialSequence">Initial sequence number.</param>
		/// <param name="authenticationOptions">DNP3 SAv5 authentication options.</param>
		/// <param name="authenticationKeyState">DNP3 SAv5 authentication key status.</param>
		/// <param name="authenticationAsymmetricKeys">DNP3 SAv5 authentication asymmetric key pair.</param>
		public Dnp3TaskMonitor(Dnp3DataLinkOptions dlOptions, bool buildUtcDateTime, int applicationTimeout, uint initialSequence,
			DnpSecureAuthenticationOptions authenticationOptions, Dnp3KeyStates authenticationKeyState, Dnp3AsymmetricKeys authenticationAsymmetricKeys)
			: this(dlOptions, buildUtcDateTime, applicationTimeout, initialSequence)
		{
			// These are assigned after the base constructor runs. The protocol does not exist yet,
			// so they are only stored here and reach the protocol in CreateProtocol.
			this.AuthenticationOptions = authenticationOptions;
			this.AuthenticationKeyState = authenticationKeyState;
			this.AuthenticationAsymmetricKeys = authenticationAsymmetricKeys;
		}

		#endregion Public instance constructor

		#region Dnp event functions

		/// <summary>
		/// Overridable call back to modify a message.
		/// </summary>
		/// <param name="information">Protocol specific information object. e.g. IEC 101 ASDU or DNP 3.0 Application Object.</param>
		/// <param name="startTime">Message start time.</param>
		/// <param name="endTime">Message end time.</param>
		/// <param name="message">Message object to be insert in the database.</param>
		public override void ModifyMessage(object information, VelroNex startTime, VelroNex endTime, TSMessage message)
		{
			// Only DNP3 application fragments are examined; any other information object leaves
			// the message untouched.
			ApplicationDnp3 appObj = information as ApplicationDnp3;

			if (appObj != null)
			{
				// Internal indication errors are checked only for outstation response types,
				// because requests carry no internal indications.
				switch (appObj.ApplicationFunction)
				{
					case APFunction.Response:
					case APFunction.Unsolicited:
					case APFunction.AuthenticationResponse:
						// Any one of the three object and class error bits flags the message. The
						// error code is OR-ed so that flags set earlier are kept.
						if ((appObj.InternalIndications & (Indications.ObjectBad | Indications.ParameterBad | Indications.ObjectBad)) != Indications.None)
						{
							message.ErrorCode |= (int)MessageError.MESSAGE_FORMAT_ERROR;
						}
						break;
				}

				// First() and Last() throw if the frame holds no data blocks, so a fragment must
				// carry at least one frame. With a single block, the start and end timestamps are
				// the same.
				ushort startTimestamp = appObj.Transport.DataLink.Frame.FrameData.First().Timestamp;
				ushort endTimestamp = appObj.Transport.DataLink.Frame.FrameData.Last().Timestamp;

				SetResponseTime(message, startTime, endTime, startTimestamp, endTimestamp);

				// Each point is checked on its own. Because every flag is OR-ed into the same bit,
				// marking the message more than once has no further effect.
				foreach (DnpAPObject apObj in appObj.ApplicationObjects)
				{
					foreach (AsePointData point in apObj.PointDataVector)
					{
						// A file operation counts as an error only when file data is present and
						// its status is not Success. Points with no file data are skipped.
						if (point.PointFileOperations != null && point.PointFileOperations.StatusCode != FileStatus.Success)
						{
							message.ErrorCode |= (int)MessageError.MESSAGE_FORMAT_ERROR;
						}

						// An authentication object flags the message when it fails validation or
						// reports an unauthorized key. Either condition alone is enough.
						if (point.PointAuthentication != null)
						{
							if (!point.PointAuthentication.AuthenticationValid)
							{
								message.ErrorCode |= (int)MessageError.MESSAGE_FORMAT_ERROR;
							}

							if (point.PointAuthentication.KeyStatus == UpdateKeyStatus.AuthFail)
							{
								message.ErrorCode |= (int)MessageError.MESSAGE_FORMAT_ERROR;
							}
						}

						// This check depends only on the object group and variation, so every
						// point of that object sets the flag, even with no point-level error.
						if (apObj.GroupType == APObjectType.Authentication && apObj.Variation == 7)
						{
							message.ErrorCode |= (int)MessageError.MESSAGE_FORMAT_ERROR;
						}
					}
				}
			}
		}

		/// <summary>
		/// This relays the protocol's event with this monitor as sender. Nothing is raised when
		/// there are no subscribers.
		/// </summary>
		private void Protocol_ReceiveConfirmHandler(object sender, ProtocolDataEventArgs e)
		{
			if (this.ApplicationConfirmReceivedHandler != null)
			{
				this.ApplicationConfirmReceivedHandler(this, e);
			}
		}

		private void protocol_DatalinkConfirmReceivedHandler(object sender, ProtocolDataEventArgs e)
		{
			if (this.DatalinkConfirmReceivedHandler != null)
			{
				this.DatalinkConfirmReceivedHandler(this, e);
			}
		}

		private void protocol_DatalinkConfirmSentHandler(object sender, ProtocolDataEventArgs e)
		{
			if (this.DatalinkConfirmSentHandler != null)
			{
				this.DatalinkConfirmSentHandler(this, e);
			}
		}

		private void protocol_DatalinkRequestReceivedHandler(object sender, ProtocolDataEventArgs e)
		{
			if (this.DatalinkRequestReceivedHandler != null)
			{
				this.DatalinkRequestReceivedHandler(this, e);
			}
		}

		private void protocol_TransportSegmentReceivedHandler(object sender, ProtocolDataEventArgs e)
		{
			if (this.TransportSegmentReceivedHandler != null)
			{
				this.TransportSegmentReceivedHandler(this, e);
			}
		}

		private void protocol_ApplicationFragmentReceivedHandler(object sender, ProtocolDataEventArgs e)
		{
			if (this.ApplicationFragmentReceivedHandler != null)
			{
				this.ApplicationFragmentReceivedHandler(this, e);
			}
		}

		private void protocol_AuthenticationErrorHandler(object sender, ProtocolDataEventArgs e)
		{
			if (this.AuthenticationErrorHandler != null)
			{
				this.AuthenticationErrorHandler(this, e);
			}
		}

		#endregion Dnp event functions

		#region Public instance port connect/listen functions

		/// <summary>
		/// Connect to and listen for a TCP/IP connection(s) using the same port
		/// </summary>
		/// <param name="name">Name of the host to connect to, or null to listen for incoming connections on port specified by remotePort parameter</param>
		/// <param name="port">Port number to listen on.</param>
		/// <param name="ipV6">Use IPv6 if true.</param>
		/// <param name="deferred">If true, a failure to connect is ignored and a timer is set to retry connection after a predetermined interval</param>
		/// <returns>True if successful, otherwise false.</returns>
		public bool ListenConnectStream(string name, int port, bool ipV6, bool deferred)
		{
			// Short-circuit evaluation means no connection is tried when listening fails. A
			// successful listen is not undone if the connect then fails.
			return (
				base.ListenStream(port, ipV6) &&
				base.ConnectStream(name, port, ipV6, deferred));
		}

		/// <summary>
		/// Connect to and listen for a SSL/TLS connection(s) using the same port
		/// </summary>
		/// <param name="clientCertificateName">The name of the X.509 certificate or null for TLS/SSL.</param>
		/// <param name="serverCertificateName">The name of the X.509 certificate or null for TLS/SSL.</param>
		/// <param name="name">Name of the host to connect to, or null to listen for incoming connections on port specified by port</param>
		/// <param name="port">Port number to listen on.</param>
		/// <param name="ipV6">Use IPv6 if true.</param>
		/// <returns>True if successful, otherwise false.</returns>
		public bool ListenConnectSslStream(string clientCertificateName, string serverCertificateName, string name, int port, bool ipV6)
		{
			// The connect is always deferred here, so a failed TLS connect is retried on a timer
			// instead of failing this call.
			return (
				base.ListenSslStream(serverCertificateName, port, ipV6) &&
				base.ConnectSslStream(clientCertificateName, serverCertificateName, name, port, ipV6, true));
		}		

		#endregion Public instance port connect/listen functions

		#region Public instance protocol functions (Fire and forget send functions)

		#region Datalink functions

		/// <summary>
		/// Datalink function to be sent.
		/// </summary>
		/// <remarks>Please note all parameters must match those of the last message received from the 
		/// remote protocol. If arbitarary or bogus parameters are used then the primary station 
		/// message may be ignored. </remarks>
		/// <param name="dlFunction">Link layer request function.</param>
		/// <param name="context">Context object.</param>
		/// <returns>True if transmit thread ready to service request (note this does not guarantee the request 
		/// has been sent..) </returns>
		public bool Send(DLFunction dlFunction, object context)
		{
			IDnp3 dnpProtocol = this.Protocol as IDnp3;
			if (dnpProtocol != null)
			{
				// The empty collection and its count of zero form the asynchronous state that
				// carries the caller's context back with the result.
				ProtocolDataCollection dataCollection = new ProtocolDataCollection();

				// A pure link-layer frame carries no application function, no confirm request and
				// no objects.
				return dnpProtocol.Send(
				  dlFunction,
				  APFunction.None,
				  false,
				  null,
				  new AsynchState(dataCollection, dataCollection.Count, context));
			}
			// False means the current protocol is not DNP3 and nothing was queued.
			return false;
		}

		#endregion Datalink functions

		#region Application layer functions

		/// <summary>
		/// Send a DNP3 application fragment with the secondary station
		/// </summary>
		/// <param name="apFunction">Application layer function code.</param>
		/// <param name="apConfirm">Application layer is to request a confirmation.</param>
		/// <param name="applicationObjects">Object/variation/qualifier triplets.</param>
		/// <param name="context">Context object</param>
		/// <returns>True if transmit thread ready to service request, otherwise retuen false.</returns>
		/// <remarks>
		/// Please note all parameters must match those of the last message received from the 
		/// remote protocol. If arbitarary or bogus parameters are used then the primary station 
		/// message may be ignored. 
		/// </remarks>
		public bool Send(APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, object context)
		{
			// Add robustness check !
			if (applicationObjects == null)
			{
				// Application sends require an object collection; an empty collection is allowed,
				// but null is not.
				throw new ArgumentNullException("applicationObjects");
			}

			IDnp3 dnpProtocol = this.Protocol as IDnp3;
			if (dnpProtocol != null)
			{
				ProtocolDataCollection dataCollection = new ProtocolDataCollection();

				// The data link function is fixed to user data for application-layer traffic.
				return dnpProtocol.Send(
				  DLFunction.ReqUserData,
				  apFunction,
				  apConfirm,
				  applicationObjects,
				  new AsynchState(dataCollection, dataCollection.Count, context));
			}
			return false;
		}

		/// <summary>
		/// Send a DNP3 application fragment with the secondary station
		/// </summary>
		/// <param name="dlFunction">Data link layer function code.</param>
		/// <param name="apFunction">Application layer function code.</param>
		/// <param name="apConfirm">Application layer is to request a confirmation.</param>
		/// <param name="applicationObjects">Object/variation/qualifier triplets.</param>
		/// <param name="context">Context object</param>
		/// <returns>True if transmit thread ready to service request, otherwise retuen false.</returns>
		/// <remarks>
		/// Please note all parameters must match those of the last message received from the 
		/// remote protocol. If arbitarary or bogus parameters are used then the primary station 
		/// message may be ignored. 
		/// </remarks>
		public bool Send(DLFunction dlFunction, APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, object context)
		{
			// Add robustness check !
			if (applicationObjects == null)
			{
				throw new ArgumentNullException("applicationObjects");
			}

			IDnp3 dnpProtocol = this.Protocol as IDnp3;
			if (dnpProtocol != null)
			{
				ProtocolDataCollection dataCollection = new ProtocolDataCollection();

				return dnpProtocol.Send(
				  dlFunction,
				  apFunction,
				  apConfirm,
				  applicationObjects,
				  new AsynchState(dataCollection, dataCollection.Count, context));
			}
			return false;
		}

		/// <summary>
		/// Send a DNP3 application fragment with the secondary station (with indications).
		/// </summary>
		/// <param name="apFunction">Application layer function code.</param>
		/// <param name="apConfirm">Application layer is to request a confirmation.</param>
		/// <param name="indications">Application layer indications.</param>
		/// <param name="applicationObjects">Object/variation/qualifier triplets.</param>
		/// <param name="context">Context object</param>
		/// <returns>True if transmit thread ready to service request.</returns>
		/// <remarks>
		/// The Indications parameter may be set if the application layer request shall also transmit 
		/// station restart and other station specific responses. 
		/// N.B This sends a message to the remote protocol straight away regardless of call backs, 
		/// it is therefore recommended that when SendIndications is used within an update callback 
		/// that the SetResponseErrorFlag value be set false. 
		/// This function is intended to allow a DNP Slave station to transmit reset/restart indications.
		///
		/// Please note all parameters must match those of the last message received from the 
		/// remote protocol. If arbitarary or bogus parameters are used then the primary station 
		/// message may be ignored. 
		/// </remarks>
		public bool Send(APFunction apFunction, bool apConfirm, Indications indications, DnpApplicationGroupCollection applicationObjects, object context)
		{
			// Add robustness check !
			if (applicationObjects == null)
			{
				throw new ArgumentNullException("applicationObjects");
			}

			// Unlike the other send overloads, this one sends nothing and returns false while no
			// connection is available, because it transmits at once.
			if (this.PortMonitor.IsConnectionAvailable())
			{
				IDnp3 dnpProtocol = this.Protocol as IDnp3;
				if (dnpProtocol != null)
				{
					ProtocolDataCollection dataCollection = new ProtocolDataCollection();

					return dnpProtocol.Send(
					  DLFunction.ReqUserData,
					  apFunction,
					  apConfirm,
					  indications,
					  applicationObjects,
					  new AsynchState(dataCollection, dataCollection.Count, context));
				}
			}
			return false;
		}

		#endregion Application layer functions

		#endregion Public instance protocol functions (Fire and forget send functions)

		#region Public instance protocol functions (Broadcast send functions)

		#region Datalink functions

		/// <summary>
		/// Datalink send function.
		/// </summary>
		/// <remarks>Please note all parameters must match those of the last message received from the 
		/// remote protocol. If arbitarary or bogus parameters are used then the primary station 
		/// message may be ignored. </remarks>
		/// <param name="address">DNP address.</param>
		/// <param name="dlFunction">Data link layer function code.</param>
		/// <param name="context">Context object.</param>
		/// <returns>True if transmit thread ready to service request (note this does not guarantee the request 
		/// has been sent..) </returns>
		public bool Broadcast(ushort address, DLFunction dlFunction, object context)
		{
			// The address is sent as given, so the caller supplies the broadcast destination.
			IDnp3 dnpProtocol = this.Protocol as IDnp3;
			if (dnpProtocol != null)
			{
				ProtocolDataCollection dataCollection = new ProtocolDataCollection();

				// As with Send, a link-only broadcast carries no application function, no confirm
				// request and no objects.
				return dnpProtocol.Broadcast(
				  address,
				  dlFunction,
				  APFunction.None,
				  false,
				  null,
				  new AsynchState(dataCollection, dataCollection.Count, context));
			}
			return false;
		}

		#endregion Datalink functions

		#region Application layer functions

		/// <summary>
		/// Broadcast a DNP3 application fragment with the secondary station
		/// </summary>
		/// <param name="address">DNP address.</param>
		/// <param name="dlFunction">Data link layer function code.</param>
		/// <param name="apFunction">Application layer function code.</param>
		/// <param name="apConfirm">Application layer is to request a confirmation.</param>
		/// <param name="applicationObjects">Object/variation/qualifier triplets.</param>
		/// <param name="context">Context object.</param>
		/// <returns>True if transmit thread ready to service request, otherwise return false.</returns>
		/// <remarks>
		/// Please note all parameters must match those of the last message received from the 
		/// remote protocol. If arbitarary or bogus parameters are used then the primary station 
		/// message may be ignored. 
		/// </remarks>
		public bool Broadcast( ushort address, DLFunction dlFunction, APFunction apFunction, bool apConfirm, DnpApplicationGroupCollection applicationObjects, object context )
		{
			// Add robustness check !
			if (applicationObjects == null)
			{
				throw new ArgumentNullException("applicationObjects");
			}

			IDnp3 dnpProtocol = this.Protocol as IDnp3;
			if (dnpProtocol != null)
			{
				ProtocolDataCollection dataCollection = new ProtocolDataCollection();

				return dnpProtocol.Broadcast(
				  address,
				  dlFunction,
				  apFunction,
				  apConfirm,
				  applicationObjects,
				  new AsynchState(dataCollection, dataCollection.Count, context));
			}
			return false;
		}

		#endregion Application layer functions

		#endregion Public instance protocol functions (Broadcast send functions)

		#region Public instance multi-purpose functions

		/// <summary>
		/// This method can be used to set special site or protocol specific parameters.
		/// </summary>
		/// <param name="parameter">Parameter to be set.</param>
		/// <param name="value">Value to which the parameter should be set.</param>
		/// <returns>True is success</returns>
		public bool SetParameter(string parameter, object value)
		{
			// Returns false without calling anything when the protocol is not DNP3; otherwise the
			// protocol's own result is returned.
			IDnp3 dnpProtocol = this.Protocol as IDnp3;

			return (dnpProtocol != null && dnpProtocol.SetParameter(parameter, value));
		}

		#endregion Public instance multi-purpose functions

		#region Protected instance overides

		/// <summary>
		/// Overridable connection closed call back function.
		/// </summary>
		protected override void OnConnectionClosedHandler()
		{
			// The monitor is always stopped first, so a primary or dual-endpoint task stays
			// stopped after its connection closes.
			this.StopMonitor();

			// DNP3 secondary connection close
			if ((this.Protocol != null) && (this.StationType == StationType.Secondary) && !this.DualEndPoints)
			{
				this.Protocol.Init(true);
				this.StartMonitor();
			}
		}

		#endregion Protected instance overides

		#region Public static task monitor creation functions

		/// <summary>
		/// Create a new primary station task monitor object for communicating 
		/// with DNP3 secondary stations over TCP/IP.
		/// </summary>
		/// <param name="dlOptions"></param>
		/// <param name="rtuName">Secondary station name.</param>
		/// <param name="timeBase">Include the time in outgoing messages.</param>
		/// <param name="applicationTimeout">Application layer confirm timeout.</param>
		/// <param name="lanOptions">LAN task creation options.</param>
		/// <param name="authenticationOptions">DNP3 SAv5 authentication options.</param>
		/// <param name="authenticationKeyState">DNP3 SAv5 authentication key state.</param>
		/// <param name="authenticationAsymmetricKeys">DNP3 SAv5 authentication asymmetric key pair.</param>
		/// <returns>New Dnp3TaskMonitor object or null if error occurred.</returns>
		public static Dnp3TaskMonitor CreatePrimaryLan(
			Dnp3DataLinkOptions dlOptions,
			string rtuName,
			bool timeBase,
			int applicationTimeout,
			LanParameters lanOptions,
			DnpSecureAuthenticationOptions authenticationOptions,
			Dnp3KeyStates authenticationKeyState,
			Dnp3AsymmetricKeys authenticationAsymmetricKeys)
		{
			// A LAN primary always starts from an initial sequence of zero.
			Dnp3TaskMonitor monitor = new Dnp3TaskMonitor(dlOptions, timeBase, applicationTimeout, 0,
				authenticationOptions, authenticationKeyState, authenticationAsymmetricKeys);
			// The port monitor must exist before any connect or listen call, and the protocol is
			// created before sockets open so incoming data has a handler.
			monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
			monitor.CreateProtocol(false, rtuName);

			// Stored so that OnConnectionClosedHandler knows whether to restart a secondary.
			monitor.DualEndPoints = lanOptions.DualEndPoint;
			if (lanOptions.DualEndPoint)
			{
				if (lanOptions.ClientMode == ClientModes.Stream)
				{
					// In dual-endpoint mode the connect is deferred, so an absent remote does not
					// fail creation.
					if (!monitor.ListenConnectStream(lanOptions.HostName, lanOptions.PortNum, lanOptions.IpV6, true))
					{
						monitor.Disconnect(true);
						return null;
					}
				}

				if (lanOptions.ClientMode == ClientModes.SslStream)
				{
					if (!monitor.ListenConnectSslStream(null, null, lanOptions.HostName, lanOptions.SslPortNum, lanOptions.IpV6))
					{
						monitor.Disconnect(true);
						return null;
					}
				}
			}
			else
			{
				if (lanOptions.ClientMode == ClientModes.Stream)
				{
					// In single-endpoint mode the connect is not deferred, so an unreachable host
					// makes creation fail.
					if (!monitor.ConnectStream(lanOptions.HostName, lanOptions.PortNum, lanOptions.IpV6, false))
					{
						monitor.Disconnect(true);
						return null;
					}
				}

				if (lanOptions.ClientMode == ClientModes.SslStream)
				{
					if (!monitor.ConnectSslStream(null, null, lanOptions.HostName, lanOptions.SslPortNum, lanOptions.IpV6, false))
					{
						monitor.Disconnect(true);
						return null;
					}
				}
			}

			// Datagram mode is checked apart from the dual-endpoint choice, because neither stream
			// branch handles it.
			if (lanOptions.ClientMode == ClientModes.Datagram)
			{
				if (!monitor.ConnectDatagram(lanOptions.HostName, lanOptions.PortNum, lanOptions.LocalPortNum, lanOptions.IpV6))
				{
					monitor.Disconnect(true);
					return null;
				}
			}

			// UDP listening runs in every client mode unless it is explicitly disabled, including
			// in stream modes.
			if (!lanOptions.DisableUdpListen)
			{
				if (!monitor.ListenDatagram(lanOptions.PortNum, lanOptions.LocalPortNum, lanOptions.IpV6))
				{
					monitor.Disconnect(true);
					return null;
				}
			}

			return monitor;
		}

		/// <summary>
		/// Create a new primary station task monitor object for communicating 
		/// with DNP3 secondary stations serially.
		/// </summary>
		/// <param name="portMonitor">Port monitor to share.</param>
		/// <param name="dlOptions"></param>
		/// <param name="rtuName">Secondary station name.</param>
		/// <param name="timeBase">Include the time in outgoing messages.</param>
		/// <param name="applicationTimeout">Application layer confirm timeout.</param>
		/// <param name="initialSequence">Initial sequence number.</param>
		/// <param name="primarySerialOptions">Primary serial task creation options.</param>
		/// <param name="secondarySerialOptions">Secondary serial task creation options.</param>
		/// <param name="authenticationOptions">DNP3 SAv5 authentication options.</param>
		/// <param name="authenticationKeyState">DNP3 SAv5 authentication key state.</param>
		/// <param name="authenticationAsymmetricKeys">DNP3 SAv5 authentication asymmetric key pair.</param>
		/// <returns>New Dnp3TaskMonitor object or null if error occurred.</returns>
		public static Dnp3TaskMonitor CreateConnectSerial(
			PortMonitor portMonitor,
			Dnp3DataLinkOptions dlOptions,
			string rtuName,
			bool timeBase,
			int applicationTimeout,
			uint initialSequence,
			SerialParameters primarySerialOptions,
			SerialParameters secondarySerialOptions,
			DnpSecureAuthenticationOptions authenticationOptions,
			Dnp3KeyStates authenticationKeyState,
			Dnp3AsymmetricKeys authenticationAsymmetricKeys)
		{
			// Unlike the LAN factories, the serial primary takes its initial sequence from the
			// caller.
			Dnp3TaskMonitor monitor = new Dnp3TaskMonitor(dlOptions, timeBase, applicationTimeout, initialSequence,
				authenticationOptions, authenticationKeyState, authenticationAsymmetricKeys);

			// A shared port monitor means the ports are already open. The protocol is attached and
			// no serial port is opened here.
			if (portMonitor != null)
			{
				// Note: Called when using secondary connection for DNP3 X-Ref file transfer
				monitor.PortMonitor = portMonitor;
				monitor.CreateProtocol(true, rtuName);
				return monitor;
			}

			// Either set of options may be null; each port is opened only when its options are
			// present, so a single-port task is allowed.
			if (TaskMonitor.SerialNativeAsynch(primarySerialOptions, secondarySerialOptions))
			{
				// The port monitor type has to match the connect call used below; a test-set port
				// needs the test-set port monitor.
				if (TaskMonitor.AseUsbPort(primarySerialOptions, secondarySerialOptions))
				{
					monitor.PortMonitor = new PortMonitorTestSet();
					monitor.CreateProtocol(true, rtuName);

					// A failure returns at once, so the secondary port is not tried when the
					// primary one fails.
					if (primarySerialOptions != null && !monitor.ConnectSerialTestSet(
						primarySerialOptions.PortName,
						primarySerialOptions.RcvDirection,
						primarySerialOptions.Carrier,
						primarySerialOptions.BaudRate,
						primarySerialOptions.BitsPerWord,
						primarySerialOptions.Parity,
						primarySerialOptions.StopBits,
						primarySerialOptions.PreMark,
						primarySerialOptions.PostMark,
						primarySerialOptions.ReceiveSquelch,
						primarySerialOptions.CharGap))
					{
						return null;
					}

					if (secondarySerialOptions != null && !monitor.ConnectSerialTestSet(
						secondarySerialOptions.PortName,
						secondarySerialOptions.RcvDirection,
						secondarySerialOptions.Carrier,
						secondarySerialOptions.BaudRate,
						secondarySerialOptions.BitsPerWord,
						secondarySerialOptions.Parity,
						secondarySerialOptions.StopBits,
						secondarySerialOptions.PreMark,
						secondarySerialOptions.PostMark,
						secondarySerialOptions.ReceiveSquelch,
						secondarySerialOptions.CharGap))
					{
						return null;
					}
				}
				else
				{
					monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
					monitor.CreateProtocol(true, rtuName);

					if (primarySerialOptions != null && !monitor.ConnectSerial(
						primarySerialOptions.PortName,
						primarySerialOptions.RcvDirection,
						primarySerialOptions.Carrier,
						primarySerialOptions.BaudRate,
						primarySerialOptions.BitsPerWord,
						primarySerialOptions.Parity,
						primarySerialOptions.StopBits,
						primarySerialOptions.PreMark,
						primarySerialOptions.PostMark,
						primarySerialOptions.ReceiveSquelch,
						primarySerialOptions.CharGap))
					{
						return null;
					}

					if (secondarySerialOptions != null && !monitor.ConnectSerial(
						secondarySerialOptions.PortName,
						secondarySerialOptions.RcvDirection,
						secondarySerialOptions.Carrier,
						secondarySerialOptions.BaudRate,
						secondarySerialOptions.BitsPerWord,
						secondarySerialOptions.Parity,
						secondarySerialOptions.StopBits,
						secondarySerialOptions.PreMark,
						secondarySerialOptions.PostMark,
						secondarySerialOptions.ReceiveSquelch,
						secondarySerialOptions.CharGap))
					{
						return null;
					}
				}
			}
			else if (TaskMonitor.AseUsbPort(primarySerialOptions, secondarySerialOptions))
			{
				// Task text uses raw async mode and DLL based slot timing
				monitor.PortMonitor = new PortMonitorRawTestSetAsync();
				monitor.CreateProtocol(true, rtuName);

				if (primarySerialOptions != null && 
					!monitor.ConnectSerialRawAsyncTestSet(
					primarySerialOptions.PortName,
					primarySerialOptions.RcvDirection,
					primarySerialOptions.Carrier,
					primarySerialOptions.BaudRate,
					primarySerialOptions.BitsPerWord,
					primarySerialOptions.Parity,
					primarySerialOptions.StopBits,
					primarySerialOptions.PreMark,
					primarySerialOptions.PostMark,
					primarySerialOptions.MarkFavor,
					primarySerialOptions.ReceiveSquelch,
					255,
					255))
				{
					return null;
				}

				if (secondarySerialOptions != null &&
					!monitor.ConnectSerialRawAsyncTestSet(
					secondarySerialOptions.PortName,
					secondarySerialOptions.RcvDirection,
					secondarySerialOptions.Carrier,
					secondarySerialOptions.BaudRate,
					secondarySerialOptions.BitsPerWord,
					secondarySerialOptions.Parity,
					secondarySerialOptions.StopBits,
					secondarySerialOptions.PreMark,
					secondarySerialOptions.PostMark,
					secondarySerialOptions.MarkFavor,
					secondarySerialOptions.ReceiveSquelch,
					255,
					255))
				{
					return null;
				}
			}
			else
			{
				// Serial options that are neither native asynchronous nor a test-set port cannot
				// be opened, so creation fails.
				return null;
			}

			return monitor;
		}

		/// <summary>
		/// Create a new secondary station task monitor object for communicating 
		/// with DNP3 primary stations over a LAN/WAN network.
		/// </summary>
		/// <param name="portMonitor">Port monitor to share.</param>
		/// <param name="dlOptions"></param>
		/// <param name="rtuName">Secondary station name.</param>
		/// <param name="timeBase">Include the time in outgoing messages.</param>
		/// <param name="applicationTimeout">Application layer confirm timeout.</param>
		/// <param name="lanOptions">LAN task creation options.</param>
		/// <param name="authenticationOptions">DNP3 SAv5 authentication options.</param>
		/// <param name="authenticationKeyState">DNP3 SAv5 authentication key state.</param>
		/// <param name="authenticationAsymmetricKeys">DNP3 SAv5 authentication asymmetric key pair.</param>
		/// <returns>New Dnp3TaskMonitor object or null if error occurred.</returns>
		public static Dnp3TaskMonitor CreateSecondaryLan(
			PortMonitor portMonitor,
			Dnp3DataLinkOptions dlOptions,
			string rtuName,
			bool timeBase,
			int applicationTimeout,
			LanParameters lanOptions,
			DnpSecureAuthenticationOptions authenticationOptions,
			Dnp3KeyStates authenticationKeyState,
			Dnp3AsymmetricKeys authenticationAsymmetricKeys)
		{
			// A LAN secondary always starts from an initial sequence of zero.
			Dnp3TaskMonitor monitor = new Dnp3TaskMonitor(dlOptions, timeBase, applicationTimeout, 0,
				authenticationOptions, authenticationKeyState, authenticationAsymmetricKeys);

			// A shared port monitor is reused as it is; no listeners are opened for this task.
			if (portMonitor != null)
			{
				monitor.PortMonitor = portMonitor;
				monitor.CreateProtocol(false, rtuName);
				return monitor;
			}

			monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
			monitor.CreateProtocol(false, rtuName);

			// DualEndPoints is not set on this path, so a closed connection always reinitialises
			// this secondary.
			if (lanOptions.DualEndPoint)
			{
				if (lanOptions.ClientMode == ClientModes.Stream)
				{
					// The connect is not deferred here, so a secondary in dual-endpoint mode fails
					// creation if the remote cannot be reached.
					if (!monitor.ListenConnectStream(lanOptions.HostName, lanOptions.PortNum, lanOptions.IpV6, false))
					{
						monitor.Disconnect(true);
						return null;
					}

					// The TLS listener is opened in addition to the plain one, and only when SSL
					// is allowed.
					if (lanOptions.AllowSsl && !monitor.ListenSslStream(null, lanOptions.SslPortNum, lanOptions.IpV6))
					{
						monitor.Disconnect(true);
						return null;
					}
				}

				if (lanOptions.ClientMode == ClientModes.SslStream)
				{
					if (!monitor.ListenConnectSslStream(null, null, lanOptions.HostName, lanOptions.SslPortNum, lanOptions.IpV6))
					{
						monitor.Disconnect(true);
						return null;
					}

					// Secure mode also keeps a plain TCP listener on the standard port.
					if (!monitor.ListenStream(lanOptions.PortNum, lanOptions.IpV6))
					{
						monitor.Disconnect(true);
						return null;
					}
				}
			}
			else
			{
				// In single-endpoint mode a secondary only listens and never connects out.
				if (!monitor.ListenStream(lanOptions.PortNum, lanOptions.IpV6))
				{
					monitor.Disconnect(true);
					return null;
				}

				if (lanOptions.AllowSsl && !monitor.ListenSslStream(null, lanOptions.SslPortNum, lanOptions.IpV6))
				{
					monitor.Disconnect(true);
					return null;
				}
			}

			// A secondary always listens for UDP; unlike the primary factory, DisableUdpListen is
			// not consulted.
			if (!monitor.ListenDatagram(lanOptions.PortNum, lanOptions.LocalPortNum, lanOptions.IpV6))
			{
				monitor.Disconnect(true);
				return null;
			}

			return monitor;
		}

		/// <summary>
		/// Create a new task monitor object for monitoring DNP3 secondary and/or 
		/// primary stations over a LAN/WAN network.
		/// </summary>
		/// <param name="dlOptions"></param>
		/// <param name="rtuName">Secondary station name.</param>
		/// <param name="timeBase">Include the time in outgoing messages.</param>
		/// <param name="applicationTimeout">Application layer confirm timeout.</param>
		/// <param name="lanOptions">LAN task creation options.</param>
		/// <param name="authenticationOptions">DNP3 SAv5 authentication options.</param>
		/// <param name="authenticationKeyState">DNP3 SAv5 authentication key state.</param>
		/// <param name="authenticationAsymmetricKeys">DNP3 SAv5 authentication asymmetric key pair.</param>
		/// <param name="adaptorName">Network adapter name.</param>
		/// <param name="bufferSize">Buffer size in octets.</param>
		/// <param name="numberOfBuffers">Number of buffers.</param>
		/// <param name="masterFilter">Master IP address filter.</param>
		/// <param name="slaveFilter">Slave IP address filter.</param>
		/// <param name="bpfEnabled">Use BPF filters.</param>
		/// <returns>New Dnp3TaskMonitor object or null if error occurred.</returns>
		public static Dnp3TaskMonitor CreateMonitorLan(
			Dnp3DataLinkOptions dlOptions,
			string rtuName,
			bool timeBase,
			int applicationTimeout,
			LanParameters lanOptions,
			DnpSecureAuthenticationOptions authenticationOptions,
			Dnp3KeyStates authenticationKeyState,
			Dnp3AsymmetricKeys authenticationAsymmetricKeys,
			string adaptorName,
			int bufferSize,
			int numberOfBuffers,
			IPAddress[] masterFilter,
			IPAddress[] slaveFilter,
			bool bpfEnabled)
		{
			Dnp3TaskMonitor monitor = new Dnp3TaskMonitor(dlOptions, timeBase, applicationTimeout, 0,
				authenticationOptions, authenticationKeyState, authenticationAsymmetricKeys);

			// A passive monitor still needs a protocol to decode the traffic it captures.
			monitor.PortMonitor = new PortMonitor(monitor.AllowReconnect);
			monitor.CreateProtocol(false, rtuName);

			// Capture is limited to TCP and UDP traffic. When filtering is enabled, master and
			// slave addresses are kept apart by the two address filters.
			if (!monitor.ConnectNetworkMonitor(adaptorName, bufferSize, numberOfBuffers, ProtocolFilter.TCP | ProtocolFilter.UDP, masterFilter, slaveFilter, bpfEnabled))
			{
				return null;
			}

			return monitor;
		}

		#endregion Public static task monitor creation functions

		#region Private instance functions

		/// <summary>
		/// The protocol is created only once; later calls keep the existing protocol and its event
		/// wiring.
		/// </summary>
		private void CreateProtocol(bool serial, string rtuName)
		{
			if (this.Protocol == null)
			{
				// AuthenticationOptions must not be null here, so the parameterless constructor is
				// not enough before a factory calls this method.
				if (this.AuthenticationOptions.Enabled)
				{
					// Serial tasks pass false as the first option, LAN tasks pass true.
					Dnp3App dnp3protocol = new Dnp3App(this.DLOptions, new Dnp3ApplicationOptions(!serial, this.BuildUtcDateTime, this.ApplicationTimeout, 2048, 0, this.InitialSequence),
						rtuName, this.AuthenticationOptions, this.AuthenticationKeyState, this.AuthenticationAsymmetricKeys);
					dnp3protocol.DatalinkConfirmReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_DatalinkConfirmReceivedHandler);
					dnp3protocol.DatalinkRequestReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_DatalinkRequestReceivedHandler);
					dnp3protocol.DatalinkConfirmSentHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_DatalinkConfirmSentHandler);
					dnp3protocol.TransportSegmentReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_TransportSegmentReceivedHandler);
					// The protocol's partial-response event is surfaced to subscribers as
					// ApplicationFragmentReceivedHandler.
					dnp3protocol.ApplicationFragmentPartialResponse += new EventHandler<ProtocolDataEventArgs>(this.protocol_ApplicationFragmentReceivedHandler);
					dnp3protocol.ApplicationConfirmReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.Protocol_ReceiveConfirmHandler);
					// The protocol is assigned only after its events are wired, so no event is
					// raised before the relays are attached.
					this.Protocol = dnp3protocol;
				}
				else
				{
					Dnp3App dnpProtocol = new Dnp3App(this.DLOptions, new Dnp3ApplicationOptions(!serial, this.BuildUtcDateTime, this.ApplicationTimeout, 2048, 0, this.InitialSequence), rtuName);
					dnpProtocol.DatalinkConfirmReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_DatalinkConfirmReceivedHandler);
					dnpProtocol.DatalinkRequestReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_DatalinkRequestReceivedHandler);
					dnpProtocol.DatalinkConfirmSentHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_DatalinkConfirmSentHandler);
					dnpProtocol.TransportSegmentReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.protocol_TransportSegmentReceivedHandler);
					dnpProtocol.ApplicationFragmentPartialResponse += new EventHandler<ProtocolDataEventArgs>(this.protocol_ApplicationFragmentReceivedHandler);
					dnpProtocol.ApplicationConfirmReceivedHandler += new EventHandler<ProtocolDataEventArgs>(this.Protocol_ReceiveConfirmHandler);
					this.Protocol = dnpProtocol;
				}
			}
		}

		#endregion
	}
}
