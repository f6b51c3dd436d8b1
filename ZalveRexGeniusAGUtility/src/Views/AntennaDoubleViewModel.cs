/*
 * View model that reports one antenna's state against two ports, A and B: whether each port has it
 * selected for RX or TX, whether each port is transmitting, and whether the antenna suits each
 * port's current band and in-band mode. It subscribes to PropertyChanged on the antenna and on
 * both ports and raises the names of the derived properties, whose getters read the live objects
 * each time. Dispose must be called to remove these subscriptions, because they keep this object
 * referenced from the antenna and ports.
 */
using Flex.UiWpfFramework.Mvvm;
using ZalveRex.Genius.AG.Client;
using System;
using System.ComponentModel;

namespace ZalveRex.Genius.AG.Utility.Views
{
  public class AntennaDoubleViewModel : ObservableObject, IDisposable
  {
    public string Name => _antenna.Name;

    /// <summary>
    /// An inhibited port reports no selection; otherwise the port's selected antenna index is
    /// compared with this antenna's index.
    /// </summary>
    public bool IsRX_A { get => !_portA.Inhibit && _portA.RXAnt == _antenna.Index; }

    public bool IsRX_B { get => !_portB.Inhibit && _portB.RXAnt == _antenna.Index; }

    public bool IsTX_A { get => !_portA.Inhibit && _portA.TXAnt == _antenna.Index; }

    public bool IsTX_B { get => !_portB.Inhibit && _portB.TXAnt == _antenna.Index; }

    public bool IsTX { get => IsTX_A || IsTX_B; }

    public bool PTT_A { get => _portA.TX; }

    public bool PTT_B { get => _portB.TX; }

    public bool PTT { get => PTT_A || PTT_B; }

    public bool IsAvailable_A
    {
      get
      {
        // The port's band picks one bit; for example, band 2 gives mask 4. With RX = 6, Inband =
        // 0, and a port that is neither transmitting nor in-band, the check is (6 & 4) > 0 and (0
        // & 4) == 0, so the result is true. While transmitting, the TX mask is used instead, and
        // the antenna's in-band bit must always match the port's Inband flag.
        int mask = 1 << (int)_portA.Band;
        return ((!PTT_A && (_antenna.RX & mask) > 0) || (PTT_A && (_antenna.TX & mask) > 0)) && (!_portA.Inband && (_antenna.Inband & mask) == 0 || _portA.Inband && (_antenna.Inband & mask) > 0);
      }
    }

    public bool IsAvailable_B
    {
      get
      {
        int mask = 1 << (int)_portB.Band;
        return ((!PTT_B && (_antenna.RX & mask) > 0) || (PTT_B && (_antenna.TX & mask) > 0)) && (!_portB.Inband && (_antenna.Inband & mask) == 0 || _portB.Inband && (_antenna.Inband & mask) > 0);
      }
    }

    /// <summary>
    /// The antenna counts as available if either port can use it.
    /// </summary>
    public bool IsAvailable { get => IsAvailable_A || IsAvailable_B; }

    public Antenna _antenna;
    public Port _portA;
    public Port _portB;
    public Device _device;

    public AntennaDoubleViewModel(Antenna antenna, Port portA, Port portB)
    {
      _antenna = antenna;
      _antenna.PropertyChanged += _antenna_PropertyChanged;

      _device = antenna.Device;
      
      _portA = portA;
      _portA.PropertyChanged += _port_PropertyChanged;
      
      _portB = portB;
      _portB.PropertyChanged += _port_PropertyChanged;
    }

    private void _antenna_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch(e.PropertyName)
      {
        case "Name":
          RaisePropertyChanged("Name");
          break;
        case "RX":
        case "TX":
        case "Inband":
          RaisePropertyChanged("IsAvailable_A");
          RaisePropertyChanged("IsAvailable_B");
          RaisePropertyChanged("IsAvailable");
          break;
      }
    }

    /// <summary>
    /// The sender is not checked, so a change on either port raises the names for both A and B; the
    /// bindings just re-read the getters.
    /// </summary>
    private void _port_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch(e.PropertyName)
      {
        case "Band":
        case "Inband":
          RaisePropertyChanged("IsAvailable_A");
          RaisePropertyChanged("IsAvailable_B");
          RaisePropertyChanged("IsAvailable");
          break;
        case "TX":
          RaisePropertyChanged("PTT_A");
          RaisePropertyChanged("IsAvailable_A");
          RaisePropertyChanged("PTT_B");
          RaisePropertyChanged("IsAvailable_B");
          RaisePropertyChanged("PTT");
          RaisePropertyChanged("IsAvailable");
          break;
        case "RXAnt":
          RaisePropertyChanged("IsRX_A");
          RaisePropertyChanged("IsRX_B");
          RaisePropertyChanged("IsRX");
          break;
        case "TXAnt":
          RaisePropertyChanged("IsTX_A");
          RaisePropertyChanged("IsTX_B");
          RaisePropertyChanged("IsTX");
          break;
        case "Inhibit":
          RaisePropertyChanged("IsRX_A");
          RaisePropertyChanged("IsRX_B");
          RaisePropertyChanged("IsTX_A");
          RaisePropertyChanged("IsTX_B");
          RaisePropertyChanged("IsRX");
          RaisePropertyChanged("IsTX");
          RaisePropertyChanged("IsAvailable_A");
          RaisePropertyChanged("IsAvailable_B");
          break;
      }
    }

    public void Dispose()
    {
      _antenna.PropertyChanged -= _antenna_PropertyChanged;
      _portA.PropertyChanged -= _port_PropertyChanged;
      _portB.PropertyChanged -= _port_PropertyChanged;
    }
  }
}
