using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using BaseData;
using BaseData.Dnp;
using BaseData.Iec101;
using BaseData.Messages;
using Protocols;
using Protocols.Dnp3;
using Protocols.Iec;

namespace TestSet
{
	/// <summary>
	/// A DNP3 master or outstation made by the Dnp3TaskMonitor factories: the master sends the task
	/// file's descriptions in order, the outstation answers with its file's responses.
	/// </summary>
	public class Dnp3Session : ISession
	{
		private readonly CommandLine commandLine;
		private readonly List<Dnp3TaskDescription> descriptions = new List<Dnp3TaskDescription>();
		private readonly AutoResetEvent done = new AutoResetEvent(false);
		private readonly Queue<Dnp3TaskDescription> unsolicited = new Queue<Dnp3TaskDescription>();
		private bool unsolicitedSent;
		private Action fileJob;
		private Dnp3FileServer files;

		public Dnp3TaskMonitor Monitor { get; private set; }
		public Dnp3Authentication Authentication { get; private set; }

		public Dnp3Session(CommandLine commandLine)
		{
			this.commandLine = commandLine;
			if (commandLine.File != null)
			{
				foreach (TSProtocolTaskDescription description in Output.Load<TSProtocolTask>(commandLine.File, "task file").ProtocolTaskDescriptions)
				{
					if (description is Dnp3TaskDescription)
						descriptions.Add((Dnp3TaskDescription)description);
				}
			}
			descriptions.AddRange(Dnp3FileJobs.Requests(commandLine));
		}

		/// <summary>
		/// Creates the task monitor on the command line's port; false when the port cannot be had.
		/// </summary>
		public bool Start()
		{
			bool master = commandLine.Role == "master";
			bool monitor = commandLine.Role == "monitor";
			ushort address = (ushort)commandLine.Number("address", master ? 1 : 10);
			ushort remote = (ushort)commandLine.Number("remote", master ? 10 : 1);
			int timeout = commandLine.Number("timeout", 2000);
			Dnp3DataLinkOptions dlOptions = new Dnp3DataLinkOptions(master ? StationType.Primary : StationType.Secondary, monitor,
				timeout, false, false, commandLine.Options.ContainsKey("confirm"), commandLine.Number("retries", 0), remote, address, false);
			Authentication = new Dnp3Authentication(commandLine, "rtu", master ? remote : address);
			descriptions.AddRange(Dnp3Authentication.UpdateKeyChange(commandLine));
			if (master && Dnp3FileJobs.Wanted(commandLine))
			{
				// The file stream makes its own monitor on the port.
				fileJob = () => Dnp3FileJobs.Run(commandLine, dlOptions, "rtu", timeout, Authentication.Options, Monitor_NotificationHandler);
				return true;
			}
			string[] port = commandLine.PortParts;
			switch (commandLine.PortKind)
			{
				case "serial":
					SerialParameters serial = Output.Serial(port[0].Split(',')[0], int.Parse(port[1]), master);
					Monitor = Dnp3TaskMonitor.CreateConnectSerial(null, dlOptions, "rtu", false, timeout, 0, serial, null,
						Authentication.Options, Authentication.KeyStates, Authentication.AsymmetricKeys);
					break;
				default:
					LanParameters lan = Output.Lan(commandLine);
					Monitor = master
						? Dnp3TaskMonitor.CreatePrimaryLan(dlOptions, "rtu", false, timeout, lan, Authentication.Options, Authentication.KeyStates, Authentication.AsymmetricKeys)
						: Dnp3TaskMonitor.CreateSecondaryLan(null, dlOptions, "rtu", false, timeout, lan, Authentication.Options, Authentication.KeyStates, Authentication.AsymmetricKeys);
					break;
			}
			if (Monitor == null)
				return false;
			Monitor.NotificationHandler += Monitor_NotificationHandler;
			Monitor.ReceiveCompleteHandler += Monitor_ReceiveCompleteHandler;
			Monitor.SendCompleteHandler += Monitor_SendCompleteHandler;
			Monitor.DatalinkRequestReceivedHandler += (s, e) => Output.Line("link request received");
			Monitor.DatalinkConfirmReceivedHandler += (s, e) => Output.Line("link confirm received");
			Monitor.ApplicationConfirmReceivedHandler += (s, e) => Output.Line("application confirm received");
			Monitor.ClosedHandler += (s, e) => { Output.Line("connection closed"); done.Set(); };
			// No outstation answers a broadcast: the request ends once it is sent.
			if (commandLine.Options.ContainsKey("broadcast"))
				Monitor.SetParameter("APNoResponseExpected", true);
			if (commandLine.Role == "rtu")
				files = new Dnp3FileServer("rtu");
			Authentication.Watch(Monitor.Protocol);
			return true;
		}

