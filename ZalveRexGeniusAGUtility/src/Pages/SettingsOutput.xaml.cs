/*
 * Binds the page to the settings view model and opens the detailed output editor as a modal
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsOutput.xaml
    /// </summary>
    public partial class SettingsOutput : Page
    {
        private SettingsViewModel _settings;

        public SettingsOutput(Device device, SettingsViewModel settings)
        {
            _settings = settings;
            InitializeComponent();
            this.DataContext = settings;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This is a window class with the same name in the parent namespace; it gets the same
            // view model instance, so its edits land there.
            var dlg = new ZalveRex.Genius.AG.Utility.SettingsOutput(_settings);
            dlg.ShowDialog();
        }
    }
}
