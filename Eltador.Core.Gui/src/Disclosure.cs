using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A collapsable <see cref="Control"/> similar to a <see cref="System.Windows.Controls.Expander"/>.
    /// </summary>
    public class Disclosure : Expander
    {
        /// <summary>
        /// Makes the default style lookup use Disclosure, so the Expander style is not picked up.
        /// </summary>
        static Disclosure()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Disclosure), new System.Windows.FrameworkPropertyMetadata(typeof(Disclosure)));
        }
    }
}
