/*
 * Drives the client's Device and API end to end against an in-process StandInDevice served on
 * 127.0.0.1. Most tests go through Rig, which makes each client call with rig.Run on one
 * single-threaded context. rig.Sync waits for a ping reply, which the server sends only after
 * handling every earlier command of that session in order, and rig.Until polls a condition on the
 * same context until it holds or times out. Assertions then compare the client's objects with the
 * StandInDevice's in-memory state, or with what a second, fresh connection reads back. Device-side
 * events are injected with StandIn.Input, the same lines the console program takes from standard
 * input.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using ZalveRex.Genius.AG.DeviceStandIn;

namespace ZalveRex.Genius.AG.Client.Tests
{
    public class ClientJobTests
    {
        [Fact]
        public async Task DiscoveryAddsAnnouncedDeviceAndRemovesItWhenSilent()
        {
            using var standIn = new StandInDevice(new StandInOptions());
            var added = new TaskCompletionSource<Device>();
            var removed = new TaskCompletionSource<Device>();
            // Both handlers read standIn.Port when they run, which is after Start, and ignore any
            // other device heard on the discovery port; TrySetResult lets a repeated event pass
            // without throwing.
            DeviceDiscoveredEventHandler onAdded = d => { if (d.Port == standIn.Port) added.TrySetResult(d); };
            DeviceDiscoveredEventHandler onRemoved = d => { if (d.Port == standIn.Port) removed.TrySetResult(d); };

            Discovery.QueryAddress = IPAddress.Loopback;
            // Handlers are attached and the server started before API.Init, so an event raised
            // during Init is not missed.
            API.DeviceAdded += onAdded;
            API.DeviceRemoved += onRemoved;
            standIn.Start();
            API.Init();
            try
            {
                // Announcements repeat every second, so ten seconds leave room for several of
                // them.
                Device device = await added.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(standIn.Name, device.Name);
                Assert.Equal(standIn.Serial, device.SerialNumber);
                // PortCount comes from the ports= field of the announcement, the StandInDevice's
                // port count; two matches the two ports the remote-access test loads over TCP.
                Assert.Equal(2, device.PortCount);
                Assert.Single(API.Devices, device);

                // Stop disposes the announce timer and closes the UDP client and listener, so the
                // device falls silent; removal waits on the client noticing that silence, hence
                // the longer wait, and Assert.Same checks that the removed object is the one that
                // was added.
                standIn.Stop();
                Assert.Same(device, await removed.Task.WaitAsync(TimeSpan.FromSeconds(20)));
                Assert.Empty(API.Devices);
            }
            finally
            {
                // The finally block unsubscribes and calls API.CloseSession even when an assertion
                // failed, so the static API handlers and device list do not carry into the next
                // test.
                API.DeviceAdded -= onAdded;
                API.DeviceRemoved -= onRemoved;
                API.CloseSession();
            }
        }

        [Fact]
        public void ConnectLoadsPortsAntennasBandsAndInfo()
        {
            // Connect waits for DeviceReady, so the lists below are already loaded.
            using var rig = new Rig();
            Device device = rig.Connect();

            Assert.True(device.Connected);
            Assert.Equal(rig.StandIn.Name, device.Name);
            Assert.Equal(new Version(1, 0), device.VersionHardware);
            // Sixteen bands, one per bit of the ushort band masks the StandInDevice keeps for
            // antennas and groups.
            Assert.Equal(16, device.BandList.Count);
            Assert.Equal(rig.StandIn.Bands[4].Name, device.FindBandByIndex(4).Name);
            Assert.Equal(rig.StandIn.Bands[4].Stop, device.FindBandByIndex(4).FreqStop);
            // Antennas and ports are compared in order as tuples, so a reordered or missing entry
            // also fails; the port band is cast because the client holds a PortBandType and the
            // StandInDevice an int.
            Assert.Equal(rig.StandIn.Antennas.Select(a => (a.Name, a.Rx, a.Tx)),
                device.AntennaList.Select(a => (a.Name, a.RX, a.TX)));
            Assert.Equal(rig.StandIn.Ports.Select(p => (p.Band, p.RxAnt)),
                device.PortList.Select(p => ((int)p.Band, p.RXAnt)));
            Assert.Null(device.InbandPort);
        }

        [Fact]
        public void FirmwareMismatchGivesFatalMessageAndDisconnect()
        {
            // Version 3.9.0 makes the greeting read V3.9.0 AG; readiness is not awaited because
            // this connection is expected to fail.
            using var rig = new Rig(new StandInOptions { Announce = false, Version = "3.9.0" });
            Device device = rig.Connect(waitReady: false);

            rig.Until(() => rig.Messages.Any(m => m.Severity == Device.MessageSeverity.Fatal));
            Assert.Contains("not compatable", rig.Messages.First(m => m.Severity == Device.MessageSeverity.Fatal).Text);
            Assert.False(device.Connected);
            // A count of 0 shows DeviceReady was never raised for the rejected firmware.
            Assert.Equal(0, rig.ReadyCount);
        }

        [Fact]
        public void RemoteAccessNeedsTheRightCode()
        {
            // With a RemoteCode set, each session starts unauthorized and its greeting ends in
            // AUTH.
            using var rig = new Rig(new StandInOptions { Announce = false, RemoteCode = "4711" });
            // Properties in the form of a remote entry, the code appended below; both connections
            // go to the same TCP port.
            string remote = $"name=Shack hostname=127.0.0.1 port={rig.StandIn.Port} ports=0 wan=1 code=";

            // The matching code authorizes the session, so the device becomes ready and loads its
            // two ports.
            Device device = rig.Connect(remote + "4711");
            Assert.True(device.Connected);
            Assert.Equal(2, device.PortList.Count);

            // A wrong code ends in an Authorization failed message; ReadyCount stays at 1,
            // counting only the first connection.
            rig.Connect(remote + "0000", waitReady: false);
            rig.Until(() => rig.Messages.Any(m => m.Text.StartsWith("Authorization failed")));
            Assert.Equal(1, rig.ReadyCount);
        }

        [Fact]
        public void AntennaSwitchingReachesDeviceAndComesBackInStatus()
        {
            using var rig = new Rig();
            Device device = rig.Connect();
            // A second session that sends nothing, so its view can change only through status from
            // the device.
            Device watcher = rig.Connect();

            rig.Run(() =>
            {
                device.PortList[0].RXAnt = 3;
                device.PortList[0].TXAnt = 4;
            });
            // The ping reply comes after the handling of both antenna commands, since the server
            // takes one session's lines in order.
            rig.Sync(device);

            // Read straight from the StandInDevice's port 0, then polled on the watcher until its
            // status update arrives.
            Assert.Equal((3, 4), (rig.StandIn.Ports[0].RxAnt, rig.StandIn.Ports[0].TxAnt));
            rig.Until(() => watcher.PortList[0].RXAnt == 3 && watcher.PortList[0].TXAnt == 4);
        }

        [Fact]
        public void BandSourceAutoManualAndFlexFollowingFrequency()
        {
            using var rig = new Rig();
            Device device = rig.Connect();
            Port port = device.PortList[0];

            // Choosing AUTO sets the Auto flag on both sides, while Source afterwards reads
            // MANUAL, as asserted.
            rig.Run(() => port.Source = PortBandSourceType.AUTO);
            rig.Sync(device);
            Assert.True(rig.StandIn.Ports[0].Auto);
            Assert.True(port.Auto);
            Assert.Equal(PortBandSourceType.MANUAL, port.Source);

            // MANUAL clears Auto again, and the band then chosen is stored on the StandInDevice as
            // the plain number 3.
            rig.Run(() => port.Source = PortBandSourceType.MANUAL);
            rig.Run(() => port.Band = PortBandType.BAND_3);
            rig.Sync(device);
            Assert.False(rig.StandIn.Ports[0].Auto);
            Assert.False(port.Auto);
            Assert.Equal(3, rig.StandIn.Ports[0].Band);

            // PortList[1] is port 2 in the console line below, whose port numbers count from 1.
            Port flex = device.PortList[1];
            rig.Run(() => flex.Source = PortBandSourceType.FLEX);
            rig.Sync(device);
            // Input returns false for a line it does not accept, so this assert catches a misspelt
            // command.
            Assert.True(rig.StandIn.Input("freq 2 14074000"));
            // Frequency is in Hz and band limits in MHz: 14074000 Hz is 14.074 MHz, and Single
            // demands exactly one band other than band 0 that contains it; the client must then
            // select that band itself while Source stays FLEX.
            Band band = device.BandList.Single(b => b.Index > 0 && b.FreqStart <= 14.074m && 14.074m <= b.FreqStop);
            rig.Until(() => flex.Freq == 14074000 && flex.Band == (PortBandType)band.Index);
            Assert.Equal(PortBandSourceType.FLEX, flex.Source);
        }

        [Fact]
        public void SettingsAreReadBackOnAFreshConnection()
        {
            using var rig = new Rig();
            Device device = rig.Connect();
            // The flex links are fetched first so FindFlexByIndex(1) below has an entry to
            // configure.
            rig.Run(device.GetFlex);
            rig.Sync(device);

            rig.Run(() =>
            {
                device.Name = "Shack AG";
                device.InbandPort = device.FindPortByIndex(2);
                device.Bandcheck = true;
                device.FindBandByIndex(15).Configure("6m", 50.0m, 54.0m);
                // Arguments are name, TX, RX and in-band masks and hotkey, in the order the assert
                // below reads them back: 0x10 is band 4, 0x30 bands 4 and 5, 0x20 band 5.
                device.FindAntennaByIndex(1).Configure("Yagi", 0x0010, 0x0030, 0x0020, 0x20041);
                device.FindFlexByIndex(1).Configure("FLX-1", "ANT2", "1");
                device.SetNetwork(false, "127.0.0.2", "255.0.0.0", "127.0.0.1", "4711");
                device.SetStack(true, "AG-PEER-7", 1);

                // As Settings.UpdateOutputs sends them, masks in the form of Settings.ToHex.
                device.InitOutputs();
                // Masks are hex: bands 30 is 0x30, bits 4 and 5, read back below as BAND_4 |
                // BAND_5; underscores in names come back as spaces, and allow_none 0 or 1 as false
                // or true.
                device.SendCommand("group set {0} in_use=1 name={1} mode={2} {3}={4} allow_none={5}", 1, "Rx_Loops", GroupModeType.BAND, "bands", "30", "0");
                device.SendCommand("group set {0} in_use=1 name={1} mode={2} {3}={4} allow_none={5}", 2, "Amp", GroupModeType.ANT, "antenna", "1", "1");
                // Mask 205 is 0x205, bits 0, 2 and 9, and state 201 is 0x201, bits 0 and 9, as the
                // Range checks below find; trx 1 reads back as ToggleRX, and hotkey 20041 as
                // 0x20041.
                device.SendCommand("output set {0} in_use=1 group={1} name={2} mask={3} state={4} hotkey={5} trx={6}", 1, 1, "Loop_N", "205", "201", "0", "1");
                device.SendCommand("output set {0} in_use=1 group={1} name={2} mask={3} state={4} hotkey={5} trx={6}", 2, 2, "Amp_on", "1", "0", "20041", "0");
            });
            // Every setting above must be handled before another session reads them.
            rig.Sync(device);

            // A new Device with its own session reads everything from the StandInDevice, so these
            // asserts show the settings kept there, not in the first client's objects.
            Device fresh = rig.Connect();
            // Flex links, network and stack are requested explicitly, and one Sync then covers all
            // three replies.
            rig.Run(() => { fresh.GetFlex(); fresh.GetNetwork(); fresh.GetStack(); });
            rig.Sync(fresh);

            Assert.Equal("Shack AG", fresh.Name);
            Assert.Equal(2, fresh.InbandPort.Index);
            Assert.True(fresh.Bandcheck);
            Band band = fresh.FindBandByIndex(15);
            Assert.Equal(("6m", 50.0m, 54.0m), (band.Name, band.FreqStart, band.FreqStop));
            Antenna antenna = fresh.FindAntennaByIndex(1);
            Assert.Equal(("Yagi", (ushort)0x10, (ushort)0x30, (ushort)0x20, 0x20041), (antenna.Name, antenna.TX, antenna.RX, antenna.Inband, antenna.Hotkey));
            Flex link = fresh.FindFlexByIndex(1);
            Assert.Equal(("FLX-1", "ANT2", "1"), (link.Serial, link.Antenna, link.PTT));
            Network network = fresh.Network;
            Assert.Equal((false, "127.0.0.2", "255.0.0.0", "127.0.0.1", "4711"), (network.DHCP, network.Address, network.Netmask, network.Gateway, network.Auth));
            Assert.Equal((true, "AG-PEER-7", 1), (fresh.Stack.InUse, fresh.Stack.Serial, fresh.Stack.Mode));

            Group loops = fresh.FindGroupByIndex(1);
            Assert.Equal(("Rx Loops", GroupModeType.BAND, GroupBandType.BAND_4 | GroupBandType.BAND_5, false), (loops.Name, loops.Mode, loops.Bands, loops.AllowNone));
            Group amp = fresh.FindGroupByIndex(2);
            Assert.Equal((GroupModeType.ANT, 1, true), (amp.Mode, amp.Antenna, amp.AllowNone));
            Output loop = Assert.Single(loops.Outputs);
            Assert.Equal(("Loop N", true, 0), (loop.Name, loop.ToggleRX, loop.Hotkey));
            Assert.Equal(new[] { 0, 2, 9 }, Enumerable.Range(0, 128).Where(i => loop.Mask[i]));
            Assert.Equal(new[] { 0, 9 }, Enumerable.Range(0, 128).Where(i => loop.State[i]));
            Assert.Equal(0x20041, Assert.Single(amp.Outputs).Hotkey);
        }

        [Fact]
        public void TogglingAnOutputSetsItsRelaysAndDeactivatesTheOtherOfItsGroup()
        {
            using var rig = new Rig();
            Device device = rig.Connect();
            // Group 1 must already hold two outputs when the device connects.
            Group group = device.FindGroupByIndex(1);
            Output first = group.Outputs[0], second = group.Outputs[1];

            rig.Run(() => first.IsActive = true);
            // Relay state arrives asynchronously, so it is polled rather than read once.
            rig.Until(() => device.OutputRelay[0] && !device.OutputRelay[1]);

            // Activating the second output of the same group switches the first off and moves the
            // relay from 0 to 1.
            rig.Run(() => second.IsActive = true);
            rig.Until(() => !first.IsActive && !device.OutputRelay[0] && device.OutputRelay[1]);
            Assert.True(second.IsActive);

            // Switching the active output off leaves none active; after Sync the StandInDevice's
            // own flag and the client's relay agree.
            rig.Run(() => second.IsActive = false);
            rig.Sync(device);
            Assert.False(rig.StandIn.Outputs[1].Active);
            Assert.False(device.OutputRelay[1]);
        }

        [Fact]
        public void MessageReachesMessageReceivedWithItsSeverity()
        {
            using var rig = new Rig();
            rig.Connect();

            // Severity 2 in the console line arrives at MessageReceived as Error.
            Assert.True(rig.StandIn.Input("message 2 Rotator stuck"));
            rig.Until(() => rig.Messages.Contains((Device.MessageSeverity.Error, "Rotator stuck")));
        }

        [Fact]
        public void RebootAndFactoryResetReconnectAndAreReadyAgain()
        {
            using var rig = new Rig();
            Device device = rig.Connect();
            string name = device.Name;

            // Reboot drops the connection; the count reaching 2 shows the client reconnected and
            // became ready again, allowed up to 30 seconds.
            rig.Run(device.Reboot);
            rig.Until(() => rig.ReadyCount == 2, 30);

            rig.Run(() => device.Name = "Renamed");
            // The rename is applied before the reset, so getting the old name back below is the
            // reset's doing.
            rig.Sync(device);
            // InitConf brings back the original name and again ends in a reconnect and a third
            // DeviceReady.
            rig.Run(device.InitConf);
            rig.Until(() => rig.ReadyCount == 3, 30);
            Assert.Equal(name, device.Name);
            Assert.True(device.Connected);
        }

        [Fact]
        public void ListsFillFromTheDevice()
        {
            // Radios and Peers are what the device reports for flex list and stack list.
            var options = new StandInOptions { Announce = false };
            options.Radios.Add(("FLX-1", "Shack 6600"));
            options.Peers.Add(("AG-PEER-7", "4.0.0", "Available", "Auto"));
            using var rig = new Rig(options);
            Device device = rig.Connect();
            int updated = 0;
            // Counts FlexListUpdated and StackListUpdated together; the four requests below must
            // raise them twice in all.
            device.FlexListUpdated += d => updated++;
            device.StackListUpdated += d => updated++;

            rig.Run(() => { device.GetFlexList(); device.GetFlex(); device.GetStack(); device.GetStackList(); });
            rig.Sync(device);

            Assert.Equal(2, updated);
            FlexRadio radio = Assert.Single(device.FlexRadioList);
            Assert.Equal(("FLX-1", "Shack 6600"), (radio.Serial, radio.Nickname));
            // One flex link per port, indexed from 1.
            Assert.Equal(new[] { 1, 2 }, device.FlexList.Select(f => f.Index));
            AG peer = Assert.Single(device.AGList);
            Assert.Equal(("AG-PEER-7", "4.0.0", "Available", "Auto"), (peer.Serial, peer.Version, peer.Status, peer.Mode));
            // This device was given no stack, so none is in use.
            Assert.False(device.Stack.InUse);
        }
    }
}
