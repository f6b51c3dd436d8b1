using System;
using System.Net;
using System.Threading.Tasks;
using Nito.AsyncEx;
using ZalveRex.Genius.AG.Client;

// Finds the first switch on this machine, connects, and prints its ports and antennas. Given an
// antenna number, sets it as port 1's RX antenna and prints the port once the switch confirms.
class Program
{
	static int Main(string[] args)
	{
		Discovery.QueryAddress = IPAddress.Loopback;

		var found = new TaskCompletionSource<Device>(TaskCreationOptions.RunContinuationsAsynchronously);
		API.DeviceAdded += device => found.TrySetResult(device);
		API.Init();

		if (!found.Task.Wait(TimeSpan.FromSeconds(10)))
		{
			Console.WriteLine("No device found.");
			return 1;
		}
		Device dev = found.Task.Result;
		var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

		dev.MessageReceived += (severity, msg) => Console.WriteLine("{0}: {1}", severity, msg);
		dev.DeviceReady += device =>
		{
			Console.WriteLine("{0} v{1} ({2})", device.Name, device.Version, device.SerialNumber);
			foreach (Port port in device.PortList)
				Console.WriteLine("Port {0}: source {1}, band {2}, RX antenna {3}, TX antenna {4}",
					port.Index, port.Source, device.FindBandByIndex((int)port.Band)?.Name, port.RXAnt, port.TXAnt);
			foreach (Antenna antenna in device.AntennaList)
				Console.WriteLine("Antenna {0}: {1}", antenna.Index, antenna.Name);

			int ant;
			if (args.Length == 0 || !int.TryParse(args[0], out ant))
			{
				done.TrySetResult(true);
				return;
			}

			Port first = device.FindPortByIndex(1);
			first.RXAnt = ant;
			// The switch answers in order, so by the ping's reply the port's status line is in.
			device.SendReplyCommand((seq, code, text) =>
			{
				Console.WriteLine("Port 1 now: RX antenna {0}, TX antenna {1}", first.RXAnt, first.TXAnt);
				done.TrySetResult(true);
			}, "ping");
		};

		// Device events come through the context of the thread that connects.
		using (var thread = new AsyncContextThread())
		{
			thread.Factory.Run(() => dev.Connect()).Wait();
			bool ok = done.Task.Wait(TimeSpan.FromSeconds(15));
			thread.Factory.Run(() => dev.Disconnect()).Wait();
			API.CloseSession();
			return ok ? 0 : 1;
		}
	}
}
