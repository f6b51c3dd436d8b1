/*
 * Shows one row of antenna settings: a band label and TX, RX and in-band check boxes, which the
 * constructor sets and the three internal flags read back.
 */
using ZalveRex.Genius.AG.Client;
using ZalveRex.Genius.AG.Utility.Views;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    /// <summary>
    /// Interaction logic for AntennaBandSettings.xaml
    /// </summary>
    public partial class AntennaBandSettings : UserControl
    {
        /// <summary>
        /// A null (indeterminate) check state reads as false.
        /// </summary>
        internal bool TX { get => tx.IsChecked ?? false; set => tx.IsChecked = value; }
        internal bool RX { get => rx.IsChecked ?? false; set => rx.IsChecked = value; }
        internal bool Inband { get => inband.IsChecked ?? false; set => inband.IsChecked = value; }

        public AntennaBandSettings()
        {
        }

        public AntennaBandSettings(string band, bool tx, bool rx, bool inband)
        {
            // Must run before the assignments below, because the named controls are created here.
            InitializeComponent();
            label.Content = band;
            TX = tx;
            RX = rx;
            Inband = inband;
        }
    }
}
