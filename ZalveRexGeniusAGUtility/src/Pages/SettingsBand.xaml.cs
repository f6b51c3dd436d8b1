/*
 * Fills the page's band stack with one BandSettings control per band in the settings model. Each
 * control gets the shared settings object and the band's index, so every control edits the same
 * model.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Controls;
using ZalveRex.Genius.AG.Utility.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsBand.xaml
    /// </summary>
    public partial class SettingsBand : Page
    {
        public SettingsBand(Device device, SettingsViewModel settings)
        {
            InitializeComponent();

            // Controls follow the order of settings.Bands, and the stack stays empty when there
            // are no bands.
            foreach(SettingsViewModel.Band it in settings.Bands)
            {
                bandStack.Children.Add(new BandSettings(settings, it.Index));
            }
        }
    }
}
