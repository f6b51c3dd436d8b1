/*
 * Edits which bands an antenna may use for transmit, receive and in-band, with one row per band.
 * Each band owns bit Index of the antenna's TX, RX and Inband masks. The rows are built from those
 * masks, and Accept rebuilds the masks from the rows.
 */
using ZalveRex.Genius.AG.Utility.Controls;
using ZalveRex.Genius.AG.Utility.Views;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static ZalveRex.Genius.AG.Utility.Views.SettingsViewModel;

namespace ZalveRex.Genius.AG.Utility
{
    public partial class SettingsAntenna : Window
    {
        SettingsViewModel _settings;
        Antenna _antenna;

        public SettingsAntenna(SettingsViewModel settings, Antenna antenna)
        {
            _settings = settings;
            _antenna = antenna;

            InitializeComponent();

            foreach (Band b in settings.Bands)
            {
                int band = 1 << b.Index;
                stack.Children.Add(new AntennaBandSettings(b.Name, (antenna.TX & band) > 0, (antenna.RX & band) > 0, (antenna.Inband & band) > 0) { Tag = b });
            }
        }

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonAccept_Click(object sender, RoutedEventArgs e)
        {
            // All three masks are cleared first so that unticked bands drop out, and only ticked
            // rows set their bit. Closing without Accept leaves the antenna unchanged.
            _antenna.TX = _antenna.RX = _antenna.Inband = 0;
            foreach (var control in stack.Children.OfType<AntennaBandSettings>())
            {
                Band b = (Band)control.Tag;
                // The cast to 16 bits means indexes 0 to 15 map into the masks, while indexes from
                // 16 up give 0.
                ushort band = (ushort)(1 << b.Index);
                if (control.TX) _antenna.TX |= band;
                if (control.RX) _antenna.RX |= band;
                if (control.Inband) _antenna.Inband |= band;
            }
            DialogResult = true;
        }
    }
}
