namespace Eltador.Cad.Views
{
    /// <summary>
    /// Left and Top place the top-left corner on the virtual screen. On multi-monitor setups these
    /// can be negative.
    /// </summary>
    public class WindowPositionOnVirtualScreen
    {
        /// <summary>
        ///     X position of the window
        /// </summary>
        public required double Left { get; init; }

        /// <summary>
        ///     Y position of the window
        /// </summary>
        public required double Top { get; init; }

        /// <summary>
        ///     Width of the window
        /// </summary>
        public required double Width { get; init; }

        /// <summary>
        ///     Height of the window
        /// </summary>
        public required double Height { get; init; }
    }
}
