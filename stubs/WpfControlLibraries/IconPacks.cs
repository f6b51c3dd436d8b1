// Stand-in for the unserved MahApps.Metro.IconPacks WPF library: PackIconFontAwesome shows a
// symbol glyph for the two kinds the utility uses.
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconFontAwesomeKind
    {
        KeyboardRegular,
        CogSolid
    }

    public class PackIconFontAwesome : TextBlock
    {
        private PackIconFontAwesomeKind _kind;

        public PackIconFontAwesome()
        {
            FontFamily = new FontFamily("Segoe UI Symbol");
            Kind = default;
        }

        public PackIconFontAwesomeKind Kind
        {
            get => _kind;
            set
            {
                _kind = value;
                Text = value == PackIconFontAwesomeKind.CogSolid ? "\u2699" : "\u2328";
            }
        }
    }
}
