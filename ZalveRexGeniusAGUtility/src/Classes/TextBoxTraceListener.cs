using System.Diagnostics;
using System.Windows.Controls;

namespace ZalveRex.Genius.AG.Utility.Classes
{
    /// <summary>
    /// Appends Debug and Trace output to a TextBox. Writes may come from any thread, so they are
    /// queued on the TextBox's dispatcher.
    /// </summary>
    public class TextBoxTraceListener : TraceListener
    {
        private readonly TextBox _textBox;

        public TextBoxTraceListener(TextBox textBox)
        {
            _textBox = textBox;
        }

        public override void Write(string message)
        {
            _textBox.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _textBox.AppendText(message);
                _textBox.ScrollToEnd();
            }));
        }

        public override void WriteLine(string message)
        {
            Write(message + System.Environment.NewLine);
        }
    }
}
