/*
 * Shows a grid of numbered relay indicators in one of two modes. Built from a Device, it restores
 * a saved window position from the device's registry subkey, mirrors the device's OutputRelay
 * states, refreshes them whenever that property changes, and hides Save and Cancel. Built from an
 * OutputItem, it shows that item's mask-and-state bits as a dialog that Save closes with a true
 * result. Moving the window only sets LocationUpdated, and the position is written when
 * SaveLocation is called.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Controls;
using ZalveRex.Genius.AG.Utility.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interaction logic for OutputRelays.xaml
    /// </summary>
    public partial class OutputRelays : Window
    {
        private Device _device;
        /// <summary>
        /// Three rows of sixteen give relay numbers 1 to 48.
        /// </summary>
        private const int Rows = 3;
        private SettingsViewModel.OutputItem _output;

        /// <summary>
        /// Each access opens or creates a subkey named after the device serial number; callers close
        /// it after use.
        /// </summary>
        internal RegistryKey _registry => App.Registry.CreateSubKey(_device.SerialNumber);
        public List<OutputRelay> Relays { get; set; }
        public bool LocationUpdated{ get; set; }

        #region Constructors

        public OutputRelays()
        {
            Relays = new List<OutputRelay>();
        }

        public OutputRelays(Device device) : this()
        {
            _device = device;

            InitializeComponent();

            // Any exception while reading or parsing the saved position is swallowed, and the
            // window keeps its default startup location.
            try
            {
                string data;
                using (RegistryKey key = _registry)
                    data = (string)key.GetValue("OutputRelays", null);
                var pos = Point.Parse(data);

                WindowStartupLocation = WindowStartupLocation.Manual;
                // The stored point keeps Top in X and Left in Y, the same order SaveLocation
                // writes.
                Top = pos.X;
                Left = pos.Y;
            }
            catch { }

            PopulateOutputs();
            RefreshOutputs();
            _device.PropertyChanged += _device_PropertyChanged;
            // The device outlives this window, so the handler goes with it.
            Closed += (ss, ee) => _device.PropertyChanged -= _device_PropertyChanged;

            btnSave.Visibility = btnCancel.Visibility = Visibility.Hidden;
        }

        public OutputRelays(SettingsViewModel.OutputItem output)
            : this()
        {
            _output = output;

            InitializeComponent();

            // Populate the outputs and set button states
            PopulateOutputs();
            PopulateButtons();
        }
        #endregion

        private void PopulateOutputs()
        {
            for (int row = 0; row < Rows; row++)
                for (int column = 0; column < 16; column++)
                {
                    // Numbers run across each row from 1, so row 1, column 0 is relay 17. Columns
                    // 8 and up get 5 extra pixels, splitting each row into two banks of eight.
                    var relay = new OutputRelay(column + 1 + 16 * row)
                    {
                        Margin = new Thickness(column * 25 + (column >= 8 ? 5 : 0), row * 30, 0, 0),
                    };
                    mainGrid.Children.Add(relay);
                    Relays.Add(relay);
                }

            Height = 107;
        }

        private void PopulateButtons()
        {
            for (int row = 0; row < Rows; row++)
                for (int column = 0; column < 16; column++)
                {
                    int rn = row * 16 + column;
                    // A relay shows as on only where both its mask bit and state bit are set. The
                    // index rn is zero-based, from 0 to 47, so Mask and State must hold at least
                    // 48 bits.
                    var relayState = _output.Mask[rn] && _output.State[rn];
                    var relay = new OutputRelay(rn + 1, relayState)
                    {
                        Margin = new Thickness(column * 25 + (column >= 8 ? 5 : 0), row * 30, 0, 0),
                    };

                    mainGrid.Children.Add(relay);
                    Relays.Add(relay);
                }

            // The dialog mode is taller than the device mode's 107.
            Height = 137;
        }

        private void RefreshOutputs()
        {
            foreach (var relay in mainGrid.Children.OfType<OutputRelay>())
            {
                // RelayNo starts at 1, so it is shifted down by one to index the device's
                // OutputRelay array. That array must cover every shown relay. This runs only in
                // device mode, where _device is set.
                relay.SetRelay(_device.OutputRelay[relay.RelayNo - 1]);
            }
        }

        #region Device events and actions
        private void _device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_device.OutputRelay):
                    // Invoke runs the refresh on the window's thread, where the grid's controls
                    // can be updated.
                    Dispatcher.Invoke(() => RefreshOutputs());
                    break;
            }
        }

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        #endregion

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // This only flags the move; nothing is written until SaveLocation runs.
            LocationUpdated = true;
        }

        public void SaveLocation()
        {
        // Top and Left are read on the window's thread, and the flag is cleared before the key is
        // written.
        Dispatcher.Invoke(() =>
            {
                LocationUpdated = false;
                using (RegistryKey key = _registry)
                    key.SetValue("OutputRelays", new Point(Top, Left).ToString(CultureInfo.InvariantCulture));
            }); 
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog. The button is hidden in
            // device mode.
            DialogResult = true;
        }

    }
}
