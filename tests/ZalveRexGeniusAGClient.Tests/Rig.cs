using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Xunit;
using ZalveRex.Genius.AG.DeviceStandIn;

namespace ZalveRex.Genius.AG.Client.Tests
{
    /// <summary>
    /// A device stand-in on a free port, and devices connected to it from one single-threaded
    /// context, as the utility connects them from its UI thread.
    /// </summary>
    sealed class Rig : IDisposable
    {
        public readonly StandInDevice StandIn;
        public readonly ConcurrentQueue<(Device.MessageSeverity Severity, string Text)> Messages = new();
        public int ReadyCount;

        private readonly AsyncContextThread _thread = new();
        private readonly List<Device> _devices = new();

        public Rig(StandInOptions options = null)
        {
            StandIn = new StandInDevice(options ?? new StandInOptions { Announce = false });
            StandIn.Start();
        }

        public Device Connect(string props = null, bool waitReady = true)
        {
            var device = new Device(props ?? $"ip=127.0.0.1 port={StandIn.Port}");
            device.DeviceReady += d => Interlocked.Increment(ref ReadyCount);
            device.MessageReceived += (severity, text) => Messages.Enqueue((severity, text));
            _devices.Add(device);

            int ready = ReadyCount + 1;
            Run(device.Connect);
            if (waitReady)
                Until(() => ReadyCount >= ready);
            return device;
        }

        public void Run(Action action) => Get(() => { action(); return true; });

        public T Get<T>(Func<T> read)
        {
            Task<T> task = _thread.Factory.Run(read);
            // A handler that throws ends the context's thread: fail then instead of waiting forever.
            Assert.True(task.Wait(TimeSpan.FromSeconds(10)), "the devices' thread stopped");
            return task.Result;
        }

        /// <summary>
        /// Waits for a ping's reply: the device answers in order, so all that came before is in.
        /// </summary>
        public void Sync(Device device)
        {
            var replied = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Run(() => device.SendReplyCommand((seq, code, text) => replied.TrySetResult(true), "ping"));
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
            foreach (var device in _devices)
                Run(device.Disconnect);
            _thread.Dispose();
            StandIn.Dispose();
        }
    }
}
