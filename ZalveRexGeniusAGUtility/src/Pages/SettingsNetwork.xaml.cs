/*
 * Sets the settings view model as the page's data context, so the page's bindings resolve against
 * that one object.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsNetwork.xaml
    /// </summary>
    public partial class SettingsNetwork : Page
    {
        public SettingsNetwork(Device device, SettingsViewModel settings)
        {
            InitializeComponent();
            this.DataContext = settings;
        }
    }
}
