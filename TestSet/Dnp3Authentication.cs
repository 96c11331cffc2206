using System;
using System.Collections.Generic;
using System.Text;
using BaseData;
using BaseData.Dnp;
using Protocols;
using Protocols.Dnp3;

namespace TestSet
{
	/// <summary>
	/// DNP3 secure authentication from the command line: --sa v2|v5 with --user N and --key HEX (the
	/// symmetric update key both ends share) gives the options, key states and asymmetric keys the
	/// Dnp3TaskMonitor factories take. It also prints the g120 objects, the states the SA layer reaches
	/// and its Dnp3SaStatistics counters.
	/// </summary>
	public class Dnp3Authentication
	{
		public DnpSecureAuthenticationOptions Options { get; private set; }
		public Dnp3KeyStates KeyStates { get; private set; }
		public Dnp3AsymmetricKeys AsymmetricKeys { get; private set; }

		private IDnp3AppSA layer;
		private string lastState;
		// The counters as they last changed: a reset (on reconnect) does not take them back.
		private readonly uint[] counted = new uint[Enum.GetNames(typeof(Dnp3SecurityStatistics)).Length];

		/// <summary>The value the counter last reached.</summary>
		public uint Counted(Dnp3SecurityStatistics statistic)
		{
			lock (counted)
			{
				return counted[(int)statistic];
			}
		}

		/// <summary>
		/// The options as the command line gives them; without --sa secure authentication stays off.
		/// The key states hold one user's update key for the outstation at link address outstation.
		/// </summary>
		public Dnp3Authentication(CommandLine commandLine, string rtuName, ushort outstation)
		{
			Options = new DnpSecureAuthenticationOptions();
			KeyStates = new Dnp3KeyStates();
			AsymmetricKeys = new Dnp3AsymmetricKeys();
			List<string> values;
			if (!commandLine.Options.TryGetValue("sa", out values))
				return;
			string version = values.Count > 0 ? values[0].ToLowerInvariant() : "";
			if (version != "v2" && version != "v5")
				throw new ArgumentException("--sa takes v2 or v5.");
			Options.Enabled = true;
			Options.Version = version == "v2" ? AuthenticationVersion.V2 : AuthenticationVersion.V5;
			Options.User = (uint)commandLine.Number("user", 1);
			Options.AggressiveMode = commandLine.Options.ContainsKey("aggressive");
			Options.MaxErrorCount = (uint)commandLine.Number("max-errors", 2);
			Options.SessionKeyInterval = (uint)commandLine.Number("key-interval", 900);
			Options.SessionKeyChangeCount = (uint)commandLine.Number("key-count", 1000);
			// A fault to show: the next challenge reply and the next aggressive-mode MAC are made
			// with a random session key.
			Options.TestInvalidChallenge = Options.TestInvalidAggressive = commandLine.Options.ContainsKey("bad-mac");
			MacAlgorithm mac;
			if (!commandLine.Options.TryGetValue("mac", out values))
				Options.HmacAlgorithm = Options.Version == AuthenticationVersion.V2 ? MacAlgorithm.HMacSha1Serial : MacAlgorithm.HMacSha256Serial;
			else if (values.Count == 1 && Enum.TryParse(values[0], true, out mac) && mac != MacAlgorithm.None)
				Options.HmacAlgorithm = mac;
			else
				throw new ArgumentException("--mac takes one of HMacSha1Serial, HMacSha1Net, HMacSha256Serial, HMacSha256Net, HMacSha1Serial8, HMacAesGmac.");
			// Each counter's threshold, the IEEE 1815 defaults; error messages sent stop at --max-errors.
			uint[] thresholds = { 3, 5, 5, 3, 3, 100, 100, 100, 100, 10, Options.MaxErrorCount, 10, 100, 10, 5, 1, 1, 3 };
			foreach (Dnp3SecurityStatistics statistic in Enum.GetValues(typeof(Dnp3SecurityStatistics)))
				Options.ProtocolStatistics.Add(new TSProtocolStatistic { Index = (uint)statistic, Name = statistic.ToString(), Threshold = thresholds[(int)statistic] });
			byte[] key = Key(commandLine);
			Options.KeyWrapAlgorithm = key.Length == 32 ? KeyWrapAlgorithm.Aes256 : KeyWrapAlgorithm.Aes128;
			Dnp3UpdateKey updateKey = new Dnp3UpdateKey(rtuName, outstation, Options.User, key);
			KeyStates.SetUpdateKey(updateKey, key.Length == 32 ? KeySize.KeySize256 : KeySize.KeySize128);
		}

