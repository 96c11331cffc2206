/*
 * Checks that PortMonitor carries bytes over TCP, UDP, a pty-backed serial line and a loopback
 * network capture, and checks timer element timing and response-time arithmetic. Each test
 * attaches a ByteProtocol to every PortMonitor before connecting, then sends through one monitor
 * and blocks in WaitFor on the other side's ByteProtocol. Every link is closed with Disconnect in
 * a finally block. PtyPair starts socat to join two ptys and kills it on dispose. The xUnit
 * collection attribute makes these tests run one at a time with any other test in the "loopback
 * capture" collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BaseData;
using BaseData.Messages;
using Protocols;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The smallest protocol over a port: every received byte ends its message, and each message
	/// is kept with its direction.
	/// </summary>
	internal class ByteProtocol : IProtocolInterface
	{
		public readonly List<byte> Received = new List<byte>();
		public readonly List<MessageDirection> Directions = new List<MessageDirection>();
		public readonly AutoResetEvent Arrived = new AutoResetEvent(false);

		public ByteProtocol(PortMonitor port)
		{
			port.ConnectProtocol(this);
			// Casts each item's RawData to a byte and marks the event handled. Setting Arrived
			// wakes a waiting WaitFor.
			port.ReceiveCompleteHandler += (sender, e) =>
			{
				// The handler runs on the port's own threads while WaitFor reads from the test
				// thread, so both sides lock Received.
				lock (Received)
				{
					foreach (ProtocolData data in e.ProtocolDataCollection)
						Received.Add((byte)data.RawData);
					Directions.Add(e.Direction);
				}
				e.Handled = true;
				Arrived.Set();
			};
		}

		/// <summary>
		/// Returns a copy of every byte received so far once at least count have arrived, so it can
		/// return more than count. Between checks it waits at most 100 ms on Arrived, so a signal
		/// consumed earlier delays it by no more than that. After about 5000 ms it throws
		/// TimeoutException.
		/// </summary>
		public byte[] WaitFor(int count)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (true)
			{
				lock (Received)
				{
					if (Received.Count >= count)
						return Received.ToArray();
				}
				if (watch.ElapsedMilliseconds > 5000)
					throw new TimeoutException("received only " + Received.Count + " bytes");
				Arrived.WaitOne(100);
			}
		}

		/// <summary>
		/// These members only satisfy IProtocolInterface. Nothing in this class raises the events.
		/// </summary>
		public bool ConnectProtocol(IProtocolInterface protocol) { return true; }
		public void DisconnectProtocol(IProtocolInterface protocol) { }
		public void Init(bool closed) { }
		public event EventHandler<ProtocolDataEventArgs> ReceiveCompleteHandler;
		public event EventHandler<ProtocolDataEventArgs> SendCompleteHandler;
		public event EventHandler<NotifyEventArgs> NotificationHandler;
		public event EventHandler<EventArgs> ClosedHandler;
		public event EventHandler<ProtocolStatisticsNotification> StatisticsAdjust;
	}

	/// <summary>
	/// Lets a test call SetResponseTime directly with its own start and last counter values,
	/// passing null for the other two arguments.
	/// </summary>
	internal class ProbeMonitor : TaskMonitor
	{
		public void Response(TSMessage message, uint start, uint last)
		{
			SetResponseTime(message, null, null, start, last);
		}
	}

	[Collection("loopback capture")]
	public class PortTests
	{
		/// <summary>
		/// Binding to port 0 lets the operating system choose a free port. The socket is then
		/// released so the test can bind that number itself. The UDP path binds on all addresses,
		/// and the TCP path binds on loopback only.
		/// </summary>
		internal static int FreePort(bool udp = false)
		{
			if (udp)
			{
				using (UdpClient client = new UdpClient(0))
					return ((IPEndPoint)client.Client.LocalEndPoint).Port;
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Wraps each byte in its own ProtocolData in the given order, so each one is received as a
		/// separate message.
		/// </summary>
		internal static ProtocolDataCollection Bytes(params byte[] bytes)
		{
			ProtocolDataCollection data = new ProtocolDataCollection();
			foreach (byte b in bytes)
				data.Add(new ProtocolData(b));
			return data;
		}

		/// <summary>
		/// b sends 1,2,3 first, and a replies with 9,8 only after all three have arrived. The
		/// monitor test relies on this order when it expects 1,2,3,9,8.
		/// </summary>
		private static void SendBothWays(PortMonitor a, PortMonitor b, ByteProtocol onA, ByteProtocol onB)
		{
			Assert.True(b.Send(Bytes(1, 2, 3), 3, null));
			Assert.Equal(new byte[] { 1, 2, 3 }, onA.WaitFor(3));
			Assert.True(a.Send(Bytes(9, 8), 2, null));
			Assert.Equal(new byte[] { 9, 8 }, onB.WaitFor(2));
		}

		[Fact]
		public void TcpPortsCarryBytesBothWays()
		{
			int port = FreePort();
			PortMonitor server = new PortMonitor(false);
			PortMonitor client = new PortMonitor(false);
			ByteProtocol onServer = new ByteProtocol(server);
			ByteProtocol onClient = new ByteProtocol(client);
			PortMonitor first = new PortMonitor(false);
			AutoResetEvent accepted = new AutoResetEvent(false);
			int accepts = 0;
			// A subscriber that throws on the first accept leaves the server taking the next client.
			server.ConnectionAcceptedHandler += (s, e) => { accepted.Set(); if (Interlocked.Increment(ref accepts) == 1) throw new InvalidOperationException("a failing subscriber"); };
			try
			{
				Assert.True(server.ListenStream(port, false));
				// This first client triggers the throwing subscriber. The second connect and its
				// accept prove the listener survived the exception.
				Assert.True(first.ConnectStream("127.0.0.1", port, false, false));
				Assert.True(accepted.WaitOne(5000));
				Assert.True(client.ConnectStream("127.0.0.1", port, false, false));
				Assert.True(accepted.WaitOne(5000));
				SendBothWays(server, client, onServer, onClient);
			}
			finally
			{
				first.Disconnect(true);
				client.Disconnect(true);
				server.Disconnect(true);
			}
		}

		[Fact]
		public void UdpPortsCarryBytesBothWays()
		{
			// Server and client are given the same two port numbers, so each side knows where the
			// other listens.
			int serverPort = FreePort(true);
			int clientPort = FreePort(true);
			PortMonitor server = new PortMonitor(false);
			PortMonitor client = new PortMonitor(false);
			ByteProtocol onServer = new ByteProtocol(server);
			ByteProtocol onClient = new ByteProtocol(client);
			try
			{
				Assert.True(server.ListenDatagram(serverPort, clientPort, false));
				Assert.True(client.ConnectDatagram("127.0.0.1", serverPort, clientPort, false));
				SendBothWays(server, client, onServer, onClient);
			}
			finally
			{
				client.Disconnect(true);
				server.Disconnect(true);
			}
		}

		[Fact]
		public void SerialPortsOnPtyPairCarryBytesBothWays()
		{
			using (PtyPair pair = new PtyPair())
			{
				PortMonitor a = new PortMonitor(false);
				PortMonitor b = new PortMonitor(false);
				ByteProtocol onA = new ByteProtocol(a);
				ByteProtocol onB = new ByteProtocol(b);
				try
				{
					// Both ends use 9600 baud, 8 data bits, no parity and one stop bit. A is set
					// to MasterSlave and B to SlaveMaster.
					Assert.True(a.ConnectSerial(pair.A, MessageDirection.MasterSlave, CarrierOption.Constant, 9600, 8, Parity.None, StopBits.One, 0, 0, 0, 50));
					Assert.True(b.ConnectSerial(pair.B, MessageDirection.SlaveMaster, CarrierOption.Constant, 9600, 8, Parity.None, StopBits.One, 0, 0, 0, 50));
					SendBothWays(a, b, onA, onB);
					// Bytes received on A carry at least one MasterSlave direction.
					Assert.Contains(MessageDirection.MasterSlave, onA.Directions);
				}
				finally
				{
					a.Disconnect(true);
					b.Disconnect(true);
				}
			}
		}

		[Fact]
		public void NetworkMonitorSeesBothDirectionsOfATcpLink()
		{
			int port = FreePort();
			PortMonitor monitor = new PortMonitor(false);
			PortMonitor server = new PortMonitor(false);
			PortMonitor client = new PortMonitor(false);
			ByteProtocol onMonitor = new ByteProtocol(monitor);
			ByteProtocol onServer = new ByteProtocol(server);
			ByteProtocol onClient = new ByteProtocol(client);
			AutoResetEvent accepted = new AutoResetEvent(false);
			server.ConnectionAcceptedHandler += (s, e) => accepted.Set();
			try
			{
				// The client talks from 127.0.0.1 to the server on an address of its own on lo, so
				// that other traffic on lo is not taken for this link.
				string slave = string.Format("127.{0}.{1}.{2}", port % 200 + 20, port / 200 % 250, port % 250 + 2);
				Assert.True(monitor.ConnectNetworkMonitor("lo", 0, 0, Protocols.Communication.ProtocolFilter.TCP,
					new[] { IPAddress.Parse("127.0.0.1") }, new[] { IPAddress.Parse(slave) }, false));
				Assert.True(server.ListenStream(port, false));
				Assert.True(client.ConnectStream(slave, port, false, false));
				Assert.True(accepted.WaitOne(5000));
				SendBothWays(server, client, onServer, onClient);
				// The monitor must see all five bytes from both directions, in send order.
				Assert.Equal(new byte[] { 1, 2, 3, 9, 8 }, onMonitor.WaitFor(5));
				Assert.Equal(MessageDirection.MasterSlave, onMonitor.Directions[0]);
				Assert.Equal(MessageDirection.SlaveMaster, onMonitor.Directions[onMonitor.Directions.Count - 1]);
			}
			finally
			{
				client.Disconnect(true);
				server.Disconnect(true);
				monitor.Disconnect(true);
			}
		}

		[Fact]
		public void TimerElementFiresAfterItsIntervalAndNotWhenStopped()
		{
			Stopwatch watch = Stopwatch.StartNew();
			long firedAt = -1;
			ManualResetEvent fired = new ManualResetEvent(false);
			ProtocolTimerElement element = new ProtocolTimerElement();
			element.Elapsed += (s, e) => { firedAt = watch.ElapsedMilliseconds; fired.Set(); };
			element.Start(200, null);
			Assert.True(fired.WaitOne(2000));
			// The range allows up to 10 ms early firing and generous scheduling delay.
			Assert.InRange(firedAt, 190, 1000);

			bool stoppedFired = false;
			ProtocolTimerElement stopped = new ProtocolTimerElement();
			stopped.Elapsed += (s, e) => stoppedFired = true;
			stopped.Start(100, null);
			// Stopped straight after starting. The 300 ms sleep is three times the interval, so a
			// timer that was not stopped would have fired.
			stopped.Stop();
			Thread.Sleep(300);
			Assert.False(stoppedFired);
		}

		[Fact]
		public void RestartedTimerElementWaitsItsWholeIntervalAgain()
		{
			Stopwatch watch = Stopwatch.StartNew();
			long firedAt = -1;
			ManualResetEvent fired = new ManualResetEvent(false);
			ProtocolTimerElement element = new ProtocolTimerElement();
			element.Elapsed += (s, e) => { firedAt = watch.ElapsedMilliseconds; fired.Set(); };
			element.Start(400, null);
			Thread.Sleep(250);
			// The restart comes about 250 ms in. If it resets the interval, firing lands near 650
			// ms, and the 640 lower bound gives 10 ms of slack. A restart that kept the first
			// deadline would fire near 400 ms and fail.
			element.Start(400, null);
			Assert.True(fired.WaitOne(3000));
			Assert.InRange(firedAt, 640, 2000);
		}

		[Fact]
		public void ResponseTimeIsMeasuredAcrossTheCounterWrap()
		{
			ProbeMonitor monitor = new ProbeMonitor();
			TSMessage request = new TSMessage();
			request.Direction = MessageDirection.MasterSlave;
			monitor.Response(request, 64900, 65000);
			TSMessage response = new TSMessage();
			response.Direction = MessageDirection.SlaveMaster;
			// The response's start of 500 comes after the 16-bit counter wrapped past 65536 from
			// the request's last value of 65000.
			monitor.Response(response, 500, 600);
			// 65536 - (65000 - 500) = 1036 ticks, a tenth of that with no word time set.
			Assert.Equal(103, response.ResponseTime.TimeSpan.TotalMilliseconds);
		}
	}

	/// <summary>
	/// A serial line made of two ptys joined by socat.
	/// </summary>
	internal sealed class PtyPair : IDisposable
	{
		private readonly Process socat;
		public readonly string A;
		public readonly string B;

		/// <summary>The suffixes end the names of A and B: ".testset" makes a test-set USB port.</summary>
		public PtyPair(string suffixA = "", string suffixB = "")
		{
			// Eight hex digits of a new GUID keep the link names of pairs in the temp directory
			// apart.
			string stem = Path.Combine(Path.GetTempPath(), "tty" + Guid.NewGuid().ToString("N").Substring(0, 8));
			A = stem + "a" + suffixA;
			B = stem + "b" + suffixB;
			// socat links two raw ptys with echo off, exposed as symlinks at A and B.
			socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", A, B)) { UseShellExecute = false });
			Stopwatch watch = Stopwatch.StartNew();
			// Waits up to 5 s for both links to appear. If they do not appear, nothing is thrown
			// here.
			while (!(File.Exists(A) && File.Exists(B)) && watch.ElapsedMilliseconds < 5000)
				Thread.Sleep(20);
		}

		public void Dispose()
		{
			// Kills socat if it is still running, then waits for it to exit so it has ended when
			// Dispose returns.
			if (!socat.HasExited)
				socat.Kill();
			socat.WaitForExit();
		}
	}
}
