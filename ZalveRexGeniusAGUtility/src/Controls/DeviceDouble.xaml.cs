/*
 * The panel for a device with two ports. It lays out an antenna tile for every antenna usable on
 * port A or port B, and opens a floating output-group window for each group that matches the
 * ports' current antennas or bands. Device and port events rebuild the tiles and windows on the UI
 * thread. A global keyboard hook turns antenna hotkeys into port selections, and a one-second
 * timer saves window positions that have moved. Unloaded releases the events, the hook and the
 * timer. Loaded takes them back, and uses the timer's Enabled flag to tell whether anything was
 * released.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    public partial class DeviceDouble : UserControl, IDeviceControl
    {
        #region Private Fields

        private Device _device { get; set; }
        private Port _portA { get; set; }
        private Port _portB { get; set; }
        /// <summary>
        /// Open output windows keyed by group index. Refreshing adds to it and removes from it,
        /// closing clears it, and the timer reads it, always on the UI thread.
        /// </summary>
        private Dictionary<int, OutputGroup> _outputs;
        /// <summary>
        /// This field is static, so Ctrl+wheel resizing changes the button height for every
        /// DeviceDouble at once.
        /// </summary>
        private static int _buttonHeight = 35;
        private Hotkeys _hotkeys;
        /// <summary>
        /// Besides driving the saves, the timer's Enabled state tells UserControl_Loaded whether
        /// subscriptions are still in place.
        /// </summary>
        private Timer _timer;

        #endregion Private Fields

        #region Public Events

        /// <summary>
        /// Raised on a left-button press on the border, so the host can move the panel.
        /// </summary>
        public event MouseButtonEventHandler MouseDrag;

        #endregion Public Events

        #region Public Constructors

        public DeviceDouble(Device device, int port)
        {
            _device = device;
            _portA = device.PortList[0];
            _portB = device.PortList[1];
            _outputs = new Dictionary<int, OutputGroup>();
            InitializeComponent();
            titleLabel.DataContext = device;
            portA.SetPort(_portA);
            portB.SetPort(_portB);
            RefreshAntennas();
            RefreshOutputs();

            // These subscriptions are made here, and the timer starts enabled. The first Loaded
            // therefore sees Enabled and does not subscribe a second time.
            _device.AntennaListUpdated += _device_AntennaListUpdated;
            _device.OutputReload += _device_OutputReload;
            _portA.PropertyChanged += Port_PropertyChanged;
            _portB.PropertyChanged += Port_PropertyChanged;

            // Saves moved output window positions every second. The handler runs on a pool thread,
            // so the save runs on the UI thread, which owns the windows and the dictionary; any
            // exception is swallowed so the timer keeps running.
            _timer = new Timer(1000) { AutoReset = true, Enabled = true };
            _timer.Elapsed += (ss, ee) =>
            {
                try
                {
                    Dispatcher.Invoke(new Action(SaveOutputs));
                }
                catch
                {
                    // smother all 
                }
            };
        }

        #endregion Public Constructors

        #region Delegate Event Handlers

        private void _device_AntennaListUpdated(Device device)
        {
            RefreshAntennas();
        }

        /// <summary>
        /// Closes every window (saving moved positions first) and then sends "sub output". When the
        /// reply arrives, it sends "sub relay" and rebuilds the windows back on the UI thread.
        /// </summary>
        private void _device_OutputReload(Device device)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                CloseOutputs();
                _device.SendReplyCommand((seq, resp_val, s) =>
                {
                    _device.SendCommand("sub relay");
                    Dispatcher.Invoke(new Action(() => { RefreshOutputs(); }));
                }, "sub output");
            }));
        }

        #endregion Delegate Event Handlers

        #region Other Event Handlers

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) MouseDrag?.Invoke(sender, e);
        }

        /// <summary>
        /// A band or Inband change alters both which antennas are usable and which groups apply. An
        /// RX or TX antenna change alters only the groups. Invoke runs each refresh on the UI
        /// thread, whichever thread raised the change.
        /// </summary>
        private void Port_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Inband":
                case "Band":
                    Dispatcher.Invoke(new Action(() =>
                    {
                        RefreshAntennas();
                        RefreshOutputs();
                    }));
                    break;

                case "RXAnt":
                case "TXAnt":
                    Dispatcher.Invoke(new Action(() =>
                    {
                        RefreshOutputs();
                    }));
                    break;
            }
        }

        #endregion Other Event Handlers

        #region Public Methods

        public void RefreshAntennas()
        {
            buttonGrid.Children.Clear();
            buttonGrid.RowDefinitions.Clear();
            // Keeps the antennas usable on at least one of the two ports. Each of them gets one
            // equal star-height row below.
            List<Antenna> antennas = _device.AntennaList.Where(ant => ant.IsAvailable(_portA) || ant.IsAvailable(_portB)).ToList();

            for (int i = 0; i < antennas.Count; i++)
            {
                buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10, GridUnitType.Star) });
                AntennaDouble button = new AntennaDouble(antennas[i])
                {
                    Margin = new Thickness(2, 2, 2, 0)
                };
                Grid.SetRow(button, i);
                buttonGrid.Children.Add(button);
            }

            textNoAntenna.Visibility = antennas.Count > 0 ? Visibility.Hidden : Visibility.Visible;
            // With no antennas the panel is a fixed 230 high. Otherwise each button adds its
            // height plus 2 to a base of 94, so three buttons at height 35 give 94 + 3 × 37 = 205.
            Height = textNoAntenna.Visibility == Visibility.Visible ? 230 : 94 + antennas.Count * (_buttonHeight + 2);
        }

        public void RefreshOutputs()
        {
            int[] ants = new int[] { _portA.RXAnt, _portA.TXAnt, _portB.RXAnt, _portB.TXAnt };
            // One bit for each port's current band. Port A on band 3 and port B on band 5 give 8 |
            // 32 = 40, and both ports on the same band give a single bit.
            GroupBandType band = (GroupBandType)(1 << (int)_portA.Band | 1 << (int)_portB.Band);
            
            // Selects groups tied to any selected RX/TX antenna on either port, or band groups
            // covering either current band.
            var groups = _device.GroupList.Where(it =>
                    (it.Mode == GroupModeType.ANT && ants.Contains(it.Antenna)) ||
                    (it.Mode == GroupModeType.BAND && (it.Bands & band) > 0)).ToList();
            // Indexes of every matching group. Open windows whose group is not in this list are
            // closed below.
            int[] ixs = groups.Select(it => it.Index).ToArray();

            foreach (Group group in groups)
            {
                if (group.Mode == GroupModeType.ANT)
                {
                    var antenna = _device.FindAntennaByIndex(group.Antenna);
                    // An antenna group only gets a window if its antenna has an RX or TX bit on
                    // one of the current bands.
                    if ((antenna.RX & (int)band) == 0 && (antenna.TX & (int)band) == 0)
                    {
                        continue;
                    }
                }

                // A window opens at most once per group. It needs either two or more outputs, or a
                // single output with AllowNone, so that there is a choice to make.
                if (!_outputs.ContainsKey(group.Index) && group.Outputs.Any() &&
                    (group.Outputs.Count() > 1 || (group.Outputs.Count() == 1 && group.AllowNone)))
                {
                    OutputGroup output = new OutputGroup(_device, group);
                    output.Show();
                    _outputs.Add(group.Index, output);
                }
            }

            // The list is copied first because removing entries while enumerating the dictionary
            // would throw.
            var removelist = _outputs.Where(it => !ixs.Contains(it.Key)).ToArray();
            foreach (var item in removelist)
            {
                item.Value.Close();
                _outputs.Remove(item.Key);
            }
        }

        public void CloseOutputs()
        {
            // Positions are saved before the windows close, so moved windows keep their place when
            // they are recreated.
            SaveOutputs();
            foreach (var item in _outputs) item.Value.Close();
            _outputs.Clear();
        }

        public void SaveOutputs()
        {
            // Only windows flagged as moved are saved.
            OutputGroup[] groups = _outputs.Where(it => it.Value.LocationUpdated).Select(it => it.Value).ToArray();
            foreach (OutputGroup group in groups) group.SaveLocation();
        }

        #endregion Public Methods

        #region Scrollwheel stuff

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Each wheel step changes the height by 5, for example 35 to 40. The height is
                // held at a minimum of 30 and the buttons are rebuilt at the new size.
                _buttonHeight += (e.Delta > 0 ? 1 : -1) * 5;
                if (_buttonHeight < 30) _buttonHeight = 30;
                RefreshAntennas();
            }
        }

        #endregion Scrollwheel stuff

        /// <summary>
        /// The hook is installed once, here. Loaded installs it again only after Unloaded has
        /// removed it.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            _hotkeys = new Hotkeys();
            _hotkeys.KeyPressed += _hotkeys_KeyPressed;
            _hotkeys.HookKeyboard();
        }

        private void _hotkeys_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Hotkeys are ignored while the device is disconnected or Settings.Opened is set.
            if (_device.Connected && !Settings.Opened)
            {
                foreach (Antenna antenna in _device.AntennaList)
                {
                    // The match compares against the full KeyData, so modifiers must match too.
                    // Only the first matching antenna usable on either port is applied, and the
                    // break stops the search. Port A is chosen when the antenna is usable there,
                    // and port B only when it is not. The TX antenna is set while the port is
                    // transmitting, and the RX antenna otherwise.
                    if (antenna.Hotkey == (int)e.KeyData && (antenna.IsAvailable(_portA) || antenna.IsAvailable(_portB)))
                    {
                        if (antenna.IsAvailable(_portA))
                        {
                            if (_portA.TX) _portA.TXAnt = (byte)antenna.Index;
                            else _portA.RXAnt = (byte)antenna.Index;
                        }
                        else
                        {
                            if (_portB.TX) _portB.TXAnt = (byte)antenna.Index;
                            else _portB.RXAnt = (byte)antenna.Index;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A control loaded again takes back what Unloaded released and catches up on what it
        /// missed; on the first load all is still in place.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // An enabled timer means Unloaded has not run since the control last took its
            // resources.
            if (_timer.Enabled)
                return;
            _device.AntennaListUpdated += _device_AntennaListUpdated;
            _device.OutputReload += _device_OutputReload;
            _portA.PropertyChanged += Port_PropertyChanged;
            _portB.PropertyChanged += Port_PropertyChanged;
            _hotkeys.HookKeyboard();
            _timer.Start();
            // Rebuilds the tiles and windows to catch up on any band, antenna or list changes that
            // happened while the events were unhooked.
            RefreshAntennas();
            RefreshOutputs();
        }

        /// <summary>
        /// Unhooks the keyboard, the device and port events and stops the save timer.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _device.AntennaListUpdated -= _device_AntennaListUpdated;
            _device.OutputReload -= _device_OutputReload;
            _portA.PropertyChanged -= Port_PropertyChanged;
            _portB.PropertyChanged -= Port_PropertyChanged;
            _hotkeys.UnhookKeyboard();
            // Stopping the timer also clears Enabled, which tells the next Loaded to subscribe
            // again.
            _timer.Stop();
        }
    }
}
