/*
 * Binds the page's view to the settings view model passed in, so edits made here change that same
 * object.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsBasic.xaml
    /// </summary>
    public partial class SettingsBasic : Page
    {
        public SettingsBasic(Device device, SettingsViewModel settings)
        {
            InitializeComponent();
            this.DataContext = settings;
        }
    }
}
