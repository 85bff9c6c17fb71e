/*
 * Supplies a new DropShadowEffect on each ProvideValue call, so XAML usages never share one effect
 * instance.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// A markup extension to provide a default drop shadow effect.
    /// </summary>
    [MarkupExtensionReturnType(typeof(DropShadowEffect))]
    public class DropShadowEffectExtension : MarkupExtension
    {
        /// <inheritdoc/>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A direction of 270 degrees puts the faint black shadow straight below the element, 4
            // units away.
            return new DropShadowEffect
            {
                Color = Colors.Black,
                ShadowDepth = 4,
                Opacity = 0.2,
                BlurRadius = 6,
                Direction = 270
            };
        }
    }
}
