/*
 * Shows one Device taken from the DataContext as a connection entry. The entry shows the serial
 * and version, an upgrade marker and a red tint when the device is not compatible, and remote
 * details for WAN devices. While a Device is the DataContext, each of its PropertyChanged events
 * redraws the entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalveRex.Genius.AG.Client;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    /// <summary>
    /// Interaction logic for ConnectItem.xaml
    /// </summary>
    public partial class ConnectItem : UserControl
    {
        private Device _info { get => DataContext as Device; }

        public ConnectItem()
        {
            InitializeComponent();
            this.DataContextChanged += ConnectItemLocal_DataContextChanged;
        }

        /// <summary>
        /// The PropertyChanged subscription moves from the old Device to the new one, so a replaced
        /// context no longer redraws this control. A context that is not a Device leaves _info
        /// null, and nothing is drawn.
        /// </summary>
        private void ConnectItemLocal_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
                (e.OldValue as Device).PropertyChanged -= ConnectItem_PropertyChanged;
            if (_info != null)
            {
                _info.PropertyChanged += ConnectItem_PropertyChanged;
                Update();
            }
                
        }

        private void ConnectItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //Avoids mouse resetting
            this.Dispatcher.BeginInvoke(new Action(() => { Update(); }));
        }

        void Update()
        {
            serial.Content = string.Format("{0} (v{1})", _info.SerialNumber == null? "Unknown" : _info.SerialNumber, _info.Version);
            upgrade.Visibility = _info.IsCompatable == false? Visibility.Visible : Visibility.Hidden;
            if (_info.IsCompatable == false) this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#33FF0000"));
            else this.Background = Brushes.White;

            if (_info.IsWan)
            {
                // PortCount 0 reads "SO2R", 1 reads "Port A" and any other value reads "Port B",
                // so PortCount 2 gives "Name (Port B)".
                name.Content = string.Format("{0} ({1})", _info.Name, _info.PortCount == 0 ? "SO2R" : _info.PortCount == 1 ? "Port A" : "Port B");
                devType.ContentStringFormat = null;
                devType.Content = "?";
                address.Content = _info.Hostname;
                tcpType.Content = "Remote";
                serial.Visibility = Visibility.Collapsed;
            }
        }
    }
}
