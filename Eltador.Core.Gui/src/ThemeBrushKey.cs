/*
 * A resource key made from typeof(Identifier) and a BrushKeys value. Brush reads and writes that
 * value through ResourceId, so XAML can set it.
 */
using System.Windows;
using System.Windows.Markup;

namespace Eltador.Core.Gui;

[MarkupExtensionReturnType(typeof(ThemeBrushKey))]
public class ThemeBrushKey : ComponentResourceKey
{
    [ConstructorArgument("brush")]
    public BrushKeys Brush
    {
        get => (BrushKeys)ResourceId;
        set => ResourceId = value;
    }

    public ThemeBrushKey(BrushKeys brush)
    : base(typeof(Identifier), brush)
    { }
}
