/*
 * Lets the user pick the bands a group covers from a multi-select list, preselected from the
 * group's Bands flags. Accept rebuilds the flags from scratch with one bit per selected item.
 * Closing without Accept leaves the group unchanged.
 */
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows;
using System.Windows.Input;
using static ZalveRex.Genius.AG.Utility.Views.SettingsViewModel;

namespace ZalveRex.Genius.AG.Utility
{
    public partial class SettingsOutputBand : Window
    {
        SettingsViewModel _settings;

        SettingsViewModel.OutputGroup _group;

        public SettingsOutputBand(SettingsViewModel settings, SettingsViewModel.OutputGroup group)
        {
            _settings = settings;
            _group = group;

            InitializeComponent();

            foreach (Band band in settings.Bands)
            {
                int mask = 1 << band.Index;
                bandList.Items.Add(band.Name);
                if (((int)group.Bands & mask) > 0) bandList.SelectedItems.Add(band.Name);
            }

            bandList.Focus();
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
            _group.Bands = Client.GroupBandType.BAND_Undefined;

            foreach (var selectedItem in bandList.SelectedItems)
            {
                int index = bandList.Items.IndexOf(selectedItem);
                if (index < 0) continue;

                // The bit is the item's position in the list, not Band.Index, so the two agree
                // only while settings.Bands is ordered by Index from zero. Selecting the third
                // entry sets bit 2, value 4.
                int mask = 1 << index;
                _group.Bands |= (Client.GroupBandType)(mask);
            }

            DialogResult = true;
        }
    }
}
