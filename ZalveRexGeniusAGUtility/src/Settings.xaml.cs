/*
 * Edits a device's settings through a SettingsViewModel built from it. Choosing an accordion
 * section either opens the SettingsOutput dialog for "Output", or shows in the frame a page whose
 * type name is built from the item's Tag. Save copies the edited values back to the device: name,
 * changed bands, antennas, Flex entries, inband port and band check, then output groups and
 * outputs as device commands, then network and stack. The static Opened flag is set on
 * construction and cleared when the border unloads.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Pages;
using ZalveRex.Genius.AG.Utility.Views;
using ZalveRex.Genius.Library;
using DevExpress.Xpf.Accordion;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        #region Private fields
        private Device _device;
        private SettingsViewModel _settings;

        #endregion

        #region Public properties
        /// <summary>
        /// Static, so every instance shares one flag: each constructor sets it and each unload
        /// clears it.
        /// </summary>
        internal static bool Opened { get; set; }
        #endregion

        #region Constructors
        public Settings(Device device)
        {
            _device = device;
            InitializeComponent();

            _settings = new SettingsViewModel(_device);
            Opened = true;
        }

        #endregion

        #region Window events

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        #endregion

        #region Accordion events
        private void AccordionControl_SelectedItemChanged(object sender, DevExpress.Xpf.Accordion.AccordionSelectedItemChangedEventArgs e)
        {
            var ai = e.NewItem as AccordionItem;
            var section = ai.Tag.ToString();

            if (section == "Output")
            {
                var so = new SettingsOutput(_settings);
                so.ShowDialog();

                // Output is a modal dialog, not a page. Once it closes, the selection is put back
                // to the previous item so the frame keeps its current page.
                e.Handled = true;
                    Dispatcher.Invoke(() =>
                    {
                        ((AccordionControl)sender).SelectedItem = e.OldItem;
                    });

                return;
            }

            // A Tag of "X" resolves to ZalveRex.Genius.AG.Utility.Pages.SettingsX. That type must
            // have a public constructor taking (Device, SettingsViewModel), and each selection
            // builds a new page.
            var t = Type.GetType($"ZalveRex.Genius.AG.Utility.Pages.Settings{ai.Tag}");
            if (t != null)
            {
                var o = t.GetConstructor(new Type[] {typeof(Device), typeof(SettingsViewModel)}).Invoke(new object[] {_device, _settings});
                frame.Navigate(o);
            }
            else
            {
                // A tag with no matching page type clears the frame.
                frame.Navigate(null);
            }
        }
        #endregion

        private void frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Only new navigations are allowed. Back, forward and refresh are cancelled, so the
            // frame shows only pages chosen in the accordion.
            e.Cancel = e.NavigationMode != NavigationMode.New;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            _device.Name = _settings.Name;
            foreach (var b in _settings.Bands)
            {
                // Bands with an index of 0 or less, or unchanged ones, are skipped. Every antenna
                // and Flex entry below is sent whether changed or not.
                if ((b.Index <= 0) || !b.Updated)
                    continue;

                var band = _device.FindBandByIndex(b.Index);
                band.Configure(b.Name,b.FreqStart,b.FreqStop);
            }
            foreach(var a in _settings.Antennas)
            {
                var ant = _device.FindAntennaByIndex(a.Index);
                ant.Configure(a.Name,a.TX,a.RX,a.Inband,a.Hotkey);
            }
            foreach(var f in _settings.Flexs)
            {
                var flx = _device.FindFlexByIndex(f.Index);
                flx.Configure(f.Serial,f.Antenna,f.PTT);
            }

            // The view model holds the inband port as an index, resolved here to the device's port
            // object.
            _device.InbandPort = _device.FindPortByIndex(_settings.InbandPort);
            _device.Bandcheck = _settings.Bandcheck;

            UpdateOutputs();

            _device.SetNetwork(_settings.Network.DHCP,
                _settings.Network.Address,
                _settings.Network.Netmask,
                _settings.Network.Gateway,
                _settings.Network.Auth);

            _device.SetStack(_settings.Stack.InUse, _settings.Stack.Serial, _settings.Stack.Mode);

            DialogResult = true;
        }

        private void UpdateOutputs()
        {
            // With no OutputGroups, InitOutputs is not called and no group or output commands are
            // sent.
            if (_settings.OutputGroups == null)
                return;

            _device.InitOutputs();

            // Groups are renumbered from 1 in list order, and each new Index overwrites the one in
            // the view model.
            int index = 1;
            foreach (var g in _settings.OutputGroups)
            {
                g.Index = index++;
                // Antenna-mode groups send antenna=<number>. Other groups send the Bands flags as
                // hex, so a value of 300 goes out as bands=12C.
                _device.SendCommand("group set {0} in_use=1 name={1} mode={2} {3}={4} allow_none={5}", g.Index,
                    g.Name.Sanitize(),
                    g.Mode,
                    (g.Mode == GroupModeType.ANT) ? "antenna" : "bands",
                    (g.Mode == GroupModeType.ANT) ? g.Antenna.ToString() :
                        ((ushort)g.Bands).ToString("X"),
                    g.AllowNone ? "1" : "0"
                );
            }

            index = 1;
            // Output numbers run on across groups: two groups of three outputs give outputs 1 to
            // 6, each tagged with its group's index.
            foreach (var g in _settings.OutputGroups)
            {
                foreach (var o in g.Outputs)
                {
                    o.Index = index++;
                    // The hotkey int is wrapped in a 32-bit BitArray so ToHex prints its value.
                    // For example, 0x20041 (Ctrl+A) gives bytes 41 00 02 00 00, which are
                    // reversed, trimmed and sent as 20041.
                    _device.SendCommand("output set {0} in_use=1 group={1} name={2} mask={3} state={4} hotkey={5} trx={6}",
                        o.Index, g.Index,
                        o.Name.Sanitize(),
                        ToHex(o.Mask),
                        ToHex(o.State),
                        ToHex(new BitArray(new int[] { o.Hotkey })),
                        o.ToggleRX ? "1" : "0");
                }
            }
        }

        public string ToHex(BitArray bits)
        {
            // Length/8 + 1 bytes always covers every bit. Example: bits 0 and 9 of 16 fill bytes
            // 01 02 00, which are reversed to "000201" and trimmed to "201"; no bit set gives "0".
            byte[] ret = new byte[(bits?.Length ?? -1) / 8 + 1];
            // A null BitArray sizes the array at one byte and copies nothing, so it also yields
            // "0".
            bits?.CopyTo(ret, 0);

            var hex = BitConverter.ToString(Enumerable.Reverse(ret).ToArray()).Replace("-", "").TrimStart(new char[] { '0' });
            return hex == "" ? "0" : hex;
        }

        private void Border_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears the shared flag that the constructor set.
            Opened = false;
        }
    }
}
