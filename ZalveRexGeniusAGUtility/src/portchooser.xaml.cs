/*
 * Lets the user pick a port. Each port button's Tag carries its number, which becomes
 * SelectedPort, and setting DialogResult to true closes the window with ShowDialog returning true.
 * The close button closes the window without a result, so ShowDialog returns false.
 */
using System.Windows;
using System.Windows.Input;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interaktionslogik für PortChooser.xaml
    /// </summary>
    public partial class PortChooser : Window
    {
        public int SelectedPort { get; private set; }
        public PortChooser()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button b = sender as System.Windows.Controls.Button;
            // Tag must hold integer text; for example, "2" gives port 2.
            SelectedPort = int.Parse(b.Tag.ToString());
            DialogResult = true;
        }

        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
