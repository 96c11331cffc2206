using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using BaseData;
using BaseData.Messages;
using PcaUsa.Rawether.Adapters;
using PcaUsa.Rawether.Exceptions;

namespace Protocols.Communication
{
	/// <summary>
	/// Passive network monitor: captures the frames of a network adapter, keeps the TCP and UDP
	/// payloads that pass the protocol filter and pass between a master and a slave address, and
	/// hands them on as received data with the direction they travelled. It never sends.
	/// </summary>
	public class NetworkMonitorAsynch : IClientPort, IDisposable
	{
		#region Variables
		/// <summary>
		/// One captured payload and what is still to be handed on of it.
		/// </summary>
		private class Segment
		{
			public byte[] Data;
			public int Offset;
			public MessageDirection Direction;
			public VelroNex Time;
		}

		private readonly object lockObject = new object();
		private readonly Queue<Segment> segments = new Queue<Segment>();
		private AdapterObject adapter;
		private RawetherCover cover;
		private ProtocolFilter protocolFilter;
		private IPAddress[] masterFilter;
		private IPAddress[] slaveFilter;
		private byte[] pendingBuffer;
		private int pendingLength;
		private object pendingContext;
		private bool receivePending;
		#endregion

		#region Properties
		/// <summary>
		/// Largest payload kept, in bytes; a longer one is cut.
		/// </summary>
		public int BufferSize { get; private set; }

		/// <summary>
		/// Payloads kept while nobody reads; the oldest is dropped past this count.
		/// </summary>
		public int Buffers { get; private set; }

		public int ReceiveTimeout { get; set; }

		public string ConnectionAddress { get; set; }
		#endregion

		#region Event Handlers
		public event EventHandler<EventArgs> ConnectionHandler;
		public event EventHandler<CommunicationEventArgs> ReceiveCompleteHandler;
		public event EventHandler<CommunicationEventArgs> SendCompleteHandler;
		public event EventHandler<EventArgs> CloseHandler;
		#endregion

		#region Construction
		public NetworkMonitorAsynch(int bufferSize, int buffers, bool bpf)
		{
			BufferSize = bufferSize > 0 ? bufferSize : 65536;
			Buffers = buffers > 0 ? buffers : 1024;
		}
		#endregion

		#region Destruction
		public void Dispose()
		{
			Disconnect();
		}
		#endregion

		#region External Functions
		/// <summary>
		/// Opens the adapter and starts capturing. An empty address list lets any address pass on
		/// that side.
		/// </summary>
		public bool Connect(string adapterName, ProtocolFilter protocolFilter, IPAddress[] masterFilter, IPAddress[] slaveFilter)
		{
			this.protocolFilter = protocolFilter;
			this.masterFilter = masterFilter ?? new IPAddress[0];
			this.slaveFilter = slaveFilter ?? new IPAddress[0];
			ConnectionAddress = adapterName;
			try
			{
				adapter = new AdapterObject();
				adapter.Open(adapterName);
			}
			catch (AdapterIOException e)
			{
				Console.WriteLine(e.Message);
				adapter = null;
				return false;
			}
			cover = new RawetherCover(adapter);
			cover.PacketReceived += Cover_PacketReceived;
			cover.BeginRead();
			if (ConnectionHandler != null)
			{
				ConnectionHandler(this, new EventArgs());
			}
			return true;
		}

		public bool Connect(string name, int portNumber, bool ipV6, bool deferred)
		{
			return Connect(name, ProtocolFilter.TCP | ProtocolFilter.UDP, null, null);
		}

		public bool ReConnect()
		{
			return Connect(ConnectionAddress, protocolFilter, masterFilter, slaveFilter);
		}

		public void Disconnect()
		{
			AdapterObject closing = adapter;
			adapter = null;
			if (closing != null)
			{
				// Closing first ends the pending read, so the worker can leave its loop.
				closing.Close();
				cover.EndRead();
			}
		}

		/// <summary>
		/// A monitor only listens.
		/// </summary>
		public bool Send(byte[] sendBuffer, int length, object context)
		{
			return false;
		}

		/// <summary>
		/// Hands on up to length bytes of the oldest payload, as soon as there is one. Bytes of
		/// two payloads are never handed on together, so each keeps its direction.
		/// </summary>
		public void Receive(byte[] rcvBuffer, int length, int timeout, object context)
		{
			if (rcvBuffer == null)
			{
				throw new ArgumentNullException("rcvBuffer");
			}
			if (length < 0 || length > rcvBuffer.Length)
			{
				throw new ArgumentOutOfRangeException("length", "Parameter length must be positive and less that rcvBuffer length");
			}
			lock (lockObject)
			{
				pendingBuffer = rcvBuffer;
				pendingLength = length;
				pendingContext = context;
				receivePending = true;
				if (segments.Count != 0)
				{
					ThreadPool.QueueUserWorkItem(delegate { Deliver(); });
				}
			}
		}

