using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using BaseData;
using BaseData.Dnp;
using BaseData.Messages;
using Protocols;
using Protocols.Dnp3;
using Protocols.Iec;
using DSACng = Security.CryptographyDsa.DSACng;
using TestSet6000.BouncyCastle;
using TestSet;
using Xunit;

namespace Tests
{
	/// <summary>
	/// DNP3 secure authentication between a master (link address 1) and an outstation (10) made by
	/// the Dnp3TaskMonitor factories over 127.0.0.1, each with the SA objects TestSet builds from its
	/// command line. The outstation acts on a control by echoing it, and answers anything else with a
	/// null response.
	/// </summary>
	internal sealed class SaPair : IDisposable
	{
		public const string Key = "00112233445566778899AABBCCDDEEFF";
		public readonly Dnp3TaskMonitor Master, Outstation;
		public readonly Dnp3Authentication MasterSa, OutstationSa;
		/// <summary>What ends each master request: a response, an error object, or null on timeout.</summary>
		public readonly BlockingCollection<ApplicationDnp3> Answers = new BlockingCollection<ApplicationDnp3>();
		/// <summary>The controls the outstation acted on.</summary>
		public readonly ConcurrentQueue<APFunction> Executed = new ConcurrentQueue<APFunction>();
		/// <summary>Every application message the master sent or received, with its link frame.</summary>
		public readonly ConcurrentQueue<Tuple<MessageDirection, ApplicationDnp3, byte[]>> Wire = new ConcurrentQueue<Tuple<MessageDirection, ApplicationDnp3, byte[]>>();

		public SaPair(string masterOptions, string outstationOptions, int timeout = 3000)
		{
			int port = PortTests.FreePort();
			Outstation = Create("rtu listen:" + port + " " + outstationOptions, timeout, out OutstationSa);
			Outstation.ReceiveCompleteHandler += (s, e) => Answer(e.Message as ApplicationDnp3);
			Master = Create("master tcp:127.0.0.1:" + port + " " + masterOptions, timeout, out MasterSa);
			Master.ReceiveCompleteHandler += (s, e) =>
			{
				if (e.Timeout || !Dnp3Authentication.IsChallenge(e.Message as ApplicationDnp3))
					Answers.Add(e.Timeout ? null : e.Message as ApplicationDnp3);
			};
			Master.NotificationHandler += (s, e) =>
			{
				ApplicationDnp3 message = e.Message as ApplicationDnp3;
				if (message != null && message.ApplicationFunction != APFunction.None && e.ProtocolDataCollection != null)
					Wire.Enqueue(Tuple.Create(e.MessageDirection, message, e.ProtocolDataCollection.ToByteArray()));
			};
		}

