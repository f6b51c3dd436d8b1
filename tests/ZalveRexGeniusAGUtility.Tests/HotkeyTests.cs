/*
 * Checks the key-setting dialog's static helpers without showing it. ParseKey turns a key and its
 * modifiers into a display name. IsKeyAvailable decides whether a combination is free among the
 * configured outputs.
 */
using System.Windows.Forms;
using Xunit;
using ZalveRex.Genius.AG.Utility.Views;

namespace ZalveRex.Genius.AG.Utility.Tests
{
    public class HotkeyTests
    {
        [Fact]
        public void ParseKeyNamesModifiersFoldsNumpadAndDropsNonPrintableKeys()
        {
            // NumPad5 is named D5, so numpad and top-row digits share a name. Ctrl comes before
            // Shift.
            Assert.Equal("Ctrl+Shift+D5", frmSetKey.ParseKey(Keys.NumPad5, Keys.Control | Keys.Shift));
            Assert.Equal("Alt+A", frmSetKey.ParseKey(Keys.A, Keys.Alt));
            // A bare modifier key is named by the modifier alone, and Tab with no modifier gives
            // null.
            Assert.Equal("Ctrl", frmSetKey.ParseKey(Keys.ControlKey, Keys.Control));
            Assert.Null(frmSetKey.ParseKey(Keys.Tab, Keys.None));
        }

        [Fact]
        public void KeyHeldByAnotherOutputIsTakenButTheOutputsOwnIsNot()
        {
            var held = new SettingsViewModel.OutputItem { Hotkey = (int)(Keys.A | Keys.Control) };
            var edited = new SettingsViewModel.OutputItem { Hotkey = (int)Keys.B };
            var outputs = new[] { held, edited };

            // Ctrl+A is held by another output, so it is taken. The edited output's own B is free,
            // and so is no key at all.
            Assert.False(frmSetKey.IsKeyAvailable(outputs, Keys.A, Keys.Control, edited));
            Assert.True(frmSetKey.IsKeyAvailable(outputs, Keys.A, Keys.Alt, edited));
            Assert.True(frmSetKey.IsKeyAvailable(outputs, Keys.B, Keys.None, edited));
            Assert.True(frmSetKey.IsKeyAvailable(outputs, Keys.None, Keys.None, edited));
        }
    }
}
