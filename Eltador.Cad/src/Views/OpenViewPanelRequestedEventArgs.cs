namespace Eltador.Cad.Views
{
    /// <summary>
    /// Provides data for the <see cref="OpenViewPanelRequestedEventArgs" /> event.
    /// </summary>
    public class OpenViewPanelRequestedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the virtual screen position of the hovered element.
        /// </summary>
        public required WindowPositionOnVirtualScreen PositionOfHoveredElement { get; init; }
    }
}
