using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using BaseData;
using BaseData.Iec101;
using BaseData.Iec104;
using BaseData.Messages;
using Protocols;
using Protocols.Iec;

namespace TestSet
{
	/// <summary>
	/// An IEC 60870-5-101 or -104 controlling station (master) or controlled station (rtu) made by
	/// the Iec60870_5_Monitor factories: the master sends the task file's ASDUs in order, the rtu
	/// answers from its file.
	/// </summary>
	public class IecSession : ISession
	{
		private readonly CommandLine commandLine;
		private readonly bool lan;
		private readonly bool master;
		private readonly List<IecTaskDescription> descriptions = new List<IecTaskDescription>();
		private readonly AutoResetEvent answered = new AutoResetEvent(false);
		private readonly BlockingCollection<Action> answers = new BlockingCollection<Action>();
		private Predicate<ApplicationIec> awaited;
		private int started;
		private Action fileJob;

		public Iec60870_5_Monitor Monitor { get; private set; }
		public bool Balanced { get; private set; }
		public int Timeout { get; private set; }

		public IecSession(CommandLine commandLine)
		{
			this.commandLine = commandLine;
			lan = commandLine.Protocol == "iec104";
			master = commandLine.Role == "master";
			if (commandLine.File != null)
			{
				foreach (TSProtocolTaskDescription description in Output.Load<TSProtocolTask>(commandLine.File, "task file").ProtocolTaskDescriptions)
				{
					if (description is Iec104TaskDescription == lan && description is IecTaskDescription)
						descriptions.Add((IecTaskDescription)description);
				}
			}
		}

		/// <summary>
		/// Creates the monitor on the command line's port; false when the port cannot be had.
		/// </summary>
		public bool Start()
		{
			StationType station = master ? StationType.Primary : StationType.Secondary;
			Timeout = commandLine.Number("timeout", 2000);
			Balanced = commandLine.Options.ContainsKey("balanced");
			int[] sizes = Numbers("sizes", lan ? new[] { 2, 2, 3 } : new[] { 1, 1, 2, 1 });
			if (commandLine.PortKind == "serial")
			{
				if (lan)
					throw new ArgumentException("iec104 runs over tcp or listen ports.");
				Iec101DataLinkOptions options = new Iec101DataLinkOptions(station, false, Balanced, true, Timeout, false, false, false,
					commandLine.Number("retries", 3), commandLine.Number("poll", 1000), (ushort)commandLine.Number("address", 1), sizes.Length > 3 ? sizes[3] : 1);
				if (FileJob(options, sizes))
					return true;
				string[] port = commandLine.PortParts;
				Monitor = Iec60870_5_Monitor.CreateConnectSerial(null, options, false, Timeout * 3, sizes[0], sizes[1], sizes[2],
					Output.Serial(port[0].Split(',')[0], int.Parse(port[1]), master), null);
			}
			else
			{
				if (!lan)
					throw new ArgumentException("iec101 runs over serial ports.");
				int[] window = Numbers("window", new[] { 12, 8 });
				int[] timers = Numbers("timers", new[] { 15, 10, 20 });
				Iec104DataLinkOptions options = new Iec104DataLinkOptions(station, false, Timeout, (ushort)timers[0], (ushort)timers[1],
					(ushort)timers[2], (ushort)window[0], (ushort)window[1]);
				if (FileJob(options, sizes))
					return true;
				LanParameters lanParameters = Output.Lan(commandLine);
				Monitor = master
					? Iec60870_5_Monitor.CreatePrimaryLan(options, false, Timeout * 3, sizes[0], sizes[1], sizes[2], lanParameters)
					: Iec60870_5_Monitor.CreateSecondaryLan(null, options, false, Timeout * 3, sizes[0], sizes[1], sizes[2], lanParameters);
			}
			if (Monitor == null)
				return false;
			Monitor.NotificationHandler += Monitor_NotificationHandler;
			Monitor.ReceiveCompleteHandler += Monitor_ReceiveCompleteHandler;
			Monitor.ClosedHandler += (s, e) =>
			{
				Output.Line("connection closed");
				started = 0;
			};
			new Thread(Answer) { IsBackground = true }.Start();
			// An unbalanced secondary keeps its spontaneous data until it is polled, and shows it
			// waiting with ACD from the first answer on.
			if (!lan && !Balanced && !master)
				Started();
			return true;
		}

