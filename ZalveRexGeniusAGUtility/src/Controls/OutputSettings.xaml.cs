/*
 * Edits one output item: relays and hotkey are set through modal dialogs, and deletion is reported
 * to the parent through an event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    using ZalveRex.Genius.AG.Utility.Views;

    /// <summary>
    /// Interaction logic for OutputSettings.xaml
    /// </summary>
    public partial class OutputSettings : UserControl
    {
        private SettingsViewModel.OutputItem _output;
        public event RoutedEventHandler OnDelete;

        public OutputSettings(SettingsViewModel.OutputItem output)
        {
            _output = output;
            InitializeComponent();
            this.DataContext = _output;
            // Green marks an assigned hotkey; 0 means none.
            hotkey.Foreground = _output.Hotkey > 0 ? Brushes.Green : Brushes.DimGray;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OutputRelays(_output);
            if (dlg.ShowDialog() == true)
            {
                foreach (var relay in dlg.Relays)
                {
                    // Relays are numbered from 1, so relay 3 sets bit 2; mask and state both take
                    // the same value.
                    _output.Mask[relay.RelayNo - 1] = relay.State;
                    _output.State[relay.RelayNo - 1] = relay.State;
                }
                // Raised once after all bits are written, not once per relay.
                _output.RaiseRelaysChanged();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The output item is passed as the sender so the handler knows which entry to remove.
            OnDelete?.Invoke(_output, e);
        }

        private void Hotkey_Click(object sender, RoutedEventArgs e)
        {
            var frm = new frmSetKey(_output, new System.Collections.Generic.List<SettingsViewModel.OutputItem>());
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The key code and modifier flags are OR-ed into one int.
                _output.Hotkey = (int)frm.Key | (int)frm.Modifiers;
            }
            // The colour is refreshed even when the dialog is cancelled.
            hotkey.Foreground = _output.Hotkey > 0 ? Brushes.Green : Brushes.DimGray;
        }
    }
}
