/*
 * Main window that lists devices reported by the API events together with remote (WAN) devices
 * stored as values under a "Remote" registry subkey, and lets the user add, edit, delete and
 * connect to them. The constructor subscribes to the API events and restores the window position,
 * Window_Initialized starts the API and loads the registry devices, and Window_Closing saves the
 * position, unsubscribes and ends the session. Connecting opens a MainDevice window, closes this
 * one and writes the serial number and port that the auto-connect check in API_DeviceAdded
 * compares against. App.Registry, App.SerialNumber, App.AutoConnect and App.Ports are the shared
 * state between these steps.
 */
using Microsoft.Win32;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Window
    {
        /// <summary>
        /// Each value name under this subkey is a remote device name, and its string value is the
        /// rest of the text that LoadRemoteDevices passes to the Device constructor.
        /// </summary>
        private RegistryKey Registry { get; set; }

        public Main()
        {
            // CreateSubKey opens the subkey, or creates it when it does not exist yet, so the
            // later reads and writes have a key to work on.
            Registry = App.Registry.CreateSubKey("Remote");
            API.DeviceAdded += API_DeviceAdded;
            API.DeviceRemoved += API_DeviceRemoved;
             
            InitializeComponent();

            // Edit and Delete are enabled only for a selected WAN device, because those are the
            // devices held under the Remote subkey; Connect is enabled for any selection, and
            // disabled buttons are drawn at half opacity.
            listBox.SelectionChanged += (ss, ee) =>
            {
                var device = listBox.SelectedItem as Device;

                btnDeviceEdit.IsEnabled =
                btnDeviceDel.IsEnabled = device?.IsWan ?? false;

                btnDeviceEdit.Opacity =
                btnDeviceDel.Opacity = btnDeviceEdit.IsEnabled ? 1.0 : 0.5;
                
                btnConnect.IsEnabled = device != null;
                btnConnect.Opacity = btnConnect.IsEnabled ? 1.0 : 0.5;
            };

            // Window_Closing stores the position as Point(Top, Left), so X is read back into Top
            // and Y into Left; a missing or malformed value throws and leaves the default startup
            // location.
            try
            {
                var pos = (string)App.Registry.GetValue("Location");
                var point = Point.Parse(pos);
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = point.X;
                Left = point.Y;
            }
            catch
            {
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // The remote devices are fed through API_DeviceAdded, so they get the same list
            // handling and auto-connect check as discovered devices.
            API.Init();
            LoadRemoteDevices();

            PreviewKeyDown += Main_PreviewKeyDown;
        }

        private void Main_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl and left Alt keys count; the debug window is created once and
            // then reused through App.DebugLog.
            if (e.Key == Key.D && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftAlt))
            {
                if (App.DebugLog == null)
                {
                    App.DebugLog = new DebugOutput();
                }

                App.DebugLog.Show();
                App.DebugLog.Focus();
            }
            else if (e.Key == Key.F1 && File.Exists("Manual.pdf"))
            {
                // The path is relative to the current working directory.
                Process.Start("Manual.pdf");
            }
        }

        void LoadRemoteDevices()
        {
            foreach (var name in Registry.GetValueNames())
            {
                try
                {
                    var value = (string)Registry.GetValue(name);
                    Device device = new Device($"name={name.Replace(' ', '_')} {value}");
                    API_DeviceAdded(device);
                }
                catch
                {
                    continue;
                }
            }
        }

        private void API_DeviceAdded(Device device)
        {
            // Dispatcher.Invoke runs the body on the window's UI thread, so this handler can be
            // called from any thread.
            Dispatcher.Invoke(new Action(() =>
            {
                listBox.Items.Add(device);
                noDevLabel.Visibility = Visibility.Hidden;

                // Auto-connect needs the option on and a stored serial number; a LAN device must
                // match by serial number and be compatible, and a WAN device must match by name.
                // Passing App.Ports skips the port chooser.
                if (App.AutoConnect && !string.IsNullOrEmpty(App.SerialNumber)
                    && ((!device.IsWan && device.SerialNumber == App.SerialNumber && device.IsCompatable)
                    || (device.IsWan && device.Name == App.SerialNumber)))
                {
                    Connect(device, App.Ports);
                }
            }));
        }

        private void API_DeviceRemoved(Device device)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                listBox.Items.Remove(device);
                // The "no devices" label comes back only once the list is empty.
                noDevLabel.Visibility = listBox.Items.Count > 0 ? 
                    Visibility.Hidden : Visibility.Visible;
            }));
        }

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which is why other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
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
            // The menu opens below the button on a normal click; optButton_ContextMenuOpening
            // marks the usual right-click opening as handled, which suppresses it.
            optButton.ContextMenu.PlacementTarget = (Button)sender;
            optButton.ContextMenu.Placement = PlacementMode.Bottom;
            optButton.ContextMenu.IsOpen = true;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var t = (ContextMenu)sender;
            var mi = t.Items.OfType<MenuItem>().ToArray();

            // This relies on the first MenuItem in the menu being the auto-connect item.
            mi[0].IsChecked = App.AutoConnect;
        }

        private void MenuAuto_Click(object sender, RoutedEventArgs e)
        {
            // The check mark is refreshed from this flag the next time the menu opens.
            App.AutoConnect = !App.AutoConnect;
        }

        private void MenuInfo_Click(object sender, RoutedEventArgs e)
        {
            // For each interface that is up and not loopback, each IPv4 address adds its address
            // and mask, plus a row for every gateway of the interface. An interface with two IPv4
            // addresses and one gateway therefore gives six rows.
            NetworkInfo info = new NetworkInfo();

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up)
                {
                    if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                info.Add(new NetworkInfoItem { Category = ni.Name, Name = "IP address", Description = "Interface IPv4 address", Value = ip.Address.ToString() });
                                info.Add(new NetworkInfoItem { Category = ni.Name, Name = "Subnet mask", Description = "Interface subnet mask", Value = ip.IPv4Mask.ToString() });

                                IPInterfaceProperties properties = ni.GetIPProperties();

                                foreach (GatewayIPAddressInformation gw in properties.GatewayAddresses)
                                    info.Add(new NetworkInfoItem { Category = ni.Name, Name = "Default gateway", Description = "Interface default gateway", Value = gw.Address.ToString() });
                            }
                        }
                    }
                }
            }

            new frmInfo("Network information", info).ShowDialog();
        }

        private void MenuRecovery_Click(object sender, RoutedEventArgs e)
        {
            // No is the default answer. Recovery always uses a fixed Device built from this
            // address and port 9007, whatever is selected in the list.
            if (MessageBox.Show("Firmware recovery should be used ONLY when your device becomes unresponsive and when you enter bootloader manually.\n\nFirmware recovery will try to contact AG via IP address 192.168.1.250 so please make sure your PC is in the same LAN subnet before roceeding.\n\nAre you sure you want to proceed?", "Firmware recovery", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
                new frmUpgrade(new Device("ip=192.168.1.250 port=9007"), "Firmware recovery").ShowDialog();
        }

        private void ButtonAbout_Click(object sender, RoutedEventArgs e)
        {
            new About().ShowDialog();
        }

        private void ButtonManage_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Passing no port count makes a multi-port LAN device open the port chooser.
            Connect(listBox.SelectedItem as Device);
        }

        private void Connect(Device device, int? ports = null)
        {
            // For a WAN device, device.PortCount is passed as the port argument and its Name is
            // stored as the serial number for later auto-connect.
            if (device.IsWan)
            {
                Application.Current.MainWindow = new MainDevice(device, device.PortCount);
                Application.Current.MainWindow.Show();
                // Close raises Window_Closing, which saves the position, unsubscribes and calls
                // API.CloseSession before the registry writes below.
                Close();

                App.Registry.SetValue("SerialNumber", device.Name);
                // Clearing the serial number makes the auto-connect condition false for the rest
                // of this process.
                App.SerialNumber = null;
            }
            else
            {
                if (device.IsCompatable)
                {
                    // A preset port from auto-connect is used as is; otherwise a single-port
                    // device uses port 1.
                    int port = ports ?? 1;

                    if (device.PortCount > 1 && ports == null)
                    {
                        PortChooser dlg = new PortChooser
                        {
                            Owner = this,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };

                        // Cancelling the chooser returns without opening a device window or
                        // writing anything.
                        if (dlg.ShowDialog() == true)
                            port = dlg.SelectedPort;
                        else
                            return;
                    }

                    Application.Current.MainWindow = new MainDevice(device, port);
                    Application.Current.MainWindow.Show();
                    Close();

                    App.Registry.SetValue("SerialNumber", device.SerialNumber);
                    App.Registry.SetValue("Ports", port);
                    App.SerialNumber = null;
                }
                else
                {
                    if (MessageBox.Show("Firmware upgrade required.\n\nDo you want to upgrade the firmware?", "Firmware upgrade", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        new frmUpgrade(device, "Firmware upgrade")
                        {
                            // frmUpgrade is a Windows Forms form, so its position is set through
                            // StartPosition.
                            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent
                        }.ShowDialog();
                }
            }
        }

        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listBox.SelectedItem != null)
            {
                e.Handled = true;
                // Raising the Click event sends a double-click down the same path as the Connect
                // button.
                btnConnect.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void optButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Top or Left is NaN while it has not been set, and nothing is saved in that case; the
            // invariant culture matches the format that Point.Parse reads in the constructor.
            if (!double.IsNaN(Top) && !double.IsNaN(Left))
                App.Registry.SetValue("Location", new Point(Top,Left).ToString(System.Globalization.CultureInfo.InvariantCulture));
            
            API.DeviceAdded -= API_DeviceAdded;
            API.DeviceRemoved -= API_DeviceRemoved;
            API.CloseSession();
        }

        private void btnDeviceAdd_Click(object sender, RoutedEventArgs e)
        {
            DeviceAddEdit dlg = new DeviceAddEdit(null)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            if (dlg.ShowDialog() == true)
            {
                // The list is rebuilt from the registry entries, then from API.Devices, while this
                // handler is detached; LoadRemoteDevices still calls API_DeviceAdded directly.
                API.DeviceAdded -= API_DeviceAdded;

                // Writing under an existing name replaces that entry.
                Registry.SetValue(dlg.DeviceName, dlg.Properties);
                listBox.Items.Clear();
                LoadRemoteDevices();

                foreach (var d in API.Devices)
                {
                    listBox.Items.Add(d);
                }

                API.DeviceAdded += API_DeviceAdded;
            }
        }

        private void btnDeviceEdit_Click(object sender, RoutedEventArgs e)
        {
            var device = listBox.SelectedItem as Device;

            DeviceAddEdit dlg = new DeviceAddEdit(device)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            if (dlg.ShowDialog() == true)
            {
                API.DeviceAdded -= API_DeviceAdded;

                // The old name is deleted before the new one is written, so a rename removes the
                // old entry and keeping the same name re-creates it.
                Registry.DeleteValue(device.Name);
                Registry.SetValue(dlg.DeviceName, dlg.Properties);
                listBox.Items.Clear();
                LoadRemoteDevices();

                foreach (var d in API.Devices)
                {
                    listBox.Items.Add(d);
                }

                API.DeviceAdded += API_DeviceAdded;
            }

        }

        private void btnDeviceDel_Click(object sender, RoutedEventArgs e)
        {
            var device = listBox.SelectedItem as Device;

            if (device != null && MessageBox.Show("Are you sure you want to remove selected device?", device.Name, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                listBox.Items.Remove(device);
                // Selection and the Delete button are tied to IsWan, so only devices stored under
                // the Remote subkey reach this point.
                Registry.DeleteValue(device.Name);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the settings menu: it opens below the button, and
            // Button_ContextMenuOpening suppresses right-click opening.
            aboutButton.ContextMenu.PlacementTarget = (System.Windows.Controls.Button)sender;
            aboutButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            aboutButton.ContextMenu.IsOpen = true;
        }

        private void Button_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        private void ButtonPDF_Click(object sender, RoutedEventArgs e)
        {
            // Each menu item's Tag holds a file path, and the file is opened only if it exists.
            var data = (sender as MenuItem).Tag as string;
            if(File.Exists(data))
                Process.Start(data);
        }
    }
}
