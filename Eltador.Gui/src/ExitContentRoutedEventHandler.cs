namespace Eltador.Gui
{
    /// <summary>
    /// Provides methods to handle the custom event.
    /// </summary>
    /// <param name="sender">The initiator of the event.</param>
    /// <param name="e">The event data that is supplied in all events.</param>
    public delegate void ExitContentRoutedEventHandler(object sender, ExitContentRoutedEventArgs e);
}
