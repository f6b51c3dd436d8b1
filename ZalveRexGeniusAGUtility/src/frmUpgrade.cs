/*
 * Runs a firmware upload chosen in a file dialog. The button handler disables the button, awaits
 * Upgrade and then enables it again, so a second click cannot start another upload while one runs.
 * Upgrade catches every exception, so the button is re-enabled after failures too. Upgrade opens
 * its own TCP connection to the Device's IP and Port and reads the whole file into memory. It
 * updates the progress bar and status label after each await, on the UI thread that started the
 * await.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZalveRex.Genius.AG.Client;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Sends a firmware file to the device: "upgrade size=&lt;bytes&gt;", then the raw bytes, then
    /// shows the device's reply.
    /// </summary>
    public class frmUpgrade : Form
    {
        internal Label statusLabel;
        internal ProgressBar progressBar;
        private Button selectButton;

        private Device _device;
        private const int ChunkSize = 4096;

        public frmUpgrade(Device device, string title)
        {
            _device = device;
            InitializeComponent();
            Text = title;
        }

        private async void selectButton_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog() { Filter = "Firmware (*.bin)|*.bin|All files (*.*)|*.*", Title = "Select firmware" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                selectButton.Enabled = false;
                await Upgrade(dlg.FileName);
                selectButton.Enabled = true;
            }
        }

        /// <summary>
        /// Connects on its own session, waits for the device's V line, sends the size and the
        /// bytes in chunks, and shows the R reply's code and text; a failure is shown instead.
        /// </summary>
        internal async Task Upgrade(string fileName)
        {
            try
            {
                byte[] data = File.ReadAllBytes(fileName);
                // Setting Maximum to at least 1 keeps the bar valid for an empty file. With zero
                // bytes the loop below never runs and the bar stays at 0.
                progressBar.Maximum = Math.Max(data.Length, 1);
                progressBar.Value = 0;
                statusLabel.Text = "Connecting...";

                using (var client = new TcpClient())
                {
                    await client.ConnectAsync(_device.IP, _device.Port);
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.UTF8);

                    string line = await reader.ReadLineAsync();
                    if (line == null || !line.StartsWith("V"))
                        throw new IOException("The device sent no version line.");

                    // The size goes out as numbered command 1, and the reply is found below by its
                    // R1| prefix. For example, a 10000-byte file sends "C1|upgrade size=10000"
                    // before its bytes.
                    byte[] command = Encoding.UTF8.GetBytes(string.Format("C1|upgrade size={0}\n", data.Length));
                    await stream.WriteAsync(command, 0, command.Length);

                    statusLabel.Text = "Uploading...";
                    for (int offset = 0; offset < data.Length; offset += ChunkSize)
                    {
                        // The last chunk is shorter. For example, 10000 bytes go as 4096, 4096 and
                        // 1808, and the bar moves to 4096, 8192 and then 10000.
                        int count = Math.Min(ChunkSize, data.Length - offset);
                        await stream.WriteAsync(data, offset, count);
                        progressBar.Value = offset + count;
                    }

                    // Status and message lines may come first; the reply to command 1 ends it.
                    while ((line = await reader.ReadLineAsync()) != null && !line.StartsWith("R1|"))
                    {
                    }
                    if (line == null)
                        throw new IOException("The device closed the connection without a reply.");

                    string[] tokens = line.Split('|');
                    // The reply is split as R1|code|text, with the code in hex. A missing or
                    // non-hex code field throws, and the catch below reports it.
                    uint code = uint.Parse(tokens[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    string text = tokens.Length > 2 ? tokens[2] : "";
                    statusLabel.Text = code == 0
                        ? "Upgrade complete, the device restarts. " + text
                        : string.Format("Upgrade failed (code {0:X}): {1}", code, text);
                }
            }
            catch (Exception ex)
            {
                statusLabel.Text = "Upgrade failed: " + ex.Message;
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.statusLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.selectButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(12, 9);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(360, 40);
            this.statusLabel.TabIndex = 0;
            this.statusLabel.Text = "Select the firmware file to send to the device.";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 52);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 20);
            this.progressBar.TabIndex = 1;
            // 
            // selectButton
            // 
            this.selectButton.Location = new System.Drawing.Point(252, 82);
            this.selectButton.Name = "selectButton";
            this.selectButton.Size = new System.Drawing.Size(120, 25);
            this.selectButton.TabIndex = 2;
            this.selectButton.Text = "Select firmware...";
            this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
            // 
            // frmUpgrade
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 117);
            this.Controls.Add(this.selectButton);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.statusLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUpgrade";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
