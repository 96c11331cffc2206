using System;
using System.IO.Ports;
using BaseData;
using BaseData.Messages;
using Protocols.Communication;

namespace Protocols {
	/// <summary>
	/// PortMonitor for USB Test Sets
	/// 
	/// </summary>
	public class PortMonitorTestSet : PortMonitor {

		/// <summary>
		/// Store the current state for asynch operations.
		/// </summary>
		private AsynchState sendAsynchState;

		/// <summary>
		/// USB Event type from protocol.
		/// </summary>
		private int usbLastEventType;

		/// <summary>
		/// Property for the send asynch state.
		/// </summary>
		protected AsynchState SendAsynchState {
			get { return sendAsynchState; }
			set { sendAsynchState = value; }
		}

		/// <summary>
		/// Get/set the USB event type.
		/// </summary>
		protected int UsbLastEventType {
			get { return usbLastEventType; }
			set { usbLastEventType = value; }
		}

		/// <summary>
		/// Store the time stamp of the last received word.
		/// </summary>
		protected ushort[] PrevRcvTimeStamp { get; set; }

		/// <summary>
		/// Store the word time,
		/// </summary>
		protected double WordTime { get; set; }

		/// <summary>
		/// Default Constructor
		/// </summary>
		public PortMonitorTestSet() : base(false) {
			PrevRcvTimeStamp = new ushort[2];
		}

		/// <summary>
		/// Connect to the serial port in test set mode
		/// </summary>
		/// <returns>true - if successful, otherwise false</returns>
		public override bool ConnectSerialTestSet(string name, MessageDirection rcvDirection, CarrierOption carrier, int baudRate, int dataBits, Parity parity, StopBits stopBits, uint preXmt, uint postXmt, uint squelch, uint charGap) {
			// Word time in milliseconds: raw bits per word times 1000 over the baud rate. For
			// example, 11 bits at 9600 baud gives about 1.146 ms per word. It is set before the
			// base connect so that timing is ready when the first receive completes.
			WordTime = PortMonitorRawAsync.AsyncRawLength((uint) dataBits, parity, stopBits) * 1000d / baudRate;
			return (base.ConnectSerialTestSet(name, rcvDirection, carrier, baudRate, dataBits, parity, stopBits, preXmt, postXmt, squelch, charGap));
		}

