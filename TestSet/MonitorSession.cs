using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using BaseData;
using BaseData.Dnp;
using BaseData.Messages;
using Protocols;
using Protocols.Dnp3;
using Protocols.Iec;

namespace TestSet
{
	/// <summary>
	/// A passive monitor: capture:ADAPTER with --master IP and --slave IP (dnp3, iec104) through the
	/// CreateMonitorLan factories, or serial:DEV1,DEV2:BAUD (dnp3, iec101) with DEV1 carrying master
	/// to slave and DEV2 slave to master. Each decoded message is printed with its direction and,
	/// for an answer, the response time that the task monitor's ModifyMessage gives it.
	/// </summary>
	public class MonitorSession : ISession
	{
		private readonly CommandLine commandLine;
		private DateTime requestEnd;

		public TaskMonitor Monitor { get; private set; }

		public MonitorSession(CommandLine commandLine)
		{
			this.commandLine = commandLine;
		}

		public bool Start()
		{
			string[] port = commandLine.PortParts;
			bool dnp3 = commandLine.Protocol == "dnp3";
			int timeout = commandLine.Number("timeout", 2000);
			SerialParameters toSlave = null, toMaster = null;
			if (commandLine.PortKind == "serial")
			{
				string[] devices = port[0].Split(',');
				if (devices.Length != 2 || commandLine.Protocol == "iec104")
					throw new ArgumentException("A serial monitor takes serial:DEV1,DEV2:BAUD (DEV1 master to slave) for dnp3 or iec101.");
				toSlave = Output.Serial(devices[0], int.Parse(port[1]), false);
				toMaster = Output.Serial(devices[1], int.Parse(port[1]), true);
			}
			else if (commandLine.PortKind != "capture" || commandLine.Protocol == "iec101")
				throw new ArgumentException("A monitor takes capture:ADAPTER (dnp3, iec104) or serial:DEV1,DEV2:BAUD (dnp3, iec101).");
			IPAddress[] masters = Addresses(commandLine, "master"), slaves = Addresses(commandLine, "slave");
			int[] sizes = commandLine.Protocol == "iec104" ? new[] { 2, 2, 3 } : new[] { 1, 1, 2, 1 };
			LanParameters lan = new LanParameters(null, 0, 0, 0, false, ClientModes.Stream, 5000, false, true, false);
			if (dnp3)
			{
				// The monitor decodes frames to either address: --address the slave, --remote the master.
				Dnp3DataLinkOptions options = new Dnp3DataLinkOptions(StationType.Secondary, true, timeout, false, false, false, 0,
					(ushort)commandLine.Number("remote", 1), (ushort)commandLine.Number("address", 10), false);
				Dnp3Authentication sa = new Dnp3Authentication(commandLine, "rtu", (ushort)commandLine.Number("address", 10));
				Monitor = toSlave != null
					? Dnp3TaskMonitor.CreateConnectSerial(null, options, "rtu", false, timeout, 0, toSlave, toMaster, sa.Options, sa.KeyStates, sa.AsymmetricKeys)
					: Dnp3TaskMonitor.CreateMonitorLan(options, "rtu", false, timeout, lan, sa.Options, sa.KeyStates, sa.AsymmetricKeys, port[0], 0, 0, masters, slaves, false);
			}
			else if (toSlave != null)
			{
				Iec101DataLinkOptions options = new Iec101DataLinkOptions(StationType.Secondary, true, commandLine.Options.ContainsKey("balanced"), true,
					timeout, false, false, false, 0, 0, (ushort)commandLine.Number("address", 1), 1);
				Monitor = Iec60870_5_Monitor.CreateConnectSerial(null, options, false, timeout * 3, sizes[0], sizes[1], sizes[2], toSlave, toMaster);
			}
			else
			{
				Iec104DataLinkOptions options = new Iec104DataLinkOptions(StationType.Secondary, true, timeout, 15, 10, 20, 12, 8);
				Monitor = Iec60870_5_Monitor.CreateMonitorLan(options, false, timeout * 3, sizes[0], sizes[1], sizes[2], lan, port[0], 0, 0, masters, slaves, false);
			}
			if (Monitor == null)
				return false;
			Monitor.NotificationHandler += Monitor_NotificationHandler;
			return true;
		}

		/// <summary>The addresses given with --name; none means no filter on that side.</summary>
		public static IPAddress[] Addresses(CommandLine commandLine, string name)
		{
			List<string> values;
			List<IPAddress> addresses = new List<IPAddress>();
			if (commandLine.Options.TryGetValue(name, out values))
			{
				foreach (string value in values)
				{
					IPAddress address;
					if (!IPAddress.TryParse(value, out address))
						throw new ArgumentException(string.Format("--{0} takes IP addresses.", name));
					addresses.Add(address);
				}
			}
			return addresses.ToArray();
		}

		public void RunMaster()
		{
		}

		public void Stop()
		{
			if (Monitor != null)
				Monitor.Disconnect(true);
		}

		private void Monitor_NotificationHandler(object sender, NotifyEventArgs e)
		{
			StringBuilder text = new StringBuilder();
			ApplicationDnp3 dnp = e.Message as ApplicationDnp3;
			ApplicationIec iec = e.Message as ApplicationIec;
			if (dnp != null && dnp.Transport != null && dnp.Transport.DataLink != null)
				Dnp3Session.DescribeLink(dnp.Transport.DataLink, text);
			if (dnp != null && dnp.ApplicationControl != null && dnp.ApplicationFunction != APFunction.None)
				Dnp3Session.Describe(dnp, text.Append(Environment.NewLine).Append("  "));
			if (iec != null)
				IecSession.Describe(iec, text);
			if (dnp == null && iec == null)
			{
				Output.Message(e.NotificationType + (e.Message is string ? ": " + e.Message : ""), e.MessageDirection, e.StartTime, "", e.ProtocolDataCollection);
				return;
			}
			// The task monitor times each answer from the end of the last request it saw.
			TSMessage timing = new TSMessage();
			timing.Direction = e.MessageDirection;
			Monitor.ModifyMessage(e.Message, e.StartTime, e.EndTime, timing);
			// A plain port (serial or capture) stamps no bytes, so that time is 0 there; the gap after
			// the last request's end, from the message times, is printed beside it.
			string kind = e.NotificationType.ToString();
			if (e.MessageDirection == MessageDirection.MasterSlave && e.EndTime != null)
				requestEnd = e.EndTime.DateTime;
			else if (e.MessageDirection == MessageDirection.SlaveMaster && timing.ResponseTime != null)
				kind += string.Format(" response time {0} ms{1}", timing.ResponseTime.TimeSpan.TotalMilliseconds, e.StartTime == null || requestEnd == default(DateTime)
					? "" : string.Format(" (gap {0:0} ms)", (e.StartTime.DateTime - requestEnd).TotalMilliseconds));
			Output.Message(kind, e.MessageDirection, e.StartTime, text.ToString(), e.ProtocolDataCollection);
		}
	}
}
