/*
 * Parses the command line into a CommandLine, picks a session from the role and protocol, starts
 * it, and keeps it alive until standard input closes, then stops it. Sessions are driven only
 * through ISession: Start first, RunMaster only for the master role, and Stop last. Bad arguments
 * exit with 2 and print the usage text. An InvalidDataException during start, or a port that will
 * not open, exits with 1.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TestSet
{
	/// <summary>
	/// The program's start: reads the command line and sets the protocol classes going.
	/// </summary>
	public static class Program
	{
		public const string Usage =
@"usage: mono TestSet.exe PROTOCOL ROLE PORT [FILE] [options]
  PROTOCOL  dnp3 | iec101 | iec104 | exchange
  ROLE      master | rtu | monitor
  PORT      tcp:HOST:PORT | listen:PORT | udp:HOST:PORT:LOCALPORT | tls:HOST:PORT
            | serial:DEVICE[,DEVICE2]:BAUD | capture:ADAPTER
  monitor   capture:ADAPTER --master IP --slave IP (dnp3, iec104); serial:DEV1,DEV2:BAUD (dnp3, iec101),
            DEV1 carrying master to slave, DEV2 slave to master
  FILE      dnp3/iec: an XML task file (TSProtocolTask); exchange: the exchange file (TSExchangeFileDef)
  options   --NAME VALUE...
            dnp3 secure authentication: --sa v2|v5 --user N --key HEX [--mac NAME] [--aggressive]
            update key change (v5 master): --change-user NAME [--change-method Sym_3..Asym_71] [--role ROLE]
            with --authority HEX (symmetric) or --keys FILE [--certificate FILE] (asymmetric)";

		public static int Main(string[] args)
		{
			CommandLine commandLine;
			try
			{
				commandLine = CommandLine.Parse(args);
			}
			catch (ArgumentException e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}
			Output.Line("{0} {1} on {2}{3}", commandLine.Protocol, commandLine.Role, commandLine.Port,
				commandLine.File == null ? "" : " with " + commandLine.File);
			ISession session = null;
			bool started;
			try
			{
				// The exchange protocol with the monitor role is not sent to MonitorSession. It
				// falls into the switch and gets an ExchangeSession. Parse only lets the four
				// protocols through, so session is set before Start.
				if (commandLine.Role == "monitor" && commandLine.Protocol != "exchange")
					session = new MonitorSession(commandLine);
				else switch (commandLine.Protocol)
				{
					case "dnp3":
						session = new Dnp3Session(commandLine);
						break;
					case "iec101":
					case "iec104":
						session = new IecSession(commandLine);
						break;
					case "exchange":
						session = new ExchangeSession(commandLine);
						break;
				}
				// Only construction and Start are inside the try. Exceptions from RunMaster or
				// Stop are not caught here.
				started = session.Start();
			}
			catch (InvalidDataException e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			catch (ArgumentException e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}
			if (!started)
			{
				Console.Error.WriteLine("Cannot open {0}.", commandLine.Port);
				return 1;
			}
			// An rtu or monitor just answers or listens from the handlers that Start set up, while
			// this thread waits on standard input.
			if (commandLine.Role == "master")
				session.RunMaster();
			// Runs until standard input closes, so one TestSet can be the peer of another.
			while (Console.In.ReadLine() != null)
			{
			}
			session.Stop();
			return 0;
		}
	}

	/// <summary>
	/// A protocol joined to the start: it opens its port, the master sends its task file, and it
	/// closes when the program ends.
	/// </summary>
	public interface ISession
	{
		bool Start();
		void RunMaster();
		void Stop();
	}

	/// <summary>
	/// The command line: protocol, role, port, an optional file and options.
	/// </summary>
	public class CommandLine
	{
		private static readonly string[] protocols = { "dnp3", "iec101", "iec104", "exchange" };
		private static readonly string[] roles = { "master", "rtu", "monitor" };

		public string Protocol { get; private set; }
		public string Role { get; private set; }
		public string Port { get; private set; }
		/// <summary>The kind of port (tcp, listen, udp, tls, serial, capture) and its parts.</summary>
		public string PortKind { get; private set; }
		public string[] PortParts { get; private set; }
		public string File { get; private set; }
		/// <summary>Each --name with the values that follow it.</summary>
		public Dictionary<string, List<string>> Options { get; private set; }

		/// <summary>The number given with --name, or the default.</summary>
		public int Number(string name, int defaultValue)
		{
			List<string> values;
			int number;
			// An option given without values, such as a bare --balanced, yields the default. Only
			// the first value is read, so "--timeout 500 600" gives 500.
			if (!Options.TryGetValue(name, out values) || values.Count == 0)
				return defaultValue;
			if (!int.TryParse(values[0], out number))
				throw new ArgumentException(string.Format("--{0} takes a number.", name));
			return number;
		}

		public static CommandLine Parse(string[] args)
		{
			if (args.Length < 3)
				throw new ArgumentException("PROTOCOL, ROLE and PORT are needed.");
			CommandLine c = new CommandLine();
			c.Protocol = Choose(args[0], protocols, "protocol");
			c.Role = Choose(args[1], roles, "role");
			c.Port = args[2];
			c.ParsePort();
			c.Options = new Dictionary<string, List<string>>();
			List<string> values = null;
			// Each --name opens a new value list, and the words after it go into that list. A word
			// before any option becomes File. For "t.xml --get a b --aggressive", File is t.xml,
			// get holds [a, b] and aggressive is empty. A lone "--" is not an option name.
			for (int i = 3; i < args.Length; i++)
			{
				if (args[i].StartsWith("--") && args[i].Length > 2)
				{
					values = new List<string>();
					c.Options[args[i].Substring(2)] = values;
				}
				else if (values != null)
					values.Add(args[i]);
				else if (c.File == null)
					c.File = args[i];
				else
					throw new ArgumentException("Unexpected argument: " + args[i]);
			}
			foreach (string files in new[] { "get", "put" })
			{
				// --get and --put each need exactly two file names; any other count is refused.
				if (c.Options.ContainsKey(files) && c.Options[files].Count != 2)
					throw new ArgumentException(string.Format("--{0} takes two file names.", files));
			}
			// A missing file is reported as an argument error, so Main exits with 2 and prints the
			// usage text.
			if (c.File != null && !System.IO.File.Exists(c.File))
				throw new ArgumentException("No such file: " + c.File);
			return c;
		}

		private static string Choose(string value, string[] allowed, string what)
		{
			// The match ignores case, and the lowercase form is returned so the sessions can
			// compare against lowercase literals.
			string lower = value.ToLowerInvariant();
			if (Array.IndexOf(allowed, lower) < 0)
				throw new ArgumentException(string.Format("Unknown {0}: {1}", what, value));
			return lower;
		}

		private void ParsePort()
		{
			int colon = Port.IndexOf(':');
			// Refuses a port with no colon, and also one whose kind before the colon is empty.
			if (colon <= 0)
				throw new ArgumentException("Bad port: " + Port);
			PortKind = Port.Substring(0, colon).ToLowerInvariant();
			string rest = Port.Substring(colon + 1);
			int number;
			switch (PortKind)
			{
				case "listen":
					PortParts = new[] { rest };
					break;
				case "tcp":
				case "tls":
					PortParts = SplitLast(rest, 1);
					break;
				case "udp":
					PortParts = SplitLast(rest, 2);
					break;
				case "serial":
					PortParts = SplitLast(rest, 1);
					// Only the baud rate is checked here, and the return skips the port-number
					// range check below. The device list in part 0 is split later by the monitor.
					if (!int.TryParse(PortParts[1], out number) || number <= 0)
						throw new ArgumentException("Bad baud rate: " + Port);
					return;
				case "capture":
					if (rest.Length == 0)
						throw new ArgumentException("Bad port: " + Port);
					PortParts = new[] { rest };
					return;
				default:
					throw new ArgumentException("Unknown port kind: " + Port);
			}
			// For listen, part 0 is the port itself. For tcp, tls and udp, part 0 is the host and
			// is skipped, so udp checks both of its ports against 0 to 65535.
			for (int i = PortKind == "listen" ? 0 : 1; i < PortParts.Length; i++)
			{
				if (!int.TryParse(PortParts[i], out number) || number < 0 || number > 65535)
					throw new ArgumentException("Bad port number: " + Port);
			}
		}

		/// <summary>Splits off the last count parts after colons, so an IPv6 host keeps its own.</summary>
		private static string[] SplitLast(string text, int count)
		{
			// Works from the right. For "host:20000:20001" with count 2, parts[2] is "20001", then
			// parts[1] is "20000", and parts[0] keeps "host". For "::1:20000" with count 1, the
			// host stays "::1". An empty remainder such as ":20000" fails the colon check.
			string[] parts = new string[count + 1];
			for (int i = count; i > 0; i--)
			{
				int colon = text.LastIndexOf(':');
				if (colon <= 0)
					throw new ArgumentException("Bad port: " + text);
				parts[i] = text.Substring(colon + 1);
				text = text.Substring(0, colon);
			}
			parts[0] = text;
			return parts;
		}
	}
}
