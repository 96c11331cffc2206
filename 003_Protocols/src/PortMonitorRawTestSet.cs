/*
 * Monitors a test-set device whose receive stream is a series of 4-byte event records rather than
 * raw bytes: byte 0 is the event type, byte 1 a data or status byte and bytes 2 and 3 a 16-bit
 * timestamp. OnReceiveComplete walks the records, decoding received bytes into one collection and
 * bytes the device reports as transmitted into a second. Both collections travel together as a
 * two-element array in the receive state. Send completion is raised from that loop when the last
 * transmitted byte is reported, using the state saved by Send. For USB devices, purging resets the
 * device and received data is ignored until the device reports the reset.
 */
using System;
using BaseData;
using BaseData.Messages;
using Protocols.Communication;

namespace Protocols
{
	public class PortMonitorRawTestSet : PortMonitorRaw
	{
		/// <summary>
		/// Adds transmit-side capture alongside the inherited receive array. ResetPurge starts true
		/// and is cleared by a UsbReset event or by ResetXmtData; while it is true, received bytes
		/// from a USB device are dropped.
		/// </summary>
		protected class PortMonitorRawTestSetContext : PortMonitorRaw.PortMonitorRawContext
		{
			public PortMonitorRawTestSetContext (bool invert, bool reverse, uint baud) : base (invert, reverse, baud)
			{
				XmtBitArray = new AseTimestampBitArray (4096, baud);
				ResetPurge = true;
			}

			private VelroNex xmtStartTime;
			public VelroNex XmtStartTime {
				get { return xmtStartTime; }
				set { xmtStartTime = value; }
			}

			private AseTimestampBitArray xmtBitArray;
			public AseTimestampBitArray XmtBitArray {
				get { return xmtBitArray; }
				set { xmtBitArray = value; }
			}

			private uint xmtBitPosition;
			public uint XmtBitPosition {
				get { return xmtBitPosition; }
				set { xmtBitPosition = value; }
			}

			private bool resetPurge;
			public bool ResetPurge {
				get { return resetPurge; }
				set { resetPurge = value; }
			}

			/// <summary>
			/// Same as SetRcvData but writes into the transmit bit array, so transmitted bytes also
			/// pass through Reverse and Invert.
			/// </summary>
			public uint SetXmtData (byte data, ushort timestamp, uint position)
			{
				XmtBitArray.SetData0 ((ushort) InvertData (ReverseData (data)), ref position, 8, timestamp, false);
				return position;
			}

			/// <summary>
			/// Empties the transmit capture after a transmission has been reported, ready for the
			/// next one.
			/// </summary>
			public void ResetXmtData ()
			{
				XmtBitArray.BitCount = (uint) 0;
				XmtBitPosition = (uint) 0;
				ResetPurge = false;
			}
		}

		/// <summary>
		/// Set when carrier drops while a message is partly received. It is read at the start of
		/// the next completion and cleared only when the client asks for no more data.
		/// </summary>
		private bool RcvEndOfMessage { get; set; }

		/// <summary>
		/// Saved by Send so OnReceiveComplete can hand the caller's context back when the device
		/// reports the end of a transmission or a USB transmit error. Only the latest send is kept.
		/// </summary>
		private AsynchState sendAsynchState;
		protected AsynchState SendAsynchState {
			get { return sendAsynchState; }
			set { sendAsynchState = value; }
		}

		/// <summary>
		/// Used by OnReceiveComplete to back-date each record's start time.
		/// </summary>
		protected double WordTime { get; set; }

		private int usbLastEventType;
		protected int UsbLastEventType {
			get { return usbLastEventType; }
			set { usbLastEventType = value; }
		}

		public PortMonitorRawTestSet (bool invert, bool reverse) : base (invert, reverse)
		{
		}

		#region Methods for connecting to and disconnecting from the underlying communication medium

		public override bool ConnectSerialRawTestSet
		(
			string name,
			MessageDirection rcvDirection,
			CarrierOption carrier,
			int baudRate,
			uint preXmt,
			uint postXmt,
			MarkFavor markFavor,
			uint squelch,
			byte idle1,
			byte idle2
		)
		{
			// Computes the same bit counts as ConnectSerialRaw, e.g. 10 and 9600 give 96 preamble
			// bits. WordTime at 9600 baud is about 0.833; a baud rate of 0 makes it positive
			// infinity, since the division is floating-point.
			BaudRate = (uint)baudRate;
			PreXmtBits = (uint) (preXmt * baudRate / 1000);
			PostXmtBits = (uint) (postXmt * baudRate / 1000);
			MarkFavor = markFavor;

			// Calculate the duration of one character on the line
			WordTime = 8000.0/baudRate;

			return base.ConnectSerialRawTestSet(name, rcvDirection, carrier, baudRate, preXmt, postXmt, markFavor, squelch, idle1, idle2);
		}

