/*
 * Binds this settings page's view to the shared settings view model and keeps a reference to that
 * model in a field.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    public partial class SettingsBandBCD : Page
    {
        private SettingsViewModel _settings;

        public SettingsBandBCD(Device device, SettingsViewModel settings)
        {
            _settings = settings;
            InitializeComponent();
            this.DataContext = settings;
        }
    }
}
