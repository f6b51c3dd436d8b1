/*
 * Finds devices on the local network over UDP port 9007. Start binds one shared socket and then
 * starts two background threads on it. Send keeps querying QueryAddress with "|I". Receive passes
 * each longer datagram to ProcessGeniusDiscoveryDataPacket, which parses an "AG ..." or v3
 * "d|d|d|name" reply and raises DeviceDiscovered with a Device built from it. The static active
 * flag and the socket are shared by both threads and by Stop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ZalveRex.Genius.Library;

namespace ZalveRex.Genius.AG.Client
{
    #region Delegates
    public delegate void DeviceDiscoveredEventHandler(Device device);
    #endregion

    public class Discovery
    {
        #region Singleton Discovery Stuff
        /// <summary>
        /// Used as the local bind port and as the query's destination port, and written into the v3
        /// device description.
        /// </summary>
        private const Int32 DISCOVERY_PORT = 9007;
        #endregion

        /// <summary>
        /// Where the "|I" query goes; the broadcast address unless a run points it elsewhere.
        /// </summary>
        public static IPAddress QueryAddress { get; set; } = IPAddress.Broadcast;

        #region DeviceDiscovered event
        /// <summary>
        /// Raised on the receiver thread for each matching reply, so a device that keeps answering
        /// is reported again on every reply.
        /// </summary>
        public static event DeviceDiscoveredEventHandler DeviceDiscovered;
        #endregion

        #region Local Variables
        private static UdpClient udp;
        private static bool active;
        #endregion

        #region Started
        public static void Start()
        {
            active = true;
            Int32 numberRetries = 0;
            while (true)
            {
                try
                {
                    udp = new UdpClient();
                    // ReuseAddress is set before Bind so the port can be shared with other sockets
                    // that also allow reuse.
                    udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    udp.Client.Bind(new IPEndPoint(IPAddress.Any, DISCOVERY_PORT));
                    break;
                }
                catch (SocketException x)
                {
                    // Because of the post-increment, failures at counts 0 to 10 each sleep one
                    // second and retry, and the twelfth failure rethrows with the same error code:
                    // up to twelve bind attempts over about eleven seconds.
                    if (numberRetries++ > 10)
                        throw new SocketException(x.ErrorCode);
                    Thread.Sleep(1000);
                }
            }

            // start UDP thread
            Thread t = new Thread(Receive);
            t.Name = "Genius Discovery Thread";
            t.IsBackground = true;
            t.Priority = ThreadPriority.BelowNormal;
            t.Start();

            Thread t2 = new Thread(Send);
            t2.Name = "Genius Discovery v3 Thread";
            t2.IsBackground = true;
            t2.Priority = ThreadPriority.BelowNormal;
            t2.Start();
        }
        #endregion

        #region Stopped
        public static void Stop()
        {
            // Threads notice this on their next loop pass; closing the socket ends the receiver's
            // blocked Receive, so it leaves at once without waiting for another datagram.
            active = false;
            udp?.Close();
        }
        #endregion

        #region Send
        private static void Send()
        {
            while (active)
            {
                try
                {
                    // 2 is the byte length of "|I".
                    udp.Send(Encoding.UTF8.GetBytes("|I"), 2, new IPEndPoint(QueryAddress, DISCOVERY_PORT));
                }
                catch
                {
                }
                // The query repeats about two hundred times a second while active.
                Thread.Sleep(5);
            }
        }
        #endregion

        #region Receive Data
        private static void Receive()
        {
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            
            while (active)
            {
                try
                {
                    Byte[] b = udp.Receive(ref ep);
                    if (!active)
                        break;

                    // Datagrams of two bytes or less, such as the "|I" query itself, are skipped.
                    if (b.Length > 2)
                        ProcessGeniusDiscoveryDataPacket(ep, Encoding.UTF8.GetString(b));
                }
                catch
                {
                }
            }

            // close the udp
            if (udp != null)
            {
                // Stop and the receiver close the socket, so the sender may hit a closed or null
                // socket; its catch absorbs that until it sees active is false.
                udp.Close();
                udp = null;
            }
        }
        #endregion

        #region Process Data
        private static void ProcessGeniusDiscoveryDataPacket(IPEndPoint ep, string data)
        {
            // Matches "AG " anywhere and passes the rest of that line unchanged to Device. It
            // returns only when construction and the handlers succeed; if either throws, the data
            // is tried against the v3 pattern instead.
            Match m = Regex.Match(data, @"AG (.+)"); // discover v1 & v2
            if(m.Success)
            {
                try
                {
                    DeviceDiscovered?.Invoke(new Device(m.Groups[1].Value));
                    return;
                }
                catch (Exception)
                {
                }
            }

            // The first three fields are one digit each, and the name stops at the first character
            // that is not a word character or whitespace. The sender supplies ip, the third digit
            // becomes ports, and antennas is always 8, e.g. "1|2|4|Tower" gives ip=<sender>
            // port=9007 v=3.0.0 name=<Tower after Sanitize> ports=4 antennas=8.
            m = Regex.Match(data, @"(\d)\|(\d)\|(\d)\|([\s\w]+)"); // discover v3
            if (m.Success)
            {
                try
                {
                    DeviceDiscovered?.Invoke(new Device(string.Format("ip={0} port={1} v=3.0.0 name={2} ports={3} antennas=8",
                        ep.Address, DISCOVERY_PORT, StringHelper.Sanitize(m.Groups[4].Value), m.Groups[3].Value)));
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
    }
}
