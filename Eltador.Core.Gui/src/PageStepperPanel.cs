using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Holds the page items that <see cref="PageStepper"/> adds and removes at its end, one item a
    /// page, laid out in a row.
    /// </summary>
    public class PageStepperPanel : StackPanel
    {
        static PageStepperPanel()
        {
            OrientationProperty.OverrideMetadata(typeof(PageStepperPanel), new FrameworkPropertyMetadata(Orientation.Horizontal));
        }
    }
}
