/*
 * Wraps one device port for display. Source and Band are passed straight through to the port, and
 * BandName, Nickname and BandChanging are derived from it. The port's change events are mapped to
 * notices for every view property that depends on the changed value. Dispose detaches the handler
 * added in the constructor.
 */
using DevExpress.Xpf.Core;
using Flex.UiWpfFramework.Mvvm;
using Newtonsoft.Json;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Controls;
using System;
using System.ComponentModel;

namespace ZalveRex.Genius.AG.Utility.Views
{
    public class PortViewModel : ObservableObject, IDisposable
    {
        private Port _port;
        /// <summary>
        /// Setting Source or Band writes to the port, and the view notices come back through the
        /// port's own change event.
        /// </summary>
        public PortBandSourceType Source { get { return _port.Source; } set { _port.Source = value; } }
        public PortBandType Band { get { return _port.Band; } set { _port.Band = value; } }

        /// <summary>
        /// The band name comes from the device by the port's band index, so it relies on
        /// FindBandByIndex returning a band for that index.
        /// </summary>
        public string BandName { get { return _port.Device.FindBandByIndex((int)_port.Band).Name; } }
        /// <summary>
        /// Shows the rig nickname and frequency only when the band comes from the rig and a
        /// frequency above zero is known; e.g. 14074500 shows as "14,074.500KHz".
        /// </summary>
        public string Nickname { get { return _port.Source == PortBandSourceType.FLEX ? _port.Freq > 0 ? string.Format("{0} @ {1:N3}KHz", _port.Nickname, _port.Freq / 1000m) : null : null; } }
        public bool Inband { get { return _port.Inband; } }
        public bool Inhibit { get { return _port.Inhibit; } }
        /// <summary>
        /// BandChanging is true only while the source is BUSY.
        /// </summary>
        public bool BandChanging { get { return Source == PortBandSourceType.BUSY; } }

        public PortViewModel(Port port)
        {
            _port = port;
            _port.PropertyChanged += _port_PropertyChanged;
        }

        private void _port_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // Source feeds BandChanging and Nickname as well, so all three are raised.
                case "Source":
                    RaisePropertyChanged("Source");
                    RaisePropertyChanged("BandChanging");
                    RaisePropertyChanged("Nickname");
                    break;
                case "Band":
                    RaisePropertyChanged("Band");
                    RaisePropertyChanged("BandName");
                    break;
                case "Inhibit":
                    RaisePropertyChanged("Inhibit");
                    break;
                case "Inband":
                    RaisePropertyChanged("Inband");
                    break;
                // Nickname reads both the frequency and the rig nickname.
                case "Freq":
                case "Nickname":
                    RaisePropertyChanged("Nickname");
                    break;
            }
        }
        public void Dispose()
        {
            _port.PropertyChanged -= _port_PropertyChanged;
        }
    }
}
