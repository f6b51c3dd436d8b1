/*
 * Shows one antenna's band assignments from the settings model and opens dialogs to edit the
 * antenna and its hotkey. Each band has one bit in the antenna's RX, TX and Inband masks, and bit
 * i belongs to the band at position i in the settings band list. The same masks feed two views:
 * plain text through the Bands property, and coloured names in the rich text box. After a dialog
 * closes, both views are rebuilt from the masks.
 */
using Flex.UiWpfFramework.Mvvm;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using ZalveRex.Genius.AG.Utility.Classes;
using ZalveRex.Genius.AG.Utility.Interfaces;
using ZalveRex.Genius.AG.Utility.Views;
using ZalveRex.Genius.AG.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    public partial class AntennaSettings : UserControl
    {
        private SettingsViewModel _settings;
        /// <summary>
        /// Looked up in the settings list by index, and also the control's DataContext.
        /// </summary>
        private SettingsViewModel.Antenna _antenna;
        private int _index;

        /// <summary>
        /// Builds one "name:&lt;tab&gt;flags" line for each band with any bit set. For example, RX
        /// on band 0 and both TX and RX on band 2 give "Band0:\tRX" and "Band2:\tTX, RX". A band
        /// with its Inband bit set is shown as "Inband" followed by its TX/RX flags in brackets.
        /// </summary>
        public string Bands 
        {
            get
            {
                ushort rx = _antenna.RX;
                ushort tx = _antenna.TX;
                ushort inband = _antenna.Inband;
                string ret = "";

                for (int i = 0; i < _settings.Bands.Count; i++)
                {
                    if ((rx & (1 << i)) > 0 || (tx & (1 << i)) > 0 || (inband & (1 << i)) > 0)
                    {
                        ret += string.Format("{0}:\t", _settings.Bands[i].Name);
                        string flags = "";
                        if ((inband & (1 << i)) > 0)
                        {
                            flags += "Inband";
                            if ((inband & (1 << i)) > 0)
                            {
                                string trxFlags = "";
                                if ((tx & (1 << i)) > 0) trxFlags += "TX, ";
                                if ((rx & (1 << i)) > 0) trxFlags += "RX";
                                flags += string.Format(" ({0})", trxFlags.TrimEnd(',', ' '));
                            }
                        }
                        else
                        {
                            if ((tx & (1 << i)) > 0) flags += "TX, ";
                            if ((rx & (1 << i)) > 0) flags += "RX,";
                        }
                        // Trimming drops the trailing comma and space, so a band with only TX
                        // shows "TX" and not "TX, ".
                        ret += flags.TrimEnd(',', ' ') + Environment.NewLine;
                    }
                }

                // Returns null rather than an empty string when no band has a bit set. Trailing
                // line breaks and surrounding whitespace are removed.
                return ret != "" ? ret.TrimEnd('\n', '\r').Trim() : null;
            }
        }

        public AntennaSettings(SettingsViewModel settings, int index)
        {
            _settings = settings;
            _index = index;
            InitializeComponent();
            DataContext = _antenna = _settings.Antennas.FirstOrDefault(it => it.Index == _index);
            bandsTextBox.DataContext = this;
            // A wide page lets the band names flow along lines up to 1000 units long instead of
            // wrapping at the box's width.
            bandsTextBox.Document.PageWidth = 1000;
            RefreshRichText();
            hotkey.Foreground = _antenna.Hotkey > 0 ? Brushes.Green : Brushes.DimGray;
        }

        private void RefreshRichText()
        {
            ushort rx = _antenna.RX;
            ushort tx = _antenna.TX;
            ushort inband = _antenna.Inband;
            bandsTextBox.Document.Blocks.Clear();

            for (int i = 0; i < _settings.Bands.Count; i++)
            {
                if ((rx & (1 << i)) > 0 || (tx & (1 << i)) > 0 || (inband & (1 << i)) > 0)
                {
                    // Each range is inserted at the current end of the document, so the names
                    // appear in band order, each followed by a space.
                    TextRange range = new TextRange(bandsTextBox.Document.ContentEnd, bandsTextBox.Document.ContentEnd)
                    {
                        Text = _settings.Bands[i].Name + " ",
                    };

                    range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                    // These colours are applied one after another, so later ones win. RX only
                    // gives green and TX only gives red. RX and TX together give orange, and
                    // Inband turns the name blue whatever else is set.
                    if ((rx & (1 << i)) > 0) range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Green);
                    if ((tx & (1 << i)) > 0) range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Red);
                    if ((rx & (1 << i)) > 0 && (tx & (1 << i)) > 0) range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Orange);
                    if ((inband & (1 << i)) > 0) range.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Blue);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            new SettingsAntenna(_settings, _antenna).ShowDialog();
            // The class raises no change notification for Bands. Setting the DataContext to null
            // and then back makes the bindings read Bands again after the dialog edited the masks.
            bandsTextBox.DataContext = null;
            bandsTextBox.DataContext = this;
            RefreshRichText();
        }

        private void Hotkey_Click(object sender, RoutedEventArgs e)
        {
            frmSetKey frm = new frmSetKey(_antenna, new List<SettingsViewModel.OutputItem>());
            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The key and the modifier flags are combined by OR into the single integer that
                // is stored as the hotkey.
                _antenna.Hotkey = (int)frm.Key | (int)frm.Modifiers;
            }
            // This runs whether or not the dialog was confirmed: green when a hotkey is set, grey
            // when none is set.
            hotkey.Foreground = _antenna.Hotkey > 0 ? Brushes.Green : Brushes.DimGray;
        }
    }
}
