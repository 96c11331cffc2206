// Stand-in for AseSerialPorts, the outside library of the ASE test-set serial and USB devices.
// It moves real bytes on the named device (a serial port, or a pty such as one made by socat),
// opened through libc because Mono's System.IO.Ports cannot open a pty. The calls that only a test
// set answers (error LED, squelch, idle characters and times, timestamps, HDLC, USB) change nothing
// and return false on a plain device, so it is not taken for a test set.
// A test-set USB port is a device whose name ends in ".testset" (for example a socat pty link
// /tmp/line.testset): IsAseUsbPort and AseUsbPort are true and the test-set calls return true.
// Once SetTimeStampMode(true, ...) is set, its reads return 4-byte event records instead of bytes:
// byte 0 a TestSetEvents code (1 RcvData for each byte from the line, 2 XmtData for each byte
// written and 3 XmtLastData for the last byte of a write, 5 UsbReset after UsbReset()), byte 1 the
// data byte, bytes 2-3 a little-endian 16-bit timestamp in 100 us ticks (the 10 kHz clock of
// SetTimeStampMode(true, 10000)) that wraps. Writes go to the line as plain bytes, each once it has
// left at the baud rate, and its XmtData record is stamped with that time.
// In the raw modes (DataBits 0) each byte on the line carries 8 line bits, the first in bit 0: the
// receiver hunts for the first bit unlike the idle character's (SetIdleChar), drops it as the start
// bit and delivers the bits after it, 8 to a RcvData record; once the line is quiet it fills the
// last byte with idle bits, reports its carrier gone (a ModemChange record whose status byte has the
// carrier bit 0x08 clear) and hunts again. Its peer is then a test-set port in a raw mode too.
// Only the members that Protocols (SerialPortAsynch, TaskMonitor) uses. Built for Linux on x86,
// x64, arm and arm64, whose termios flags, open flags and ioctl numbers are the generic ones below.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace AseSerialPorts
{
	/// <summary>How RTS is driven, with the values of the Win32 DCB.</summary>
	public enum RtsControlType
	{
		Disable = 0,
		Enable = 1,
		/// <summary>RTS is raised while a write is on the line.</summary>
		Toggle = 3,
	}

	public class SerialPinChangedEventArgs : EventArgs
	{
		public SerialPinChangedEventArgs(SerialPinChange eventType)
		{
			EventType = eventType;
		}

		public SerialPinChange EventType { get; private set; }
	}

	public class SerialErrorReceivedEventArgs : EventArgs
	{
		public SerialErrorReceivedEventArgs(SerialError eventType)
		{
			EventType = eventType;
		}

		public SerialError EventType { get; private set; }
	}

	public class SerialPort
	{
		// CommMask bits, as in the Win32 SetCommMask.
		private const int EvCts = 0x08, EvDsr = 0x10, EvRlsd = 0x20, EvRing = 0x100;
		// A blocked read or write wakes this often to see whether the port was closed.
		private const int Slice = 100;

		private readonly string portName;
		private int baudRate = 9600;
		private int dataBits = 8;
		private Parity parity = Parity.None;
		private StopBits stopBits = StopBits.One;
		private RtsControlType rtsControl = RtsControlType.Disable;
		private bool ctsControl;
		private FileDescriptor handle;
		private SerialStream stream;
		private Timer watcher;
		private bool modemLines;
		private int lastLines;
		private int watching;
		// Test-set USB port: the event records waiting to be read, once timestamps are on.
		private readonly bool testSet;
		private volatile bool framing;
		private readonly System.Collections.Generic.List<byte> records = new System.Collections.Generic.List<byte>();
		private readonly Stopwatch started = Stopwatch.StartNew();
		private const byte RcvData = 1, XmtData = 2, XmtLastData = 3, ModemChange = 4, UsbResetEvent = 5;
		// Raw receiver: the idle character, and the bits gathered since the start bit (-1: hunting).
		private byte idleChar = 0xFF;
		private int rawBits, rawCount = -1;

		public SerialPort(string portName)
		{
			if (portName == null)
				throw new ArgumentNullException("portName");
			this.portName = portName;
			testSet = IsAseUsbPort(portName);
			ReadTimeout = -1;
			WriteTimeout = -1;
		}

		/// <summary>A device whose name ends in ".testset" stands for a test-set USB device.</summary>
		public static bool IsAseUsbPort(string portName)
		{
			return portName != null && portName.EndsWith(".testset", StringComparison.Ordinal);
		}

		public int BaudRate
		{
			get { return baudRate; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException("value", "The baud rate must be positive.");
				baudRate = value;
				ApplyIfOpen();
			}
		}

		/// <summary>5 to 8, or 0 for the raw modes, where the line stays 8 bits with no parity.</summary>
		public int DataBits
		{
			get { return dataBits; }
			set
			{
				if (value != 0 && (value < 5 || value > 8))
					throw new ArgumentOutOfRangeException("value", "Data bits must be 0 or 5 to 8.");
				dataBits = value;
				ApplyIfOpen();
			}
		}

		public Parity Parity
		{
			get { return parity; }
			set { parity = value; ApplyIfOpen(); }
		}

		public StopBits StopBits
		{
			get { return stopBits; }
			set { stopBits = value; ApplyIfOpen(); }
		}

		/// <summary>Milliseconds; a negative value waits for ever.</summary>
		public int ReadTimeout { get; set; }

		/// <summary>Milliseconds; a negative value waits for ever.</summary>
		public int WriteTimeout { get; set; }

		public RtsControlType RtsControl
		{
			get { return rtsControl; }
			set
			{
				rtsControl = value;
				if (IsOpen)
					SetRts(value == RtsControlType.Enable);
			}
		}

		/// <summary>Output flow control by CTS (CRTSCTS).</summary>
		public bool CtsControl
		{
			get { return ctsControl; }
			set { ctsControl = value; ApplyIfOpen(); }
		}

		/// <summary>The test set's receive gating by carrier: kept, a plain device ignores it.</summary>
		public bool CdSensitivity { get; set; }

		/// <summary>The line changes PinChanged reports, as Win32 EV_ bits (CTS, DSR, RLSD, RING).</summary>
		public ushort CommMask { get; set; }

		public bool CDHolding
		{
			get { return (ModemLines() & TIOCM_CAR) != 0; }
		}

		public bool CtsHolding
		{
			get { return (ModemLines() & TIOCM_CTS) != 0; }
		}

		public bool DsrHolding
		{
			get { return (ModemLines() & TIOCM_DSR) != 0; }
		}

		public bool AseUsbPort
		{
			get { return testSet; }
		}

		public bool IsOpen
		{
			get
			{
				FileDescriptor current = handle;
				return current != null && !current.IsClosed;
			}
		}

		public Stream BaseStream
		{
			get
			{
				if (!IsOpen)
					throw new InvalidOperationException("The port is closed.");
				return stream;
			}
		}

		public event EventHandler<SerialPinChangedEventArgs> PinChanged;
		/// <summary>Never raised: no receive errors are counted.</summary>
		public event EventHandler<SerialErrorReceivedEventArgs> ErrorReceived { add { } remove { } }

		public void Open()
		{
			if (IsOpen)
				throw new InvalidOperationException("The port is already open.");
			Architecture arch = RuntimeInformation.ProcessArchitecture;
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
				|| (arch != Architecture.X86 && arch != Architecture.X64 && arch != Architecture.Arm && arch != Architecture.Arm64))
				throw new PlatformNotSupportedException("This stand-in opens devices on Linux x86, x64, arm and arm64 only.");
			int fd = open(portName, O_RDWR | O_NOCTTY | O_NONBLOCK);
			if (fd < 0)
				throw Error("open " + portName);
			FileDescriptor opened = new FileDescriptor(fd);
			try
			{
				Apply(fd);
			}
			catch
			{
				opened.Dispose();
				throw;
			}
			// A pty has no modem lines: then nothing is watched.
			int lines = 0;
			modemLines = ioctl(fd, TIOCMGET, ref lines) == 0;
			lastLines = lines;
			stream = new SerialStream(this);
			handle = opened;
			if (modemLines)
			{
				SetRts(rtsControl == RtsControlType.Enable);
				watcher = new Timer(Watch, null, 50, 50);
			}
		}

		/// <summary>
		/// A read or write in progress ends with InvalidOperationException (or ObjectDisposedException);
		/// the descriptor itself is closed once it is no longer in use.
		/// </summary>
		public void Close()
		{
			Timer oldWatcher = Interlocked.Exchange(ref watcher, null);
			if (oldWatcher != null)
				oldWatcher.Dispose();
			FileDescriptor old = Interlocked.Exchange(ref handle, null);
			if (old != null)
				old.Dispose();
		}

		public void DiscardInBuffer()
		{
			Use(fd => Check(tcflush(fd, TCIFLUSH), "tcflush"));
			DropReceived();
		}

		/// <summary>
		/// The receive errors since the last call, as SerialError bits. None are counted here: a pty
		/// has none, and the raw line does not check parity.
		/// </summary>
		public int ClearCommError()
		{
			return 0;
		}

		// The test-set calls. A plain device has none of these, so each returns false; a test-set
		// port answers true, and only the timestamp mode and the USB reset change what it does.

		public bool SetErrorLed(bool state)
		{
			return testSet;
		}

		public bool SetSquelchTimer(uint timer)
		{
			return testSet;
		}

		public bool SetIdleChar(byte value1, byte value2)
		{
			idleChar = value1;
			return testSet;
		}

		public bool SetIdleTime(uint preXmt, uint postXmt)
		{
			return testSet;
		}

		/// <summary>On a test-set port, turns the event records on or off (div is taken as 10000).</summary>
		public bool SetTimeStampMode(bool mode, uint div)
		{
			framing = testSet && mode;
			return testSet;
		}

		public bool SetHdlcEnable(bool mode, bool nrzi)
		{
			return testSet;
		}

		/// <summary>On a test-set port: drops the received bytes and records, then queues a UsbReset record.</summary>
		public bool UsbReset()
		{
			if (!testSet)
				return false;
			Use(fd => Check(tcflush(fd, TCIFLUSH), "tcflush"));
			DropReceived();
			AddRecords(UsbResetEvent, UsbResetEvent, new byte[] { 0 }, 0, 1);
			return true;
		}

		public bool UsbActivateConfiguration()
		{
			return testSet;
		}

		/// <summary>
		/// Queues a record for each byte, the last with lastEvent, stamped now, or for a write begun
		/// at Stopwatch tick begun, byte i stamped as it has left the line, (i + 1) * charTicks later.
		/// </summary>
		private void AddRecords(byte eventType, byte lastEvent, byte[] data, int offset, int count, long begun = -1, double charTicks = 0)
		{
			if (begun < 0)
				begun = started.ElapsedTicks;
			lock (records)
			{
				for (int i = 0; i < count; i++)
				{
					ushort stamp = (ushort)((begun + (long)((i + 1) * charTicks)) * 10000 / Stopwatch.Frequency);
					records.Add(i == count - 1 ? lastEvent : eventType);
					records.Add(data[offset + i]);
					records.Add((byte)stamp);
					records.Add((byte)(stamp >> 8));
				}
			}
		}

		private void DropReceived()
		{
			lock (records)
			{
				for (int at = records.Count - 4; at >= 0; at -= 4)
					if (records[at] == RcvData)
						records.RemoveRange(at, 4);
				rawCount = -1;
			}
		}

		/// <summary>The raw receiver's bytes from n line bytes; n 0 means the line is quiet.</summary>
		private byte[] Sample(byte[] line, int n)
		{
			System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
			int idle = idleChar & 1;
			for (int i = 0; i < n * 8; i++)
			{
				int bit = (line[i / 8] >> (i % 8)) & 1;
				if (rawCount < 0)
				{
					rawBits = 0;
					rawCount = bit != idle ? 0 : -1;
					continue;
				}
				rawBits |= bit << rawCount++;
				if (rawCount == 8)
				{
					bytes.Add((byte)rawBits);
					rawBits = rawCount = 0;
				}
			}
			if (n == 0 && rawCount >= 0)
			{
				if (rawCount > 0)
					bytes.Add((byte)(rawBits | (idle == 1 ? 0xFF << rawCount : 0)));
				rawCount = -1;
			}
			return bytes.ToArray();
		}

		/// <summary>
		/// The framed read: whole records only, count of them (rounded down to 4) or those queued
		/// when ReadTimeout has passed. The line is polled in short slices so that the records of
		/// a write come soon.
		/// </summary>
		private int ReadRecords(byte[] buffer, int offset, int count)
		{
			int timeout = ReadTimeout;
			Stopwatch clock = Stopwatch.StartNew();
			count -= count % 4;
			byte[] line;
			while (true)
			{
				lock (records)
				{
					int have = records.Count - records.Count % 4;
					if (have >= count || (timeout >= 0 && clock.ElapsedMilliseconds >= timeout))
					{
						have = Math.Min(have, count);
						records.CopyTo(0, buffer, offset, have);
						records.RemoveRange(0, have);
						return have;
					}
					line = new byte[Math.Max(1, (count - have) / 4)];
				}
				int wait = timeout < 0 ? 10 : Math.Max(0, Math.Min(10, timeout - (int)clock.ElapsedMilliseconds));
				int n = Use(fd => Transfer(fd, POLLIN, line, 0, line.Length, wait));
				if (n < 0)
					throw new IOException("The device " + portName + " has gone.");
				bool dropped = false;
				if (dataBits == 0)
				{
					lock (records)
					{
						dropped = n == 0 && rawCount >= 0;
						line = Sample(line, n);
					}
					n = line.Length;
				}
				AddRecords(RcvData, RcvData, line, 0, n);
				if (dropped)
					AddRecords(ModemChange, ModemChange, new byte[] { 0 }, 0, 1);
			}
		}

		/// <summary>
		/// Completes when count bytes have come or ReadTimeout has passed, with the bytes that came
		/// by then: none when the line stayed quiet. Throws IOException when the device is gone.
		/// </summary>
		internal int ReadBytes(byte[] buffer, int offset, int count)
		{
			if (framing)
				return ReadRecords(buffer, offset, count);
			int timeout = ReadTimeout;
			Stopwatch clock = Stopwatch.StartNew();
			int got = 0;
			while (got < count)
			{
				int wait = timeout < 0 ? Slice : Math.Max(0, Math.Min(Slice, timeout - (int)clock.ElapsedMilliseconds));
				int n = Use(fd => Transfer(fd, POLLIN, buffer, offset + got, count - got, wait));
				if (n < 0)
				{
					if (got > 0)
						return got;
					throw new IOException("The device " + portName + " has gone.");
				}
				got += n;
				if (timeout >= 0 && clock.ElapsedMilliseconds >= timeout)
					break;
			}
			return got;
		}

		/// <summary>
		/// Writes until all is out or WriteTimeout has passed, and returns the bytes written. Once
		/// timestamps are on, each byte goes out when it has left the line at the baud rate, so the
		/// write ends when the last has left.
		/// </summary>
		internal int WriteBytes(byte[] buffer, int offset, int count)
		{
			int timeout = WriteTimeout;
			bool toggle = rtsControl == RtsControlType.Toggle && modemLines;
			Stopwatch clock = Stopwatch.StartNew();
			int sent = 0;
			// A raw line byte carries 8 bits; a character its start, data, parity and stop bits.
			double charTicks = (double)Stopwatch.Frequency / baudRate * (dataBits == 0 ? 8
				: 2 + dataBits + (parity == Parity.None ? 0 : 1) + (stopBits == StopBits.Two ? 1 : stopBits == StopBits.OnePointFive ? 0.5 : 0));
			long begun = started.ElapsedTicks;
			if (toggle)
				SetRts(true);
			try
			{
				while (sent < count)
				{
					int wait = timeout < 0 ? Slice : Math.Max(0, Math.Min(Slice, timeout - (int)clock.ElapsedMilliseconds));
					int due = framing ? Math.Min(count, (int)((started.ElapsedTicks - begun) / charTicks)) - sent : count - sent;
					if (due == 0)
					{
						Thread.Sleep(1);
						continue;
					}
					int n = Use(fd => Transfer(fd, POLLOUT, buffer, offset + sent, due, wait));
					if (n < 0)
						throw new IOException("The device " + portName + " has gone.");
					sent += n;
					if (sent < count && timeout >= 0 && clock.ElapsedMilliseconds >= timeout)
						break;
				}
				if (toggle)
					Use(fd => Check(tcdrain(fd), "tcdrain"));
				if (framing)
					AddRecords(XmtData, XmtLastData, buffer, offset, sent, begun, charTicks);
			}
			finally
			{
				if (toggle && IsOpen)
					SetRts(false);
			}
			return sent;
		}

		/// <summary>One poll and one read or write: the bytes moved, or -1 when the device hung up.</summary>
		private int Transfer(int fd, short events, byte[] buffer, int offset, int count, int wait)
		{
			PollFd poller = new PollFd { Fd = fd, Events = events };
			int ready = poll(ref poller, new UIntPtr(1), wait);
			if (ready < 0)
			{
				if (Marshal.GetLastWin32Error() == EINTR)
					return 0;
				throw Error("poll");
			}
			if (ready == 0)
				return 0;
			if ((poller.Revents & POLLNVAL) != 0)
				throw new ObjectDisposedException(portName);
			// The port may have been closed, or closed and opened again, while poll waited: the
			// bytes are then left for the port's new descriptor.
			FileDescriptor current = handle;
			if (current == null || current.IsClosed || current.DangerousGetHandle().ToInt32() != fd)
				throw new ObjectDisposedException(portName);
			GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				IntPtr at = Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset);
				long moved = (events == POLLIN ? read(fd, at, new UIntPtr((uint)count)) : write(fd, at, new UIntPtr((uint)count))).ToInt64();
				if (moved > 0)
					return (int)moved;
				if (moved == 0)
					return events == POLLIN ? -1 : 0;  // a tty reads nothing only once it has hung up
				int errno = Marshal.GetLastWin32Error();
				if (errno == EAGAIN || errno == EINTR)
					return 0;
				if (errno == EIO)
					return -1;
				throw Error(events == POLLIN ? "read" : "write");
			}
			finally
			{
				pin.Free();
			}
		}

		private void ApplyIfOpen()
		{
			if (IsOpen)
				Use(fd => Apply(fd));
		}

		/// <summary>Raw line with the speed, framing and flow control of the properties.</summary>
		private int Apply(int fd)
		{
			byte[] termios = new byte[TermiosSize];
			Check(tcgetattr(fd, termios), "tcgetattr");
			cfmakeraw(termios);
			// glibc 2.42 on takes the rate itself as speed_t; older ones refuse it (EINVAL) and take
			// the B code. A rate with neither keeps the line's current speed.
			uint rate = (uint)baudRate, code = SpeedCode(baudRate);
			if ((cfsetispeed(termios, rate) < 0 || cfsetospeed(termios, rate) < 0) && code != 0)
			{
				Check(cfsetispeed(termios, code), "cfsetispeed");
				Check(cfsetospeed(termios, code), "cfsetospeed");
			}
			uint cflag = BitConverter.ToUInt32(termios, CflagOffset);
			cflag &= ~(CSIZE | CSTOPB | PARENB | PARODD | CMSPAR | CRTSCTS);
			cflag |= CREAD | CLOCAL;
			if (dataBits == 0)
			{
				cflag |= CS8;
			}
			else
			{
				cflag |= (uint)(dataBits - 5) << 4;
				switch (parity)
				{
					case Parity.Odd: cflag |= PARENB | PARODD; break;
					case Parity.Even: cflag |= PARENB; break;
					case Parity.Mark: cflag |= PARENB | PARODD | CMSPAR; break;
					case Parity.Space: cflag |= PARENB | CMSPAR; break;
				}
				// The UART sends one and a half stop bits for CSTOPB on a 5-bit word.
				if (stopBits == StopBits.Two || (stopBits == StopBits.OnePointFive && dataBits == 5))
					cflag |= CSTOPB;
			}
			if (ctsControl)
				cflag |= CRTSCTS;
			Buffer.BlockCopy(BitConverter.GetBytes(cflag), 0, termios, CflagOffset, 4);
			if (tcsetattr(fd, TCSANOW, termios) < 0)
			{
				// Linux refuses any framing but 8 bits without parity on a pty (EINVAL), where
				// framing means nothing: the line then stays raw 8N1.
				if (Marshal.GetLastWin32Error() != EINVAL)
					throw Error("tcsetattr");
				cflag = (cflag & ~(CSIZE | PARENB | PARODD | CMSPAR)) | CS8;
				Buffer.BlockCopy(BitConverter.GetBytes(cflag), 0, termios, CflagOffset, 4);
				Check(tcsetattr(fd, TCSANOW, termios), "tcsetattr");
			}
			return 0;
		}

		private void SetRts(bool on)
		{
			if (!modemLines)
				return;
			int bits = TIOCM_RTS;
			Use(fd => ioctl(fd, on ? TIOCMBIS : TIOCMBIC, ref bits));
		}

		/// <summary>The TIOCM_ bits, or 0 when closed or when the device has no modem lines.</summary>
		private int ModemLines()
		{
			if (!modemLines)
				return 0;
			try
			{
				return Use(fd =>
				{
					int lines = 0;
					return ioctl(fd, TIOCMGET, ref lines) == 0 ? lines : 0;
				});
			}
			catch (InvalidOperationException)
			{
				return 0;
			}
		}

		/// <summary>Raises PinChanged for the line changes CommMask selects.</summary>
		private void Watch(object unused)
		{
			if (Interlocked.Exchange(ref watching, 1) == 1)
				return;
			try
			{
				int mask = CommMask;
				if (modemLines && IsOpen)
				{
					int lines = ModemLines();
					int changed = lines ^ lastLines;
					lastLines = lines;
					RaisePin(mask, changed, EvCts, TIOCM_CTS, SerialPinChange.CtsChanged);
					RaisePin(mask, changed, EvDsr, TIOCM_DSR, SerialPinChange.DsrChanged);
					RaisePin(mask, changed, EvRlsd, TIOCM_CAR, SerialPinChange.CDChanged);
					RaisePin(mask, changed, EvRing, TIOCM_RNG, SerialPinChange.Ring);
				}
			}
			finally
			{
				Interlocked.Exchange(ref watching, 0);
			}
		}

		private void RaisePin(int mask, int changed, int maskBit, int lineBit, SerialPinChange change)
		{
			EventHandler<SerialPinChangedEventArgs> pinChanged = PinChanged;
			if ((mask & maskBit) != 0 && (changed & lineBit) != 0 && pinChanged != null)
				pinChanged(this, new SerialPinChangedEventArgs(change));
		}

		/// <summary>Runs action on the open descriptor, which stays open until action returns.</summary>
		private T Use<T>(Func<int, T> action)
		{
			FileDescriptor current = handle;
			if (current == null)
				throw new InvalidOperationException("The port is closed.");
			bool added = false;
			try
			{
				current.DangerousAddRef(ref added);  // ObjectDisposedException once closed
				return action(current.DangerousGetHandle().ToInt32());
			}
			finally
			{
				if (added)
					current.DangerousRelease();
			}
		}

		private static int Check(int result, string call)
		{
			if (result < 0)
				throw Error(call);
			return result;
		}

		private static Exception Error(string call)
		{
			int errno = Marshal.GetLastWin32Error();
			string message = call + ": " + Marshal.PtrToStringAnsi(strerror(errno));
			if (errno == EACCES || errno == EPERM)
				return new UnauthorizedAccessException(message);
			return new IOException(message, errno);
		}

		private static readonly int[] rates = { 50, 75, 110, 134, 150, 200, 300, 600, 1200, 1800, 2400, 4800, 9600, 19200, 38400 };
		private static readonly int[] fastRates = { 57600, 115200, 230400, 460800, 500000, 576000, 921600, 1000000, 1152000, 1500000, 2000000, 2500000, 3000000, 3500000, 4000000 };

		/// <summary>The B code of a rate (B50 = 1 to B38400 = 15, then B57600 = 0x1001 on), or 0.</summary>
		private static uint SpeedCode(int rate)
		{
			int index = Array.IndexOf(rates, rate);
			if (index >= 0)
				return (uint)(index + 1);
			index = Array.IndexOf(fastRates, rate);
			return index >= 0 ? (uint)(0x1001 + index) : 0;
		}

		private sealed class FileDescriptor : SafeHandle
		{
			public FileDescriptor(int fd) : base(new IntPtr(-1), true)
			{
				SetHandle(new IntPtr(fd));
			}

			public override bool IsInvalid
			{
				get { return handle.ToInt64() < 0; }
			}

			protected override bool ReleaseHandle()
			{
				return close(handle.ToInt32()) == 0;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int Fd;
			public short Events;
			public short Revents;
		}

		// Linux generic ABI (x86, x64, arm, arm64).
		private const int O_RDWR = 0x2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800;
		private const int EPERM = 1, EINTR = 4, EIO = 5, EAGAIN = 11, EACCES = 13, EINVAL = 22;
		private const short POLLIN = 0x1, POLLOUT = 0x4, POLLNVAL = 0x20;
		private const int TCSANOW = 0, TCIFLUSH = 0;
		// struct termios is handled as bytes; only c_cflag, the third tcflag_t, is read and written.
		private const int TermiosSize = 64, CflagOffset = 8;
		private const uint CSIZE = 0x30, CS8 = 0x30, CSTOPB = 0x40, CREAD = 0x80, PARENB = 0x100, PARODD = 0x200,
			CLOCAL = 0x800, CMSPAR = 0x40000000, CRTSCTS = 0x80000000;
		private static readonly IntPtr TIOCMGET = new IntPtr(0x5415), TIOCMBIS = new IntPtr(0x5416),
			TIOCMBIC = new IntPtr(0x5417);
		private const int TIOCM_RTS = 0x004, TIOCM_CTS = 0x020, TIOCM_CAR = 0x040, TIOCM_RNG = 0x080, TIOCM_DSR = 0x100;

		[DllImport("libc", SetLastError = true)]
		private static extern int open(string path, int flags);

		[DllImport("libc", SetLastError = true)]
		private static extern int close(int fd);

		[DllImport("libc", SetLastError = true)]
		private static extern IntPtr read(int fd, IntPtr buffer, UIntPtr count);

		[DllImport("libc", SetLastError = true)]
		private static extern IntPtr write(int fd, IntPtr buffer, UIntPtr count);

		[DllImport("libc", SetLastError = true)]
		private static extern int poll(ref PollFd fds, UIntPtr count, int timeout);

		[DllImport("libc", SetLastError = true)]
		private static extern int tcgetattr(int fd, [In, Out] byte[] termios);

		[DllImport("libc", SetLastError = true)]
		private static extern int tcsetattr(int fd, int action, [In] byte[] termios);

		[DllImport("libc")]
		private static extern void cfmakeraw([In, Out] byte[] termios);

		[DllImport("libc", SetLastError = true)]
		private static extern int cfsetispeed([In, Out] byte[] termios, uint speed);

		[DllImport("libc", SetLastError = true)]
		private static extern int cfsetospeed([In, Out] byte[] termios, uint speed);

		[DllImport("libc", SetLastError = true)]
		private static extern int tcflush(int fd, int queue);

		[DllImport("libc", SetLastError = true)]
		private static extern int tcdrain(int fd);

		[DllImport("libc", SetLastError = true)]
		private static extern int ioctl(int fd, IntPtr request, ref int argument);

		[DllImport("libc")]
		private static extern IntPtr strerror(int errno);
	}

	/// <summary>
	/// The port's stream. Reads and writes run off the caller's thread; a read ends with the bytes
	/// that came within ReadTimeout, none if the line was quiet. Writes go out in the order begun.
	/// Completion callbacks run on the thread pool.
	/// </summary>
	public class SerialStream : Stream
	{
		private readonly SerialPort port;
		private readonly object writeOrder = new object();
		private Task writeTail = Task.FromResult(0);

		internal SerialStream(SerialPort port)
		{
			this.port = port;
		}

		public override bool CanRead
		{
			get { return port.IsOpen; }
		}

		public override bool CanWrite
		{
			get { return port.IsOpen; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override long Length
		{
			get { throw new NotSupportedException(); }
		}

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			CheckBuffer(buffer, offset, count);
			return port.ReadBytes(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			CheckBuffer(buffer, offset, count);
			if (port.WriteBytes(buffer, offset, count) < count)
				throw new TimeoutException("The write timed out.");
		}

		public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			CheckBuffer(buffer, offset, count);
			TaskCompletionSource<int> pending = new TaskCompletionSource<int>(state);
			// A read may wait for ever, so it has a thread of its own rather than a pool thread.
			Thread reader = new Thread(() => Complete(pending, () => port.ReadBytes(buffer, offset, count), callback));
			reader.IsBackground = true;
			reader.Start();
			return pending.Task;
		}

		public override int EndRead(IAsyncResult asyncResult)
		{
			return End(asyncResult);
		}

		public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
		{
			CheckBuffer(buffer, offset, count);
			TaskCompletionSource<int> pending = new TaskCompletionSource<int>(state);
			lock (writeOrder)
			{
				writeTail = writeTail.ContinueWith(
					previous => Complete(pending, () => port.WriteBytes(buffer, offset, count), callback),
					TaskScheduler.Default);
			}
			return pending.Task;
		}

		public override void EndWrite(IAsyncResult asyncResult)
		{
			End(asyncResult);
		}

		/// <summary>Ends a BeginWrite and returns the bytes written: fewer than asked on a write timeout.</summary>
		public int EndSerialWrite(IAsyncResult asyncResult)
		{
			return End(asyncResult);
		}

		private static void Complete(TaskCompletionSource<int> pending, Func<int> work, AsyncCallback callback)
		{
			try
			{
				pending.SetResult(work());
			}
			catch (Exception caught)
			{
				pending.SetException(caught);
			}
			if (callback != null)
				ThreadPool.QueueUserWorkItem(unused => callback(pending.Task));
		}

		private static int End(IAsyncResult asyncResult)
		{
			Task<int> task = asyncResult as Task<int>;
			if (task == null)
				throw new ArgumentException("The result does not come from this stream.", "asyncResult");
			return task.GetAwaiter().GetResult();
		}

		private static void CheckBuffer(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (offset < 0 || count < 0 || offset > buffer.Length - count)
				throw new ArgumentOutOfRangeException("count", "The offset and count do not fit the buffer.");
		}
	}
}
