using System.Windows;

namespace ZalveRex.Genius.AG.Utility.Classes
{
    public static class Helpers
    {
        /// <summary>
        /// Whether a saved window position lies on the virtual screen. The callers store Top in X
        /// and Left in Y.
        /// </summary>
        public static bool OnScreen(Point point)
        {
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            return screen.Contains(new Point(point.Y, point.X));
        }
    }
}