		public void Stop()
		{
			if (Monitor != null)
				Monitor.Disconnect(true);
		}

		/// <summary>
		/// A master's --dir, --get or --put: the directory browser or file stream makes its own
		/// monitor on the port when the master runs.
		/// </summary>
		private bool FileJob(IecDataLinkOptions options, int[] sizes)
		{
			if (master && IecFileJobs.Wanted(commandLine))
				fileJob = () => IecFileJobs.Run(commandLine, options, Timeout * 3, sizes, Monitor_NotificationHandler);
			return fileJob != null;
		}

		/// <summary>
		/// The master starts data transfer (104) and sends each description once the previous one
		/// is answered or timed out; a file job runs instead where one is given.
		/// </summary>
		public void RunMaster()
		{
			if (fileJob != null)
			{
				fileJob();
				return;
			}
			if (lan)
				Run("STARTDT", new Iec104TaskDescription(UFormatTypes.StartDTAct));
			foreach (IecTaskDescription description in descriptions)
				Run(description.Name, description);
		}

		private void Run(string name, IecTaskDescription description)
		{
			Iec104TaskDescription iec104 = description as Iec104TaskDescription;
			Iec101TaskDescription iec101 = description as Iec101TaskDescription;
			Output.Line("task {0}: {1}", name, description.TypeIdentifier == TypeIdentification.M_Not_Defined
				? (iec104 != null ? iec104.DataLinkType.ToString() : Name(true, iec101.DataLinkFunction))
				: description.TypeIdentifier + " " + description.Cause);
			if (Balanced && iec101 != null && description.TypeIdentifier == TypeIdentification.M_Not_Defined
				&& (iec101.DataLinkFunction == DLFunction.ReqClass1 || iec101.DataLinkFunction == DLFunction.ReqClass2))
			{
				Output.Line("task {0}: class polls are for unbalanced links, skipped", name);
				return;
			}
			awaited = Answers(description);
			answered.Reset();
			bool sent = Send(description, iec104 != null ? iec104.DataLinkType : UFormatTypes.None,
				iec101 != null ? iec101.DataLinkFunction : DLFunction.ReqUserDataConfirm);
			if (!sent)
				Output.Line("task {0} could not be sent", name);
			else if (awaited != null && !answered.WaitOne(Timeout * 4))
				Output.Line("task {0}: no answer", name);
			awaited = null;
		}

		/// <summary>
		/// What ends a task: the confirmation of a U-frame, any answer of the link to a link-only
		/// 101 task, the ActTerm of an interrogation, the ActCon or DeactCon of any other
		/// activation, the answer to a read, or a negative confirmation.
		/// </summary>
		private static Predicate<ApplicationIec> Answers(IecTaskDescription description)
		{
			Iec104TaskDescription iec104 = description as Iec104TaskDescription;
			if (description.TypeIdentifier == TypeIdentification.M_Not_Defined)
			{
				if (iec104 == null)
					return m => m.DataLink is DataLinkIec101 && !((DataLinkIec101)m.DataLink).DLControl.Prm;
				uint con = (uint)iec104.DataLinkType << 1;
				return m => m.DataLink is DataLinkIec104 && (((DataLinkIec104)m.DataLink).Control & con) != 0;
			}
			TypeIdentification type = description.TypeIdentifier;
			bool interrogation = type == TypeIdentification.C_IC_NA_1 || type == TypeIdentification.C_CI_NA_1;
			switch (description.Cause)
			{
				case Cause.Activation:
					return m => m.TypeIdentifier == type && m.Cot != null && (m.Cot.PN || m.Cot.Cause ==
						(interrogation ? Cause.ActivationTermination : Cause.ActivationConfirmation));
				case Cause.Deactivation:
					return m => m.TypeIdentifier == type && m.Cot != null && m.Cot.Cause == Cause.DeactivationConfirmation;
				case Cause.Request:
					return m => m.Cot != null && (m.Cot.Cause == Cause.Request || m.Cot.PN);
			}
			return null;
		}