		private static Dnp3TaskMonitor Create(string arguments, int timeout, out Dnp3Authentication sa)
		{
			CommandLine commandLine = CommandLine.Parse(("dnp3 " + arguments).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			bool master = commandLine.Role == "master";
			sa = new Dnp3Authentication(commandLine, "rtu", 10);
			Dnp3DataLinkOptions link = new Dnp3DataLinkOptions(master ? StationType.Primary : StationType.Secondary, false, timeout, false, false,
				false, 0, (ushort)(master ? 10 : 1), (ushort)(master ? 1 : 10), false);
			Dnp3TaskMonitor monitor = master
				? Dnp3TaskMonitor.CreatePrimaryLan(link, "rtu", false, timeout, Output.Lan(commandLine), sa.Options, sa.KeyStates, sa.AsymmetricKeys)
				: Dnp3TaskMonitor.CreateSecondaryLan(null, link, "rtu", false, timeout, Output.Lan(commandLine), sa.Options, sa.KeyStates, sa.AsymmetricKeys);
			Assert.NotNull(monitor);
			sa.Watch(monitor.Protocol);
			return monitor;
		}

		private void Answer(ApplicationDnp3 request)
		{
			if (request == null)
				return;
			DnpApplicationGroupCollection objects = new DnpApplicationGroupCollection();
			switch (request.ApplicationFunction)
			{
				case APFunction.Select:
				case APFunction.Operate:
				case APFunction.Direct:
					Executed.Enqueue(request.ApplicationFunction);
					objects = (DnpApplicationGroupCollection)request.ApplicationObjects.Clone();
					break;
				case APFunction.Confirm:
				case APFunction.AuthenticationRequest:
				case APFunction.AuthenticationRequestNA:
					return;
			}
			Outstation.Send(APFunction.Response, false, Indications.None, objects, null);
		}

		/// <summary>A CROB for index 0 (close, pulse on 100 ms), the critical request of the jobs.</summary>
		public static DnpApplicationGroupCollection Crob()
		{
			AseObjectId id = new AseObjectId();
			DnpAPObject crob = new DnpAPObject(APObjectType.ControlBlock, 1, APQualifier.SF18, 1, 0);
			crob.PointDataVector.Add(new AsePointData(id, PointType.DigitalOutput, new AseTypeData((long)RelayCommand.Close), new DnpRelayControl(APRelayType.Breaker, 1, 100, 0)));
			return new DnpApplicationGroupCollection { crob };
		}

		public static DnpApplicationGroupCollection ReadAnalogs()
		{
			return new DnpApplicationGroupCollection { new DnpAPObject(APObjectType.Analog, 1, APQualifier.SS8, 0, 1) };
		}

		/// <summary>Sends a request and returns what ends it, within 15 s.</summary>
		public ApplicationDnp3 Request(APFunction function, DnpApplicationGroupCollection objects)
		{
			ApplicationDnp3 answer;
			while (Answers.TryTake(out answer))
			{
			}
			Assert.True(Master.Send(function, false, objects, null), function + " not sent");
			Assert.True(Answers.TryTake(out answer, 15000), function + ": nothing ended the request within 15 s");
			return answer;
		}

		public static void Until(Func<bool> condition, int milliseconds, string what)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.ElapsedMilliseconds < milliseconds, what + " did not happen within " + milliseconds + " ms");
				Thread.Sleep(20);
			}
		}

		/// <summary>The g120 variations on the wire in order, "M4" for a g120v4 the master sent, "S5" for a g120v5 it received.</summary>
		public string[] G120()
		{
			return Wire.SelectMany(m => m.Item2.ApplicationObjects.Where(o => o.GroupType == APObjectType.Authentication)
				.Select(o => (m.Item1 == MessageDirection.MasterSlave ? "M" : "S") + o.Variation)).ToArray();
		}

		/// <summary>The application fragment of a one-frame message: link header, CRCs and transport header taken off.</summary>
		public static byte[] Fragment(byte[] frame)
		{
			List<byte> data = new List<byte>();
			for (int i = 10; i < frame.Length; i += 18)
				data.AddRange(frame.Skip(i).Take(Math.Min(16, frame.Length - i - 2)));
			return data.Skip(1).ToArray();
		}

		public byte[] Frame(MessageDirection direction, Func<ApplicationDnp3, bool> which)
		{
			return Wire.Last(m => m.Item1 == direction && which(m.Item2)).Item3;
		}

		public static bool Has(ApplicationDnp3 message, APObj120Var variation)
		{
			return message != null && message.ApplicationObjects.Any(o => o.GroupType == APObjectType.Authentication && o.Variation == (int)variation);
		}

		public void Dispose()
		{
			Master.Disconnect(true);
			Outstation.Disconnect(true);
		}
	}

	/// <summary>
	/// In the collection of PortTests: their network monitor captures lo, where these tests talk for seconds.
	/// </summary>
	[Collection("loopback capture")]
	public class Dnp3SaTests
	{
		private const string V5 = "--sa v5 --user 1 --key " + SaPair.Key;

		[Fact]
		public void SaV5KeyChangeThenAChallengedControlIsExecutedAndAReadGoesThrough()
		{
			using (SaPair pair = new SaPair(V5, V5))
			{
				ApplicationDnp3 read = pair.Request(APFunction.Read, SaPair.ReadAnalogs());
				Assert.Equal(APFunction.Response, read.ApplicationFunction);
				ApplicationDnp3 answer = pair.Request(APFunction.Direct, SaPair.Crob());
				Assert.Equal(APFunction.Response, answer.ApplicationFunction);
				Assert.Equal(new[] { APFunction.Direct }, pair.Executed.ToArray());
				// Key status request and status, session key change and status, then challenge and reply; the read is not challenged.
				Assert.Equal(new[] { "M4", "S5", "M6", "S5", "S1", "M2" }, pair.G120());
				Assert.Equal(UpdateKeyStatus.OK, pair.MasterSa.KeyStates.GetKeyStatus(10, 1));
				Assert.Equal(1u, pair.MasterSa.Counted(Dnp3SecurityStatistics.SessionKeyChanges));
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.SessionKeyChanges));
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.CriticalMessagesReceived));
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.SuccessfulAuthentication));
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SaV5AggressiveModeIsAcceptedOrRefusedAsTheOutstationAllows(bool allowed)
		{
			using (SaPair pair = new SaPair(V5 + " --aggressive", V5 + (allowed ? " --aggressive" : "")))
			{
				// The first critical request is challenged: aggressive mode needs a challenge to refer to.
				Assert.Equal(APFunction.Response, pair.Request(APFunction.Select, SaPair.Crob()).ApplicationFunction);
				ApplicationDnp3 answer = pair.Request(APFunction.Operate, SaPair.Crob());
				ApplicationDnp3 operate = pair.Wire.Last(m => m.Item2.ApplicationFunction == APFunction.Operate).Item2;
				Assert.True(SaPair.Has(operate, APObj120Var.Aggressive) && SaPair.Has(operate, APObj120Var.Mac), "no g120v3 and g120v9 on the operate");
				Assert.Equal(1, pair.G120().Count(v => v == "S1"));
				if (allowed)
				{
					Assert.Equal(APFunction.Response, answer.ApplicationFunction);
					Assert.Equal(new[] { APFunction.Select, APFunction.Operate }, pair.Executed.ToArray());
					Assert.Equal(2u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.SuccessfulAuthentication));
					return;
				}
				Assert.True(SaPair.Has(answer, APObj120Var.Error), "no g120v7");
				Assert.Equal((byte)ErrorCode.AggressiveModeNotSupported, answer.ApplicationObjects[0].PointDataVector[0].PointAuthentication.Reason);
				Assert.Equal(new[] { APFunction.Select }, pair.Executed.ToArray());
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.ErrorMessagesSent));
				Assert.Equal(1u, pair.MasterSa.Counted(Dnp3SecurityStatistics.ErrorMessagesReceived));
			}
		}

		[Fact]
		public void SaV5WrongUpdateKeyIsRefusedAndCountedOnBothSidesAndTheControlIsNotExecuted()
		{
			using (SaPair pair = new SaPair("--sa v5 --user 1 --key FFEEDDCCBBAA99887766554433221100", V5, 500))
			{
				Assert.True(pair.Master.Send(APFunction.Direct, false, SaPair.Crob(), null));
				// The session key change wrapped under the wrong key cannot be unwrapped: the outstation
				// reports key status AUTH_FAIL, and the master gives the change up after its reply timeouts.
				SaPair.Until(() => pair.OutstationSa.Counted(Dnp3SecurityStatistics.FailedSessionKeyChanges) > 0, 10000, "outstation failed key change");
				SaPair.Until(() => pair.MasterSa.Counted(Dnp3SecurityStatistics.FailedSessionKeyChanges) > 0, 10000, "master failed key change");
				Assert.Contains(pair.Wire, m => m.Item1 == MessageDirection.SlaveMaster && SaPair.Has(m.Item2, APObj120Var.SessionStatus)
					&& m.Item2.ApplicationObjects[0].PointDataVector[0].PointAuthentication.KeyStatus == UpdateKeyStatus.AuthFail);
				Assert.NotEqual(UpdateKeyStatus.OK, pair.OutstationSa.KeyStates.GetKeyStatus(10, 1));
				Thread.Sleep(1500);
				Assert.Empty(pair.Executed);
			}
		}

		[Fact]
		public void SaV5ReplyWithAWrongMacIsRefusedAndCountedAndTheControlIsNotExecuted()
		{
			using (SaPair pair = new SaPair(V5 + " --bad-mac", V5))
			{
				ApplicationDnp3 answer = pair.Request(APFunction.Select, SaPair.Crob());
				Assert.True(SaPair.Has(answer, APObj120Var.Error), "no g120v7");
				Assert.Equal((byte)ErrorCode.AuthenticationFailed, answer.ApplicationObjects[0].PointDataVector[0].PointAuthentication.Reason);
				Assert.Empty(pair.Executed);
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.AuthenticationFailures));
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.ErrorMessagesSent));
				Assert.Equal(1u, pair.MasterSa.Counted(Dnp3SecurityStatistics.ErrorMessagesReceived));
			}
		}

		[Fact]
		public void SaV2KeyChangeAndChallengeReplyLetTheControlThrough()
		{
			const string v2 = "--sa v2 --user 1 --key " + SaPair.Key;
			using (SaPair pair = new SaPair(v2, v2))
			{
				Assert.Equal(APFunction.Response, pair.Request(APFunction.Select, SaPair.Crob()).ApplicationFunction);
				Assert.Equal(new[] { APFunction.Select }, pair.Executed.ToArray());
				Assert.Equal(new[] { "M4", "S5", "M6", "S5", "S1", "M2" }, pair.G120());
				// The SAv2 layer counts only the error messages it sends; an SAv5 layer counts every message.
				Assert.Equal(0u, pair.MasterSa.Counted(Dnp3SecurityStatistics.TotalMessagesSent));
			}
		}

		[Fact]
		public void SaV5SymmetricUpdateKeyChangeGivesTheNewUserTheSameUpdateKeyOnBothEnds()
		{
			string options = V5 + " --authority 000102030405060708090A0B0C0D0E0F";
			foreach (bool authority in new[] { false, true })
			using (SaPair pair = new SaPair(options, authority ? options : V5))
			{
				List<Dnp3TaskDescription> tasks = Dnp3Authentication.UpdateKeyChange(CommandLine.Parse("dnp3 master tcp:127.0.0.1:1 --change-user alice".Split(' '))).ToList();
				List<ApplicationDnp3> answers = new List<ApplicationDnp3>();
				foreach (Dnp3TaskDescription task in tasks)
				{
					answers.Add(pair.Request(task.ApplicationFunction, (DnpApplicationGroupCollection)task.ApplicationGroups.Clone()));
					Dnp3Authentication.TakeUserNumber(answers.Last(), tasks);
				}
				if (!authority)
				{
					// An outstation without the authority's key refuses the user status change and the new key.
					Assert.True(SaPair.Has(answers[0], APObj120Var.Error) && SaPair.Has(answers[2], APObj120Var.Error), "no g120v7");
					Assert.Empty(pair.OutstationSa.AsymmetricKeys.Users.Where(u => u.UserName == "alice"));
					Assert.Equal(0u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.UpdateKeyChanges));
					continue;
				}
				// User status change (null response), update key change request and reply, the wrapped key with the master's confirmation, the outstation's.
				Assert.Equal(new[] { "M10", "M11", "S12", "M13", "M15", "S15" }, pair.G120().Where(v => int.Parse(v.Substring(1)) >= 10));
				Assert.Equal(2, pair.OutstationSa.AsymmetricKeys.Users.Single(u => u.UserName == "alice").User);
				string key = pair.MasterSa.KeyStates.GetUpdateKey(10, 2).Key16String;
				Assert.Equal(key, pair.OutstationSa.KeyStates.GetUpdateKey(10, 2).Key16String);
				Assert.NotEqual(SaPair.Key, key);
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.UpdateKeyChanges));
			}
		}

		/// <summary>
		/// A g120v8 user certificate signed with the authority's DSA key verifies with that key only, and the
		/// outstation that takes it answers and adds the user it names with the certificate's public key. Under
		/// Mono the outstation's check ends at CngKey.Dispose, so in the stack it holds no authority key and takes
		/// the certificate unverified.
		/// </summary>
		[Fact]
		public void AUserCertificateVerifiesWithTheAuthorityKeyAndAddsItsUser()
		{
			DSACng authority = new DSACng(512), user = new DSACng(512), other = new DSACng(512);
			UserRoleInfo role = new UserRoleInfo(new List<UserRole> { UserRole.Operator }, "area", 3, UserStatusOperation.Add, 0) { Expiry = 30 };
			string file = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllBytes(file, Certificate.CreateSelfSignedDsaCertificate(CertificateType.Id, authority.Key, user.Key, "alice", role));
			Assert.True(Certificate.VerifyIdCertificate(System.IO.File.ReadAllBytes(file), authority.Key));
			Assert.False(Certificate.VerifyIdCertificate(System.IO.File.ReadAllBytes(file), other.Key));
			using (SaPair pair = new SaPair(V5, V5))
			{
				pair.OutstationSa.AsymmetricKeys.CAKey = new Dnp3SAV5Ca();
				string arguments = "dnp3 master tcp:127.0.0.1:1 --change-user alice --change-method Asym_67 --certificate " + file;
				ApplicationDnp3 answer = pair.Request(APFunction.AuthenticationRequest, Dnp3Authentication.UpdateKeyChange(CommandLine.Parse(arguments.Split(' '))).First().ApplicationGroups);
				Assert.Equal(APFunction.AuthenticationResponse, answer.ApplicationFunction);
				Assert.Empty(answer.ApplicationObjects);
				Dnp3SAV5User added = pair.OutstationSa.AsymmetricKeys.Users.Single();
				Assert.Equal("alice", added.UserName);
				Assert.Contains(Convert.ToBase64String(user.ExportParameters(false).Y), added.PublicKey);
			}
			System.IO.File.Delete(file);
		}

		/// <summary>
		/// IEEE 1815 (SAv5): the reply MAC is the MAC, under the control direction session key, of the
		/// whole challenge message followed by the whole critical request, cut to the algorithm's length
		/// (on TCP: SHA-1 10 octets, SHA-256 16).
		/// </summary>
		[Theory]
		[InlineData("HMacSha1Net", 10)]
		[InlineData("HMacSha256Net", 16)]
		public void ReplyMacCoversTheChallengeAndTheCriticalRequest(string mac, int length)
		{
			string options = V5 + " --mac " + mac;
			using (SaPair pair = new SaPair(options, options))
			{
				Assert.Equal(APFunction.Response, pair.Request(APFunction.Select, SaPair.Crob()).ApplicationFunction);
				byte[] challenge = SaPair.Fragment(pair.Frame(MessageDirection.SlaveMaster, m => SaPair.Has(m, APObj120Var.Challenge)));
				byte[] request = SaPair.Fragment(pair.Frame(MessageDirection.MasterSlave, m => m.ApplicationFunction == APFunction.Select));
				byte[] reply = SaPair.Fragment(pair.Frame(MessageDirection.MasterSlave, m => SaPair.Has(m, APObj120Var.Reply)));
				byte[] key = pair.MasterSa.KeyStates.GetSessionKey(10, 1, APFunction.AuthenticationRequest, KeySize.KeySize128).SessionKey();
				Assert.Equal(key, pair.OutstationSa.KeyStates.GetSessionKey(10, 1, APFunction.AuthenticationRequest, KeySize.KeySize128).SessionKey());
				HMAC hmac = length == 10 ? (HMAC)new HMACSHA1(key) : new HMACSHA256(key);
				byte[] expected = hmac.ComputeHash(challenge.Concat(request).ToArray()).Take(length).ToArray();
				// AC FC, g120v2 header with a 2-octet size, CSQ (4) and user (2), then the MAC.
				Assert.Equal(2 + 6 + 6 + length, reply.Length);
				Assert.Equal(expected, reply.Skip(14).ToArray());
				Assert.Equal(BitConverter.GetBytes((ushort)(6 + length)), reply.Skip(6).Take(2).ToArray());
				Assert.Equal(challenge.Skip(10).Take(4), reply.Skip(8).Take(4));
			}
		}

		[Fact]
		public void AReplayedReplyToAnOlderChallengeIsRefused()
		{
			using (SaPair pair = new SaPair(V5, V5))
			{
				Assert.Equal(APFunction.Response, pair.Request(APFunction.Select, SaPair.Crob()).ApplicationFunction);
				byte[] oldReply = pair.Frame(MessageDirection.MasterSlave, m => SaPair.Has(m, APObj120Var.Reply));
				// The master leaves the next challenge unanswered, and the old reply is sent in its place.
				((Dnp3App)pair.Master.Protocol).AppParameters.DisableReply = true;
				Assert.True(pair.Master.Send(APFunction.Operate, false, SaPair.Crob(), null));
				SaPair.Until(() => pair.G120().Count(v => v == "S1") == 2, 5000, "second challenge");
				ProtocolDataCollection replay = PortTests.Bytes(oldReply);
				Assert.True(pair.Master.PortMonitor.Send(replay, replay.Count, null));
				SaPair.Until(() => pair.OutstationSa.Counted(Dnp3SecurityStatistics.AuthenticationFailures) == 1, 5000, "refusal of the replayed reply");
				Assert.Equal(1u, pair.OutstationSa.Counted(Dnp3SecurityStatistics.ErrorMessagesSent));
				Thread.Sleep(500);
				Assert.Equal(new[] { APFunction.Select }, pair.Executed.ToArray());
			}
		}

		[Fact]
		public void SessionKeysExpireAfterTheirCountAndInterval()
		{
			Dnp3AppSaKeyExchange count = new Dnp3AppSaKeyExchange(0, 2);
			Assert.Equal(new[] { false, false, true }, new[] { count.Increment(), count.Increment(), count.Increment() });
			count.Reset();
			Assert.False(count.Increment());
			Dnp3AppSaKeyExchange interval = new Dnp3AppSaKeyExchange(100, 0);
			ManualResetEvent elapsed = new ManualResetEvent(false);
			interval.SessionTimerElapsed += (s, e) => elapsed.Set();
			interval.StartSessionKeyTimer();
			Assert.True(elapsed.WaitOne(2000), "interval timer did not fire");
			Assert.DoesNotContain(true, Enumerable.Range(0, 100).Select(i => interval.Increment()).ToArray());

			// Through the stack: the master changes keys again after one challenge (--key-count 1); the
			// outstation, counting to 4, keeps its keys meanwhile, so no control fails.
			using (SaPair pair = new SaPair(V5 + " --key-count 1", V5 + " --key-count 4"))
			{
				foreach (APFunction function in new[] { APFunction.Select, APFunction.Operate, APFunction.Direct })
					Assert.Equal(APFunction.Response, pair.Request(function, SaPair.Crob()).ApplicationFunction);
				SaPair.Until(() => pair.MasterSa.Counted(Dnp3SecurityStatistics.SessionKeyChanges) >= 2, 5000, "change after the count");
				Assert.Equal(3, pair.Executed.Count);
			}
			// And after the interval (--key-interval 1 second).
			using (SaPair pair = new SaPair(V5 + " --key-interval 1", V5))
			{
				Assert.Equal(APFunction.Response, pair.Request(APFunction.Read, SaPair.ReadAnalogs()).ApplicationFunction);
				SaPair.Until(() => pair.MasterSa.Counted(Dnp3SecurityStatistics.SessionKeyChanges) >= 2, 8000, "change after the interval");
				Assert.Equal(UpdateKeyStatus.OK, pair.MasterSa.KeyStates.GetKeyStatus(10, 1));
			}
		}
	}
}
