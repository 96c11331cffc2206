using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using BaseData;
using BaseData.Messages;
using Protocols;
using Protocols.Communication;
using Protocols.Exchange;
using Protocols.Iec;

namespace TestSet
{
	/// <summary>
	/// An exchange-protocol master or RTU made by the ExchangeTaskMonitor factories from an exchange
	/// file: the master sends each exchange marked Transmit at its frequency, the RTU answers each
	/// request of an exchange it simulates with that exchange's response.
	/// </summary>
	public class ExchangeSession : ISession
	{
		private readonly CommandLine commandLine;
		private readonly AutoResetEvent done = new AutoResetEvent(false);
		/// <summary>The RTU's request to answer once it is printed.</summary>
		private MessageExchange request;
		private int count;

		public TSExchangeFileDef File { get; private set; }
		public ExchangeTaskMonitor Monitor { get; private set; }

		public ExchangeSession(CommandLine commandLine)
		{
			this.commandLine = commandLine;
		}

		/// <summary>
		/// Loads the exchange file and creates the task monitor on the command line's port; false
		/// when the port cannot be had. The RTU simulates the exchanges named with --simulate, or
		/// every exchange of the file.
		/// </summary>
		public bool Start()
		{
			if (commandLine.File == null)
				throw new ArgumentException("exchange needs its exchange file (TSExchangeFileDef).");
			File = Output.Load<TSExchangeFileDef>(commandLine.File, "exchange file");
			count = commandLine.Number("count", 3);
			bool master = commandLine.Role == "master";
			List<string> simulated;
			commandLine.Options.TryGetValue("simulate", out simulated);
			foreach (TSExchange exchange in File.Exchanges)
				exchange.RtuSimulation = commandLine.Role == "rtu" && (simulated == null || simulated.Contains(exchange.Name));
			TSOptions options = File.OptionData.Options;
			MProtocol protocol = new MProtocol(options.ProtocolDefaults, File.Exchanges);
			ushort address = (ushort)commandLine.Number("address", 0);
			int timeout = commandLine.Number("timeout", 2000);
			string[] port = commandLine.PortParts;
			switch (commandLine.PortKind)
			{
				case "capture":
					Monitor = ExchangeTaskMonitor.CreateMonitorLan(protocol, options.Components, timeout, null, address, port[0], 0, 0,
						MonitorSession.Addresses(commandLine, "master"), MonitorSession.Addresses(commandLine, "slave"), false);
					break;
				case "serial":
					SerialParameters serial = Output.Serial(port[0].Split(',')[0], int.Parse(port[1]), master);
					serial.NativeAsynch = !commandLine.Options.ContainsKey("raw");
					Monitor = ExchangeTaskMonitor.CreateConnectSerial(protocol, options.Components, timeout, serial, null,
						master ? StationType.Primary : StationType.Secondary, false, address);
					break;
				default:
					LanParameters lan = Output.Lan(commandLine);
					Monitor = master
						? ExchangeTaskMonitor.CreatePrimaryLan(protocol, options.Components, timeout, lan, address)
						: ExchangeTaskMonitor.CreateSecondaryLan(protocol, options.Components, timeout, lan, address);
					break;
			}
			if (Monitor == null)
				return false;
			Monitor.NotificationHandler += Monitor_NotificationHandler;
			Monitor.ReceiveCompleteHandler += Monitor_ReceiveCompleteHandler;
			Monitor.ClosedHandler += (s, e) => Output.Line("connection closed");
			return true;
		}

		public void Stop()
		{
			Monitor.Disconnect(true);
		}