		private static byte[] Key(CommandLine commandLine)
		{
			List<string> values;
			if (!commandLine.Options.TryGetValue("key", out values) || values.Count != 1)
				throw new ArgumentException("--sa needs --key HEX, the update key (16 or 32 octets).");
			string hex = values[0];
			if ((hex.Length != 32 && hex.Length != 64) || !System.Text.RegularExpressions.Regex.IsMatch(hex, "^[0-9A-Fa-f]+$"))
				throw new ArgumentException("--key takes 32 or 64 hex digits.");
			return Dnp3UpdateKey.FromBase16String(hex);
		}

		/// <summary>
		/// Follows the SA layer the protocol made: its states and its counters as they change.
		/// </summary>
		public void Watch(IProtocolInterface protocol)
		{
			Dnp3App app = protocol as Dnp3App;
			layer = app == null ? null : app.SecureAuthentication;
			if (layer == null)
				return;
			Output.Line("secure authentication {0} ({1}), user {2}, MAC {3}, key wrap {4}, aggressive mode {5}", Options.Version,
				layer.GetType().Name, Options.User, Options.HmacAlgorithm, Options.KeyWrapAlgorithm, Options.AggressiveMode ? "on" : "off");
			layer.StateChanged += (s, e) => PrintState();
			layer.Statistics.StatisticsAdjust += (s, e) =>
			{
				lock (counted)
				{
					counted[e.StatisticId] = e.Value;
				}
				Output.Line("SA statistic {0} = {1}", (Dnp3SecurityStatistics)e.StatisticId, e.Value);
			};
			PrintState();
		}

		private void PrintState()
		{
			string state = string.Format("SA state: solicited {0}, unsolicited {1}", layer.SolicitedState, layer.UnsolicitedState);
			lock (counted)
			{
				if (state == lastState)
					return;
				lastState = state;
			}
			Output.Line("{0}", state);
		}

		/// <summary>
		/// The counters that reached more than zero.
		/// </summary>
		public void PrintStatistics()
		{
			if (layer == null)
				return;
			StringBuilder text = new StringBuilder("SA statistics:");
			foreach (Dnp3SecurityStatistics statistic in Enum.GetValues(typeof(Dnp3SecurityStatistics)))
			{
				if (Counted(statistic) != 0)
					text.AppendFormat(" {0} {1}", statistic, Counted(statistic));
			}
			Output.Line("{0}", text);
		}

		/// <summary>
		/// A challenge (g120v1) the SA layer answers itself: the task goes on with what follows it.
		/// </summary>
		public static bool IsChallenge(ApplicationDnp3 message)
		{
			if (message == null || message.ApplicationFunction != APFunction.AuthenticationResponse)
				return false;
			foreach (DnpAPObject apObject in message.ApplicationObjects)
			{
				if (apObject.GroupType == APObjectType.Authentication && apObject.Variation == (int)APObj120Var.Challenge)
					return true;
			}
			return false;
		}

		/// <summary>
		/// A g120 object's fields: user, sequence, and what the variation carries.
		/// </summary>
		public static void Describe(byte variation, DnpAuthentication auth, StringBuilder text)
		{
			text.AppendFormat(" {0}:", (APObj120Var)variation);
			if ((APObj120Var)variation != APObj120Var.Mac)
				text.AppendFormat(" user {0} seq {1}", auth.UserNumber, auth.SequenceNumber);
			switch ((APObj120Var)variation)
			{
				case APObj120Var.Challenge:
					text.AppendFormat(" MAC {0} reason {1}", auth.HmacAlgorithm, auth.Reason);
					break;
				case APObj120Var.SessionStatus:
					text.AppendFormat(" key wrap {0} status {1} MAC {2}", auth.KeyWrapAlgorithm, auth.KeyStatus, auth.HmacAlgorithm);
					break;
				case APObj120Var.Error:
					text.AppendFormat(" error {0}", (ErrorCode)auth.Reason);
					break;
			}
			text.AppendFormat(" {0}", auth.AuthenticationValid ? "valid" : "not valid");
		}
	}
}
