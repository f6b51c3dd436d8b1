/*
 * Shows one client output as the DataContext, and its button flips that output's IsActive flag.
 */
using System.Windows;
using System.Windows.Controls;

using ZalveRex.Genius.AG.Client;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    /// <summary>
    /// Interaction logic for Output.xaml
    /// </summary>
    public partial class Output : UserControl
    {
        private Device _device;
        /// <summary>
        /// Client.Output names the client type, since this control is itself called Output.
        /// </summary>
        private Client.Output _output;

        public Output(Device device, Client.Output output)
        {
            _device = device;
            _output = output;

            InitializeComponent();

            this.DataContext = output;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _output.IsActive = !_output.IsActive;
        }
    }
}
