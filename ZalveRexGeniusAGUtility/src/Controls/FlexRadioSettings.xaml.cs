/*
 * A settings panel for the FlexRadio link of one port. Its header names the port, its fields bind
 * to the given flex settings, and the list of radios to choose from comes from the device's
 * FlexRadioList.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    public partial class FlexRadioSettings : UserControl
    {
        private Device _device;
        private SettingsViewModel.Flex _flex;

        public FlexRadioSettings(Device device, SettingsViewModel.Flex flex, string port)
        {
            _device = device;
            _flex = flex;
            InitializeComponent();
            header.Header = "FlexRadio Integration - Port " + port;
            DataContext = _flex;
            flexRadios.ItemsSource = _device.FlexRadioList;
        }
    }
}
