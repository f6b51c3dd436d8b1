/*
 * A clickable antenna tile that lets one antenna be chosen for either of a device's first two
 * ports. The tile binds to one view model for itself and one for each port. A click sets the
 * antenna's index as the chosen port's TX antenna when that port is transmitting or Ctrl is held,
 * and as its RX antenna otherwise. All three view models are disposed when the button unloads.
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
    public partial class AntennaDouble : UserControl
    {
        private Client.Device _device;
        private Client.Port _portA;
        private Client.Port _portB;
        private Client.Antenna _antenna;

        private AntennaDoubleViewModel _view;
        private AntennaSingleViewModel _viewA;
        private AntennaSingleViewModel _viewB;

        public AntennaDouble(Client.Antenna antenna)
        {
            _device = antenna.Device;
            // Indexes 0 and 1 assume the device lists at least two ports; port A is always the
            // first and port B the second.
            _portA = _device.PortList[0];
            _portB = _device.PortList[1];
            _antenna = antenna;
            InitializeComponent();
            DataContext = _view = new AntennaDoubleViewModel(antenna, _portA, _portB);
            portA.DataContext = _viewA = new AntennaSingleViewModel(antenna, _portA);
            portB.DataContext = _viewB = new AntennaSingleViewModel(antenna, _portB);
        }

        private void Button_Unloaded(object sender, RoutedEventArgs e)
        {
            _view.Dispose();
            _viewA.Dispose();
            _viewB.Dispose();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string port = (string)(sender as Button).Tag;
            Client.Port prt = null;
            switch (port)
            {
                case "A": prt = _portA; break;
                case "B": prt = _portB; break;
                default:
                    // Any tag other than "A" or "B" goes to port A when its view model reports the
                    // antenna available, and to port B otherwise.
                    prt = _viewA.IsAvailable ? _portA : _portB;
                    break;
            }

            // Holding Ctrl sets the TX antenna even when the port is receiving, so a TX antenna
            // can be picked ahead of transmitting.
            if (prt.TX || Keyboard.Modifiers == ModifierKeys.Control) prt.TXAnt = (byte)_antenna.Index;
            else prt.RXAnt = (byte)_antenna.Index;
        }

        private void portB_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a released right button acts, so a right-click on the port B part assigns the
            // antenna straight to port B with the same TX/RX rule as a click.
            if (e.ChangedButton == MouseButton.Right && e.ButtonState == MouseButtonState.Released)
            {
                if (_portB.TX || Keyboard.Modifiers == ModifierKeys.Control) _portB.TXAnt = (byte)_antenna.Index;
                else _portB.RXAnt = (byte)_antenna.Index;
            }
        }
    }
}
