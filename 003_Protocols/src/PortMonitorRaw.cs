/*
 * Turns outgoing data into a raw bit stream framed with runs of 1 bits, and rebuilds received raw
 * bytes into ProtocolData words. Send converts the collection into a padded bit array and sends
 * its bytes with an AsynchState carrying the collection, length and caller context, which
 * OnSendComplete hands back. Receive asks the port for enough bytes for the expected words.
 * OnReceiveComplete pushes each byte into the context's bit array, decodes whole words into the
 * collection and reports them. It then either requests more or purges and starts a fresh one-word
 * receive. Receive state lives in a PortMonitorRawContext made by AllocateContext and stored as
 * the Data of the AsynchState passed as the receive context.
 */
using System;
using BaseData;
using BaseData.Messages;
using Protocols.Communication;

namespace Protocols
{
	public class PortMonitorRaw : PortMonitor
	{
		// Array for reversing nibbles
		private static byte[] nibRev = new byte[] { 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 };
		/// <summary>
		/// Per-receive state: a timestamped bit array of received bits plus RcvBitPosition, the bit
		/// offset up to which they have been decoded into words. Invert and Reverse are copied in
		/// at construction, so later changes to the monitor's flags reach only contexts allocated
		/// afterwards.
		/// </summary>
		protected class PortMonitorRawContext : PortMonitor.PortMonitorContext
		{
			#region Constructors
			public PortMonitorRawContext (bool invert, bool reverse, uint baud)
			{
				Invert = invert;
				Reverse = reverse;
				RcvBitArray = new AseTimestampBitArray (4096, baud);
			}
			#endregion

			private bool invert;
			protected bool Invert {
				get { return invert; }
				set { invert = value; }
			}
			
			private bool reverse;
			protected bool Reverse {
				get { return reverse; }
				set { reverse = value; }
			}
			
			private AseTimestampBitArray rcvBitArray;
			public AseTimestampBitArray RcvBitArray {
				get { return rcvBitArray; }
				set { rcvBitArray = value; }
			}
			
			private uint rcvBitPosition;
			public uint RcvBitPosition {
				get { return rcvBitPosition; }
				set { rcvBitPosition = value; }
			}

			/// <summary>
			/// Applies Reverse first and Invert second, writes the 8 resulting bits at position and
			/// returns the advanced position, so each call continues where the last one ended.
			/// </summary>
			public uint SetRcvData (byte data, ushort timestamp, uint position)
			{
				RcvBitArray.SetData0 ((ushort) InvertData (ReverseData (data)), ref position, 8, timestamp, false);
				return position;
			}

			protected byte InvertData (byte data)
			{
				if (Invert) data = (byte) ~data;
				return data;
			}

			protected byte ReverseData (byte data)
			{
				// Swaps the two nibbles and maps each through nibRev: the entry for the low nibble
				// becomes the high nibble and the entry for the high nibble becomes the low one.
				if (Reverse) data = (byte) ((nibRev [data & 0x0f] << 4) | (nibRev [(data & 0xf0) >> 4]));
				return data;
			}
		}

		#region Fields
		
		private bool invert;
		public bool Invert {
			get { return (invert); }
			set { invert = value; }
		}

		private bool reverse;
		public bool Reverse {
			get { return (reverse); }
			set { reverse = value; }
		}
		
		private uint baudRate;
		public uint BaudRate {
			get { return baudRate; }
			set { baudRate = value; }
		}
		
		private uint preXmtBits;
		protected uint PreXmtBits {
			get { return preXmtBits; }
			set { preXmtBits = value; }
		}
		
		private uint postXmtBits;
		protected uint PostXmtBits {
			get { return postXmtBits; }
			set { postXmtBits = value; }
		}
		
		private MarkFavor markFavor;
		protected MarkFavor MarkFavor {
			get { return markFavor; }
			set { markFavor = value; }
		}
		#endregion

		#region Constructors and finalizers

		public PortMonitorRaw (bool invert, bool reverse) : base (false)
		{
			Invert = invert;
			Reverse = reverse;
		}

