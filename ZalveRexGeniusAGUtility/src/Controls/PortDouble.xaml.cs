/*
 * Gives one port its source and band menus, backed by a PortViewModel that SetPort creates and
 * makes the DataContext. The parameterless constructor leaves the control empty, and every handler
 * reads _port, so SetPort must run before any button is used. Source choices skip TCI, band
 * choices come from the device's band list, and a band can be picked only while the source is
 * MANUAL. Unloaded disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    /// <summary>
    /// Interaction logic for PortDouble.xaml
    /// </summary>
    public partial class PortDouble : UserControl
    {
        private Device _device;
        private Port _port;
        private PortViewModel _view;

        public PortDouble()
        {
            InitializeComponent();
        }

        public void SetPort(Port port)
        {
            _device = port.Device;
            _port = port;
            _view = new PortViewModel(port);

            this.DataContext = _view;

            foreach (PortBandSourceType sourceType in Enum.GetValues(typeof(PortBandSourceType)))
            {
                if (sourceType == PortBandSourceType.TCI)
                    continue;
                MenuItem item = new MenuItem() { Header = sourceType, Tag = sourceType };
                item.Click += sourceMenuItem_Click;
                sourceContext.Items.Add(item);
            }

            foreach (Band band in _device.BandList)
            {
                // The tag is the band Index cast to PortBandType, which matches how _port.Band is
                // compared and assigned.
                MenuItem item = new MenuItem() { Header = band.Name, Tag = (PortBandType)band.Index };
                item.Click += bandMenuItem_Click;
                bandContext.Items.Add(item);
            }
        }

 //Source and Band button events

        //Source Events
        private void buttonSource_Click(object sender, RoutedEventArgs e)
        {
            (sourceContext.Items[0] as MenuItem).FontWeight = _port.Auto ? FontWeights.Bold : FontWeights.Regular;

            // The item whose tag equals the current Source gets a check mark. The bold first item
            // is the first enum value left once TCI is skipped, and it shows Auto mode.
            foreach (MenuItem item in sourceContext.Items)
                item.IsChecked = _port.Source.Equals(item.Tag);

            sourceContext.Placement = PlacementMode.Bottom;
            sourceContext.PlacementTarget = sender as Button;
            sourceContext.IsOpen = true;
        }
        private void sourceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _port.Source = (PortBandSourceType)((sender as MenuItem).Tag);
        }
//-------------------

//Band Events
        private void buttonBand_Click(object sender, RoutedEventArgs e)
        {
            if (_port.Source == PortBandSourceType.MANUAL)
            {
                foreach (MenuItem item in bandContext.Items) item.IsChecked = _port.Band.Equals(item.Tag);

                bandContext.Placement = PlacementMode.Bottom;
                bandContext.PlacementTarget = sender as Button;
                bandContext.IsOpen = true;
            }
        }
        private void bandMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // This repeats the MANUAL check made in buttonBand_Click, so no band is set under any
            // other source.
            if (_port.Source == PortBandSourceType.MANUAL)
                _port.Band = (PortBandType)((sender as MenuItem).Tag);
        }
//-------------------

//Context menu events
        private void blockContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking ContextMenuOpening as handled cancels the menu that would otherwise open on
            // a right-click.
            e.Handled = true;
        }
//-------------------

//Disposal of viewmodel resources
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _view.Dispose();
        }
    }
}
//-------------------