		public void Stop()
		{
			if (Monitor == null)
				return;
			Authentication.PrintStatistics();
			Monitor.Disconnect(true);
			if (files != null)
				files.Dispose();
		}

		/// <summary>
		/// The master sends each description once the application layer ends the previous one: its
		/// answer, its timeout or its failure.
		/// </summary>
		public void RunMaster()
		{
			if (fileJob != null)
			{
				fileJob();
				return;
			}
			foreach (Dnp3TaskDescription description in descriptions)
			{
				Output.Line("task {0}: {1}", description.Name, description.ApplicationFunction);
				bool sent;
				// A broadcast is user data to every outstation, and none answers it.
				if (commandLine.Options.ContainsKey("broadcast"))
					sent = Monitor.Broadcast((ushort)commandLine.Number("broadcast", 0xFFFF), DLFunction.ReqUserData, description.ApplicationFunction,
						description.ApplicationConfirm, (DnpApplicationGroupCollection)description.ApplicationGroups.Clone(), description);
				else if (description.ApplicationFunction == APFunction.None)
					sent = Monitor.Send(description.DataLinkFunction, description);
				else
					sent = Monitor.Send(description.ApplicationFunction, description.ApplicationConfirm,
						(DnpApplicationGroupCollection)description.ApplicationGroups.Clone(), description);
				if (!sent)
					Output.Line("task {0} could not be sent", description.Name);
				else
					done.WaitOne();
			}
		}

		private void Monitor_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
		{
			ApplicationDnp3 message = e.Message as ApplicationDnp3;
			if (commandLine.Role == "master")
			{
				if (e.Timeout)
					Output.Line("response timeout");
				else if (Dnp3Authentication.IsChallenge(message))
					return;
				Dnp3Authentication.TakeUserNumber(message, descriptions);
				done.Set();
				return;
			}
			if (e.Timeout && commandLine.Role == "rtu")
				NextUnsolicited(true);
			if (message == null || e.Timeout || commandLine.Role != "rtu")
				return;
			Answer(message);
		}

		/// <summary>
		/// An unsolicited response ends once it is confirmed or its send failed; a broadcast once it
		/// is sent, a request once its send failed.
		/// </summary>
		private void Monitor_SendCompleteHandler(object sender, ProtocolDataEventArgs e)
		{
			ApplicationDnp3 message = e.Message as ApplicationDnp3;
			if (message != null && message.ApplicationFunction == APFunction.Unsolicited)
				NextUnsolicited(true);
			else if (commandLine.Options.ContainsKey("broadcast") || e.Timeout)
				done.Set();
		}

		/// <summary>
		/// Sends the next of the file's unsolicited responses once the one before it is confirmed
		/// or its confirm timed out (ended).
		/// </summary>
		private void NextUnsolicited(bool ended)
		{
			Dnp3TaskDescription description;
			lock (unsolicited)
			{
				if (ended)
					unsolicitedSent = false;
				if (unsolicitedSent || unsolicited.Count == 0)
					return;
				unsolicitedSent = true;
				description = unsolicited.Dequeue();
			}
			Monitor.Send(APFunction.Unsolicited, true, Indications.None, (DnpApplicationGroupCollection)description.ApplicationGroups.Clone(), null);
		}

		/// <summary>
		/// A g70 request is answered from the file store (Dnp3FileServer); otherwise a read gets the
		/// file's objects, a control its echo, anything else a null response.
		/// </summary>
		private void Answer(ApplicationDnp3 request)
		{
			// A broadcast (to 0xFFFD to 0xFFFF) is not answered.
			if (request.Transport != null && request.Transport.DataLink != null && request.Transport.DataLink.Destination >= 0xFFFD)
				return;
			DnpApplicationGroupCollection fileAnswer = files.Answer(request);
			if (fileAnswer != null)
			{
				Monitor.Send(APFunction.Response, false, Indications.None, fileAnswer, null);
				return;
			}
			DnpApplicationGroupCollection objects = new DnpApplicationGroupCollection();
			switch (request.ApplicationFunction)
			{
				case APFunction.Read:
					foreach (Dnp3TaskDescription description in descriptions)
					{
						if (description.ApplicationFunction == APFunction.Response)
							objects.AddRange(((DnpApplicationGroupCollection)description.ApplicationGroups.Clone()));
					}
					break;
				case APFunction.Select:
				case APFunction.Operate:
				case APFunction.Direct:
					objects = (DnpApplicationGroupCollection)request.ApplicationObjects.Clone();
					break;
				case APFunction.Confirm:
				case APFunction.AuthenticationRequest:
				case APFunction.AuthenticationRequestNA:
					return;
			}
			Monitor.Send(APFunction.Response, false, Indications.None, objects, null);
			if (request.ApplicationFunction != APFunction.EnableUnsolicited)
				return;
			// Once enabled, the file's unsolicited responses go out one at a time, each to be confirmed.
			lock (unsolicited)
			{
				foreach (Dnp3TaskDescription description in descriptions)
				{
					if (description.ApplicationFunction == APFunction.Unsolicited)
						unsolicited.Enqueue(description);
				}
			}
			NextUnsolicited(false);
		}