		public void Purge()
		{
			lock (lockObject)
			{
				segments.Clear();
			}
		}

		public void UsbReset()
		{
		}
		#endregion

		#region Internal Functions
		private void Deliver()
		{
			CommunicationEventArgs e;
			lock (lockObject)
			{
				if (!receivePending || segments.Count == 0)
				{
					return;
				}
				Segment segment = segments.Peek();
				int count = Math.Min(pendingLength, segment.Data.Length - segment.Offset);
				Array.Copy(segment.Data, segment.Offset, pendingBuffer, 0, count);
				segment.Offset += count;
				if (segment.Offset >= segment.Data.Length)
				{
					segments.Dequeue();
				}
				receivePending = false;
				e = new CommunicationEventArgs(pendingBuffer, count, 0, segment.Direction, segment.Time, new VelroNex(), pendingContext);
			}
			if (ReceiveCompleteHandler != null)
			{
				ReceiveCompleteHandler(this, e);
			}
		}

		private void Cover_PacketReceived(object sender, PacketEventArgs e)
		{
			byte[] payload;
			MessageDirection direction;
			if (!Filter(e.Packet.Data, out payload, out direction))
			{
				return;
			}
			lock (lockObject)
			{
				if (segments.Count >= Buffers)
				{
					segments.Dequeue();
				}
				segments.Enqueue(new Segment { Data = payload, Direction = direction, Time = new VelroNex() });
				if (receivePending)
				{
					ThreadPool.QueueUserWorkItem(delegate { Deliver(); });
				}
			}
		}

		/// <summary>
		/// Takes the TCP or UDP payload out of an Ethernet frame carrying IPv4 or IPv6, when the
		/// protocol filter lets it pass and its addresses are a master and a slave.
		/// </summary>
		private bool Filter(byte[] frame, out byte[] payload, out MessageDirection direction)
		{
			payload = null;
			direction = MessageDirection.None;
			int offset = 12;
			if (frame.Length < offset + 2)
			{
				return false;
			}
			int etherType = (frame[offset] << 8) | frame[offset + 1];
			offset += 2;
			if (etherType == 0x8100 && frame.Length >= offset + 4)
			{
				// An 802.1Q tag: the real type follows it.
				etherType = (frame[offset + 2] << 8) | frame[offset + 3];
				offset += 4;
			}
			int protocol, end, addressLength;
			int sourceOffset, destinationOffset;
			if (etherType == 0x0800 && frame.Length >= offset + 20)
			{
				protocol = frame[offset + 9];
				end = Math.Min(frame.Length, offset + ((frame[offset + 2] << 8) | frame[offset + 3]));
				addressLength = 4;
				sourceOffset = offset + 12;
				destinationOffset = offset + 16;
				offset += (frame[offset] & 0x0F) * 4;
			}
			else if (etherType == 0x86DD && frame.Length >= offset + 40)
			{
				protocol = frame[offset + 6];
				end = Math.Min(frame.Length, offset + 40 + ((frame[offset + 4] << 8) | frame[offset + 5]));
				addressLength = 16;
				sourceOffset = offset + 8;
				destinationOffset = offset + 24;
				offset += 40;
			}
			else
			{
				return false;
			}
			if (protocol == 6 && (protocolFilter & ProtocolFilter.TCP) != 0 && end >= offset + 20)
			{
				offset += (frame[offset + 12] >> 4) * 4;
			}
			else if (protocol == 17 && (protocolFilter & ProtocolFilter.UDP) != 0 && end >= offset + 8)
			{
				offset += 8;
			}
			else
			{
				return false;
			}
			if (offset >= end)
			{
				// No payload: a bare acknowledgement or a connection set-up.
				return false;
			}
			IPAddress source = new IPAddress(Slice(frame, sourceOffset, addressLength));
			IPAddress destination = new IPAddress(Slice(frame, destinationOffset, addressLength));
			if (Matches(masterFilter, source) && Matches(slaveFilter, destination))
			{
				direction = MessageDirection.MasterSlave;
			}
			else if (Matches(slaveFilter, source) && Matches(masterFilter, destination))
			{
				direction = MessageDirection.SlaveMaster;
			}
			else
			{
				return false;
			}
			payload = Slice(frame, offset, Math.Min(end - offset, BufferSize));
			return true;
		}

		private static bool Matches(IPAddress[] filter, IPAddress address)
		{
			return filter.Length == 0 || Array.IndexOf(filter, address) >= 0;
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] slice = new byte[count];
			Array.Copy(data, offset, slice, 0, count);
			return slice;
		}
		#endregion
	}
}
