using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A <see cref="TextBlock"/> to use as a 2nd-level heading.
    /// </summary>
    public class Headline2 : TextBlock
    {
        static Headline2()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Headline2), new System.Windows.FrameworkPropertyMetadata(typeof(Headline2)));
        }
    }
}