		/// <summary>
		/// Sends a description: a U-frame when it has no type (104), else its ASDU.
		/// </summary>
		private bool Send(IecTaskDescription description, UFormatTypes uFormat, DLFunction function)
		{
			return Send(description.TypeIdentifier, description.SQ, description.Cot, description.CotOrigin, description.Coa,
				description.ApplicationObjects, uFormat, function);
		}

		private bool Send(TypeIdentification type, bool sq, Cot cot, byte origin, uint coa, IecAPObjectCollection objects,
			UFormatTypes uFormat, DLFunction function)
		{
			Vsq vsq = new Vsq(sq, (byte)objects.Count);
			IecAPObjectCollection copy = (IecAPObjectCollection)objects.Clone();
			// A full k window makes the 104 link refuse an I-frame until the peer acknowledges.
			for (int waited = 0; ; waited += 50)
			{
				bool sent = lan
					? Monitor.Send(uFormat, type, vsq, cot, origin, coa, copy, null)
					: Monitor.Send(function, type, vsq, cot, origin, coa, copy, null);
				if (sent || !lan || waited >= Timeout)
					return sent;
				Thread.Sleep(50);
			}
		}

		private void Monitor_ReceiveCompleteHandler(object sender, ProtocolDataEventArgs e)
		{
			ApplicationIec message = e.Message as ApplicationIec;
			if (master)
			{
				if (e.Timeout)
				{
					Output.Line("no confirmation");
					answered.Set();
				}
				return;
			}
			if (message == null || e.Timeout)
				return;
			DataLinkIec104 link = message.DataLink as DataLinkIec104;
			if (link != null && link.ControlType == ControlFormat.UFormat && link.StartDTAct)
				Started();
			else if (message.TypeIdentifier != TypeIdentification.M_Not_Defined && message.Cot != null)
				answers.Add(() => Answer(message));
		}

		/// <summary>
		/// Once the link is started (104 STARTDT, 101 link reset) the file's spontaneous
		/// descriptions go out, once a connection.
		/// </summary>
		private void Started()
		{
			if (Interlocked.Exchange(ref started, 1) != 0)
				return;
			answers.Add(() =>
			{
				foreach (IecTaskDescription description in descriptions)
				{
					if (description.Cause == Cause.Spontaneous)
						Send(description, UFormatTypes.None, Balanced ? DLFunction.ReqUserDataConfirm : DLFunction.RspUserData);
				}
			});
		}

		private void Answer()
		{
			foreach (Action answer in answers.GetConsumingEnumerable())
			{
				try
				{
					answer();
				}
				catch (Exception e)
				{
					Output.Line("answer failed: {0}", e);
				}
			}
		}

