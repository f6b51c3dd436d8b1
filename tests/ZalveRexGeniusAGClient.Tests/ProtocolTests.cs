/*
 * Checks the client's protocol handling at the socket level. The first test puts a plain
 * TcpListener where the device would be and writes hand-made lines, so bad lines and a line split
 * across reads arrive exactly as scripted; Rig supplies the single-threaded context and collects
 * the messages. The second drives TcpCommandCommunication alone on its own AsyncContextThread and
 * queues each IsConnectedChanged call to time the disconnect.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Xunit;
using ZalveRex.Genius.AG.Client.Protocols;

namespace ZalveRex.Genius.AG.Client.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void BadLinesAreSkippedAndALineSplitOverTwoReadsIsJoined()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using var rig = new Rig();
            Device device = rig.Connect($"ip=127.0.0.1 port={port}", waitReady: false);

            using TcpClient peer = listener.AcceptTcpClient();
            // One connection is enough; stopping the listener leaves the accepted socket open.
            listener.Stop();
            NetworkStream stream = peer.GetStream();
            void Send(string text) { byte[] b = Encoding.UTF8.GetBytes(text); stream.Write(b, 0, b.Length); stream.Flush(); }

            // The greeting in the server's form, V<version> AG, with no AUTH.
            Send("V4.0.0 AG\n");
            // Too few tokens, a bad sequence, a bad code, a reply nobody waits for, a bad message
            // handle, a message with a second bar, an unknown status and an unknown line kind.
            Send("R1|0\nRx|0|text\nR1|zz|text\nR200|0|text\nMzz|text\nM1|a|b\nS1|weather sunny\nQ hello\n");
            // No newline: with the 200 ms pauses each fragment tends to arrive in its own read, so
            // the client must join this and the next fragment into one status line, and Half with
            // way into Halfway.
            Send("S1|port 1 rxant=3 source=FLEX nick");
            Thread.Sleep(200);
            Send("name=Shack_6600\nM02000000|Half");
            Thread.Sleep(200);
            Send("way\n");

            rig.Until(() => rig.Messages.Any(m => m.Severity == Device.MessageSeverity.Error));
            Assert.Equal((Device.MessageSeverity.Error, "Halfway"), rig.Messages.Single(m => m.Severity == Device.MessageSeverity.Error));
            // The only Info message is for the greeting's version, so none of the bad lines
            // produced one.
            Assert.Equal(new[] { "Connected on 4.0.0" }, rig.Messages.Where(m => m.Severity == Device.MessageSeverity.Info).Select(m => m.Text));
            Port first = Assert.Single(device.PortList);
            // The joined line set RX antenna 3, source FLEX and nickname Shack 6600, its
            // underscore read as a space.
            Assert.Equal((3, PortBandSourceType.FLEX, "Shack 6600"), (first.RXAnt, first.Source, first.Nickname));
            Assert.True(device.Connected);

            // An error reply with no text to "flex get" (seq 2, after "info get") is skipped too.
            rig.Run(device.GetFlex);
            // Error code 50000002 with empty text; the Warning message after it shows the reply
            // has been read, and FlexList stays empty.
            Send("R2|50000002|\nM01000000|After\n");
            rig.Until(() => rig.Messages.Any(m => m.Severity == Device.MessageSeverity.Warning));
            Assert.Empty(device.FlexList);
        }

        [Fact]
        public async Task DisconnectDuringAReadEndsTheLinkWithoutThePause()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var link = new TcpCommandCommunication(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var states = new BlockingCollection<string>();
            // Queues up for a connect and the given text for a drop.
            link.IsConnectedChanged += (connected, text) => states.Add(connected ? "up" : text);
            using var thread = new AsyncContextThread();
            await thread.Factory.Run(link.Connect);
            using TcpClient peer = listener.AcceptTcpClient();
            listener.Stop();
            Assert.True(states.TryTake(out string up, 5000));
            Assert.Equal("up", up);

            await thread.Factory.Run(link.Disconnect);
            // The failed read, then the worker's end, both well inside the five-second pause.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(states.TryTake(out string down, 3000));
                // Each of the two drops must come within 3 seconds, and neither may be the
                // Reconnecting... text.
                Assert.NotEqual("Reconnecting...", down);
            }
        }
    }
}
