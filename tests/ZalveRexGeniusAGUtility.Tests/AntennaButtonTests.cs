/*
 * Drives antenna and port view models against a live Rig connection. Each view model is created
 * and read on the Rig's single-threaded context. Radio-side changes go in through Rig.Input or
 * direct edits in Rig.Run. Each step waits with Until for the device state to follow, then asserts
 * the view model's derived flags and the PropertyChanged names it raised. The single-port test
 * follows port A alone, the double-port test checks the A and B flags separately, and the last
 * test checks the port view's band name and radio nickname text.
 */
using System.Collections.Generic;
using System.Globalization;
using Xunit;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility.Tests
{
    /// <summary>
    /// The stand-in starts with port A on 20m and port B on 40m, each on its own antenna (5 and 2);
    /// antenna 8 receives only.
    /// </summary>
    public class AntennaButtonTests
    {
        [Fact]
        public void SinglePortButtonFollowsBandPttInhibitAndInband()
        {
            using (var rig = new Rig())
            {
                Device device = rig.Connect();
                Port port = device.PortList[0];
                // Built through rig.Get so the view model is created on the same single-threaded
                // context the device was connected on, as the utility's UI thread would do.
                AntennaSingleViewModel View(int antenna) => rig.Get(() => new AntennaSingleViewModel(device.FindAntennaByIndex(antenna), port));
                var twenty = View(5);
                var receiveOnly = View(8);
                // Antenna 5 is on port A's band, so it is offered for both receive and transmit.
                Assert.Equal((true, true, true), (twenty.IsAvailable, twenty.IsRX, twenty.IsTX));
                Assert.True(receiveOnly.IsAvailable);
                // Antenna 2 belongs to port B's 40m band, so port A is not offered it.
                Assert.False(View(2).IsAvailable);
                var raised = new List<string>();
                receiveOnly.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

                // Keying port 1 from the radio side sets PTT. The receive-only antenna then stops
                // being available, while the transmitting antenna 5 stays available.
                rig.Input("tx 1 1");
                // Until polls through the Rig context, so the assertions below see the state after
                // the device has handled the input line.
                rig.Until(() => receiveOnly.PTT);
                Assert.False(receiveOnly.IsAvailable);
                Assert.Contains("IsAvailable", raised);
                Assert.True(twenty.IsAvailable);

                rig.Input("tx 1 0");
                // Unkeys first, then inhibits port 1. An inhibited port shows its antenna as
                // neither available nor receiving.
                rig.Input("inhibit 1 1");
                rig.Until(() => twenty.Inhibit);
                Assert.Equal((false, false), (twenty.IsAvailable, twenty.IsRX));
                rig.Input("inhibit 1 0");

                // An in-band antenna serves a port only in in-band mode, and then the others don't.
                rig.Run(() =>
                {
                    Antenna all = device.FindAntennaByIndex(7);
                    // Rewrites antenna 7 with the same name, TX and RX but new trailing values.
                    // The assertions below rely on this to make it port A's in-band choice.
                    all.Configure(all.Name, all.TX, all.RX, 0x20, 0);
                    device.InbandPort = port;
                    device.PortList[1].Band = PortBandType.BAND_5;
                });
                // Waits until port A reports in-band mode and the earlier inhibit has been lifted.
                rig.Until(() => port.Inband && !port.Inhibit);
                // Sync then waits out every update sent before the ping, so the views read settled
                // state.
                rig.Sync();
                Assert.True(View(7).IsAvailable);
                Assert.False(twenty.IsAvailable);

                // A band change tells the view whether the antenna is on the new band at all.
                raised.Clear();
                // The band change runs on the Rig context and Run waits for it, so the handler
                // filling raised has already run.
                rig.Run(() => port.Band = PortBandType.BAND_3);
                Assert.Contains("IsAccessible", raised);
            }
        }

        [Fact]
        public void DoublePortButtonTellsThePortsApart()
        {
            using (var rig = new Rig())
            {
                Device device = rig.Connect();
                // Each double view model watches both ports and exposes per-port flags with _A and
                // _B suffixes, next to combined ones.
                AntennaDoubleViewModel View(int antenna) => rig.Get(() => new AntennaDoubleViewModel(device.FindAntennaByIndex(antenna), device.PortList[0], device.PortList[1]));
                var twenty = View(5);
                var forty = View(2);
                var receiveOnly = View(8);
                // Antenna 5 is only on port A's band and antenna 2 only on port B's. The
                // receive-only antenna 8 is available to both ports.
                Assert.Equal((true, false, true), (twenty.IsAvailable_A, twenty.IsAvailable_B, twenty.IsRX_A));
                Assert.Equal((false, true, true, true), (forty.IsAvailable_A, forty.IsAvailable_B, forty.IsRX_B, forty.IsTX));
                Assert.Equal((true, true), (receiveOnly.IsAvailable_A, receiveOnly.IsAvailable_B));

                // Keying port 2 takes antenna 8 away from B alone. The combined IsAvailable stays
                // true while A can still use it.
                rig.Input("tx 2 1");
                rig.Until(() => receiveOnly.PTT_B);
                Assert.Equal((true, false, true), (receiveOnly.IsAvailable_A, receiveOnly.IsAvailable_B, receiveOnly.IsAvailable));
            }
        }

        [Fact]
        public void PortViewShowsBandNameAndTheRadiosNicknameAndFrequency()
        {
            // Passes a radio with its nickname to the device process. The underscore comes back as
            // a space in the nickname asserted below.
            using (var rig = new Rig("--radio", "FLX-1:Shack_6600"))
            {
                Device device = rig.Connect();
                Port port = device.PortList[0];
                var view = rig.Get(() => new PortViewModel(port));
                Assert.Equal("20m", view.BandName);
                // No nickname is shown until the port takes its band from a radio.
                Assert.Null(view.Nickname);
                var raised = new List<string>();
                view.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

                rig.Run(() => port.Band = PortBandType.BAND_3);
                Assert.Equal("40m", view.BandName);
                Assert.Contains("BandName", raised);

                // Requests the radio list and waits for the reply, so FindFlexByIndex(1) can find
                // the radio.
                rig.Run(device.GetFlex);
                rig.Sync();
                rig.Run(() =>
                {
                    device.FindFlexByIndex(1).Configure("FLX-1", "ANT1", "TX1");
                    // Switching the port's band source to the radio, together with a frequency
                    // from it, is what makes the nickname appear.
                    port.Source = PortBandSourceType.FLEX;
                });
                rig.Input("freq 1 14074000");
                rig.Until(() => port.Freq == 14074000 && port.Nickname == "Shack 6600");

                var culture = CultureInfo.CurrentCulture;
                // The invariant culture fixes the separators, so 14074000 Hz reads exactly as
                // 14,074.000 (14074000 / 1000 with three decimals).
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                try
                {
                    Assert.Equal("Shack 6600 @ 14,074.000KHz", view.Nickname);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                // The band name is back to 20m once the port follows the radio's 14.074 MHz
                // instead of the 40m set by hand.
                Assert.Equal("20m", view.BandName);
                Assert.Contains("Nickname", raised);

                // A new frequency on the same source is shown too.
                raised.Clear();
                rig.Input("freq 1 14075000");
                rig.Until(() => port.Freq == 14075000);
                Assert.Contains("Nickname", raised);
            }
        }
    }
}
