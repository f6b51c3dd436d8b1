/*
 * Binds the page to the settings model and adds one FlexRadioSettings control for each device
 * port. Each control gets the device, the Flex entry at the same position, and a port label.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Controls;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsBandFLEX.xaml
    /// </summary>
    public partial class SettingsBandFLEX : Page
    {
        public SettingsBandFLEX(Device device, SettingsViewModel settings)
        {
            InitializeComponent();
            DataContext = settings;

            // Flexs is indexed by port position, so it must hold at least PortCount entries or the
            // indexer throws.
            for(int x = 0; x < device.PortCount; x++)
            {
                // The first port is labelled "A" and every later port "B"; for example, PortCount
                // 2 gives "A" and then "B".
                stack.Children.Add(new FlexRadioSettings(device, settings.Flexs[x], x == 0?"A":"B"));
            }
        }
    }
}
