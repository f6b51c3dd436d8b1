/*
 * Fills the page's antenna stack with one AntennaSettings control per antenna in the settings
 * model. Each control gets the shared settings object and the antenna's index, so edits made in
 * any control land in that one model.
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
    /// Interaction logic for SettingsAntennas.xaml
    /// </summary>
    public partial class SettingsAntennas : Page
    {
        public SettingsAntennas(Device device, SettingsViewModel settings)
        {
            InitializeComponent();

            // Controls are added in the same order as settings.Antennas, and nothing is added when
            // the list is empty.
            foreach(SettingsViewModel.Antenna it in settings.Antennas)
            {
                antennaStack.Children.Add(new AntennaSettings(settings, it.Index));
            }
        }
    }
}
