/*
 * A clickable antenna tile for one port, bound to a view model that is disposed when the button
 * unloads. A click sets the antenna's index as the port's TX antenna when the port is transmitting
 * or Ctrl is held, and as its RX antenna otherwise.
 */
using DevExpress.Xpf.Editors;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Views;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    public partial class AntennaSingle : UserControl
    {
        private Client.Device _device;
        private Client.Port _port;
        private Client.Antenna _antenna;

        private AntennaSingleViewModel _view;

        public AntennaSingle(Client.Antenna antenna, Client.Port port)
        {
            _device = antenna.Device;
            _port = port;
            _antenna = antenna;
            InitializeComponent();
            DataContext = _view = new AntennaSingleViewModel(antenna, port);
        }

        private void Button_Unloaded(object sender, RoutedEventArgs e)
        {
            _view.Dispose();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Ctrl forces the TX choice even while the port is receiving.
            if (_port.TX || Keyboard.Modifiers == ModifierKeys.Control)
            {
                _port.TXAnt = (byte)_antenna.Index;
            }
            else
            {
                _port.RXAnt = (byte)_antenna.Index;
            }
        }
    }
}
