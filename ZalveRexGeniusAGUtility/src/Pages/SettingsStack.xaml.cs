/*
 * Binds the page to the settings view model and fills the stack device list from the device's
 * AGList.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsStack.xaml
    /// </summary>
    public partial class SettingsStack : Page
    {
        public SettingsStack(Device device, SettingsViewModel settings)
        {
            InitializeComponent();
            this.DataContext = settings;
            stackDevices.ItemsSource = device.AGList;
        }
    }
}
