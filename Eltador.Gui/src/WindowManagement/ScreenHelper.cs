using System.Windows;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Monitor geometry in device pixels.
    /// </summary>
    public static class ScreenHelper
    {
        /// <summary>
        /// The bounds of the monitor that holds the point (device pixels), or of the nearest one.
        /// </summary>
        public static System.Drawing.Rectangle GetScreenFromPoint(Point point)
        {
            return System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)point.X, (int)point.Y)).Bounds;
        }
    }
}