		#endregion

		#region Methods for connecting to and disconnecting from the underlying communication medium

		public override bool ConnectSerialRaw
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
			// preXmt * baudRate is computed as long, because uint times int widens in C#, and the
			// division truncates, so 10 and 9600 give 96 bits and 5 and 1200 give 6.
			BaudRate = (uint) baudRate;
			PreXmtBits = (uint) (preXmt * baudRate / 1000);
			PostXmtBits = (uint) (postXmt * baudRate / 1000);
			MarkFavor = markFavor;
			return base.ConnectSerialRaw (name, rcvDirection, carrier, baudRate, preXmt, postXmt, markFavor, squelch, idle1, idle2);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Accepts a length from 0 up to dataCollection.Count inclusive; only the first length
		/// words are sent.
		/// </summary>
		public override bool Send(ProtocolDataCollection dataCollection, int length, Object context)
		{
			if (dataCollection == null) throw new ArgumentNullException ("dataCollection");
			if ((length < 0) || (length > dataCollection.Count))
				throw new ArgumentOutOfRangeException ("length",
				                                        "Parameter length must be positive and less that dataCollection length");

			AseBitArray bitArray = ConvertRaw (dataCollection, length);
			byte [] buffer = bitArray.GetBuffer ();
			// Rounds the bit count up to whole bytes, e.g. 85 bits to 11 bytes.
			int bufferLength = (int) ((bitArray.BitCount + 7) / 8);
			return ClientPort.Send (buffer, bufferLength, new AsynchState (dataCollection, length, context));
		}
		#endregion

		#region Internal methods

		/// <summary>
		/// Does nothing when context isn't an AsynchState whose Data is a PortMonitorRawContext.
		/// </summary>
		protected override void Receive (IClientPort clientPort, ProtocolDataCollection dataCollection, int length, object context)
		{
			if (dataCollection == null) throw new ArgumentNullException ("dataCollection");
			if (length < 0) throw new ArgumentOutOfRangeException ("length", "Parameter length must be positive");
			AsynchState contextAsynchState = context as AsynchState;
			if (contextAsynchState != null)
			{
				PortMonitorRawContext monitorContext = contextAsynchState.Data as PortMonitorRawContext;
				if (monitorContext != null)
				{
					// Subtracts bits already buffered but not yet decoded: 10 words of 8 bits with
					// 5 bits pending needs 75 bits, i.e. 10 bytes. The buffer gets 4 spare bytes
					// and the timeout is -1.
					int bitLength = (int) CalculateRawLength () * length - (int) (monitorContext.RcvBitArray.BitCount - monitorContext.RcvBitPosition);
					int bufferLength = (bitLength + 7) / 8;
					clientPort.Receive (new byte [bufferLength + 4], bufferLength, -1, new AsynchState (dataCollection, length, context));
				}
			}
		}

