using System;
using System.Collections.Generic;
using System.Linq;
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
	/// Dnp3TaskMonitor factories take. It also prints the g120 objects and the SA layer's
	/// Dnp3SecurityStatistics counters.
	/// </summary>
	public class Dnp3Authentication
	{
		public DnpSecureAuthenticationOptions Options { get; private set; }
		public Dnp3KeyStates KeyStates { get; private set; }
		public Dnp3AsymmetricKeys AsymmetricKeys { get; private set; }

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
			byte[] key = Key(commandLine, "key");
			Options.KeyWrapAlgorithm = key.Length == 32 ? KeyWrapAlgorithm.Aes256 : KeyWrapAlgorithm.Aes128;
			Dnp3UpdateKey updateKey = new Dnp3UpdateKey(rtuName, outstation, Options.User, key);
			KeyStates.SetUpdateKey(updateKey, key.Length == 32 ? KeySize.KeySize256 : KeySize.KeySize128);
			// The authority's symmetric key: the user status change and the symmetric update key
			// change take it from the key states' slot for outstation 0, user 0.
			if (commandLine.Options.ContainsKey("authority"))
				KeyStates.SetUpdateKey(new Dnp3UpdateKey(rtuName, 0, 0, Key(commandLine, "authority")), Options.KeyWrapAlgorithm == KeyWrapAlgorithm.Aes256 ? KeySize.KeySize256 : KeySize.KeySize128);
			// The asymmetric keys: the authority's, the users' and the outstations', each a public key
			// (XML) and the name of a private key in the key storage provider.
			if (commandLine.Options.TryGetValue("keys", out values) && values.Count == 1)
				AsymmetricKeys = Output.Load<Dnp3AsymmetricKeys>(values[0], "key file");
		}

		private static byte[] Key(CommandLine commandLine, string name)
		{
			List<string> values;
			if (!commandLine.Options.TryGetValue(name, out values) || values.Count != 1)
				throw new ArgumentException(string.Format("--sa needs --{0} HEX, a key of 16 or 32 octets.", name));
			string hex = values[0];
			if ((hex.Length != 32 && hex.Length != 64) || !System.Text.RegularExpressions.Regex.IsMatch(hex, "^[0-9A-Fa-f]+$"))
				throw new ArgumentException(string.Format("--{0} takes 32 or 64 hex digits.", name));
			return Dnp3UpdateKey.FromBase16String(hex);
		}

		/// <summary>
		/// --change-user NAME: the update key change for that user as three tasks. The authority adds
		/// the user (g120v10 user status change; with an asymmetric --change-method the g120v8 user
		/// certificate), the master asks for the change (g120v11, answered by g120v12), then sends the
		/// new update key (g120v13) with its MAC (g120v15) or, asymmetric, signed (g120v14); the
		/// outstation confirms with g120v15.
		/// </summary>
		public static IEnumerable<Dnp3TaskDescription> UpdateKeyChange(CommandLine commandLine)
		{
			List<string> values;
			if (!commandLine.Options.TryGetValue("change-user", out values) || values.Count != 1)
				yield break;
			KeyChangeMethod method = KeyChangeMethod.Sym_3;
			UserRole role = UserRole.Operator;
			if (commandLine.Options.ContainsKey("change-method") && !Enum.TryParse(commandLine.Options["change-method"].FirstOrDefault(), true, out method))
				throw new ArgumentException("--change-method takes one of Sym_3, Sym_4, Sym_5, Asym_67, Asym_68, Asym_69, Asym_70, Asym_71.");
			if (commandLine.Options.ContainsKey("role") && !Enum.TryParse(commandLine.Options["role"].FirstOrDefault(), true, out role))
				throw new ArgumentException("--role takes a user role such as Viewer, Operator, Engineer, SecAdm or SingleUser.");
			bool asymmetric = (int)method >= 0x40;
			Dnp3TaskDescription add = Task("add user " + values[0], method, values[0], role, asymmetric ? APObj120Var.UserCertification : APObj120Var.UserStatusChange);
			// A certificate the authority issued (--certificate FILE, DER) goes as it is; without one the
			// master makes it, signed with the authority's private key.
			if (asymmetric && commandLine.Options.ContainsKey("certificate"))
				add.ApplicationGroups[0].PointDataVector[0].PointAuthentication.UserRoleInfo.Certificate = new ByteVector(System.IO.File.ReadAllBytes(commandLine.Options["certificate"][0]));
			yield return add;
			yield return Task("update key change request", method, values[0], role, APObj120Var.UpdateKeyChangeRequest);
			yield return Task("update key change", method, values[0], role, APObj120Var.UpdateKeyChange,
				asymmetric ? APObj120Var.UpdateKeyChangeSignature : APObj120Var.UpdateKeyChangeConfirmation);
		}

		private static Dnp3TaskDescription Task(string task, KeyChangeMethod method, string user, UserRole role, params APObj120Var[] variations)
		{
			DnpApplicationGroupCollection objects = new DnpApplicationGroupCollection();
			foreach (APObj120Var variation in variations)
			{
				DnpAuthentication auth = new DnpAuthentication();
				auth.KeyChangeMethod = method;
				auth.UserRoleInfo = new UserRoleInfo(new List<UserRole> { role }, "", 3, UserStatusOperation.Add, 0);
				auth.UserRoleInfo.Name = new ByteVector(Encoding.UTF8.GetBytes(user));
				auth.UserRoleInfo.Expiry = 365;
				DnpAPObject g120 = new DnpAPObject(APObjectType.Authentication, (byte)variation, APQualifier.VAR2, 1, 0);
				g120.PointDataVector.Add(new AsePointData(new AseObjectId(), PointType.Unknown, auth));
				objects.Add(g120);
			}
			return new Dnp3TaskDescription(task, APFunction.AuthenticationRequest, false, objects);
		}

		/// <summary>
		/// The user number the outstation gave in its update key change reply (g120v12) goes into the
		/// tasks still to be sent, as an operator would enter it for the update key change.
		/// </summary>
		public static void TakeUserNumber(ApplicationDnp3 message, IEnumerable<Dnp3TaskDescription> descriptions)
		{
			if (message == null || message.ApplicationFunction != APFunction.AuthenticationResponse)
				return;
			foreach (DnpAPObject reply in message.ApplicationObjects.Where(o => o.GroupType == APObjectType.Authentication && o.Variation == (int)APObj120Var.UpdateKeyChangeReply))
			{
				foreach (DnpAPObject apObject in descriptions.SelectMany(d => d.ApplicationGroups).Where(o => o.GroupType == APObjectType.Authentication))
					apObject.PointDataVector[0].PointAuthentication.UserNumber = reply.PointDataVector[0].PointAuthentication.UserNumber;
			}
		}

		/// <summary>
		/// Follows the SA counters as the protocol hands them on (StatisticsAdjust), each as it changes.
		/// </summary>
		public void Watch(IProtocolInterface protocol)
		{
			if (!Options.Enabled)
				return;
			Output.Line("secure authentication {0}, user {1}, MAC {2}, key wrap {3}, aggressive mode {4}", Options.Version,
				Options.User, Options.HmacAlgorithm, Options.KeyWrapAlgorithm, Options.AggressiveMode ? "on" : "off");
			protocol.StatisticsAdjust += (s, e) =>
			{
				lock (counted)
				{
					counted[e.StatisticId] = e.Value;
				}
				Output.Line("SA statistic {0} = {1}", (Dnp3SecurityStatistics)e.StatisticId, e.Value);
			};
		}

		/// <summary>
		/// The counters that reached more than zero.
		/// </summary>
		public void PrintStatistics()
		{
			if (!Options.Enabled)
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
