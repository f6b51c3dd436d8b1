/*
 * Binds the page to the settings model and keeps a reference to it in a field.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsBandP2P.xaml
    /// </summary>
    public partial class SettingsBandP2P : Page
    {
        private SettingsViewModel _settings = null;
        public SettingsBandP2P(Device device,SettingsViewModel settings)
        {
            // The field is set before InitializeComponent, so the model is already stored when the
            // XAML is loaded.
            _settings = settings;

            InitializeComponent();
            // Controls in the page bind directly against the SettingsViewModel properties.
            DataContext = settings;
        }


    }
}