		/// <summary>
		///	This function is called when the overlapped I/O is completed to allow the
		///	derived class to process the data placed in the buffer.
		/// </summary>
		/// <param name="clientPort">
		///	The underlying I/O port.
		///</param>
		/// <param name="e">
		///	The communication event argument.
		///</param>
		protected override void OnReceiveComplete (IClientPort clientPort, CommunicationEventArgs e)
		{
			// The completion state nests two levels: its Data is the collection being filled and
			// its Context is the AsynchState given to Receive, whose Data is the
			// PortMonitorRawContext and whose Context is the client's context.
			AsynchState asynchState = e.Context as AsynchState;
			if (asynchState != null)
			{
				ProtocolDataCollection dataCollection = asynchState.Data as ProtocolDataCollection;

				if (dataCollection != null)
				{
					AsynchState clientAsynchState = asynchState.Context as AsynchState;
					if (clientAsynchState != null)
					{
						// A completion with zero bytes is reported as a purge.
						bool purge = (e.NumberOfBytes == 0);
						bool error = false;
						PortMonitorRawContext monitorContext = clientAsynchState.Data as PortMonitorRawContext;
						if (monitorContext != null)
						{
							// The start time comes only from the first chunk of a message, while
							// the collection is still empty.
							if (dataCollection.Count == 0) monitorContext.RcvStartTime = e.StartTime;
							uint position = monitorContext.RcvBitArray.BitCount;
							try
							{
								for (int byteNum = 0; byteNum < e.NumberOfBytes; byteNum++) 
								{
									// While the bit array is empty, a 0x7f byte is written ahead
									// of the first received byte, through the same reverse and
									// invert steps.
									if (position == 0) position = monitorContext.SetRcvData (0x7f, 0, position);
									position = monitorContext.SetRcvData (e.GetRcvBuffer () [byteNum], 0, position);
								}
								// Decodes every whole word from RcvBitPosition on; leftover bits
								// stay in the array for the next chunk. An
								// ArgumentOutOfRangeException from the bit array marks the message
								// as an error instead of propagating.
								monitorContext.RcvBitPosition = ConvertRaw (monitorContext.RcvBitArray, monitorContext.RcvBitPosition, dataCollection);
							}
							catch (ArgumentOutOfRangeException)
							{
								error = true;
							}
							if (dataCollection.Error) error = true;
							// The last argument flags the message as ended by purge or error; the
							// notification is raised only when no receive handler marked the event
							// handled.
							ProtocolDataEventArgs eventArgs = new ProtocolDataEventArgs (dataCollection, e.Direction, monitorContext.RcvStartTime, e.EndTime, null, clientAsynchState.Context, false, purge || error);
							RaiseReceiveComplete (this, eventArgs);
							if (!eventArgs.Handled) RaiseNotification(this, new NotifyEventArgs (NotificationType.Message, dataCollection, e.StartTime, e.EndTime, e.Direction, null, clientAsynchState.Context));
							// MoreData is set by the handlers. At 0 the message ends: the port is
							// purged and a new one-word receive starts with a freshly allocated
							// context, dropping the old bit array.
							if (eventArgs.MoreData == 0)
							{
								Purge (clientPort);
								Receive (clientPort, new ProtocolDataCollection (), 1, new AsynchState (AllocateContext (), 0, new AsynchState ()));
							}
							else
							{
								// Otherwise more words are requested on the same state, sized as
								// in Receive, but with a timeout from CalulateTimeout.
								int bitLength = (int) CalculateRawLength () * eventArgs.MoreData - (int) (monitorContext.RcvBitArray.BitCount - monitorContext.RcvBitPosition);
								int bufferLength = (bitLength + 7) / 8;
								clientPort.Receive (new byte [bufferLength + 4], bufferLength, CalulateTimeout (bufferLength), asynchState);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Reports a finished send only when the context is the AsynchState built by Send, passing
		/// the caller's context back.
		/// </summary>
		protected override void OnSendComplete (CommunicationEventArgs e)
		{
			AsynchState asynchState = e.Context as AsynchState;
			if (asynchState != null)
			{
				ProtocolDataCollection dataCollection = asynchState.Data as ProtocolDataCollection;
				if (dataCollection != null)
				{
					RaiseSendComplete (this, new ProtocolDataEventArgs (dataCollection, e.Direction, e.StartTime, e.EndTime, asynchState.Context));
				}
			}
		}
		protected override PortMonitorContext AllocateContext ()
		{
			return new PortMonitorRawContext (Invert, Reverse, BaudRate);
		}

		/// <summary>
		/// Decodes 8-bit words from position onward and returns the position after the last whole
		/// word. It stops early when fewer than CalculateRawLength bits remain, so a partial word
		/// waits for more data. Timestamps are read and dropped, and each word gets
		/// WordStatus.None.
		/// </summary>
		protected virtual uint ConvertRaw
			(AseTimestampBitArray bitArray, uint position, ProtocolDataCollection dataCollection)
		{
			uint rawLength = CalculateRawLength ();
			while (bitArray.CheckOffset (position))
			{
				if (rawLength > (bitArray.BitCount - position)) return position;
				uint timestamp = 0;
				byte data = (byte) bitArray.GetData0 (ref position, 8, ref timestamp, false);
				dataCollection.Add (new ProtocolData (data, WordStatus.None));
			}
			return (position);
		}
		/// <summary>
		/// Builds the transmit frame: a preamble of 1 bits, the data words, a postamble of 1 bits,
		/// and fill that brings the total to a byte boundary.
		/// </summary>
		protected virtual AseBitArray ConvertRaw (ProtocolDataCollection dataCollection, int length)
		{
			uint preXmtBitCount = PreXmtBits;
			uint postXmtBitCount = PostXmtBits;
			uint modBitCount = (uint) (CalculateRawLength () * length) + preXmtBitCount + postXmtBitCount;
			// Fill pads the total to a byte boundary and is raised by 8 when it would be under 2,
			// so the Pre case can always move 2 bits after the data. Example: 77 bits gives 3
			// fill bits; 78 bits gives 2; 79 bits gives 1, raised to 9.
			uint fillBitCount = (modBitCount % 8 == 0) ? 0 : 8 - (modBitCount % 8);
			if (fillBitCount < 2) fillBitCount += 8;
			// Trace with 80 data bits, a 96-bit preamble and no postamble: the total is 176, so
			// fill 0 is raised to 8. Post gives pre 96 and post 8; Pre gives pre 102 and post 2;
			// Both gives pre 100 and post 4. Any other MarkFavor adds no fill here.
			switch (MarkFavor)
			{
				case MarkFavor.Post:
					postXmtBitCount += fillBitCount;
					break;
				case MarkFavor.Pre:
					preXmtBitCount += (fillBitCount - 2);
					postXmtBitCount += 2;
					break;
				case MarkFavor.Both:
					preXmtBitCount += fillBitCount / 2;
					postXmtBitCount += fillBitCount - fillBitCount / 2;
					break;
			}
			// One byte of preamble is dropped whenever it has 8 or more bits; in the trace above
			// every case then totals 176 bits, 22 bytes.
			if (preXmtBitCount >= 8) preXmtBitCount -= 8;
			// Capacity is the padded byte count plus 4 spare bytes.
			AseBitArray bitArray = new AseBitArray ((modBitCount + fillBitCount + 7) / 8 + 4);
			uint position = 0;
			// Writes runs of 1 bits 8 at a time, the last run holding the remainder: 94 bits are
			// 11 full runs and one of 6.
			for (int count = 0; count < preXmtBitCount; count += 8)
			{
				bitArray.SetData0 (0xff, ref position, Math.Min (8u, (uint) (preXmtBitCount - count)), false);
			}
			position = ConvertRaw (bitArray, position, dataCollection, length);
			for (int count = 0; count < postXmtBitCount; count += 8)
			{
				bitArray.SetData0 (0xff, ref position, Math.Min (8u, (uint) (postXmtBitCount - count)), false);
			}
			// Pads any remaining partial byte with 1 bits, so the frame ends on a byte boundary.
			if (bitArray.BitCount % 8 != 0)
			{
				fillBitCount = 8 - bitArray.BitCount % 8;
				bitArray.SetData0 (0xff, ref position, fillBitCount, false);
			}
			return bitArray;
		}
		/// <summary>
		/// Writes the low 8 bits of each of the first length words; unlike receive, no invert or
		/// reverse is applied.
		/// </summary>
		protected virtual uint ConvertRaw
			(AseBitArray bitArray, uint position, ProtocolDataCollection dataCollection, int length)
		{
			for (int index = 0; index < length; index++)
			{
				byte data = (byte) dataCollection [index].WordData;
				bitArray.SetData0 (data, ref position, 8, false);
			}
			return (position);
		}
		/// <summary>
		/// Bits per word: it sizes receive requests and the transmit frame, and stops decoding at
		/// partial words. Overrides change all three.
		/// </summary>
		protected virtual uint CalculateRawLength ()
		{
			return 8;
		}
		#endregion
	}
}
