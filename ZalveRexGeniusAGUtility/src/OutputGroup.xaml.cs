/*
 * Shows one device's output group as a small draggable window, with one control per output stacked
 * top to bottom. Its position is read from a per-device registry subkey when it is built, and
 * written back by SaveLocation, which Close calls before letting the window shut. A global
 * keyboard hook is set up on Initialized and removed on Closed; it toggles outputs whose hotkey
 * matches the pressed key.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Forms;
using ZalveRex.Genius.AG.Utility.Classes;

namespace ZalveRex.Genius.AG.Utility
{
    public partial class OutputGroup : Window
    {
        private Client.Device _device;
        private Client.Group _group;
        private Hotkeys _hotkeys;

        public bool LocationUpdated { get; set; }

        /// <summary>
        /// Each access opens or creates a registry subkey named by the device serial number, so
        /// each device keeps its own panel positions. Callers close the key after use.
        /// </summary>
        internal RegistryKey _registry { get { return App.Registry.CreateSubKey(_device.SerialNumber); } }

        /// <summary>
        /// Stays false until Close runs, and Window_Closing cancels every close request while it is
        /// false. So only this class's Close, called through an OutputGroup reference, shuts the
        /// window.
        /// </summary>
        private bool closing = false;

        public OutputGroup(Client.Device device, Client.Group group)
        {
            _device = device;
            _group = group;

            InitializeComponent();

            Title = _group.Name;

            DataContext = group;

            try
            {
                string loc;
                using (RegistryKey key = _registry)
                    loc = (string)key.GetValue(string.Format("OutputGroup_{0}", _group.Index), null);
                Point spot = Point.Parse(loc);
                if (Helpers.OnScreen(spot))
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    // The stored point carries Top in X and Left in Y, the same order SaveLocation
                    // writes.
                    Top = spot.X;
                    Left = spot.Y;
                }
            }
            catch { }

            PopulateOutputs();
        }

        void PopulateOutputs()
        {
            int i = 0;

            foreach (var output in _group.Outputs)
            {
                // Rows are 30 px high on a 31 px pitch, so row i starts at 1 + 31i.
                Controls.Output o = new Controls.Output(_device, output) { Margin = new Thickness(1, 1 + i * 31, 1, 1), Height = 30 };
                mainGrid.Children.Add(o);
                i++;
            }
            
            // Height is 21 px plus 31 per row plus 1, so three outputs give 21 + 93 + 1 = 115.
            Height = 21 + i * 31 + 1;
        }

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !closing;
        }

        public new void Close()
        {
            SaveLocation();
            closing = true;
            base.Close();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            LocationUpdated = true;
        }

        public void SaveLocation()
        {
            // Runs on the window's dispatcher, so this can be called from any thread. Clearing
            // LocationUpdated marks the stored position as current.
            Dispatcher.Invoke(() =>
            {
                LocationUpdated = false;
                using (RegistryKey key = _registry)
                    key.SetValue(string.Format("OutputGroup_{0}", _group.Index), new Point(Top, Left).ToString(CultureInfo.InvariantCulture));
            });
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            _hotkeys = new Hotkeys();
            _hotkeys.KeyPressed += _hotkeys_KeyPressed;
            _hotkeys.HookKeyboard();
        }

        private void _hotkeys_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            foreach (var output in _group.Outputs)
            {
                // KeyData includes modifier flags, so a hotkey must match the key and its
                // modifiers together. Every output that shares the code toggles.
                if (output.Hotkey == (int)e.KeyData) output.IsActive = !output.IsActive;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _hotkeys.UnhookKeyboard();
        }
    }
}
