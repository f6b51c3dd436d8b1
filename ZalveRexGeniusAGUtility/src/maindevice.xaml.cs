/*
 * Shows one device in a small borderless window and keeps the window in step with the device
 * object. The constructor subscribes to the device's DeviceReady, PropertyChanged and
 * MessageReceived events, connects, and restores the saved position. The first DeviceReady then
 * places a single-port or dual-port control in the window, and later events refresh or close that
 * control's outputs. The device handlers and the save timer reach the UI through
 * Dispatcher.Invoke. Per-device settings live in a registry subkey that is opened in the
 * constructor and closed when the window closes, after which a new Main window is shown.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Interfaces;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using ZalveRex.Genius.AG.Utility.Controls;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interaktionslogik für MainDevice.xaml
    /// </summary>
    public partial class MainDevice : Window
    {
        /// <summary>
        /// Stored under the device's subkey as the string form of a bool, for example "True"; a
        /// missing value reads as false.
        /// </summary>
        internal bool AlwaysOnTop
        {
            get { return bool.Parse(_registry.GetValue("Topmost", false).ToString()); }
            set { _registry.SetValue("Topmost", value); }
        }

        Device _device;
        int _port;
        /// <summary>
        /// The subkey is named after the device name for a WAN device and after its serial number
        /// otherwise, so each device keeps its own Topmost and Location values.
        /// </summary>
        internal Microsoft.Win32.RegistryKey _registry;
        /// <summary>
        /// Null while the relay window is closed, because its Closed handler sets it back to null.
        /// The save timer reads it from a pool thread.
        /// </summary>
        OutputRelays _relays;
        /// <summary>
        /// Null until the first DeviceReady. While it is null, the error overlay stays visible.
        /// </summary>
        IDeviceControl _control;
        System.Timers.Timer _timer;
        /// <summary>
        /// Set by LocationChanged on the UI thread and cleared by SaveLocation, so it marks a move
        /// that has not been written yet.
        /// </summary>
        public bool LocationUpdated { get; set; }

        /// <summary>
        /// Port 0 gets the wider window and, later through DeviceReady, the dual-port control;
        /// ports 1 and 2 get a single-port control. The handlers are attached before Connect, so
        /// anything the connection raises already reaches this window.
        /// </summary>
        public MainDevice(Device device, int port)
        {
            _device = device;
            _port = port;
            _registry = App.Registry.CreateSubKey(_device.IsWan ? _device.Name : _device.SerialNumber);

            InitializeComponent();

            Topmost = AlwaysOnTop;
            // The overlay covers the window from the start. UpdateErrorVisibility hides it once
            // the device is connected and a control exists.
            blurGrid.Visibility = System.Windows.Visibility.Visible;
            lastError.Text = device.LastError;
            _device.DeviceReady += Device_DeviceReady;
            _device.PropertyChanged += Device_PropertyChanged;
            _device.MessageReceived += Device_MessageReceived;
            _device.Connect();
            UpdateErrorVisibility();
            Width = port == 0 ? 170 : 130;

            // Load position from registry - 
            _timer = new System.Timers.Timer(1000) { AutoReset = true, Enabled = true };
            // Elapsed runs on a pool thread once a second. Many LocationChanged events collapse
            // into at most one registry write per tick, for this window and the relay window. The
            // relay window is read once, as it may close on the UI thread meanwhile.
            _timer.Elapsed += (ss, ee) =>
            {
                if (LocationUpdated)
                    SaveLocation();
                var relays = _relays;
                if (relays != null && relays.LocationUpdated)
                    relays.SaveLocation();
            };
            try
            {
                // The saved point holds Top in X and Left in Y, the same order SaveLocation
                // writes, so "120,300" gives Top 120 and Left 300. If the value is missing or
                // cannot be read or parsed, the catch keeps the default startup location.
                string loc = (string)_registry.GetValue("Location");
                Point p = Point.Parse(loc);
                if (Helpers.OnScreen(p))
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Top = p.X;
                    Left = p.Y;
                }
            }
            catch { }
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        private void SaveLocation()
        {
            // Called from the timer's pool thread and from Window_Closing. Invoke runs the body on
            // the UI thread, where Top and Left belong, and blocks the caller until the write is
            // done. Invariant culture keeps the decimal point apart from the comma between the
            // numbers, as in "120.5,300".
            Dispatcher.Invoke(() =>
            {
                LocationUpdated = false;
                _registry.SetValue("Location", new Point(Top, Left).ToString(System.Globalization.CultureInfo.InvariantCulture));
            });
        }
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Only sets the flag, so a drag, which raises this event many times, costs no registry
            // access on the UI thread.
            LocationUpdated = true;
        }

        /// <summary>
        /// Only Fatal messages are shown. All other severities are dropped.
        /// </summary>
        private void Device_MessageReceived(Device.MessageSeverity severity, string msg)
        {
            // Invoke is synchronous, so the thread that raised the event waits until a Fatal
            // message box has been dismissed.
            Dispatcher.Invoke(() =>
            {
                switch (severity)
                {
                    case Device.MessageSeverity.Fatal:
                        MessageBox.Show(msg, _device.Name, MessageBoxButton.OK, MessageBoxImage.Hand);
                        break;
                }
            });
        }

        /// <summary>
        /// The port control is built once. Later DeviceReady events keep the existing control and
        /// redraw its outputs.
        /// </summary>
        private void Device_DeviceReady(Device device)
        {
            if (_control != null)
                Dispatcher.Invoke(() => _control.RefreshOutputs());
            else
            {
                Dispatcher.Invoke(() =>
                {
                    Title = _device.Name;
                    // Ports 1 and 2 get the single-port control for that port; 0 and any other
                    // value get the dual-port control, which matches the wider window set in the
                    // constructor. Both kinds hand drags to DragMove and resize the window to
                    // their height.
                    switch (_port)
                    {
                        case 1:
                        case 2:
                            var d = new DeviceSingle(device, _port);
                            d.MouseDrag += Dev_MouseDrag;
                            d.SizeChanged += Dev_SizeChanged;
                            deviceGrid.Children.Add(d);
                            _control = d;
                            break;
                        default:
                            var dbl = new DeviceDouble(device, _port);
                            dbl.MouseDrag += Dev_MouseDrag;
                            dbl.SizeChanged += Dev_SizeChanged;
                            deviceGrid.Children.Add(dbl);
                            _control = dbl;
                            break;
                    }
                    // Runs after _control is set, so a device that is already connected loses the
                    // overlay here.
                    UpdateErrorVisibility();
                });
            }
        }

        private void UpdateErrorVisibility()
        {
            // The overlay is Hidden only when both conditions hold; for example, a device that is
            // connected but has not yet raised DeviceReady keeps it visible.
            blurGrid.Visibility = _device.Connected && _control != null ? Visibility.Hidden : Visibility.Visible;
        }

        private void Dev_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the window 30 units taller than the hosted control, so a control 200 high
            // gives a window 230 high.
            Height = e.NewSize.Height + 30;
        }

        private void Dev_MouseDrag(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // On disconnect, the control's outputs are closed and an open relay window is
                // hidden rather than closed, so _relays stays set. On reconnect, that same window
                // is shown again.
                switch (e.PropertyName)
                {
                    case "LastError":
                        lastError.Text = _device.LastError;
                        break;
                    case "Connected":
                        Title = _device.Name;
                        UpdateErrorVisibility();
                        if (!_device.Connected)
                        {
                            _control?.CloseOutputs();
                            _relays?.Hide();
                        }
                        else
                            _relays?.Show();
                        break;
                    case "Name":
                        Title = _device.Name;
                        break;
                }
            });
        }


        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Button_Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            // The menu is opened from code, below the clicked button. Its items are then set by
            // their position among the MenuItems: index 0 mirrors Topmost and index 1 shows
            // whether the relay window is open. Items 1 to 3 need a live connection, and item 4 is
            // disabled for WAN devices, so reordering the items in the markup changes which item
            // each line affects.
            optButton.ContextMenu.PlacementTarget = (Button)sender;
            optButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            optButton.ContextMenu.IsOpen = true;
            var menu = optButton.ContextMenu;
            var itm = menu.Items.OfType<MenuItem>().ToArray();
            itm[0].IsChecked = Topmost;
            itm[1].IsChecked = _relays != null;
            itm[1].IsEnabled = itm[2].IsEnabled = itm[3].IsEnabled = _device.Connected;
            itm[4].IsEnabled = !_device.IsWan;
        }

        private void optButton_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Marking the opening event handled stops a right-click from opening the menu, so the
            // menu opens only through Button_Settings_Click.
            e.Handled = true;
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _control?.CloseOutputs();
            _relays?.Close();
            // The save timer ends with the window, so a move it has not saved yet is saved here.
            _timer.Dispose();
            if (LocationUpdated)
                SaveLocation();
            // Detaching the handlers before Disconnect keeps the device's last events from
            // reaching this closing window. The key is closed only after the final location save
            // has used it.
            _device.DeviceReady -= Device_DeviceReady;
            _device.PropertyChanged -= Device_PropertyChanged;
            _device.MessageReceived -= Device_MessageReceived;
            _device.Disconnect();
            _registry.Close();

            // The new Main window becomes the application's main window, so the application
            // continues with it after this window closes.
            Application.Current.MainWindow = new Main();
            Application.Current.MainWindow.Show();
        }
        private void Menu_AlwaysOnTop(object sender, RoutedEventArgs e)
        {
            // Flips the stored value and applies the result to the window in one step; a stored
            // False becomes True, and the window goes on top.
            AlwaysOnTop = Topmost = !AlwaysOnTop;
        }
        private void Menu_Settings(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // The five Get calls are issued first. The Settings dialog opens only from the
                // callback given to GetNetwork.
                _device.GetFlexList();
                _device.GetFlex();
                _device.GetConf();
                _device.GetStack();
                _device.GetStackList();
                _device.GetNetwork(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // While the modal Settings dialog is up, Topmost is lowered, the relay
                        // window is hidden and the outputs are closed. All three are restored once
                        // ShowDialog returns.
                        var top = Topmost;
                        Topmost = false;
                        _relays?.Hide();
                        _control.CloseOutputs();
                        // On OK the port subscription is renewed. The outputs are redrawn whatever
                        // the result.
                        if (new Settings(_device).ShowDialog() ?? false)
                            _device.SendCommand("sub port all");
                        _control.RefreshOutputs();
                        _relays?.Show();
                        Topmost = top;
                    });
                });
            });
        }
        private void Menu_Information(object sender, RoutedEventArgs e)
        {
            // GetNetwork takes no callback here. The information window opens from the GetInfo
            // callback, through Dispatcher.Invoke.
            _device.GetNetwork();
            _device.GetInfo(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    ShowDeviceInformation();
                });
            });
        }

        private void ShowDeviceInformation()
        {
            // Builds the rows from the device's current fields: general and network rows first,
            // then Port A, then Port B. Uptime is a DateTime whose day of year counts days plus
            // one, so DayOfYear 3 at 05:12:09 shows "2 days 05:12:09", and DayOfYear 1 shows only
            // "05:12:09". The firmware date uses the current culture's long date pattern.
            var nwInfo = new NetworkInfo
            {
                new NetworkInfoItem(){Category="General",Name="Name",Description="Device name",Value=_device.Name },
                new NetworkInfoItem(){Category="General",Name="Serial number",Description="Device serial number",Value=_device.SerialNumber },
                new NetworkInfoItem(){Category="General",Name="Hardware version",Description="Device hardware version",Value=_device.VersionHardware.ToString() },
                new NetworkInfoItem(){Category="General",Name="Bootloader version",Description="Device bootloader version",Value=_device.VersionBootloader.ToString() },
                new NetworkInfoItem(){Category="General",Name="Firmware version",Description="Device firmware version",Value=_device.Version.ToString() },
                new NetworkInfoItem(){Category="General",Name="Firmware date",Description="Device firmware build time",
                    Value=_device.VersionDate.ToString("D") },
                new NetworkInfoItem(){
                    Category="General",Name="Uptime",Description="Device uptime",
                    Value= (_device.Uptime.DayOfYear>1? (_device.Uptime.DayOfYear-1).ToString() + " days ":"")+ _device.Uptime.ToString("HH:mm:ss") },

                new NetworkInfoItem(){Category="Network Information",Name="Source",Description="IP Source",Value=_device.Network.DHCP?"Automatic (DHCP)" : "Static"},
                new NetworkInfoItem(){Category="Network Information",Name="IP Address",Description="Interface IPv4 address",Value=_device.Network.Address.ToString() },
                new NetworkInfoItem(){Category="Network Information",Name="Subnet mask",Description="Interface subnet mask",Value=_device.Network.Netmask.ToString() },
                new NetworkInfoItem(){Category="Network Information",Name="Default gateway",Description="Interface default gateway",Value=_device.Network.Gateway.ToString() },
            };
            
            // Port A is always listed. Its band name comes from FindBandByIndex, with the port's
            // band value used as the index.
            nwInfo.Add(new NetworkInfoItem{ Category = "Port A",Name = "Band source",Description = "Port A band source",Value = _device.PortList[0].Source.ToString() });
            nwInfo.Add(new NetworkInfoItem { Category = "Port A", Name = "Band", Description = "Port A band", Value = _device.FindBandByIndex((int)_device.PortList[0].Band).Name });
            if (_device.PortList[0].Source == PortBandSourceType.FLEX)
            {
                // Frequency and nickname rows appear only for a FLEX band source. Freq is in Hz and
                // N0 adds group separators, e.g. 14074000 becomes "14,074 Khz" under en-US.
                if (_device.PortList[0].Freq > 0)
                {
                    nwInfo.Add(new NetworkInfoItem { Category = "Port A", Name = "Frequency", Description = "Port A frequency",Value = $"{_device.PortList[0].Freq / 1000:N0} Khz" });
                }
                if (!string.IsNullOrEmpty(_device.PortList[0].Nickname))
                {
                    nwInfo.Add(new NetworkInfoItem{ Category = "Port A", Name = "FlexRadio Nickname", Description = "Port A FLEX nickname",Value = _device.PortList[0].Nickname });
                }
            }
            // Port B rows follow the same rules as Port A and appear only when PortCount is
            // greater than one.
            if (_device.PortCount > 1)
            {
                nwInfo.Add(new NetworkInfoItem{Category = "Port B",Name = "Band source", Description = "Port B band source",  Value = _device.PortList[1].Source.ToString() });
                nwInfo.Add(new NetworkInfoItem{ Category = "Port B", Name = "Band",Description = "Port B band" , Value =_device.FindBandByIndex((int)_device.PortList[1].Band).Name });

                if (_device.PortList[1].Source == PortBandSourceType.FLEX)
                {
                    if (_device.PortList[1].Freq > 0)
                    {
                        nwInfo.Add(new NetworkInfoItem { Category = "Port B", Name = "Frequency", Description = "Port B frequency", Value = $"{_device.PortList[1].Freq / 1000:N0} Khz" });
                    }
                    if (!string.IsNullOrEmpty(_device.PortList[1].Nickname))
                    {
                        nwInfo.Add(new NetworkInfoItem { Category = "Port B", Name = "FlexRadio Nickname", Description = "Port B FLEX nickname", Value = _device.PortList[1].Nickname });
                    }
                }
            }

            // Topmost is cleared for the modal window and restored once ShowDialog returns, as in
            // the other menu handlers.
            var top = Topmost;
            Topmost = false;
            new frmInfo("Device information", nwInfo).ShowDialog();
            Topmost = top;
        }

        private void Menu_About(object sender, RoutedEventArgs e)
        {
            var top = Topmost;
            Topmost = false;
            new About().ShowDialog();
            Topmost = top;
        }

        private void Menu_Upgrade(object sender, RoutedEventArgs e)
        {
            // The upgrade window is created before Upgrade is called and is shown modally. Connect
            // runs only after that window closes, whatever its result.
            var top = Topmost;
            Topmost = false;
            var f = new frmUpgrade(_device, "Firmware upgrade");
            _device.Upgrade();
            f.ShowDialog();
            _device.Connect();

            Topmost = top;
        }
        private void Menu_ViewRelays(object sender, RoutedEventArgs e)
        {
            // Toggles the relay window: one click creates and shows it, and the next click closes
            // it. Closing it by either path runs the Closed handler, which clears _relays so that
            // the following click builds a new window.
            if (_relays == null)
            {
                _relays = new OutputRelays(_device);
                _relays.Closed += (ss, ee) =>
                {
                    _relays = null;
                };
                _relays.Show();
            }
            else
            {
                _relays.Close();
            }
        }
    }

}