		/// <summary>
		/// Sends each exchange marked Transmit --count times (3 by default), every Frequency
		/// milliseconds, one request at a time: the next goes once the previous is answered or timed
		/// out (3 timeouts at most).
		/// </summary>
		public void RunMaster()
		{
			var schedule = File.Exchanges.Where(x => x.Transmit)
				.SelectMany(x => Enumerable.Range(0, count).Select(k => new { Exchange = x, At = (long)k * x.Frequency }))
				.OrderBy(s => s.At);
			DateTime start = DateTime.Now;
			foreach (var send in schedule)
			{
				int wait = (int)(send.At - (DateTime.Now - start).TotalMilliseconds);
				if (wait > 0)
					Thread.Sleep(wait);
				done.Reset();
				if (!Monitor.SendRequest(send.Exchange, 0, send.Exchange))
					Output.Line("exchange {0} could not be sent", send.Exchange.Name);
				else if (!done.WaitOne(Monitor.ApplicationTimeout * 3))
					Output.Line("exchange {0}: no answer", send.Exchange.Name);
			}
		}

		/// <summary>
		/// The master is told of each answer or timeout; the RTU keeps a request without error of an
		/// exchange it simulates, to answer from the position after it once it is printed.
		/// </summary>
		private void Monitor_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
		{
			MessageExchange received = e.Message as MessageExchange;
			if (commandLine.Role == "master")
			{
				AsynchState state = e.Context as AsynchState;
				if (e.Timeout && state != null && state.Context is TSExchange)
					Output.Line("exchange {0}: response timeout", ((TSExchange)state.Context).Name);
				done.Set();
				return;
			}
			if (e.Timeout || received == null || received.Exchange == null || received.Message == null)
				return;
			if (received.Message.Direction != MessageDirection.MasterSlave || !received.Exchange.RtuSimulation || received.Message.ErrorCode != 0)
				return;
			request = received;
		}

		private void Monitor_NotificationHandler(object sender, NotifyEventArgs e)
		{
			if (e.NotificationType == NotificationType.Timeout)
			{
				Output.Line("timeout");
				return;
			}
			TSExchangeMessage message = e.Message as TSExchangeMessage;
			StringBuilder text = new StringBuilder();
			if (message != null)
				Describe(message, text);
			else if (e.NotificationType == NotificationType.Message)
				text.Append("no exchange matches");
			else if (e.Message != null)
				text.Append(e.Message);
			Output.Message(e.NotificationType.ToString(), e.MessageDirection, e.StartTime, text.ToString(), e.ProtocolDataCollection);
			MessageExchange answer = request;
			if (answer == null || answer.Message != message)
				return;
			request = null;
			if (!Monitor.SendResponse(answer.Exchange, answer.Position, null))
				Output.Line("exchange {0}: no response could be built", answer.Exchange.Name);
		}

		/// <summary>
		/// Exchange name, function, response time and errors; the raw words with their line status,
		/// each parsed element with its point and value, and the component values.
		/// </summary>
		public static void Describe(TSExchangeMessage message, StringBuilder text)
		{
			text.AppendFormat("exchange {0} function {1}", message.Name, message.Function);
			if (message.Direction == MessageDirection.SlaveMaster && message.ResponseTime != null)
				text.AppendFormat(" response time {0} ms", message.ResponseTime.TimeSpan.TotalMilliseconds);
			if ((message.ErrorCode & (int)MessageError.MESSAGE_SECURITY_ERROR) != 0)
				text.Append(" message error: bad security code");
			else if (message.ErrorCode != 0)
				text.AppendFormat(" message error {0}", message.ErrorCode);
			text.Append(Environment.NewLine).Append("  raw");
			foreach (MessageRawElement raw in message.RawElements)
			{
				text.AppendFormat(" {0:X2}", raw.RawValue);
				if (raw.Status != LineStatus.None)
					text.AppendFormat("({0})", raw.Status);
			}
			foreach (MessageParsedElement parsed in message.ParsedElements)
			{
				text.AppendFormat("{0}  {1} {2}", Environment.NewLine, parsed.ParsedType, (long)parsed.ParsedValue);
				if (parsed.ObjectId != null && parsed.ObjectId.PointType != PointType.Any)
					text.AppendFormat(" point {0} {1}", parsed.ObjectId.PointType, parsed.ObjectId.PointId);
			}
			text.Append(Environment.NewLine).Append("  values");
			foreach (int value in message.ValueVector)
				text.Append(' ').Append(value == int.MinValue ? "-" : value.ToString());
		}
	}
}
