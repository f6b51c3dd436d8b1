/*
 * Binds one band row to the view model's band whose Index matches the given index, and locks the
 * row for index 0.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    /// <summary>
    /// Interaction logic for BandSettings.xaml
    /// </summary>
    public partial class BandSettings : UserControl
    {
        private SettingsViewModel _settings;
        private int _index;
        private SettingsViewModel.Band _band;

        public BandSettings(SettingsViewModel settings, int index)
        {
            _settings = settings;
            _index = index;
            InitializeComponent();
            // Yields null, which leaves the bindings empty, when no band has that index.
            this.DataContext = _band = _settings.Bands.FirstOrDefault(it => it.Index == _index);
            this.IsEnabled = index > 0;
            // Hidden rather than Collapsed, so the index 0 row keeps its layout width.
            order.Visibility = index > 0 ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