		private void Monitor_NotificationHandler(object sender, NotifyEventArgs e)
		{
			if (e.NotificationType == NotificationType.Timeout)
			{
				Output.Line("timeout");
				return;
			}
			ApplicationDnp3 message = e.Message as ApplicationDnp3;
			StringBuilder text = new StringBuilder();
			if (message != null && message.Transport != null && message.Transport.DataLink != null)
				DescribeLink(message.Transport.DataLink, text);
			// A fragment spread over several link frames is described with the frame that ends it.
			if (message != null && message.ApplicationControl != null && message.ApplicationFunction != APFunction.None
				&& (message.Transport == null || message.Transport.TransportControl == null || message.Transport.TransportControl.Fin))
				Describe(message, text.Append(Environment.NewLine).Append("  "));
			Output.Message(e.NotificationType.ToString(), e.MessageDirection, e.StartTime, text.ToString(), e.ProtocolDataCollection);
		}

		/// <summary>
		/// The link function (primary requests Req*, secondary answers Rsp*) and addresses.
		/// </summary>
		public static void DescribeLink(DataLinkDnp link, StringBuilder text)
		{
			if (link.DLControl == null)
				return;
			string prefix = link.DLControl.Prm ? "Req" : "Rsp";
			string function = ((int)link.DLControl.Function).ToString();
			foreach (string name in Enum.GetNames(typeof(DLFunction)))
			{
				if (name.StartsWith(prefix) && (DLFunction)Enum.Parse(typeof(DLFunction), name) == link.DLControl.Function)
					function = name;
			}
			text.AppendFormat("link {0} from {1} to {2}", function, link.Source, link.Destination);
		}

		/// <summary>
		/// Function, sequence, IIN and each object with its points.
		/// </summary>
		public static void Describe(ApplicationDnp3 message, StringBuilder text)
		{
			text.AppendFormat("{0} seq {1}{2}{3}{4}{5}", message.ApplicationFunction, message.ApplicationControl.Sequence,
				message.ApplicationControl.Fir ? " FIR" : "", message.ApplicationControl.Fin ? " FIN" : "",
				message.ApplicationControl.Con ? " CON" : "", message.ApplicationControl.Uns ? " UNS" : "");
			if (message.ApplicationFunction == APFunction.Response || message.ApplicationFunction == APFunction.Unsolicited)
				text.AppendFormat(" IIN {0}", message.InternalIndications);
			foreach (DnpAPObject apObject in message.ApplicationObjects)
			{
				// The single and variable range codes carry a count, the others a start and stop.
				RangeSpecifierCode range = apObject.Qualifier.RangeCode;
				bool count = range == RangeSpecifierCode.Single8 || range == RangeSpecifierCode.Single16 || range == RangeSpecifierCode.Single32
					|| range == RangeSpecifierCode.Variable;
				text.AppendFormat("{0}  g{1}v{2} ({3}) qualifier 0x{4:X2} {5}", Environment.NewLine, (int)apObject.GroupType, apObject.Variation,
					apObject.GroupType, apObject.QualifierValue, count ? "count " + apObject.Range1 : string.Format("range {0}-{1}", apObject.Range1, apObject.Range2));
				if (apObject.GroupType == APObjectType.FileIdentifier)
					Dnp3FileJobs.Describe(apObject, text);
				if (apObject.PointDataVector == null || apObject.GroupType == APObjectType.FileIdentifier)
					continue;
				foreach (AsePointData point in apObject.PointDataVector)
				{
					text.AppendFormat("{0}    index {1} value {2}", Environment.NewLine, point.PointId.PointId, point.ValueString);
					if (point.PointData != null)
						text.AppendFormat(" flags 0x{0:X2}", point.PointData.DataQuality);
					if (point.PointData != null && point.PointData.Timestamp != null)
						text.AppendFormat(" time {0}", point.PointData.Timestamp.LocaleDateTimeMS());
					DnpRelayControl control = point.PointRelayControl;
					if (apObject.GroupType == APObjectType.ControlBlock && control != null)
						text.AppendFormat(" code 0x{0:X2} count {1} on {2} off {3} status {4}", control.ControlCode, control.Count,
							control.OnTime, control.OffTime, control.Status);
					if (apObject.GroupType == APObjectType.Authentication && point.PointAuthentication != null)
						Dnp3Authentication.Describe((byte)apObject.Variation, point.PointAuthentication, text);
				}
			}
		}
	}
}
