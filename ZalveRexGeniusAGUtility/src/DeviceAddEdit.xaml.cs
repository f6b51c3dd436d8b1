/*
 * Edits a device's connection settings in a draggable dialog. The constructor fills the fields
 * from the given device, or from a default one. Save packs the fields into a space-separated
 * key=value string in Properties and sets DialogResult.
 */
using ZalveRex.Genius.AG.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interaction logic for DeviceAddEdit.xaml
    /// </summary>
    public partial class DeviceAddEdit : Window
    {
        private Device _device { get; set; }

        public string DeviceName { get => txtName.Text; }

        public string Properties { get; private set; }

        public DeviceAddEdit(Device device)
        {
            // With no device given, a default parsed from "ports=0 wan=1" supplies the initial
            // field values.
            _device = device ?? new Device("ports=0 wan=1");

            InitializeComponent();

            txtName.Text = _device.Name;
            txtHostname.Text = _device.Hostname;       
            txtPort.Text = $"{_device.Port}";
            // The mode combo's selected index is the port count, and Save writes it back as
            // ports=.
            cmbMode.SelectedIndex = _device.PortCount;
            txtCode.Text = _device.AuthCode;
        }
        #region Window events

        void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtName.Text))
            {
                // Spaces in the name become underscores because fields in this string are
                // separated by spaces; an empty name leaves the dialog open with no result.
                Properties = $"name={txtName.Text.Replace(' ','_')} hostname={txtHostname.Text} port={txtPort.Text} ports={cmbMode.SelectedIndex} code={txtCode.Text} wan=1";
                DialogResult = true;
            }

        }
        #endregion
    }
}