		/// <summary>
		/// An interrogation gets its ActCon, the file's descriptions with the matching cause
		/// (20 for a general, 37 for a counter interrogation) and its ActTerm; a read gets the
		/// file's object of that address with cause 5; a command for an address the file lists
		/// with cause Act gets its echo as ActCon (and ActTerm after an execute); clock
		/// synchronisation its ActCon. A read or command for another address is echoed with cause
		/// 47 and P/N set, an unknown type with cause 44.
		/// </summary>
		private void Answer(ApplicationIec request)
		{
			TypeIdentification type = request.TypeIdentifier;
			Cause cause = request.Cot.Cause;
			if (cause != Cause.Activation && cause != Cause.Deactivation && cause != Cause.Request)
				return;
			if (type == TypeIdentification.C_RD_NA_1)
			{
				foreach (IecTaskDescription description in descriptions)
				{
					foreach (IecAPObject apObject in description.ApplicationObjects)
					{
						if (request.ApplicationObjects.Count > 0 && apObject.Address == request.ApplicationObjects[0].Address
							&& (int)description.TypeIdentifier < 45)
						{
							IecAPObjectCollection one = new IecAPObjectCollection();
							one.Add(apObject);
							Reply(description.TypeIdentifier, false, new Cot(Cause.Request), request.Coa, one);
							return;
						}
					}
				}
				Echo(request, true, Cause.UnknownIoa);
				return;
			}
			if (cause == Cause.Deactivation)
			{
				Echo(request, false, Cause.DeactivationConfirmation);
				return;
			}
			if (type == TypeIdentification.C_IC_NA_1 || type == TypeIdentification.C_CI_NA_1)
			{
				Echo(request, false, Cause.ActivationConfirmation);
				Cause response = type == TypeIdentification.C_IC_NA_1 ? Cause.GeneralInterrogation : Cause.GeneralCounterRequest;
				foreach (IecTaskDescription description in descriptions)
				{
					if (description.Cause == response)
						Reply(description.TypeIdentifier, description.SQ, new Cot(response), description.Coa, description.ApplicationObjects);
				}
				Echo(request, false, Cause.ActivationTermination);
				return;
			}
			if (type == TypeIdentification.C_CS_NA_1)
			{
				Echo(request, false, Cause.ActivationConfirmation);
				return;
			}
			if ((int)type < 45 || (int)type > 64 || ((int)type > 51 && (int)type < 58))
			{
				Echo(request, true, Cause.UnknownTypeIdentification);
				return;
			}
			if (!Known(type, request.ApplicationObjects))
			{
				Echo(request, true, Cause.UnknownIoa);
				return;
			}
			Echo(request, false, Cause.ActivationConfirmation);
			// Bit 7 of the qualifier is S/E: a select is only confirmed, an execute also terminated.
			if (request.ApplicationObjects.Count > 0 && (request.ApplicationObjects[0].Data.DataQuality & 0x80) == 0)
				Echo(request, false, Cause.ActivationTermination);
		}

		private bool Known(TypeIdentification type, IecAPObjectCollection objects)
		{
			foreach (IecAPObject wanted in objects)
			{
				bool known = false;
				foreach (IecTaskDescription description in descriptions)
				{
					if (description.TypeIdentifier == type && description.Cause == Cause.Activation)
					{
						foreach (IecAPObject apObject in description.ApplicationObjects)
							known |= apObject.Address == wanted.Address;
					}
				}
				if (!known)
					return false;
			}
			return true;
		}

		private void Echo(ApplicationIec request, bool negative, Cause cause)
		{
			Reply(request.TypeIdentifier, request.Vsq.SQ, new Cot(negative, request.Cot.Test, cause), request.Coa, request.ApplicationObjects);
		}

		private void Reply(TypeIdentification type, bool sq, Cot cot, uint coa, IecAPObjectCollection objects)
		{
			if (!Send(type, sq, cot, 0, coa, objects, UFormatTypes.None, Balanced ? DLFunction.ReqUserDataConfirm : DLFunction.RspUserData))
				Output.Line("{0} {1} could not be sent", type, cot.Cause);
		}

		private void Monitor_NotificationHandler(object sender, NotifyEventArgs e)
		{
			ApplicationIec message = e.Message as ApplicationIec;
			if (message == null)
			{
				Output.Line("{0}{1}", e.NotificationType, e.Message is string ? ": " + e.Message : "");
				return;
			}
			StringBuilder text = new StringBuilder();
			Describe(message, text);
			Output.Message(e.NotificationType.ToString(), e.MessageDirection, e.StartTime, text.ToString(), e.ProtocolDataCollection);
			bool received = e.MessageDirection == (master ? MessageDirection.SlaveMaster : MessageDirection.MasterSlave);
			if (!received)
				return;
			Predicate<ApplicationIec> check = awaited;
			if (master && check != null && check(message))
				answered.Set();
			DataLinkIec101 link = message.DataLink as DataLinkIec101;
			if (!master && link != null && link.DLControl != null && link.DLControl.Prm && link.DLControl.Function == DLFunction.ReqResetLink)
				Started();
		}

