/*
 * A small topmost WinForms dialog that captures a key combination for an IHotkey item. It starts
 * from the item's stored hotkey, split into key code and modifiers, and each keypress updates the
 * shown text. Enter accepts only when a printable key (codes 32 to 126) is set, Escape cancels,
 * and Backspace accepts a cleared combination. When the item is an OutputItem, each change is
 * checked against the other outputs' hotkeys, and a clash shows the warning and turns Enter into a
 * beep. Key and Modifiers hold the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using System.Drawing;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Properties;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility
{
    public class frmSetKey : Form
    {
        private Label keyLabel;
        private Label warningLabel;

        public IHotkey Item { get; private set; }
        private IEnumerable<SettingsViewModel.OutputItem> Outputs { get; set; }
        private string Press { get; set; }

        public Keys Key { get; set; }
        public Keys Modifiers { get; set; }
        private bool Taken { get; set; }


        public frmSetKey(IHotkey item, IEnumerable<SettingsViewModel.OutputItem> outputs)
        {
            Item = item;
            Outputs = outputs;
            Press = "";
            InitializeComponent();
            Icon = Resources.logo_signature;

            if (Item.Hotkey > 0)
            {
                // The stored hotkey packs modifiers and key code into one int, as Keys does. For
                // example, Ctrl+A is 0x20041, which splits into Keys.A (0x41) and Keys.Control
                // (0x20000).
                Key = (Keys)Item.Hotkey & Keys.KeyCode;
                Modifiers = (Keys)Item.Hotkey & Keys.Modifiers;
                keyLabel.Text = Press = ParseKey(Key, Modifiers);
            }

            if (Item is SettingsViewModel.OutputItem)
                warningLabel.Visible = Taken = !IsKeyAvailable(Outputs, Key, Modifiers, (SettingsViewModel.OutputItem)Item);
        }

        private void frmSetKey_KeyDown(object sender, KeyEventArgs e)
        {
            var ky = (int)e.KeyCode;
            // When these conditions fail, Enter drops through to the last branch and is handled
            // like any other key.
            if (e.KeyCode == Keys.Return && Press != "" && (int)Key >= 32 && (int)Key <= 126)
            {
                if (Taken)
                    SystemSounds.Asterisk.Play();
                else
                    DialogResult = DialogResult.OK;
                return;
            }
            else
                if (e.KeyCode == Keys.Escape)
            {
                Press = null;
                DialogResult = DialogResult.Cancel;
                return;
            }
            else
            if (e.KeyCode == Keys.Back)
            {
                // Backspace accepts an empty combination: Key and Modifiers become None and the
                // result is OK.
                Press = "";
                Key = Keys.None;
                Modifiers = Keys.None;
                DialogResult = DialogResult.OK;
                return;
            }
            else
            {
                // Press is set from every key. A lone Ctrl gives "Ctrl", so the label shows it and
                // Key becomes ControlKey (17), which Enter rejects until a printable key follows.
                Press = ParseKey(e.KeyCode, e.Modifiers);
                // Only codes 32 to 126 are remapped. For example, NumPad5 (101) drops by 48 to 53,
                // the code of D5.
                if (e.KeyValue >= 32 && e.KeyValue <= 126)
                {
                    // NumPad0–NumPad9 fold onto D0–D9, and the numpad operators onto
                    // their ASCII codes, so both keypads store the same value.
                    if (ky >= (int)Keys.NumPad0 && ky <= (int)Keys.NumPad9)
                        ky -= Keys.NumPad0 - Keys.D0;
                    if (e.KeyCode == Keys.Multiply)
                        ky = 42;
                    if (e.KeyCode == Keys.Divide)
                        ky = 47;
                    if (e.KeyCode == Keys.Subtract)
                        ky = 45;
                    if (e.KeyCode == Keys.Add)
                        ky = 43;
                }

                // A key that produces no text, such as a non-printable key without modifiers,
                // leaves the label, Key and Modifiers unchanged.
                if ((Press ?? "") != "")
                {
                    keyLabel.Text = Press;

                    Modifiers = e.Modifiers;
                    Key = (Keys)ky;
                }

                if (Item is SettingsViewModel.OutputItem)
                    warningLabel.Visible = Taken = !IsKeyAvailable(Outputs, Key, Modifiers, (SettingsViewModel.OutputItem)Item);
            }
        }

        /// <summary>
        /// Builds text such as "Ctrl+Shift+D5". Modifiers always come in Ctrl, Alt, Shift order,
        /// followed by the key's name only for codes 32 to 126, with numpad digits shown as D0 to
        /// D9. The result is null when nothing was added, as with Enter alone.
        /// </summary>
        internal static string ParseKey(Keys key, Keys modifiers)
        {
            string result = "";

            int ky = (int)key;

            if (modifiers != 0)
            {
                List<string> mods = new List<string>();
                if (modifiers.HasFlag(Keys.Control))
                    mods.Add("Ctrl");
                if (modifiers.HasFlag(Keys.Alt))
                    mods.Add("Alt");
                if (modifiers.HasFlag(Keys.Shift))
                    mods.Add("Shift");

                if (mods.Count > 0)
                    result = string.Join("+", mods);
            }

            if (ky >= 32 && ky <= 126)
            {
                if (ky >= (int)Keys.NumPad0 && ky <= (int)Keys.NumPad9)
                    ky -= Keys.NumPad0 - Keys.D0;

                result = result + (result != "" ? "+" : "") + ((Keys)ky).ToString();
            }

            return result != "" ? result : null;
        }

        /// <summary>
        /// A key of None always counts as free. Otherwise key and modifier are combined into one
        /// int and compared with every other output's stored Hotkey. The given output itself and
        /// outputs with no hotkey (0 or less) are left out, and any match means the key is taken.
        /// </summary>
        internal static bool IsKeyAvailable(IEnumerable<SettingsViewModel.OutputItem> outputs, Keys key, Keys modifier,
            SettingsViewModel.OutputItem output)
        {
            if (key == Keys.None)
                return true;

            var outs = outputs.Where(it => (it != output) && (it.Hotkey > 0)).ToList();

            var check = (int)key | (int)modifier;
            return !outs.Any(it => it.Hotkey == check);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.keyLabel = new System.Windows.Forms.Label();
            this.warningLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // keyLabel
            // 
            this.keyLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.keyLabel.Location = new System.Drawing.Point(12, 9);
            this.keyLabel.Name = "keyLabel";
            this.keyLabel.Size = new System.Drawing.Size(192, 37);
            this.keyLabel.TabIndex = 0;
            this.keyLabel.Text = "Waiting for keypress...";
            this.keyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // warningLabel
            // 
            this.warningLabel.ForeColor = System.Drawing.Color.Red;
            this.warningLabel.Location = new System.Drawing.Point(3, 38);
            this.warningLabel.Name = "warningLabel";
            this.warningLabel.Size = new System.Drawing.Size(209, 14);
            this.warningLabel.TabIndex = 1;
            this.warningLabel.Text = "This key is already in use on this antenna";
            this.warningLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.warningLabel.Visible = false;
            // 
            // frmSetKey
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(216, 55);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.keyLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSetKey";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Press key combination...";
            this.TopMost = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSetKey_KeyDown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