		/// <summary>
		/// Start asynchronous send.
		/// </summary>
		/// <param name="dataCollection">Data collection object to add data to.</param>
		/// <param name="length">Maximum number of bytes to send.</param>
		/// <param name="context">User data to store with the queue item.</param>
		/// <returns>True if the send is successfully started, otherwise false.</returns>
		public override bool Send(ProtocolDataCollection dataCollection, int length, object context) {
			if (dataCollection == null) {
				throw (new ArgumentNullException("dataCollection"));
			}
			// A length equal to the collection count is allowed. Zero sends an empty buffer.
			if ((length < 0) || (length > dataCollection.Count)) {
				throw (new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that dataCollection length"));
			}
			byte[] sendData = new byte[length];
			for (int i = 0; i < length; i++) {
				// Only the low byte of each word's RawData goes out. Status bits are dropped.
				sendData[i] = (byte) dataCollection[i].RawData;
			}
			// Kept so that transmit-complete and transmit-abort events seen later on the receive
			// path can hand back the caller's context.
			SendAsynchState = new AsynchState(dataCollection, length, context);
			return (ClientPort.Send(sendData, length, SendAsynchState));
		}

		/// <summary>
		/// Receive data.
		/// </summary>
		/// <param name="clientPort">Port to transmit on.</param>
		/// <param name="dataCollection">Data collection to use.</param>
		/// <param name="length">Length of data to receive.</param>
		/// <param name="context">User data to store with the queue item.</param>
		protected override void Receive(IClientPort clientPort, ProtocolDataCollection dataCollection, int length, object context) {
			Receive(clientPort, dataCollection, length, context, new ProtocolDataCollection());
		}

		/// <summary>
		/// The counter part of the start receive.
		/// </summary>
		/// <param name="clientPort">The client on which the receive.</param>
		/// <param name="e">The asynch state argumments.</param>
		protected override void OnReceiveComplete(IClientPort clientPort, CommunicationEventArgs e) {
			AsynchState state = e.Context as AsynchState;
			if (state != null) {
				// The receive state carries a pair of collections: index 0 holds receive words and
				// index 1 holds transmit words being built.
				ProtocolDataCollection dataCollection = ((ProtocolDataCollection[]) state.Data)[0];
				ProtocolDataCollection xmtDataCollection = ((ProtocolDataCollection[]) state.Data)[1];
				if (dataCollection != null) {
					AsynchState queueState = state.Context as AsynchState;
					if (queueState != null) {
						PortMonitorTestSetContext portMonitorTestSetContext = queueState.Data as PortMonitorTestSetContext;
						if (portMonitorTestSetContext != null) {
							// A completion with zero bytes (for example, a timeout) still flushes
							// whatever receive words are pending.
							bool queueData = e.NumberOfBytes == 0;
							bool parityError = false;
							bool raiseEvent = false;
							bool sendComplete = false;
							bool sendAbort = false;
							// Each test set event is 4 bytes: event type, data byte, and a 16-bit
							// timestamp at offset 2.
							for (int index = 0; index < e.NumberOfBytes; index += 4) {
								switch ((TestSetEvents) e.GetRcvBuffer()[index]) {
									case TestSetEvents.RcvData:
										// Back-dates the start by the number of words left in the
										// buffer, including this one, times WordTime. For example,
										// 3 events left at 1.146 ms each gives a start about 3.4
										// ms before EndTime.
										e.StartTime = e.EndTime - new VelroNexSpan((long) (((e.NumberOfBytes - index) / 4) * WordTime));
										ushort currentRcvTimeStamp = BitConverter.ToUInt16(e.GetRcvBuffer(), index + 2);
										// Separate previous timestamps are kept per direction so
										// that gaps are measured only against the same side of the
										// line.
										int direction = (Direction(e.Direction, true) == MessageDirection.MasterSlave ? 0 : 1);
										if (dataCollection.Count != 0) {
											ushort delta = (ushort) (currentRcvTimeStamp - PrevRcvTimeStamp[direction]);
											if (currentRcvTimeStamp < PrevRcvTimeStamp[direction]) {
												// Handles timestamp wraparound. For example, prev
												// 0xFFF0 and current 0x0010 gives 0x10000 - 0xFFE0 =
												// 0x20. The unsigned subtraction above already
												// yields this value.
												delta = (ushort) (0x10000 - (PrevRcvTimeStamp[direction] - currentRcvTimeStamp));
											}
											// The timestamp delta is divided by 10 before
											// comparing it with CharGap. A gap at or above the
											// limit closes the pending message before this word is
											// added.
											if ((delta / 10) >= CharGap) {
												ProtocolDataEventArgs responseMessageArgs = new ProtocolDataEventArgs(dataCollection, Direction(e.Direction, true), portMonitorTestSetContext.RcvStartTime, e.EndTime, null, queueState.Context, false, true);
												RaiseReceiveComplete(this, responseMessageArgs);
												if (!responseMessageArgs.Handled) {
													RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dataCollection, e.StartTime, e.EndTime, Direction(e.Direction, true), null, queueState.Context));
												}
												// The same collection instance is reused after the
												// flush, so handlers must not keep a reference to
												// it.
												dataCollection.Clear();
											}
										}
										// The timestamp is updated even when the collection was
										// empty, so the first word of a message sets the reference
										// point.
										PrevRcvTimeStamp[direction] = currentRcvTimeStamp;
										if (dataCollection.Count == 0) {
											portMonitorTestSetContext.RcvStartTime = e.StartTime;
										}
										dataCollection.Add(new ProtocolData(e.GetRcvBuffer()[index + 1], BitConverter.ToUInt16(e.GetRcvBuffer(), index + 2)));
										// The error applies only to the word just added. The Count
										// check always holds after the Add.
										if ((e.Error != 0) && (dataCollection.Count > 0)) {
											ProtocolData item = (ProtocolData)dataCollection[dataCollection.Count - 1].Clone();
											item.WordStatus = PortMonitor.ConvertWordStatus((SerialError) e.Error);
											dataCollection[dataCollection.Count - 1] = item;
										}
										raiseEvent = true;
										break;
									case TestSetEvents.XmtData:
										e.StartTime = e.EndTime;
										// Transmit words are placed forward from the previous end,
										// spanning the remaining events times WordTime. EndTime
										// advances with every transmit event.
										e.EndTime = e.StartTime + new VelroNexSpan((long) (((e.NumberOfBytes - index) / 4) * WordTime));
										if (xmtDataCollection.Count == 0) {
											portMonitorTestSetContext.XmtStartTime = e.StartTime;
										}
										xmtDataCollection.Add(new ProtocolData(e.GetRcvBuffer()[index + 1], BitConverter.ToUInt16(e.GetRcvBuffer(), index + 2)));
										break;
									case TestSetEvents.XmtLastData:
										e.StartTime = e.EndTime;
										e.EndTime = e.StartTime + new VelroNexSpan((long) (((e.NumberOfBytes - index) / 4) * WordTime));
										if (xmtDataCollection.Count == 0) {
											portMonitorTestSetContext.XmtStartTime = e.StartTime;
										}
										xmtDataCollection.Add(new ProtocolData(e.GetRcvBuffer()[index + 1], BitConverter.ToUInt16(e.GetRcvBuffer(), index + 2)));
										// XmtLastData marks the end of a transmitted message. The
										// send-complete event is raised after the whole buffer has
										// been walked.
										sendComplete = true;
										break;
									case TestSetEvents.ModemChange:
										// Bit 0x8 clear in the modem status flushes pending
										// receive data. The flag only applies if receive words are
										// waiting.
										if (((e.GetRcvBuffer()[index + 1] & 0x8) == 0) && (dataCollection.Count > 0)) {
											queueData = true;
										}
										break;
									case TestSetEvents.UsbRcvParityError:
										if (dataCollection.Count == 0) {
											portMonitorTestSetContext.RcvStartTime = e.StartTime;
										}
										dataCollection.Add(new ProtocolData(e.GetRcvBuffer()[index + 1], WordStatus.Parity));
										raiseEvent = true;
										// The same flag covers framing errors below. It marks the
										// receive event as end of message.
										parityError = true;
										break;
									case TestSetEvents.UsbRcvFrameError:
										if (dataCollection.Count == 0) {
											portMonitorTestSetContext.RcvStartTime = e.StartTime;
										}
										dataCollection.Add(new ProtocolData(e.GetRcvBuffer()[index + 1], WordStatus.Frame));
										raiseEvent = true;
										parityError = true;
										break;
									case TestSetEvents.UsbXmtError:
										if (xmtDataCollection.Count == 0) {
											portMonitorTestSetContext.XmtStartTime = e.StartTime;
										}
										sendAbort = true;
										break;
									case TestSetEvents.UsbLastEventType:
										UsbLastEventType = e.GetRcvBuffer()[index + 1];
										break;
								}
							}
							if (sendComplete) {
								if (SendAsynchState != null) {
									RaiseSendComplete(this, new ProtocolDataEventArgs(xmtDataCollection, Direction(e.Direction, false), portMonitorTestSetContext.XmtStartTime, e.EndTime, SendAsynchState.Context));
								}
								// Starts a fresh transmit collection for the next send while
								// keeping the receive words.
								xmtDataCollection = new ProtocolDataCollection();
								state.Data = new ProtocolDataCollection[2] {dataCollection, xmtDataCollection};
							}
							if (sendAbort) {
								if (SendAsynchState != null) {
									RaiseSendComplete(this, new ProtocolDataEventArgs(new ProtocolDataCollection(), Direction(e.Direction, false), e.StartTime, e.EndTime, null, SendAsynchState.Context, true, true));
								}
							}
							if (raiseEvent || queueData) {
								// The last argument marks end of message when there is an error or
								// a flush. Ordinary words leave it false, so the upper layer can
								// ask for more data.
								ProtocolDataEventArgs responseMessageArgs = new ProtocolDataEventArgs(dataCollection, Direction(e.Direction, true), portMonitorTestSetContext.RcvStartTime, e.EndTime, null, queueState.Context, false, parityError || queueData);
								RaiseReceiveComplete(this, responseMessageArgs);
								if (!responseMessageArgs.Handled) {
									RaiseNotification(this, new NotifyEventArgs(NotificationType.Message, dataCollection, e.StartTime, e.EndTime, Direction(e.Direction, true), null, queueState.Context));
								}
								// MoreData is a count of words. Each word is 4 bytes of event,
								// hence the factor of 4.
								if (responseMessageArgs.MoreData != 0) {
									clientPort.Receive(new byte[responseMessageArgs.MoreData * 4], responseMessageArgs.MoreData * 4, CalulateTimeout(responseMessageArgs.MoreData), state);
								} else {
									// No more data was requested, so a new one-event receive with
									// a fresh context is started. The transmit collection carries
									// over.
									Receive(clientPort, new ProtocolDataCollection(), 1, new AsynchState(AllocateContext(), 0, new AsynchState()), xmtDataCollection);
								}
							} else {
								// Nothing to report: the same state is reused to read the next
								// single 4-byte event, using the port's receive timeout.
								clientPort.Receive(new byte[4], 4, clientPort.ReceiveTimeout, state);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The counter part of the start send.
		/// </summary>
		/// <param name="e">System parameter for the Send Complete.</param>
		protected override void OnSendComplete(CommunicationEventArgs e) {
		}

		/// <summary>
		/// Allocation function for the port monitor context.
		/// </summary>
		/// <returns>A port monitor context.</returns>
		protected override PortMonitorContext AllocateContext() {
			return new PortMonitorTestSetContext();
		}

		#region Private Methods

		/// <summary>
		/// Receieve function that allows for a separate transmit data buffer.
		/// </summary>
		/// <param name="clientPort"></param>
		/// <param name="dataCollection"></param>
		/// <param name="length"></param>
		/// <param name="context"></param>
		/// <param name="xmtDataCollection"></param>
		private void Receive(IClientPort clientPort, ProtocolDataCollection dataCollection, int length, object context, ProtocolDataCollection xmtDataCollection) {
			if (dataCollection == null) {
				throw (new ArgumentNullException("dataCollection"));
			}
			if (length < 0) {
				throw (new ArgumentOutOfRangeException("length", "Parameter length must be positive"));
			}

			// The length is in words. The buffer holds 4 bytes per event.
			byte[] rcvData = new byte[length * 4];
			ProtocolDataCollection[] collecionPair = new ProtocolDataCollection[2] {dataCollection, xmtDataCollection};
			// A timeout of -1 is passed, so the first read of a chain waits with no time limit.
			clientPort.Receive(rcvData, length * 4, -1, new AsynchState(collecionPair, length * 4, context));
		}

		#endregion

		#region PortMonitorTestSetContext Class

		/// <summary>
		/// An extension to the protocol queue collection to store the Xmt Start time.
		/// </summary>
		protected class PortMonitorTestSetContext : PortMonitorContext {
			/// <summary>
			/// Get/Set the start time of the transmit.
			/// </summary>
			public VelroNex XmtStartTime { get; set; }
		}

		#endregion
	}
}
