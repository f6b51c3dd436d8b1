/*
 * Presents one port of a device as a stack of antenna buttons with source and band menus. It keeps
 * one floating OutputGroup window open for each output group that applies to the port's current
 * antennas and band. Device and port events are moved onto the UI thread and lead into
 * RefreshAntennas and RefreshOutputs. A keyboard hook picks antennas by hotkey, and a timer saves
 * windows that were moved. Unloaded releases the subscriptions, the hook and the timer, and Loaded
 * takes them back.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Interfaces;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Views;
using Forms = System.Windows.Forms;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    /// These all handle device events and object management
    
    /// <summary>
    /// Interaction logic for DeviceSingle.xaml
    /// </summary>
    public partial class DeviceSingle : UserControl, IDeviceControl
    {
        private Device _device;
        private Port _port;
        private PortViewModel _view;
        /// <summary>
        /// Holds the open output windows keyed by group Index. RefreshOutputs adds and removes
        /// entries, and CloseOutputs empties it.
        /// </summary>
        private Dictionary<int, OutputGroup> _outputs;
        private Hotkeys _hotkeys;
        private Timer _timer;

//This Initiialization and resource manipulation
//----------------------
        public DeviceSingle(Device device, int port)
        {
            _device = device;
            //Port selection
            _port = device.PortList[port - 1];
            
            //For output windows
            _outputs = new Dictionary<int, OutputGroup>();

            InitializeComponent();

            //Set the context for PortSelector items
            this.titleLabel.DataContext = device;
            // Unloaded disposes this view model, which is why Loaded builds a new one.
            this.DataContext = _view = new PortViewModel(_port);
            
            // Each item is tagged with its own enum value, so sourceMenuItem_Click can cast the
            // tag and assign it directly.
            foreach (PortBandSourceType sourceType in Enum.GetValues(typeof(PortBandSourceType)))
            {
                if (sourceType == PortBandSourceType.TCI)
                    continue;
                MenuItem item = new MenuItem() { Header = sourceType, Tag = sourceType };
                item.Click += sourceMenuItem_Click;
                sourceContext.Items.Add(item);
            }

            foreach (Band band in device.BandList)
            {
                // The tag is the band Index cast to PortBandType, so it can be compared with
                // _port.Band and assigned to it.
                MenuItem item = new MenuItem() { Header = band.Name, Tag = (PortBandType)band.Index };
                item.Click += bandMenuItem_Click;
                bandContext.Items.Add(item);
            }

            RefreshAntennas();
            RefreshOutputs();

            _device.AntennaListUpdated += _device_AntennaListUpdated;
            _device.OutputReload += _device_OutputReload;

            _port.PropertyChanged += Port_PropertyChanged; //Antenna and Band changes both trigger output refresh
            
            // Every second, windows whose location changed are saved, on the UI thread that owns
            // them and the dictionary; exceptions are swallowed so a failed save is tried again on
            // the next tick.
            _timer = new Timer(1000) { AutoReset = true, Enabled = true };
            _timer.Elapsed += (ss, ee) =>
            {
                try
                {
                    this.Dispatcher.Invoke(SaveOutputs);
                }
                catch { }
            };
        }
//
        private void _device_AntennaListUpdated(Device device)
        {
            RefreshAntennas();
        }
//
        private void _device_OutputReload(Device device)
        {
            // Closing the windows first saves their positions. The reply to "sub output" then
            // sends "sub relay" and rebuilds the windows, so they reopen only after the device
            // answers.
            this.Dispatcher.Invoke(() =>
            {
                this.CloseOutputs();
                _device.SendReplyCommand((seq, resp_val, s) =>
                {
                    _device.SendCommand("sub relay");
                    this.Dispatcher.Invoke(() =>
                    {
                        RefreshOutputs();
                    });
                }, "sub output");
            });
        }
//
        private void Port_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Inband and Band changes can alter which antennas are available and which band groups
            // apply, so both lists are rebuilt. Antenna changes only affect antenna groups.
            // Dispatcher.Invoke runs the work on the UI thread, whichever thread raised the event.
            switch (e.PropertyName)
            {
                case "Inband":
                case "Band":
                    this.Dispatcher.Invoke(() =>
                    {
                        RefreshAntennas();
                        RefreshOutputs();
                    });
                    break;
                case "RXAnt":
                case "TXAnt":
                    this.Dispatcher.Invoke(() =>
                    {
                        RefreshOutputs();
                    });
                    break;
            }
        }
//
        private static int _buttonHeight = 35;
        /// <summary>
        /// Rebuilds the grid from scratch with one star-sized row per antenna available to this
        /// port. It then sets the height to 200 when none are available, or else to 64 plus
        /// _buttonHeight + 2 per antenna: three antennas at 35 give 64 + 3 × 37 = 175.
        /// _buttonHeight is static, so every DeviceSingle shares it.
        /// </summary>
        public void RefreshAntennas()
        {
            buttonGrid.Children.Clear();
            buttonGrid.RowDefinitions.Clear();
            
            List<Antenna> antennas = _port.Device.AntennaList.Where(ant => ant.IsAvailable(_port)).ToList();
            
            //Add antenna rows
            for (int i = 0; i < antennas.Count; i++)
            {
                buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10, GridUnitType.Star) });
                
                AntennaSingle asg = new AntennaSingle(antennas[i], _port) { Margin = new Thickness(2, 2, 2, 0) };
                Grid.SetRow(asg, i);
                
                buttonGrid.Children.Add(asg);
            }

            textNoAntenna.Visibility = antennas.Count > 0 ? Visibility.Hidden : Visibility.Visible;

            this.Height = textNoAntenna.Visibility == Visibility.Visible ? 200 : 64 + (antennas.Count * (_buttonHeight + 2));
        }
        public void RefreshOutputs()
        {
            //Get output groups for antennas
            int[] ants = new int[] { _port.RXAnt, _port.TXAnt };
            // The band becomes a bit flag to test against each group's Bands mask; band index 3
            // gives 1 << 3 = 8.
            GroupBandType band = (GroupBandType)(1 << (int)_port.Band);

            // && binds tighter than ||, so a group applies in two separate cases: it is an antenna
            // group for the current RX or TX antenna, or it is a band group whose mask holds the
            // current band.
            List<Group> groups = _device.GroupList.Where(it => (it.Mode == GroupModeType.ANT) && ants.Contains(it.Antenna) ||
                                                               (it.Mode == GroupModeType.BAND) && (it.Bands & band) > 0).ToList();
            int[] ixs = groups.Select(it => it.Index).ToArray();
            
            //Add missing windows
            foreach (Group g in groups)
            {
                // A window opens only for a group not yet shown that offers a real choice. That
                // means two or more outputs, or a single output when AllowNone lets it be switched
                // off.
                if (!_outputs.ContainsKey(g.Index) && g.Outputs.Any() && (g.Outputs.Count() > 1 || g.Outputs.Count() == 1 && g.AllowNone))
                {
                    OutputGroup og = new OutputGroup(_device, g);

                    og.Show();
                    _outputs.Add(g.Index, og);
                }   
            }

            //Remove obsolete windows
            KeyValuePair<int, OutputGroup>[] remove = _outputs.Where(it => !ixs.Contains(it.Key)).ToArray();
            // Windows whose group no longer applies are closed and dropped. The pairs were copied
            // to an array first because the dictionary cannot change while it is being enumerated.
            foreach (var item in remove)
            {
                item.Value.Close();
                _outputs.Remove(item.Key);
            }
        }
        /// <summary>
        /// Positions are saved before the windows close. The dictionary is then emptied so the next
        /// RefreshOutputs opens new windows.
        /// </summary>
        public void CloseOutputs()
        {
            SaveOutputs();
            foreach (var item in _outputs)
                item.Value.Close();
            _outputs.Clear();
        }
        /// <summary>
        /// Only windows that report LocationUpdated are saved. This runs from both the timer and
        /// CloseOutputs.
        /// </summary>
        public void SaveOutputs()
        {
            OutputGroup[] windows = _outputs.Where(it => it.Value.LocationUpdated).Select(it => it.Value).ToArray();
            foreach (OutputGroup og in windows)
                og.SaveLocation();
        }
//-----------------------
// Source and band buttons
//-----------------------
        //Source Events
        private void buttonSource_Click(object sender, RoutedEventArgs e)
        {
            (sourceContext.Items[0] as MenuItem).FontWeight = _port.Auto ? FontWeights.Bold : FontWeights.Regular;
            // The item whose tag equals the current Source is checked. The bold first item is the
            // first enum value left once TCI is skipped.
            foreach (MenuItem c in sourceContext.Items)
                c.IsChecked = _port.Source.Equals(c.Tag);

            sourceContext.Placement = PlacementMode.Bottom;
            sourceContext.PlacementTarget = sender as Button;
            sourceContext.IsOpen = true;
        }
        private void sourceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _port.Source = (PortBandSourceType)((sender as MenuItem).Tag);
        }
//
        //Band Events
        private void buttonBand_Click(object sender, RoutedEventArgs e)
        {
            // The band menu opens only while the source is MANUAL, and bandMenuItem_Click repeats
            // that check before it sets a band.
            if (_port.Source == PortBandSourceType.MANUAL)
            {
                foreach (MenuItem item in bandContext.Items) item.IsChecked = _port.Band.Equals(item.Tag);
                bandContext.Placement = PlacementMode.Bottom;
                bandContext.PlacementTarget = sender as Button;
                bandContext.IsOpen = true;
            }
        }
        private void bandMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_port.Source == PortBandSourceType.MANUAL) _port.Band = (PortBandType)((sender as MenuItem).Tag);
        }
//
        //This function disables the right click menu
        private void blockContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }
//------------------------------------
//Window handling events
//------------------------------------
        public event MouseButtonEventHandler MouseDrag;
        /// <summary>
        /// Only left-button presses are passed on to whoever subscribes to MouseDrag.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Allows window to drag
            if (e.ChangedButton == MouseButton.Left) MouseDrag?.Invoke(sender, e);
        }
        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            //Re-size buttons
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Each wheel event moves the height by 5 in the wheel's direction, whatever the
                // size of Delta. For example, 35 drops to 30 and is then held at the floor of 30.
                _buttonHeight = _buttonHeight + ((e.Delta > 0 ? 1 : -1) * 5);
                if (_buttonHeight < 30) _buttonHeight = 30;
                RefreshAntennas();
            }
        }
//----------------------
// Hotkey action
//----------------------
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            _hotkeys = new Hotkeys();
            _hotkeys.KeyPressed += _hotkeys_KeyPressed;
            _hotkeys.HookKeyboard();
        }
        private void _hotkeys_KeyPressed(object sender, Forms.KeyEventArgs e)
        {
            // Keys are ignored while the device is disconnected or Settings is open. The first
            // available antenna whose Hotkey equals KeyData, modifiers included, becomes the TX
            // antenna while the port transmits and the RX antenna otherwise.
            if (_device.Connected && !Settings.Opened)
            {
                foreach (Antenna ant in _device.AntennaList)
                {
                    if (ant.Hotkey == (int)e.KeyData && ant.IsAvailable(_port))
                    {
                        if (_port.TX) _port.TXAnt = (byte)ant.Index;
                        else _port.RXAnt = (byte)ant.Index;

                        return;
                    }
                }
            }
        }
//
        // A control loaded again takes back what Unloaded released and catches up on what it
        // missed; on the first load all is still in place.
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer starts out enabled and only Unloaded stops it, so a running timer means
            // every subscription is still in place.
            if (_timer.Enabled)
                return;
            _device.AntennaListUpdated += _device_AntennaListUpdated;
            _device.OutputReload += _device_OutputReload;
            _port.PropertyChanged += Port_PropertyChanged;
            this.DataContext = _view = new PortViewModel(_port);
            _hotkeys.HookKeyboard();
            _timer.Start();
            RefreshAntennas();
            RefreshOutputs();
        }
//
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _device.AntennaListUpdated -= _device_AntennaListUpdated;
            _device.OutputReload -= _device_OutputReload;
            _port.PropertyChanged -= Port_PropertyChanged;

            _view.Dispose();

            _hotkeys.UnhookKeyboard();
            _timer.Stop();
        }
    }
}
