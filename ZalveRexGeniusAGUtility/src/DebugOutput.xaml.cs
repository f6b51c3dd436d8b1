/*
 * Shows Debug trace output in a window: the constructor attaches a TextBoxTraceListener bound to
 * the output box, and closing the window removes that listener and clears App.DebugLog.
 */
using ZalveRex.Genius.AG.Utility.Classes;
using System.Diagnostics;
using System.Windows;

namespace ZalveRex.Genius.AG.Utility
{
    /// <summary>
    /// Interaction logic for DebugOutput.xaml
    /// </summary>
    public partial class DebugOutput : Window
    {
        private TextBoxTraceListener _listener;
        public DebugOutput()
        {
            InitializeComponent();
            _listener = new TextBoxTraceListener(output);
            Debug.Listeners.Add(_listener);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            Debug.Listeners.Remove(_listener);
            App.DebugLog = null;
        }
    }
}
