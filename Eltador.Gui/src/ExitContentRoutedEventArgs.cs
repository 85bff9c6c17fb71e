using System.Windows;

namespace Eltador.Gui
{
    /// <summary>
    /// The event data of <see cref="ExitContentRoutedEventHandler"/>: content that is left (closed or navigated away
    /// from), raised by that content.
    /// </summary>
    public class ExitContentRoutedEventArgs : RoutedEventArgs
    {
        public ExitContentRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
