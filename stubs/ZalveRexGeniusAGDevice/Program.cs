// Stand-in for the antenna switch device: the console program. It serves the device on
// 127.0.0.1 and takes radio-side lines ("tx 1 1", "freq 1 14200000", ...) from standard input.
using System;
using System.Threading;

namespace ZalveRex.Genius.AG.DeviceStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var options = new StandInOptions { Port = 9007 };
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				string[] parts = value?.Split(':');
				switch (args[i])
				{
					case "--port" when int.TryParse(value, out int port):
						options.Port = port;
						break;
					case "--version" when value != null:
						options.Version = value;
						break;
					case "--remote" when value != null:
						options.RemoteCode = value;
						break;
					case "--radio" when parts?.Length >= 2:
						options.Radios.Add((parts[0], value.Substring(parts[0].Length + 1)));
						break;
					case "--peer" when parts?.Length == 4:
						options.Peers.Add((parts[0], parts[1], parts[2], parts[3]));
						break;
					default:
						Console.Error.WriteLine("usage: ZalveRexGeniusAGDevice [--port N] [--version X.Y.Z] [--remote CODE] [--radio SERIAL:NICKNAME]... [--peer SERIAL:VERSION:STATUS:MODE]...");
						return 2;
				}
				i++;
			}

			using var device = new StandInDevice(options);
			device.Start();
			Console.WriteLine($"AG stand-in v{device.Version} listening on 127.0.0.1:{device.Port}");

			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			string line;
			while ((line = Console.ReadLine()) != null)
				if (!device.Input(line))
					Console.Error.WriteLine("? " + line);
			stop.WaitOne();
			return 0;
		}
	}
}
