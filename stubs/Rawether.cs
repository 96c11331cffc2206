// Stand-in for PcaUsa Rawether, the Windows capture driver whose adapter objects RawetherCover
// reads. It captures real Ethernet frames of a named Linux interface (for example `lo` or `eth0`)
// through libpcap, by way of the SharpPcap package, so it must run as root (or with CAP_NET_RAW).
// Under Mono, SharpPcap's import "wpcap" is mapped to Debian's libpcap.so.0.8 by SharpPcap.dll.config.
// Only the members RawetherCover uses, plus Open/Close to get an adapter by its name and
// EthernetPacket.Data to read a frame's bytes.
using System;
using System.Threading;
using PcaUsa.Ethernet;
using PcaUsa.Rawether;
using PcaUsa.Rawether.Exceptions;
using SharpPcap;
using SharpPcap.LibPcap;

namespace PcaUsa.Ethernet
{
	/// <summary>One Ethernet frame as captured, from the destination MAC address on.</summary>
	public class EthernetPacket
	{
		public EthernetPacket(byte[] data)
		{
			Data = data ?? new byte[0];
		}

		/// <summary>The frame's bytes: 14-byte Ethernet header, then its payload.</summary>
		public byte[] Data { get; }

		public int TotalLength
		{
			get { return Data.Length; }
		}
	}
}

namespace PcaUsa.Rawether.Exceptions
{
	/// <summary>The adapter could not be opened or read.</summary>
	public class AdapterIOException : Exception
	{
		public AdapterIOException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}

namespace PcaUsa.Rawether
{
	/// <summary>
	/// A pending read of one packet, returned by AdapterObject.BeginGetPacket. Public, so that the
	/// namespace PcaUsa.Rawether, which RawetherCover imports, exists for other assemblies.
	/// </summary>
	public sealed class PacketAsyncResult : IAsyncResult
	{
		private readonly ManualResetEvent completed = new ManualResetEvent(false);
		private readonly AsyncCallback callback;

		internal PacketAsyncResult(AsyncCallback callback, object state)
		{
			this.callback = callback;
			AsyncState = state;
		}

		public object AsyncState { get; }
		public WaitHandle AsyncWaitHandle { get { return completed; } }
		public bool CompletedSynchronously { get { return false; } }
		public bool IsCompleted { get; private set; }

		internal EthernetPacket Packet { get; private set; }
		internal Exception Error { get; private set; }

		internal void Complete(EthernetPacket packet, Exception error)
		{
			Packet = packet;
			Error = error;
			IsCompleted = true;
			completed.Set();
			callback?.Invoke(this);
		}
	}
}

namespace PcaUsa.Rawether.Adapters
{
	/// <summary>
	/// An adapter opened by its interface name. Each BeginGetPacket reads the next frame on a pool
	/// thread and calls back there; frames arriving between reads wait in the kernel's buffer.
	/// </summary>
	public class AdapterObject
	{
		// How long one libpcap read waits, so that a pending read notices Close.
		private const int ReadTimeoutMilliseconds = 100;
		// How long a read waits between polls of an idle interface.
		private const int IdleMilliseconds = 2;

		private readonly object sync = new object();
		private LibPcapLiveDevice device;
		// Set before Close takes the lock, so a read loop gives the lock up to it.
		private volatile bool closing;

		public bool IsOpen
		{
			get { return device != null; }
		}

		/// <summary>Opens the interface (e.g. "lo", "eth0") in promiscuous mode.</summary>
		public void Open(string adapterName)
		{
			lock (sync)
			{
				if (device != null)
				{
					throw new AdapterIOException("The adapter is already open.");
				}

				LibPcapLiveDevice found = null;
				try
				{
					foreach (LibPcapLiveDevice candidate in LibPcapLiveDeviceList.New())
					{
						if (candidate.Name == adapterName)
						{
							found = candidate;
						}
					}
					if (found == null)
					{
						throw new AdapterIOException("No adapter named '" + adapterName + "'.");
					}
					found.Open(new DeviceConfiguration
					{
						Mode = DeviceModes.Promiscuous,
						ReadTimeout = ReadTimeoutMilliseconds,
						Immediate = true,
					});
					// A blocking read on an idle interface may not come back at all, so reads poll.
					found.NonBlockingMode = true;
				}
				catch (Exception e) when (!(e is AdapterIOException))
				{
					throw new AdapterIOException("Cannot open adapter '" + adapterName + "': " + e.Message, e);
				}
				if (found.LinkType != PacketDotNet.LinkLayers.Ethernet)
				{
					found.Close();
					throw new AdapterIOException("Adapter '" + adapterName + "' is not an Ethernet adapter.");
				}
				device = found;
				closing = false;
			}
		}

		/// <summary>Closes the adapter; a pending read completes with no packet.</summary>
		public void Close()
		{
			closing = true;
			lock (sync)
			{
				if (device != null)
				{
					device.Close();
					device = null;
				}
			}
		}

		public IAsyncResult BeginGetPacket(AsyncCallback callback, object state)
		{
			PacketAsyncResult result = new PacketAsyncResult(callback, state);
			ThreadPool.QueueUserWorkItem(_ => ReadPacket(result));
			return result;
		}

		/// <summary>Waits for the read to finish; null when the adapter was closed first.</summary>
		public EthernetPacket EndGetPacket(IAsyncResult asyncResult)
		{
			PacketAsyncResult result = asyncResult as PacketAsyncResult;
			if (result == null)
			{
				throw new ArgumentException("Not a result of BeginGetPacket.", nameof(asyncResult));
			}
			result.AsyncWaitHandle.WaitOne();
			if (result.Error != null)
			{
				throw result.Error;
			}
			return result.Packet;
		}

		private void ReadPacket(PacketAsyncResult result)
		{
			EthernetPacket packet = null;
			Exception error = null;
			while (packet == null && error == null && !closing)
			{
				lock (sync)
				{
					if (device == null)
					{
						break;
					}
					GetPacketStatus status = device.GetNextPacket(out PacketCapture capture);
					if (status == GetPacketStatus.PacketRead)
					{
						packet = new EthernetPacket(capture.Data.ToArray());
					}
					else if (status == GetPacketStatus.Error)
					{
						error = new AdapterIOException("Reading adapter '" + device.Name + "' failed: " + device.LastError);
					}
				}
				if (packet == null && error == null)
				{
					Thread.Sleep(IdleMilliseconds);
				}
			}
			result.Complete(packet, error);
		}
	}
}
