using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Xunit;
using ZalveRex.Genius.AG.Client;

namespace ZalveRex.Genius.AG.Utility.Tests
{
    /// <summary>
    /// The device stand-in as its own process on a free port (it is a net10.0 program), and one
    /// device connected to it from a single-threaded context, as the utility's UI thread does.
    /// </summary>
    sealed class Rig : IDisposable
    {
        public readonly int Port;
        public Device Device;

        private readonly Process _standIn;
        private readonly AsyncContextThread _thread = new AsyncContextThread();

        public Rig(params string[] options)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ZalveRexGeniusAG.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string program = Directory.GetFiles(Path.Combine(dir, "stubs", "ZalveRexGeniusAGDevice", "bin"), "ZalveRexGeniusAGDevice.dll", SearchOption.AllDirectories).First();

            _standIn = Process.Start(new ProcessStartInfo("dotnet", $"\"{program}\" --port {Port} {string.Join(" ", options)}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Assert.Contains("listening", _standIn.StandardOutput.ReadLine());
        }

        public Device Connect()
        {
            Device = new Device($"ip=127.0.0.1 port={Port}");
            int ready = 0;
            Device.DeviceReady += d => ready++;
            Run(Device.Connect);
            Until(() => ready > 0);
            return Device;
        }

        /// <summary>
        /// A radio-side line, e.g. "tx 1 1", as the stand-in reads them from its input.
        /// </summary>
        public void Input(string line)
        {
            _standIn.StandardInput.WriteLine(line);
            _standIn.StandardInput.Flush();
        }

        public void Run(Action action) => _thread.Factory.Run(action).Wait();

        public T Get<T>(Func<T> read) => _thread.Factory.Run(read).Result;

        /// <summary>
        /// Waits for a ping's reply: the device answers in order, so all that came before is in.
        /// </summary>
        public void Sync()
        {
            var replied = new TaskCompletionSource<bool>();
            Run(() => Device.SendReplyCommand((seq, code, text) => replied.TrySetResult(true), "ping"));
            Assert.True(replied.Task.Wait(TimeSpan.FromSeconds(10)), "no reply to ping");
        }

        public void Until(Func<bool> condition, int seconds = 15)
        {
            var watch = Stopwatch.StartNew();
            while (!Get(condition))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            if (Device != null)
                Run(Device.Disconnect);
            _thread.Dispose();
            _standIn.Kill();
            _standIn.Dispose();
        }
    }
}
