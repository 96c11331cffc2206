using System;
using System.IO;
using System.IO.Ports;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;
using BaseData;
using BaseData.Messages;
using Mono.Security.Interface;
using Protocols;

namespace TestSet
{
	/// <summary>
	/// What the sessions share: the printed lines, the files they read and the port settings.
	/// </summary>
	public static class Output
	{
		private static readonly object sync = new object();

		public static void Line(string format, params object[] args)
		{
			lock (sync)
			{
				Console.WriteLine("{0} {1}", DateTime.Now.ToString("HH:mm:ss.fff"), string.Format(format, args));
			}
		}

		/// <summary>
		/// One message: its kind, direction, time, decoded text and frame bytes in hex.
		/// </summary>
		public static void Message(string kind, MessageDirection direction, VelroNex time, string text, ProtocolDataCollection frame)
		{
			StringBuilder line = new StringBuilder();
			line.AppendFormat("{0} {1} {2}", kind, Enums.EnumDescription(direction), time == null ? "" : time.LocaleTimeMS());
			if (text.Length > 0)
				line.Append(Environment.NewLine).Append("  ").Append(text);
			if (frame != null && frame.Count > 0)
				line.Append(Environment.NewLine).Append("  bytes ").Append(BitConverter.ToString(frame.ToByteArray()).Replace('-', ' '));
			Line("{0}", line);
		}

		/// <summary>
		/// An XML file the sessions read: a task file, an exchange file, asymmetric keys. One that
		/// cannot be read as a T throws an InvalidDataException naming it as no kind.
		/// </summary>
		public static T Load<T>(string file, string kind)
		{
			try
			{
				using (StreamReader reader = new StreamReader(file))
				{
					return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
				}
			}
			catch (Exception e) when (e is InvalidOperationException || e is IOException)
			{
				throw new InvalidDataException(string.Format("{0} is no {1}: {2}", file, kind, e.InnerException == null ? e.Message : e.InnerException.Message));
			}
		}

		/// <summary>
		/// 8N1 on the named device; the master receives what the slave sends.
		/// </summary>
		public static SerialParameters Serial(string device, int baudRate, bool master)
		{
			return new SerialParameters(true, device, master ? MessageDirection.SlaveMaster : MessageDirection.MasterSlave,
				CarrierOption.Constant, baudRate, 8, Parity.None, StopBits.One, 0, 0, MarkFavor.None, 0, 50, false, false);
		}

		/// <summary>
		/// Windows checks a TLS client's certificate against the machine's trusted roots; Mono's TLS
		/// server checks it only against the trust anchors of its settings, so these get those roots.
		/// </summary>
		private static void TrustMachineRoots()
		{
			if (Type.GetType("Mono.Runtime") == null)
				return;
			X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			MonoTlsSettings.DefaultSettings.TrustAnchors = new X509CertificateCollection(store.Certificates);
			store.Close();
		}

		/// <summary>
		/// tcp:HOST:PORT and tls:HOST:PORT connect, listen:PORT listens (and with --tls SSLPORT
		/// for TLS on SSLPORT too), udp:HOST:PORT:LOCALPORT
		/// sends datagrams to PORT and receives them on LOCALPORT; a listener answers datagrams to
		/// the port they came from.
		/// </summary>
		public static LanParameters Lan(CommandLine commandLine)
		{
			string[] port = commandLine.PortParts;
			switch (commandLine.PortKind)
			{
				case "listen":
					int listen = int.Parse(port[0]);
					if (commandLine.Options.ContainsKey("tls"))
						TrustMachineRoots();
					return new LanParameters(null, listen, 0, commandLine.Number("tls", listen), false, ClientModes.Stream, 5000, false, true,
						commandLine.Options.ContainsKey("tls"));
				case "tls":
					return new LanParameters(port[0], int.Parse(port[1]), 0, int.Parse(port[1]), false, ClientModes.SslStream, 5000, false, true, false);
				case "udp":
					return new LanParameters(port[0], int.Parse(port[1]), int.Parse(port[2]), 0, false, ClientModes.Datagram, 5000, false, true, false);
				default:
					return new LanParameters(port[0], int.Parse(port[1]), 0, 0, false, ClientModes.Stream, 5000, false, true, false);
			}
		}
	}
}
