/*
 * Splits outgoing user data into transport segments and joins incoming segments back into user
 * data, sitting between callers and a Dnp3DataLink. Send and Broadcast hand the data to the
 * current transmit state object, which calls back into DoSendTransportData or
 * DoBroadcastTransportData. Those use BuildTransport to prefix a control byte and copy at most
 * TransportSegmentSize bytes from the shared TransmitPosition cursor. Data-link events come back
 * through the DataLink_ handlers, which strip the control byte with ParseTransport and let the
 * receive or transmit state object decide when to raise completion. Lock guards the state objects,
 * while LockObject guards the DataLink reference.
 */
using System;
using System.Threading;
using BaseData;
using BaseData.Messages;
using BaseData.Iec101;
using BaseData.Dnp;
using Protocols.Communication;

namespace Protocols.Dnp3
	{
	public class Dnp3Transport : IProtocolInterface, IProtocol
        {
		/// <summary>
		/// Largest payload in one segment; the control byte is added on top, so a full segment
		/// carries 250 bytes.
		/// </summary>
		private const int TransportSegmentSize = 249;
		private Dnp3DataLinkOptions dlOptions;
		/// <summary>
		/// Current receive state object; it is swapped through ChangeState and is called only while
		/// Lock is held.
		/// </summary>
		private ReceiveStateBase ReceiveState { get; set; }
		private TPControl ReceiveControl { get; set; }
		private TransmitStateBase TransmitState { get; set; }
		/// <summary>
		/// Control byte for outgoing segments: Fir restarts the cursor, Fin marks the last segment,
		/// and Sequence is stepped once per built segment.
		/// </summary>
		private TPControl TransmitControl { get; set; }
		public Dnp3DataLinkOptions DLOptions
			{
			get { return dlOptions; }
			// Stores the options and, once a DataLink exists, passes them on to it; during
			// construction only the field is set.
			set
				{
				dlOptions = value;
				if ((DataLink != null) && (DataLink != null))
					{
					DataLink.Options = value;
					}
				}
			}
		public Dnp3DataLink DataLink { get; set; }
		/// <summary>
		/// Read cursor into the user data being segmented; it is shared by IsSingleSegment and
		/// BuildTransport and reset to 0 whenever TransmitControl.Fir is set.
		/// </summary>
		private int TransmitPosition { get; set; }
		/// <summary>
		/// Receive context used when the data link's context has no Data, so that segments of one
		/// message gather into one collection across frames.
		/// </summary>
		private AsynchState RcvAsynchState { get; set; }
        
        private object LockObject { get; set; }

		private object Lock { get; set; }

		/// <summary>
		/// Starts both directions idle with fresh control bytes, and creates the two locks before
		/// any send or receive can use them.
		/// </summary>
		public Dnp3Transport()
			{
            ReceiveState = ReceiveStateIdle.Instance;
			TransmitState = TransmitStateIdle.Instance;
			TransmitControl = new TPControl();
			ReceiveControl = new TPControl();
			DLOptions = new Dnp3DataLinkOptions();
            LockObject = new object();
			this.Lock = new Object();
			this.RcvAsynchState = new AsynchState(new ProtocolDataCollection(), 0, new AsynchState(null, 0));
			}
		/// <summary>
		/// Runs the default constructor first and then replaces its default options.
		/// </summary>
		public Dnp3Transport(Dnp3DataLinkOptions dlOptions)
			: this()
			{
			DLOptions = dlOptions;
			}
		/// <summary>
		/// Builds a new DataLink from the current DLOptions on every call; if the link cannot
		/// connect, DataLink is reset to null and no handlers are attached.
		/// </summary>
		public bool ConnectProtocol(IProtocolInterface protocol)
			{
			lock (LockObject)
				{
				DataLink = new Dnp3DataLink(DLOptions);
				if (!DataLink.ConnectProtocol(protocol))
					{
					DataLink = null;
					return (false);
					}
                DataLink.ReceiveCompleteHandler += DataLink_ReceiveCompleteHandler;
                DataLink.SendCompleteHandler += DataLink_SendCompleteHandler;
                DataLink.ReceiveConfirmHandler += DataLink_ReceiveConfirmHandler;
				DataLink.ReceiveRequestHandler += DataLink_ReceiveRequestHandler;
				DataLink.SentConfirmHandler += DataLink_SentConfirmHandler;
				DataLink.NotificationHandler += DataLink_NotificationHandler;
				DataLink.ClosedHandler += DataLink_ClosedHandler;
				}
			return (true);
			}
		/// <summary>
		/// Detaches every handler before disconnecting, so this object gets no more events from the
		/// old link.
		/// </summary>
		public void DisconnectProtocol(IProtocolInterface IProtocolInterface)
			{
			lock (LockObject)
				{
				if (DataLink != null)
					{
					DataLink.ReceiveCompleteHandler -= DataLink_ReceiveCompleteHandler;
					DataLink.SendCompleteHandler -= DataLink_SendCompleteHandler;
					DataLink.ReceiveConfirmHandler -= DataLink_ReceiveConfirmHandler;
					DataLink.ReceiveRequestHandler -= DataLink_ReceiveRequestHandler;
					DataLink.SentConfirmHandler -= DataLink_SentConfirmHandler;
					DataLink.NotificationHandler -= DataLink_NotificationHandler;
					DataLink.ClosedHandler -= DataLink_ClosedHandler;
					DataLink.DisconnectProtocol(IProtocolInterface);
					DataLink = null;
					}
				}
			}
		/// <summary>
		/// A closed reset restores idle states and new control bytes; DataLink.Init is called in
		/// both cases, so ConnectProtocol must have succeeded first.
		/// </summary>
		public void Init(bool closed)
			{
			if (closed)
				{
                ReceiveState = ReceiveStateIdle.Instance;
				TransmitState = TransmitStateIdle.Instance;
				TransmitControl = new TPControl();
				ReceiveControl = new TPControl();
				}
			DataLink.Init(closed);
			}
		public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;
		public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;
		public event EventHandler<ProtocolDataEventArgs> DatalinkConfirmReceivedHandler;
		public event EventHandler<ProtocolDataEventArgs> DatalinkRequestReceivedHandler;
		public event EventHandler<ProtocolDataEventArgs> DatalinkConfirmSentHandler;
		public event EventHandler<ProtocolDataEventArgs> TransportSegmentReceivedHandler;
		public event EventHandler<NotifyEventArgs> NotificationHandler;
		public event EventHandler<EventArgs> ClosedHandler;
		public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;
		/// <summary>
		/// Wraps the user data, its length (0 for null) and the caller's context in an AsynchState;
		/// that context comes back as Context in the completion events.
		/// </summary>
		public bool Send(DLFunction dlFunction, ProtocolDataCollection userData, Object context)
			{
			int length;
			lock (Lock)
				{
				length = userData == null ? 0 : userData.Count;
				return (TransmitState.Send(this, dlFunction, userData, new AsynchState(userData, length, context)));
				}
			}
		public bool Broadcast(ushort address, DLFunction dlFunction, ProtocolDataCollection userData, Object context)
			{
			int length;
			lock (Lock)
                {
                length = userData == null ? 0 : userData.Count;
				return (TransmitState.Broadcast(this, address, dlFunction, userData, new AsynchState(userData, length, context)));
                }
			}
		public bool SetParameter(string parameter, object value)
			{
			return DataLink.SetParameter(parameter, value);
			}
		#region DataLink Event Handling
		void DataLink_ClosedHandler(object sender, EventArgs e)
			{
			RaiseClosed(this, e);
			}
		/// <summary>
		/// Message and error notifications that carry a DataLinkDnp and data are raised again with
		/// the transport byte removed; every other notification is forwarded unchanged.
		/// </summary>
		void DataLink_NotificationHandler(object sender, NotifyEventArgs e)
			{
			DataLinkDnp dataLinkDnp;
			switch (e.NotificationType)
					{
					case NotificationType.Message:
					case NotificationType.ErrorMessage:
						dataLinkDnp = e.Message as DataLinkDnp;
						if (dataLinkDnp != null)
							{
							ProtocolDataCollection dataCollection, transportData;
							dataCollection = e.ProtocolDataCollection;
							if (dataCollection != null)
								{
								transportData = new ProtocolDataCollection();
								TransportDnp3 transportDnp3 = ParseTransport(transportData, dataLinkDnp, dataCollection);
								// A set Dir bit in the data-link control field is reported as
								// MasterSlave; a clear bit is reported as SlaveMaster.
								MessageDirection direction = (dataLinkDnp.DLControl.Dir ? MessageDirection.MasterSlave : MessageDirection.SlaveMaster);
								RaiseNotification(this, new NotifyEventArgs(e.NotificationType,transportData,
									e.StartTime, e.EndTime, direction, transportDnp3));
								return;
								}
							}
						break;
					}
			RaiseNotification(this, e);
			}
		void DataLink_SendCompleteHandler(object sender, ProtocolDataEventArgs e)
			{
			var asynchState = e.Context as AsynchState;
			if (asynchState != null)
				{
				// On timeout the completion carries no data and has its timeout flag set, so the
				// caller can tell it apart from a delivery.
				if (e.Timeout)
					{
					RaiseSendComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, asynchState.Context, true));
					return;
					}
				var dataCollection = e.ProtocolDataCollection;
				if (dataCollection != null)
					{
					var userData = asynchState.Data as ProtocolDataCollection;
					int length = asynchState.Length;
					DataLinkDnp dataLinkDnp = e.Message as DataLinkDnp;
					var transportData = new ProtocolDataCollection();
					TransportDnp3 transportDnp3 = ParseTransport(transportData, dataLinkDnp, dataCollection);
					// A frame with no transport byte is reported as complete at once, without
					// involving the transmit state.
					if (transportDnp3.TransportControl == null)
						{
						RaiseSendComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, transportDnp3, asynchState.Context));
						return;
						}
					lock (Lock)
						{
						// When the transmit state returns false, no completion is raised for this
						// segment.
						if (!TransmitState.OnSendSuccess(this, transportDnp3, userData, e.StartTime, e.EndTime, asynchState))
							{
							return;
							}
						}
					RaiseSendComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, transportDnp3, asynchState.Context));
					}
				}
			return;
			}
		void DataLink_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
			{
			var asynchState = e.Context as AsynchState;
			if (asynchState != null)
				{
				if (e.Timeout)
					{
					RaiseReceiveComplete(this, new ProtocolDataEventArgs(null, e.StartTime, e.EndTime, asynchState.Context, true));
					return;
					}
				// A context with no Data means the link received something unsolicited; the shared
				// RcvAsynchState gathers it instead.
				if (asynchState.Data == null)
					{
					asynchState = RcvAsynchState;
					}
				var userData = asynchState.Data as ProtocolDataCollection;
				int length = asynchState.Length;
				DataLinkDnp dataLinkDnp = e.Message as DataLinkDnp;
				var transportData = new ProtocolDataCollection();
				var dataCollection = e.ProtocolDataCollection;
				TransportDnp3 transportDnp3 = ParseTransport(transportData, dataLinkDnp, dataCollection);
				if (transportDnp3.TransportControl == null)
					{
					RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, transportDnp3, asynchState.Context));
					return;
					}
				lock (Lock)
					{
					// ReceiveSegment adds the payload to userData; when it returns false the
					// message is still incomplete and the accumulated RcvAsynchState is kept.
					if (!ReceiveState.ReceiveSegment(this, transportDnp3, transportData, userData, e.StartTime, e.EndTime, asynchState.Context))
						{
						return;
						}
					}
				RaiseReceiveComplete(this, new ProtocolDataEventArgs(userData, e.StartTime, e.EndTime, transportDnp3, asynchState.Context));
				// After a completed message a fresh accumulator is installed, so the next segments
				// start from an empty collection.
				RcvAsynchState =
					new AsynchState(new ProtocolDataCollection(), 0, new AsynchState(null, 0));
				}
			}
		void DataLink_ReceiveConfirmHandler(object sender, ProtocolDataEventArgs e)
			{
			AsynchState asynchState;
			ProtocolDataCollection userData;
			int length;
			TransportDnp3 transportDnp3;
			asynchState = e.Context as AsynchState;
			if (asynchState != null)
				{
				userData = e.ProtocolDataCollection;
				length = asynchState.Length;
				if (asynchState.Data == null)
					{
					asynchState = RcvAsynchState;
					}
				DataLinkDnp dataLinkDnp = e.Message as DataLinkDnp;
				// Confirm frames carry no transport payload, so only the data-link header is
				// wrapped and an empty collection is raised.
				transportDnp3 = new TransportDnp3(dataLinkDnp);
				RaiseDatalinkConfirmReceived(this,
					new ProtocolDataEventArgs(new ProtocolDataCollection(),
					e.StartTime, e.EndTime, transportDnp3, asynchState.Context));
				}
			}
		void DataLink_ReceiveRequestHandler(object sender, ProtocolDataEventArgs e)
			{
			AsynchState asynchState;
			ProtocolDataCollection userData;
			ProtocolDataCollection transportData;
			asynchState = e.Context as AsynchState;
			if (asynchState != null)
				{
				userData = e.ProtocolDataCollection;
				if (asynchState.Data == null)
					{
					asynchState = RcvAsynchState;
					}
				DataLinkDnp dataLinkDnp = e.Message as DataLinkDnp;
				transportData = new ProtocolDataCollection();
				// Unlike confirms, requests may carry data, so the payload is parsed and raised
				// without the control byte.
				TransportDnp3 transportDnp3 = ParseTransport(transportData, dataLinkDnp, userData);
				RaiseDatalinkRequestReceived(this,
					new ProtocolDataEventArgs(transportData,
						e.StartTime, e.EndTime, transportDnp3, asynchState.Context));
				}
			}
		void DataLink_SentConfirmHandler(object sender, ProtocolDataEventArgs e)
			{
			AsynchState asynchState;
			ProtocolDataCollection userData;
			int length;
			TransportDnp3 transportDnp3;
			asynchState = e.Context as AsynchState;
			if (asynchState != null)
				{
				userData = e.ProtocolDataCollection;
				length = asynchState.Length;
				if (asynchState.Data == null)
					{
					asynchState = RcvAsynchState;
					}
				DataLinkDnp dataLinkDnp = e.Message as DataLinkDnp;
				transportDnp3 = new TransportDnp3(dataLinkDnp);
				RaiseDatalinkConfirmSent(this, new ProtocolDataEventArgs(new ProtocolDataCollection(),
					e.StartTime, e.EndTime, transportDnp3, asynchState.Context));
				}
			}
		#endregion DataLink Event Handling
		public void SetReceiveSequence(byte sequence)
			{
			ReceiveControl.Sequence = sequence;
			}
		public byte GetReceiveSequence()
			{
			return (ReceiveControl.Sequence);
			}
		/// <summary>
		/// The six-bit mask wraps the sequence into 0..63; for example a current sequence of 63
		/// gives (63 + 1) &amp; 0x3F = 0.
		/// </summary>
		public byte GetNextReceiveSequence()
			{
			return ((byte)((ReceiveControl.Sequence + 1) & 0x3F));
			}
		/// <summary>
		/// Setting Fir makes the next IsSingleSegment or BuildTransport call restart the cursor at
		/// the start of the user data.
		/// </summary>
		public void SetInitialTransmitSequence()
			{
			TransmitControl.Fir = true;
			}
		public void SetTransmitSequence()
			{
			TransmitControl.Fir = false;
			}
		/// <summary>
		/// Answers from the bytes not yet sent: with 300 bytes and the cursor at 249, 51 remain, so
		/// the answer is true; a null collection counts as one segment.
		/// </summary>
		public bool IsSingleSegment(ProtocolDataCollection userData)
			{
			if (userData != null)
				{
				if (TransmitControl.Fir)
					TransmitPosition = 0;
				int dataLength = userData.Count;
				dataLength -= TransmitPosition;
				return (dataLength <= TransportSegmentSize);
				}
			return (true);
			}
		public void ChangeState(ReceiveStateBase state)
			{
			ReceiveState = state;
			}
		public void ChangeState(TransmitStateBase state)
			{
			TransmitState = state;
			}
		/// <summary>
		/// Clears userData first, so a new first segment discards any partly collected message.
		/// </summary>
		public void DoAddInitialSegment(ProtocolDataCollection transportSegment, ProtocolDataCollection userData)
			{
			userData.Clear();
			foreach (var protocolData in transportSegment)
				{
				userData.Add(protocolData);
				}
			}
		public void DoAddSegment(ProtocolDataCollection transportSegment, ProtocolDataCollection userData)
			{
			foreach (var protocolData in transportSegment)
				{
				userData.Add(protocolData);
				}
			}
		public void DoReceiveSegmentComplete(TransportDnp3 transport, ProtocolDataCollection userData,
			VelroNex startTime, VelroNex endTime, object context)
			{
			RaiseTransportSegmentReceived(this, new ProtocolDataEventArgs(userData, startTime, endTime, transport, context));
			return;
			}
		/// <summary>
		/// Builds the segment before taking LockObject; a missing DataLink returns false without
		/// sending, but the cursor and sequence have already moved.
		/// </summary>
		public bool DoSendTransportData(DLFunction dlFunction, ProtocolDataCollection userData, AsynchState asynchState)
			{
            var transportData = BuildTransport(userData);
			lock (LockObject)
				{
				if (DataLink == null)
					{
					return (false);
					}
				return (DataLink.Send(dlFunction, transportData, asynchState));
				}
			}
		public bool DoBroadcastTransportData(ushort address, DLFunction dlFunction,
			ProtocolDataCollection userData, AsynchState asynchState)
			{
			// The null check comes first, so no segment is built and the cursor does not move
			// while no DataLink exists.
			lock (LockObject)
				{
				if (DataLink == null)
					{
					return (false);
					}
                var transportData = BuildTransport(userData);
				return (DataLink.Broadcast(address, dlFunction, transportData, asynchState));
				}
			}
		/// <summary>
		/// Example with 600 bytes: the first call (Fir set) copies bytes 0..248 with Fin clear; the
		/// next call copies 249..497 with Fin clear; the third copies the remaining 102 with Fin
		/// set. A null input gives an empty collection.
		/// </summary>
		private ProtocolDataCollection BuildTransport(ProtocolDataCollection userData)
			{
            var transportData = new ProtocolDataCollection();
			if (userData != null)
				{
				if (TransmitControl.Fir)
					TransmitPosition = 0;
				int dataLength = userData.Count;
				dataLength -= TransmitPosition;
				TransmitControl.Fin = (dataLength <= TransportSegmentSize);
				dataLength = Math.Min(dataLength, TransportSegmentSize);
                // The control byte is written before Sequence is incremented, so each segment
                // carries the sequence value it had before this call.
                transportData.Add(new ProtocolData((Byte)TransmitControl));
				TransmitControl.Sequence += 1;
				for (int count = 0; count < dataLength; count++)
					{
                    transportData.Add(userData[TransmitPosition++]);
					}
				}
			return (transportData);
			}
		/// <summary>
		/// The parameter names are reversed: the first argument receives the payload after the
		/// control byte, and the third is the raw segment read from. An empty or null segment
		/// leaves TransportControl unset here, which callers read as having no transport byte.
		/// </summary>
		static private TransportDnp3 ParseTransport(ProtocolDataCollection dataCollection, DataLinkDnp dataLinkDnp, ProtocolDataCollection transportData)
			{
			TransportDnp3 transportDnp3 = new TransportDnp3(dataLinkDnp);
			int currentIndex = 0;
			if ((transportData != null) && (transportData.Count != 0))
				{
				transportDnp3.TransportControl = new TPControl((byte)transportData[currentIndex++].WordData);
				if (dataCollection != null)
					{
					while (currentIndex < transportData.Count)
						{
						dataCollection.Add(transportData[currentIndex++]);
						}
					}
                }
			return (transportDnp3);
			}
		#region Event Raising
		/// <summary>
		/// Each Raise method passes this object as the sender, whatever sender argument it
		/// receives.
		/// </summary>
		private void RaiseReceiveComplete(object sender, ProtocolDataEventArgs e)
			{
			if (ReceiveCompleteHandler != null)
				{
				ReceiveCompleteHandler(this, e);
				}
			}
		private void RaiseSendComplete(object sender, ProtocolDataEventArgs e)
			{
			if (SendCompleteHandler != null)
				{
				SendCompleteHandler(this, e);
				}
			}
		private void RaiseDatalinkConfirmReceived(object sender, ProtocolDataEventArgs e)
			{
			if (DatalinkConfirmReceivedHandler != null)
				{
				DatalinkConfirmReceivedHandler(this, e);
				}
			}
		private void RaiseDatalinkRequestReceived(object sender, ProtocolDataEventArgs e)
			{
			if (DatalinkRequestReceivedHandler != null)
				{
				DatalinkRequestReceivedHandler(this, e);
				}
			}
		private void RaiseDatalinkConfirmSent(object sender, ProtocolDataEventArgs e)
			{
			if (DatalinkConfirmSentHandler != null)
				{
				DatalinkConfirmSentHandler(this, e);
				}
			}
		private void RaiseTransportSegmentReceived(object sender, ProtocolDataEventArgs e)
			{
			if (TransportSegmentReceivedHandler != null)
				{
				TransportSegmentReceivedHandler(this, e);
				}
			}
		private void RaiseNotification(object sender, NotifyEventArgs e)
			{
			if (NotificationHandler != null)
				{
				NotificationHandler(this, e);
				}
			}
		private void RaiseClosed(object sender, EventArgs e)
			{
			if (ClosedHandler != null)
				{
				ClosedHandler(this, e);
				}
			}
		protected void RaiseStatisticsAdjust(object sender, ProtocolStatisticsNotification e)
			{
			if (StatisticsAdjust != null)
				{
				StatisticsAdjust(this, e);
				}
			}
		#endregion Event Raising
        }
	}
