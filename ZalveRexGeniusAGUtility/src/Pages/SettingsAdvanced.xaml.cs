/*
 * Handles device maintenance and configuration transfer for the settings dialog. Reboot and
 * factory reset act on the device at once and then close the dialog with a false result. Export
 * writes antennas, output groups and non-zero bands to JSON in the v4 layout. Import tries the v4
 * reader first and falls back to the v3 reader. Either reader copies matching entries into the
 * shared view model and flags what changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility.Pages
{
    /// <summary>
    /// Interaction logic for SettingsAdvanced.xaml
    /// </summary>
    public partial class SettingsAdvanced : Page
    {
        private Device _device;
        private SettingsViewModel settings;

        public SettingsAdvanced(Device device, SettingsViewModel settings)
        {
            _device = device;
            InitializeComponent();
            this.DataContext = this.settings = settings;
            // Extra options show only when the device has more than one port.
            advOptions.Visibility = device.PortCount > 1 ? Visibility.Visible : Visibility.Hidden;
        }

        private void ButtonReboot_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reboot the device?", "Reboot", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // After the command, setting DialogResult to false closes the Settings window that
                // hosts this page.
                _device.Reboot();
                (Window.GetWindow(this) as Settings).DialogResult = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to reset configuration to a factory defaults?", "Factory Reset", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Resets the device configuration; the hosting window then closes with a false
                // result.
                _device.InitConf();
                (Window.GetWindow(this) as Settings).DialogResult = false;
            }
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog()
            {
                Filter = "JSON File (*.json)|*.json",
                Title = "Export configuration"
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Band 0 is left out, which matches import, since import skips it too.
                    var exportData = new Export_v4()
                    {
                        Antennas = settings.Antennas,
                        OutputGroups = settings.GetOutputSettings(),
                        Bands = settings.Bands.Where(it => it.Index > 0).ToList()
                    };
                    exportData.Save(dlg.FileName);
                }
                catch
                {
                    // Any failure from building or saving the export ends up here.
                    MessageBox.Show("Unable to export configuration!", "Configuration export", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog()
            {
                Filter = "All files (*.xml;*.json)|*.xml;*.json|XML File (*.xml)|*.xml|JSON File (*.json)|*.json",
                Title = "Import configuration"
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // Only an exception that reaches this level, such as a failed load, triggers
                    // the v3 attempt; errors for single entries are swallowed inside the reader.
                    LoadConfig_v4(dlg.FileName);
                }
                catch
                {
                    try
                    {
                        LoadConfig_v3(dlg.FileName);
                    }
                    catch
                    {
                        // Shown only when both readers fail.
                        MessageBox.Show("Unable to import configuration!", "Configuration import", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private void LoadConfig_v4(string fileName)
        {
            var config = Export_v4.Load(fileName);
            // The groups are replaced whole, and the flag records that change.
            settings.OutputGroups = config.OutputGroups;
            settings.OutputGroupsUpdated = true;
            foreach (var ant in settings.Antennas)
            {
                try
                {
                    // Antenna Index 1 reads entry 0; an antenna with no matching entry throws and
                    // is skipped, so it keeps its current values.
                    var data = config.Antennas[ant.Index - 1];
                    ant.Index = data.Index;
                    ant.Name = data.Name;
                    ant.RX = data.RX;
                    ant.TX = data.TX;
                    ant.Inband = data.Inband;
                }
                catch { }
            }
            foreach (var band in settings.Bands)
            {
                try 
                {
                    if (band.Index > 0)
                    {
                        // First throws when the file lacks this band index, so that band keeps its
                        // values.
                        var data = config.Bands.First(it => it.Index == band.Index);
                        band.Index = data.Index;
                        band.Name = data.Name;
                        band.FreqStart = data.FreqStart;
                        band.FreqStop = data.FreqStop;
                        // Always true here, because the matched index is above 0.
                        band.Updated = band.Index > 0;
                    }
                }
                catch { }
            }
        }

        private void LoadConfig_v3(string fileName)
        {
            // v3 files hold outputs per antenna instead of groups, so the groups are rebuilt from
            // them below.
            var config = Export_v3.Load(fileName);
            // Every antenna with outputs gets a new antenna group that allows none; antennas
            // without outputs get no group.
            settings.OutputGroups = new System.Collections.Generic.List<SettingsViewModel.OutputGroup>();
            settings.OutputGroupsUpdated = true;
            foreach (var ant in _device.AntennaList)
            {
                try
                {
                    var data = config.Antennas[ant.Index - 1];
                    settings.Antennas[ant.Index - 1].Name = data.Name;
                    // The single v3 band mask becomes both RX and TX, and in-band is cleared.
                    settings.Antennas[ant.Index - 1].RX = settings.Antennas[ant.Index - 1].TX = (ushort)data.Bands;
                    settings.Antennas[ant.Index - 1].Inband = 0;
                    if (data.Outputs.Any())
                    {
                        // The group takes the device's antenna name and index, not the name read
                        // from the file.
                        var group = new SettingsViewModel.OutputGroup()
                        {
                            Name = ant.Name,
                            Mode = GroupModeType.ANT,
                            AllowNone = true,
                            Antenna = ant.Index,
                            Outputs = new System.Collections.Generic.List<SettingsViewModel.OutputItem>()
                        };
                        foreach (var oa in data.Outputs)
                        {
                            // Each output's mask and state are padded to 16 bytes (128 bits)
                            // before they become bit arrays.
                            group.Outputs.Add(new SettingsViewModel.OutputItem()
                            {
                                Name = oa.Name,
                                Mask = new System.Collections.BitArray(FixSize(oa.Mask)),
                                State = new System.Collections.BitArray(FixSize(oa.State)),
                                Hotkey = 0
                            });
                        }
                        settings.OutputGroups.Add(group);
                    }
                }
                catch { }
            }
            foreach (var band in _device.BandList)
            {
                try
                {
                    if (band.Index > 0)
                    {
                        // Bands are indexed by band.Index directly in both the file and the view
                        // model, unlike antennas, which subtract 1.
                        var data = config.Bands[band.Index];
                        settings.Bands[band.Index].Name = data.Name;
                        // Divides by one million, so a stored 14000000 becomes 14.0.
                        settings.Bands[band.Index].FreqStart = data.FreqStart / 1000000.0M;
                        settings.Bands[band.Index].FreqStop = data.FreqStop / 1000000.0M;
                        settings.Bands[band.Index].Updated = true;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Copies data into the start of a zeroed 16-byte array, so 3 input bytes give those 3
        /// bytes followed by 13 zeros. Input longer than 16 bytes makes Array.Copy throw, and the
        /// caller's catch then drops that antenna's group.
        /// </summary>
        private byte[] FixSize(byte[] data)
        {
            byte[] temp = new byte[16];
            Array.Copy(data, temp, data.Length);
            return temp;
        }
    }
}
