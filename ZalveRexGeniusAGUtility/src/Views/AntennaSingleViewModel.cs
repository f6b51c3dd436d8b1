/*
 * Shows one antenna's state for one port, such as whether the port receives or transmits on it and
 * whether the port's current band allows it. A second port on the same device is tracked so the
 * view can also show the other port's use of the antenna. Every flag is computed live from the
 * client objects. Change events from the antenna, the port and the other port are turned into
 * change notices for only the flags that depend on them. Dispose must be called to detach these
 * handlers, or the client objects keep this view model reachable.
 */
using DevExpress.Xpf.Core;
using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Controls;
using System;
using System.Linq;
using WF = System.Windows.Forms;

namespace ZalveRex.Genius.AG.Utility.Views
{
    public class AntennaSingleViewModel : ObservableObject, IDisposable
    {
        public Antenna _antenna;
        public Port _port;
        public Device _device;
        /// <summary>
        /// Other port of the same device, or null when the device has only one port.
        /// </summary>
        public Port _portAlt;

        public string Name { get { return _antenna.Name; } }
        /// <summary>
        /// This is false whenever the port is inhibited, even if RXAnt still matches.
        /// </summary>
        public bool IsRX { get { return !_port.Inhibit && _port.RXAnt == _antenna.Index; } }
        public bool IsTX { get { return !_port.Inhibit && _port.TXAnt == _antenna.Index; } }
        public bool PTT { get { return _port.TX; } }
        public bool IsAvailable
        {
            get
            {
                if(_port.Inhibit)
                    return false;
                int mask = 0x01 << (int)_port.Band;
                // Band decides the bit, so band 3 gives mask 0x08. The antenna needs the TX bit
                // while the port transmits and the RX bit otherwise. Also, either neither the port
                // nor the antenna is in-band for this band, or both are. An in-band antenna on a
                // port that is not in-band fails this test, and so does the reverse.
                return (!PTT && (_antenna.RX & mask) > 0 || PTT && (_antenna.TX & mask) > 0) && (!(_port.Inband || (_antenna.Inband & mask) != 0) || _port.Inband && (_antenna.Inband & mask) > 0);
            }
        }
        public bool IsTXAvailable
        {
            get
            {
                if(_port.Inhibit)
                    return false;
                int mask = 0x01 << (int)_port.Band;
                // This matches IsAvailable but always tests the TX bit, whatever the current PTT
                // state.
                return (_antenna.TX & mask) > 0 && (!(_port.Inband || (_antenna.Inband & mask) != 0) || _port.Inband && (_antenna.Inband & mask) > 0);
            }
        }
        /// <summary>
        /// True when the other port is transmitting on this antenna, or receiving on it while not
        /// transmitting. It is false when there is no other port, because null never equals true or
        /// false.
        /// </summary>
        public bool IsAlt { get { return _portAlt?.TX == true && _portAlt?.TXAnt == _antenna.Index || _portAlt?.TX == false && _portAlt?.RXAnt == _antenna.Index; } }
        public bool IsAltPTT { get { return _portAlt?.TX == true; } }
        public bool IsAccessible
        {
            get
            {
                int mask = 0x01 << (int)_port.Band;
                // Only the band's RX and TX bits are checked; inhibit and in-band state are
                // ignored.
                return (_antenna.TX & mask) > 0 || (_antenna.RX & mask) > 0;
            }
        }
        public bool Inhibit { get { return _port.Inhibit; } }
        public AntennaSingleViewModel(Antenna antenna, Port port)
        {
            _antenna = antenna;
            _antenna.PropertyChanged += _antenna_PropertyChanged;
            _device = antenna.Device;
            _port = port;
            _port.PropertyChanged += _port_PropertyChanged;
            // The first port in PortList that is not this one is chosen, so a device with more
            // than two ports yields only one of them.
            _portAlt = _device.PortList.FirstOrDefault(it => it != _port);
            if(_portAlt != null)
                _portAlt.PropertyChanged += _portAlt_PropertyChanged;
        }

        private void _antenna_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "Name":
                    RaisePropertyChanged("Name");
                    break;
                case "RX":
                case "TX":
                case "Inband":
                    RaisePropertyChanged("IsAvailable");
                    RaisePropertyChanged("IsTXAvailable");
                    RaisePropertyChanged("IsAccessible");
                    break;
            }
        }

        private void _port_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // IsAccessible does not read Inband, so it is not refreshed here.
                case "Inband":
                    RaisePropertyChanged("IsAvailable");
                    RaisePropertyChanged("IsTXAvailable");
                    break;
                case "Band":
                    RaisePropertyChanged("IsAvailable");
                    RaisePropertyChanged("IsTXAvailable");
                    RaisePropertyChanged("IsAccessible");
                    break;
                case "TX":
                    // IsTXAvailable ignores PTT, so only IsAvailable and PTT need a refresh.
                    RaisePropertyChanged("IsAvailable");
                    RaisePropertyChanged("PTT");
                    break;
                case "RXAnt":
                    RaisePropertyChanged("IsRX");
                    break;
                case "TXAnt":
                    RaisePropertyChanged("IsTX");
                    break;
                case "Inhibit":
                    // Inhibit refreshes every derived flag along with Inhibit itself.
                    RaisePropertyChanged("IsTX");
                    RaisePropertyChanged("IsRX");
                    RaisePropertyChanged("IsAvailable");
                    RaisePropertyChanged("IsTXAvailable");
                    RaisePropertyChanged("IsAccessible");
                    RaisePropertyChanged("Inhibit");
                    break;
            }
        }

        private void _portAlt_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // Any of these three changes can alter both the antenna match and the PTT state of
                // the other port.
                case "TX":
                case "TXAnt":
                case "RXAnt":
                    RaisePropertyChanged("IsAlt");
                    RaisePropertyChanged("IsAltPTT");
                    break;
            }
        }

        /// <summary>
        /// Dispose removes the same handlers the constructor added; the other port is skipped when
        /// it was null.
        /// </summary>
        public void Dispose()
        {
            _antenna.PropertyChanged -= _antenna_PropertyChanged;
            _port.PropertyChanged -= _port_PropertyChanged;
            if(_portAlt != null)
                _portAlt.PropertyChanged -= _portAlt_PropertyChanged;
        }
    }
}
