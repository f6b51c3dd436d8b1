/*
 * Shows a numbered relay button whose State is drawn from dynamic resources: ButtonCheckedRed when
 * on and ButtonGradient when off.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Controls
{
    /// <summary>
    /// Interaction logic for OutputRelay.xaml
    /// </summary>
    public partial class OutputRelay : UserControl
    {
        public int RelayNo { get; private set; }
        public bool State { get; private set; }

        public OutputRelay(int relayNo)
        {
            RelayNo = relayNo;
            InitializeComponent();
            relay.Content = relayNo;
        }

        /// <summary>
        /// Only this constructor wires Relay_Click, so only relays built with a state toggle when
        /// clicked.
        /// </summary>
        public OutputRelay(int relayNo, bool state)
        {
            RelayNo = relayNo;
            InitializeComponent();
            relay.Content = relayNo;
            relay.Click += Relay_Click;
            SetRelay(state);
        }

        private void Relay_Click(object sender, RoutedEventArgs e)
        {
            SetRelay(!State);
        }
        public void SetRelay(bool state)
        {
            State = state;
            // SetResourceReference keeps the lookup live, so a change to either resource restyles
            // the button with no further call.
            relay.SetResourceReference(BackgroundProperty, state? "ButtonCheckedRed" : "ButtonGradient");
        }
    }
}
