namespace Eltador.Gui.ClickTracking
{
    /// <summary>
    /// Action of the window.
    /// </summary>
    public enum WindowAction
    {
        /// <summary>
        /// Window opens.
        /// </summary>
        Open,

        /// <summary>
        /// Window gets activated.
        /// </summary>
        Activate,

        /// <summary>
        /// Window gets deactivated.
        /// </summary>
        Deactivate,

        /// <summary>
        /// Window closes.
        /// </summary>
        Close,
    }
}
