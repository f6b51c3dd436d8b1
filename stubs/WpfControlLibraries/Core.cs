// Stand-in for the unserved DevExpress WPF theme helper. The stand-in controls have no themes of
// their own, so the name is only kept; null means no theme, as the utility sets it.
namespace DevExpress.Xpf.Core
{
    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
    }
}