		#endregion

		#region Public methods

		public override bool Send(ProtocolDataCollection dataCollection, int length, Object context)
		{
			if (dataCollection == null) throw new ArgumentNullException ("dataCollection");
			if ((length < 0) || (length > dataCollection.Count))
				throw new ArgumentOutOfRangeException ("length",
				                                        "Parameter length must be positive and less that dataCollection length");

			AseBitArray bitArray = ConvertRaw (dataCollection, length);
			byte [] buffer = bitArray.GetBuffer ();
			int bufferLength = (int) ((bitArray.BitCount + 7) / 8);
			// Kept in a field, unlike in the base Send, because the completion is raised later
			// from the receive path.
			SendAsynchState = new AsynchState (dataCollection, length, context);
			return ClientPort.Send (buffer, bufferLength, SendAsynchState);
		}
		#endregion

		#region Internal methods

		/// <summary>
		/// Starts a receive with an empty transmit collection.
		/// </summary>
		protected override void Receive (IClientPort clientPort, ProtocolDataCollection dataCollection, int length, object context)
		{
			Receive(clientPort, dataCollection, length, context, new ProtocolDataCollection());
		}

		/// <summary>
		///	This function is called when the overlapped I/O is completed to allow the
		///	derived class to process the data placed in the buffer.
		/// </summary>
		/// <param name="clientPort">
		///	The underlying I/O port.
		///</param>
		/// <param name="e">
		///	The communication event arguments.
		///</param>
		protected override void OnReceiveComplete (IClientPort clientPort, CommunicationEventArgs e)
		{
			AsynchState asynchState = e.Context as AsynchState;
			if (asynchState != null)
			{
				// Index 0 is the received collection and index 1 the transmitted one, as built in
				// the private Receive or swapped in after a transmission ends.
				ProtocolDataCollection dataCollection = (asynchState.Data as ProtocolDataCollection [])[0];
				ProtocolDataCollection xmtDataCollection = (asynchState.Data as ProtocolDataCollection [])[1];
				if (dataCollection != null)
				{
					AsynchState clientAsynchState = asynchState.Context as AsynchState;
					if (clientAsynchState != null)
					{
						PortMonitorRawTestSetContext monitorContext = clientAsynchState.Data as PortMonitorRawTestSetContext;
						if (monitorContext != null)
						{
							// Save off the state of the EOM flag before the loop below may set it
							bool localRcvEndOfMessage = RcvEndOfMessage;
							bool purge = false;
							bool error = false;
							bool receivedData = false;
							bool abortTransmit = false;
							// Walks one record at a time. Each record's StartTime is EndTime minus
							// the records left from this one to the end, times WordTime: 12 bytes
							// at 9600 baud give 3 × 0.833 = 2.5, truncated to 2 for the first
							// record. Flags set in the switch decide what is reported after the
							// loop.
							for (int bufferPointer = 0; bufferPointer < e.NumberOfBytes; bufferPointer += 4)
							{
								// Calculate the message time for the event just processed
								e.StartTime = e.EndTime - new VelroNexSpan((long)((((e.NumberOfBytes - bufferPointer) / 4) * WordTime)));

								// Switch on the type of event that was received from the test set
								TestSetEvents testSetEvent = (TestSetEvents) e.GetRcvBuffer() [bufferPointer];
								switch (testSetEvent)
								{
									case TestSetEvents.RcvData:
										// On a USB device, received bytes are skipped until a
										// UsbReset record clears ResetPurge; skipped records don't
										// count as received data.
										if( ((SerialPortAsynch) clientPort).IsAseUsbDevice && monitorContext.ResetPurge )
											break;

										ushort timestamp = 0;
										uint position = monitorContext.RcvBitArray.BitCount;
										try
										{
											// Add data to the incoming data collection
											if (position == 0)
											{
												monitorContext.RcvStartTime = e.StartTime;
												// As in the base class, the first byte of a message
												// is preceded by a 0x7f word, timestamped here from
												// the same record field with a different offset than
												// the data byte.
												timestamp = TotalMilliseconds(BitConverter.ToUInt16(e.GetRcvBuffer(), bufferPointer + 2), -8);
												position = monitorContext.SetRcvData(0x7f, timestamp, position);												
											}

											timestamp = TotalMilliseconds(BitConverter.ToUInt16(e.GetRcvBuffer(), bufferPointer + 2), +0);

											position = monitorContext.SetRcvData (e.GetRcvBuffer () [bufferPointer + 1], timestamp, position);
											// Decodes whole words into the received collection
											// after each byte, so the handler sees every word
											// decoded from this buffer; a bit-array range error
											// marks the message as an error.
											monitorContext.RcvBitPosition = ConvertRaw(monitorContext.RcvBitArray, monitorContext.RcvBitPosition, dataCollection);
										}
										catch (ArgumentOutOfRangeException)
										{
											error = true;
										}
										if (dataCollection.Error) error = true;
										receivedData = true;
										break;

									case TestSetEvents.XmtData:
										position = monitorContext.XmtBitArray.BitCount;
										timestamp = TotalMilliseconds(BitConverter.ToUInt16(e.GetRcvBuffer(), bufferPointer + 2), 18);
										if (e.GetRcvBuffer()[bufferPointer + 1] == 0xff && position == 0)
									 	{
											// 0xff is the ~tx character which we don't add it to the outgoing
											// data array unless it occurs inside a message.
											break;
									 	}
										if (position == 0)
										{
											// Mark the start of the XmtDataCollection
											monitorContext.XmtStartTime = e.StartTime;
										}
										position = monitorContext.SetXmtData(e.GetRcvBuffer()[bufferPointer + 1], timestamp, position);
										break;
				
									// Last transmitted byte: it is stored even if 0xff, all
									// captured transmit bits are decoded into the transmit
									// collection, and completion is signalled after the loop.
									case TestSetEvents.XmtLastData:
										position = monitorContext.XmtBitArray.BitCount;
										timestamp = TotalMilliseconds(BitConverter.ToUInt16(e.GetRcvBuffer(), bufferPointer + 2), 18);
										position = monitorContext.SetXmtData(e.GetRcvBuffer()[bufferPointer + 1], timestamp, position);
										monitorContext.XmtBitPosition = ConvertRaw(monitorContext.XmtBitArray, monitorContext.XmtBitPosition, xmtDataCollection);
										abortTransmit = true;
										break;
				
									case TestSetEvents.ModemChange:
										// Bit 0x08 of the status byte is read as carrier detect; a
										// drop while nothing has been received leaves the flag
										// unchanged.
										bool cdOn = (e.GetRcvBuffer() [bufferPointer + 1] & 0x08) != 0;
										if (!cdOn && dataCollection.Count != 0)
										{
											// Carrier dropped while a message was being received
											RcvEndOfMessage = true;
										}
										break;
				
									// A USB transmit error is reported after the loop as a send
									// completion with an empty collection.
									case TestSetEvents.UsbXmtError:
										purge = true;
										break;
				
									case TestSetEvents.UsbLastEventType:
										UsbLastEventType = e.GetRcvBuffer() [bufferPointer + 1];
										break;
				
									// Clears the flag each new context starts with, so received
									// bytes are accepted from here on.
									case TestSetEvents.UsbReset:
										monitorContext.ResetPurge = false;
										break;
								}
							}

							// Reports the captured transmit bytes, timed from the first one to
							// this buffer's end. Then a fresh transmit collection is swapped into
							// the shared state so the next transmission isn't appended to this
							// one; the swap happens even if no send was recorded.
							if (abortTransmit)
							{
								if (SendAsynchState != null)
								{
									RaiseSendComplete (this, new ProtocolDataEventArgs (xmtDataCollection,
									                                                    Direction (e.Direction, false),
									                                                    monitorContext.XmtStartTime, e.EndTime,
									                                                    SendAsynchState.Context));
								}
								ProtocolDataCollection[] newCollections = new ProtocolDataCollection[] { dataCollection, new ProtocolDataCollection() };
								// ResetXmtData also clears ResetPurge.
								monitorContext.ResetXmtData();
								asynchState.Data = newCollections;
								xmtDataCollection = newCollections[1];
							}

							// Raised only when a send is recorded; the receive report below does
							// not include this purge.
							if (purge)
							{
								if (SendAsynchState != null)
								{
									RaiseSendComplete (this, new ProtocolDataEventArgs (new ProtocolDataCollection (),
										Direction (e.Direction, false), e.StartTime, e.EndTime, SendAsynchState.Context, true));
								}
							}

							// A report is made when a byte was received or a carrier drop was
							// noted in an earlier pass; the carrier drop marks the message as
							// ended, together with any decode error. Otherwise one more 4-byte
							// record is awaited with the port's own timeout.
							if (receivedData || localRcvEndOfMessage)
							{
								// Raise the OnReceiveComplete event.
								ProtocolDataEventArgs dataEventArgs = new ProtocolDataEventArgs
								(dataCollection, Direction (e.Direction, true), monitorContext.RcvStartTime,
								 e.EndTime, null, clientAsynchState.Context, false, (error || localRcvEndOfMessage));
								RaiseReceiveComplete (this, dataEventArgs);
								if (!dataEventArgs.Handled)
								{
									RaiseNotification (this,
									                   new NotifyEventArgs (NotificationType.Message, dataCollection, e.StartTime, e.EndTime, Direction (e.Direction, true), null,
									                                        clientAsynchState.Context));
								}
								// MoreData 0: the flag is cleared, the port purged and a fresh
								// receive started with a new context, whose ResetPurge starts
								// true, while the current transmit collection is carried over.
								if (dataEventArgs.MoreData == 0)
								{
									// Client doesn't want to receive more data
									RcvEndOfMessage = false;
									Purge (clientPort);
									Receive (clientPort, new ProtocolDataCollection (), 1,
									         new AsynchState (AllocateContext (), 0, (new AsynchState ())), xmtDataCollection);
								}
								else
								{
									// Client wants to receive more data
									int bitLength = (int)CalculateRawLength() * dataEventArgs.MoreData - (int)(monitorContext.RcvBitArray.BitCount - monitorContext.RcvBitPosition);
									int bufferLength = (bitLength + 7) / 8;
									// Sized as in the private Receive, 4 bytes per expected byte,
									// but without its minimum of one and with a timeout computed
									// from MoreData.
									clientPort.Receive(new byte[bufferLength  * 4 + 4], bufferLength * 4, CalulateTimeout (dataEventArgs.MoreData), asynchState);
								}
							}
							else
							{
								// No pending server or client action
								clientPort.Receive(new byte[4], 4, clientPort.ReceiveTimeout, asynchState);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Left empty because Send's completion is raised from OnReceiveComplete when the device
		/// reports the last transmitted byte.
		/// </summary>
		protected override void OnSendComplete (CommunicationEventArgs e)
		{
			// Don't notify here. Send confirmations are done on OnReceiveComplete
		}
		/// <summary>
		/// For a USB device the device reset replaces the base purge entirely; any other port,
		/// including one that isn't a SerialPortAsynch, uses the base purge.
		/// </summary>
		protected override void Purge (IClientPort clientPort)
		{
			// USB devices don't have flow control. To get the device ready to recieve,
			// the SerialPortAsync object uses the USBReset API to clear the Rx buffer.
			SerialPortAsynch port = clientPort as SerialPortAsynch;
			if(port != null)
			{
				if( port.IsAseUsbDevice )
				{
					clientPort.UsbReset();
					return;
				}
			}
			
			base.Purge (clientPort);
		}

		/// <summary>
		/// Allocates the test-set context so the casts in Receive and OnReceiveComplete find the
		/// transmit capture and ResetPurge.
		/// </summary>
		protected override PortMonitorContext AllocateContext ()
		{
			return new PortMonitorRawTestSetContext (Invert, Reverse, BaudRate);
		}

		/// <summary>
		/// Requests 4 bytes per expected byte, since each arrives as one 4-byte record, with a
		/// minimum of one record: length 1 and no pending bits gives 8 bits, 1 byte, a 4-byte
		/// request in an 8-byte buffer. The state's Data is the array of received and transmitted
		/// collections, which OnReceiveComplete reads as [0] and [1].
		/// </summary>
		private void Receive
			(IClientPort clientPort, ProtocolDataCollection dataCollection, int length, object context, ProtocolDataCollection xmtDataCollection)
		{
			if (dataCollection == null) throw new ArgumentNullException ("dataCollection");
			if (length < 0) throw new ArgumentOutOfRangeException ("length", "Parameter length must be positive");
			AsynchState contextAsynchState = context as AsynchState;
			if (contextAsynchState != null)
			{
				PortMonitorRawTestSetContext monitorContext = contextAsynchState.Data as PortMonitorRawTestSetContext;
				if (monitorContext != null)
				{
					int bitLength = (int) CalculateRawLength () * length - (int) (monitorContext.RcvBitArray.BitCount - monitorContext.RcvBitPosition);
					int bufferLength = Math.Max ((bitLength + 7) / 8, 1);
					ProtocolDataCollection [] collections = new ProtocolDataCollection [2]
					                                        	{
                                        							dataCollection,
					                                        		xmtDataCollection
					                                        	};
					clientPort.Receive (new byte [bufferLength * 4 + 4], bufferLength * 4, -1,
					                    new AsynchState (collections, bufferLength * 4, context));
				}
			}
		}

		#region Receive implementation

		/// <summary>
		/// Same as the base decoder, except that each word's timestamp from the bit array is kept,
		/// truncated to 16 bits, as the second ProtocolData argument instead of WordStatus.None.
		/// </summary>
		protected override uint ConvertRaw
			(AseTimestampBitArray bitArray, uint position, ProtocolDataCollection dataCollection)
		{
			uint rawLength = CalculateRawLength ();
			while (bitArray.CheckOffset (position))
			{
				if (rawLength > (bitArray.BitCount - position)) return (position);
				uint word = 0;
				byte data = (byte) bitArray.GetData0 (ref position, 8, ref word, false);
				dataCollection.Add (new ProtocolData (data, (ushort) word));
			}
			return (position);
		}
		#endregion
		#endregion
	}
}
