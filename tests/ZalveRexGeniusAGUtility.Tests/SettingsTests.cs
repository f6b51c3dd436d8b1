/*
 * Checks the settings view model against a connected device, and the XML export formats. The first
 * test loads the device's radios, network and stack and copies them into SettingsViewModel. It
 * then shows that handed-out output groups are independent copies, both before and after being
 * assigned back. The second test round-trips an Export_v4 through a temp file. The third writes a
 * v3 document that Export_v4.Load rejects and Export_v3.Load reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Builds a 128-bit relay set with the given zero-based bits on; Relays(0, 2, 100) sets
        /// bits 0, 2 and 100.
        /// </summary>
        private static BitArray Relays(params int[] on)
        {
            var bits = new BitArray(128);
            foreach (int bit in on)
                bits[bit] = true;
            return bits;
        }

        [Fact]
        public void SettingsCopyTheDeviceAndHandOutIndependentOutputGroups()
        {
            using (var rig = new Rig())
            {
                Device device = rig.Connect();
                // Requests radios, network and stack in one step, then Sync waits for every reply
                // so the snapshot below is complete.
                rig.Run(() => { device.GetFlex(); device.GetNetwork(); device.GetStack(); });
                rig.Sync();
                // Created on the Rig context so it reads the device state there.
                var settings = rig.Get(() => new SettingsViewModel(device));

                Assert.Equal(device.Name, settings.Name);
                Assert.Equal(device.BandList.Select(b => (b.Index, b.Name, b.FreqStart, b.FreqStop)), settings.Bands.Select(b => (b.Index, b.Name, b.FreqStart, b.FreqStop)));
                Assert.Equal(device.AntennaList.Select(a => (a.Index, a.Name, a.RX, a.TX, a.Inband)), settings.Antennas.Select(a => (a.Index, a.Name, a.RX, a.TX, a.Inband)));
                Assert.Equal(new[] { (1, "ANT1", "TX1"), (2, "ANT2", "TX2") }, settings.Flexs.Select(f => (f.Index, f.Antenna, f.PTT)));
                Assert.Equal((true, "127.0.0.1", "255.0.0.0"), (settings.Network.DHCP, settings.Network.Address, settings.Network.Netmask));
                // The settings hold a separate network object, so edits to it leave the device's
                // own Network alone.
                Assert.NotSame(device.Network, settings.Network);
                Assert.Equal((0, false), (settings.InbandPort, settings.Bandcheck));

                List<SettingsViewModel.OutputGroup> groups = settings.GetOutputSettings();
                SettingsViewModel.OutputItem north = groups[0].Outputs[0];
                Assert.Equal(("Beverages", GroupModeType.ANT, "North"), (groups[0].Name, groups[0].Mode, north.Name));
                // The group's antenna item is the same object as entry 7 of settings.Antennas, not
                // a copy.
                Assert.Same(settings.Antennas[7], groups[0].AntennaItem);
                // Relay text lists one-based relay numbers from the mask, with ! marking a masked
                // relay whose state is off: relay 1 on, relay 2 off.
                Assert.Equal("1, !2", north.Relays);

                // Editing a handed-out item changes neither the device's output nor the copy a
                // fresh call returns.
                north.Mask[5] = true;
                north.Name = "Changed";
                Assert.False(device.FindOutputByIndex(1).Mask[5]);
                Assert.Equal("North", settings.GetOutputSettings()[0].Outputs[0].Name);

                // Assigning the groups back makes them the settings' own, yet the next call still
                // returns new objects.
                settings.OutputGroups = groups;
                List<SettingsViewModel.OutputGroup> again = settings.GetOutputSettings();
                Assert.NotSame(groups[0], again[0]);
                // Mask bit 5, set earlier with its state off, now shows as !6.
                Assert.Equal("1, !2, !6", again[0].Outputs[0].Relays);
                // A state edit on the new copy does not reach the assigned group, so north still
                // reads the same.
                again[0].Outputs[0].State[5] = true;
                Assert.Equal("1, !2, !6", north.Relays);
            }
        }

        [Fact]
        public void ExportV4SavesAndLoadsAntennasBandsAndGroups()
        {
            var export = new Export_v4
            {
                Antennas = new List<SettingsViewModel.Antenna> { new SettingsViewModel.Antenna { Index = 1, Name = "Yagi", RX = 0x30, TX = 0x10, Inband = 0x20 } },
                Bands = new List<SettingsViewModel.Band> { new SettingsViewModel.Band { Index = 5, Name = "20m", FreqStart = 14.0m, FreqStop = 14.35m } },
                OutputGroups = new List<SettingsViewModel.OutputGroup>
                {
                    new SettingsViewModel.OutputGroup
                    {
                        Index = 1, Name = "Loops", Mode = GroupModeType.BAND, Bands = GroupBandType.BAND_5, AllowNone = true,
                        Outputs = new List<SettingsViewModel.OutputItem>
                        {
                            new SettingsViewModel.OutputItem { Index = 1, Name = "North", Mask = Relays(0, 2, 100), State = Relays(0, 100), ToggleRX = true }
                        }
                    }
                }
            };
            string file = Path.GetTempFileName();
            export.Save(file);

            Export_v4 loaded = Export_v4.Load(file);
            File.Delete(file);

            // RX, TX and Inband come back as ushort values.
            Assert.Equal(("Yagi", (ushort)0x30, (ushort)0x10, (ushort)0x20), loaded.Antennas.Select(a => (a.Name, a.RX, a.TX, a.Inband)).Single());
            Assert.Equal((5, "20m", 14.0m, 14.35m), loaded.Bands.Select(b => (b.Index, b.Name, b.FreqStart, b.FreqStop)).Single());
            var group = loaded.OutputGroups.Single();
            Assert.Equal(("Loops", GroupModeType.BAND, GroupBandType.BAND_5, true), (group.Name, group.Mode, group.Bands, group.AllowNone));
            var output = group.Outputs.Single();
            Assert.Equal(("North", true, "1, 3, 101"), (output.Name, output.ToggleRX, output.Relays.Replace("!", "")));
            // Bits 0, 2 and 100 become relays 1, 3 and 101. Bit 2 has no state set, so relay 3
            // carries the !.
            Assert.Equal("1, !3, 101", output.Relays);
        }

        [Fact]
        public void OlderXmlExportFailsAsV4AndLoadsAsV3()
        {
            var v3 = new Export_v3();
            v3.Antennas.Add(new Export_v3.Antenna { Name = "Dipole", Bands = 0x28 });
            v3.Antennas[0].Outputs.Add(new Export_v3.Output { Name = "Amp", Mask = new byte[] { 3 }, State = new byte[] { 1 } });
            // The first band, named None, takes position 0, so 160m is read back from position 1.
            v3.Bands.Add(new Export_v3.Band { Name = "None" });
            v3.Bands.Add(new Export_v3.Band { Name = "160m", FreqStart = 1800000, FreqStop = 2000000 });
            string file = Path.GetTempFileName();
            using (var stream = File.Create(file))
                new XmlSerializer(typeof(Export_v3)).Serialize(stream, v3);

            // Export_v4.Load does not accept the v3 layout, while Export_v3.Load reads the same
            // file.
            Assert.ThrowsAny<Exception>(() => Export_v4.Load(file));
            Export_v3 loaded = Export_v3.Load(file);
            File.Delete(file);

            var antenna = loaded.Antennas.Single();
            Assert.Equal(("Dipole", 0x28, "Amp"), (antenna.Name, antenna.Bands, antenna.Outputs.Single().Name));
            Assert.Equal(new byte[] { 3 }, antenna.Outputs[0].Mask);
            // v3 band frequencies are long values, unlike v4's decimal FreqStart and FreqStop.
            Assert.Equal(("160m", 1800000L, 2000000L), (loaded.Bands[1].Name, loaded.Bands[1].FreqStart, loaded.Bands[1].FreqStop));
        }
    }
}
