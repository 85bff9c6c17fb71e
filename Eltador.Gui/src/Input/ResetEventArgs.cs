using System.Windows;

namespace Eltador.Gui.Input
{
    /// <summary>
    /// A slider's reset or value change, raised by the slider.
    /// </summary>
    public class ResetEventArgs : RoutedEventArgs
    {
        public ResetEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