		/// <summary>
		/// The frame (104 I/S/U with its sequence numbers, 101 link function, bits and address),
		/// then the ASDU: type, cause, common address and each object's address, value, quality
		/// and time.
		/// </summary>
		public static void Describe(ApplicationIec message, StringBuilder text)
		{
			DataLinkIec104 apci = message.DataLink as DataLinkIec104;
			DataLinkIec101 link = message.DataLink as DataLinkIec101;
			if (apci != null)
			{
				switch (apci.ControlType)
				{
					case ControlFormat.IFormat:
						text.AppendFormat("I N(S) {0} N(R) {1}", apci.NS, apci.NR);
						break;
					case ControlFormat.SFormat:
						text.AppendFormat("S N(R) {0}", apci.NR);
						break;
					default:
						text.Append("U");
						foreach (UFormatTypes u in new[] { UFormatTypes.StartDTAct, UFormatTypes.StartDTCon, UFormatTypes.StopDTAct,
							UFormatTypes.StopDTCon, UFormatTypes.TestFRAct, UFormatTypes.TestFRCon })
						{
							if ((apci.Control & (uint)u) != 0)
								text.Append(' ').Append(u);
						}
						break;
				}
			}
			else if (link != null && link.DLControl != null)
			{
				IecDLControl control = link.DLControl;
				text.AppendFormat("link {0} address {1}{2}", Name(control.Prm, control.Function), link.Address, control.Dir ? " DIR" : "");
				if (control.Prm)
					text.AppendFormat("{0}{1}", control.Fcv ? " FCV" : "", control.Fcv && control.Fcb ? " FCB" : "");
				else
					text.AppendFormat("{0}{1}", control.Acd ? " ACD" : "", control.Dfc ? " DFC" : "");
			}
			if (message.TypeIdentifier == TypeIdentification.M_Not_Defined || message.Cot == null)
				return;
			text.AppendFormat("{0}  {1} ({2}) {3}{4} cause {5} ({6}){7}{8} origin {9} common address {10}", Environment.NewLine,
				message.TypeIdentifier, (int)message.TypeIdentifier, message.Vsq.SQ ? "SQ " : "", message.Vsq.Number,
				message.Cot.Cause, (int)message.Cot.Cause, message.Cot.PN ? " negative" : "", message.Cot.Test ? " test" : "",
				message.CotOrigin, message.Coa);
			bool monitored = (int)message.TypeIdentifier < 45;
			foreach (IecAPObject apObject in message.ApplicationObjects)
			{
				AseTypeData data = apObject.Data;
				text.AppendFormat("{0}    address {1}", Environment.NewLine, apObject.Address);
				IecFileJobs.Describe(message, apObject, text);
				if (data == null)
					continue;
				// Points and commands carry a value; system commands only their qualifier or time.
				if (data.Data is double || data.Data is float)
					text.AppendFormat(" value {0}", (double)data);
				else if (data.DataSize > 0 && data.DataSize <= 2)
					text.AppendFormat(" value {0}", (ulong)data & ((1UL << data.DataSize) - 1));
				else if ((int)message.TypeIdentifier < 100)
					text.AppendFormat(" value {0}", (long)data);
				text.AppendFormat(" {0} 0x{1:X2}", monitored ? "quality" : "qualifier", data.DataQuality);
				if (data.Timestamp != null)
					text.AppendFormat(" time {0}{1}", data.Timestamp.LocaleDateTimeMS(),
						data.TimestampQuality == 0 ? "" : " (" + (TimeQualifiers)data.TimestampQuality + ")");
			}
		}

		/// <summary>
		/// The link function by its name: primary requests Req*, secondary answers Rsp*.
		/// </summary>
		private static string Name(bool prm, DLFunction function)
		{
			foreach (string name in Enum.GetNames(typeof(DLFunction)))
			{
				if (name.StartsWith(prm ? "Req" : "Rsp") && (DLFunction)Enum.Parse(typeof(DLFunction), name) == function)
					return name;
			}
			return ((int)function).ToString();
		}

		/// <summary>The numbers given with --name, or the defaults for those not given.</summary>
		private int[] Numbers(string name, int[] defaults)
		{
			List<string> values;
			int[] numbers = (int[])defaults.Clone();
			if (!commandLine.Options.TryGetValue(name, out values))
				return numbers;
			for (int i = 0; i < values.Count && i < numbers.Length; i++)
			{
				if (!int.TryParse(values[i], out numbers[i]))
					throw new ArgumentException(string.Format("--{0} takes numbers.", name));
			}
			return numbers;
		}
	}
}
