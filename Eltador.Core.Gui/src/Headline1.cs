using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A <see cref="TextBlock"/> to use as a top-level heading.
    /// </summary>
    public class Headline1 : TextBlock
    {
        static Headline1()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Headline1), new System.Windows.FrameworkPropertyMetadata(typeof(Headline1)));
        }
    }
}
